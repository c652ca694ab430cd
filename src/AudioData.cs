/*
 * Describes one sound asset: its clips, mixer routing, voice limit and looping. It also serves as
 * the key AudioManager pools playback under, since Play passes this asset's instance ID.
 * GetRandomClip avoids repeating the previous clip by remembering its index in a field shared by
 * every user of the asset. HasClipsToPlay and ClipsContain let AudioBackgroundLooper decide
 * whether to switch tracks. PreloadAll and UnloadAll manage clip memory, and UnloadAll also drops
 * the pooled events for this asset.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "[Audio]", menuName = "Scriptable objects/[AudioData]", order = 1)]
public class AudioData : ScriptableObject
{
	public AudioGroup group;
	public List<AudioClip> clips;

    /// <summary>
    /// Cap on the simultaneous AudioEvents that AudioManager.GetEvent will create for this asset;
    /// once all are busy, further Play calls return null.
    /// </summary>
    [Range(1, 100)]
    public int maxVoices = 5;

    public AudioMixerGroup customMixer;
    public bool loop = false;

    /// <summary>
    /// When set, AudioBackgroundLooper plays clips without looping and picks another random clip
    /// each time one ends.
    /// </summary>
    public bool randomizeOnEnd = false;
    /// <summary>
    /// Stays -1 until a clip has been picked; the value persists on the asset across all callers.
    /// </summary>
    private int lastPlayedIdx = -1;
    
    public AudioClip GetRandomClip()
    {
        if (clips.Count == 0)
            return null;

        if (clips.Count == 1)
        {
            return clips[0];
        }

        // With two clips they simply alternate: the first call (lastPlayedIdx -1) returns
        // clips[0], then clips[1], then clips[0] again.
        if (clips.Count == 2)
        {
            if (lastPlayedIdx == 0)
            {
                lastPlayedIdx = 1;
                return clips[1];
            }
            else
            {
                lastPlayedIdx = 0;
                return clips[0];
            }
        }
        // After the first pick, draws among Count-1 slots and skips the last index, so the same
        // clip never plays twice in a row.
        int randomIndex = Random.Range(0, lastPlayedIdx == -1 ? clips.Count : clips.Count-1);

        int eligibleIndex = 0;
        // Maps the draw onto indexes other than lastPlayedIdx. Example with 4 clips and
        // lastPlayedIdx 2: randomIndex is 0..2 and the slots map to indexes 0, 1 and 3, so
        // randomIndex 2 returns clips[3].
        for (int i = 0; i < clips.Count; i++)
        {
            if (i != lastPlayedIdx)
            {
                if (eligibleIndex == randomIndex)
                {
                    lastPlayedIdx = i;
                    return clips[i];
                }
                eligibleIndex++;
            }
        }
        return null;
    }

	/// <summary>
	/// Returns false for a null list, an empty list, or any null entry, so callers can use every
	/// clip without further checks.
	/// </summary>
	public bool HasClipsToPlay()
	{
        if (clips == null)
        {
            return false;
        }

        if (clips.Count <= 0)
        {
            return false;
        }

        for (int i = 0; i < clips.Count; i++)
        {
            if(clips[i]==null)
                return false;
        }

        return true;
    }

    public bool ClipsContain(AudioClip clip)
    {
        for (int i = 0; i < clips.Count; i++)
        {
            if (clips[i] == clip)
                return true;
        }

        return false;
    }


    public void LogState()
    {
        if (clips != null)
        {
            for (int i = 0; i < clips.Count; i++)
            {
                if (clips[i] != null)
                {
                    Debug.LogError("loadState " + this.name + "  :  " + clips[i].loadState.ToString());
                }
            }
        }
    }

    public void PreloadAll()
    {
        if (clips != null)
        {
            for (int i = 0; i < clips.Count; i++)
            {

                if (clips[i] != null)
                {
                    AudioDataLoadState state = clips[i].loadState;
                    // Failed clips are retried as well as unloaded ones; clips that are loading or
                    // already loaded are left alone.
                    if (state == AudioDataLoadState.Unloaded ||
                        state == AudioDataLoadState.Failed)
                    {
                        clips[i].LoadAudioData();
                    }
                }
            }
        }
    }

    public void UnloadAll()
    {
        if (clips != null)
        {
            for (int i = 0; i < clips.Count; i++)
            {
                if (clips[i] != null && clips[i].loadState == AudioDataLoadState.Loaded)
                {
                    clips[i].UnloadAudioData();
                    // Destroys every pooled AudioEvent keyed by this asset, using the same ID that
                    // Play passes to PlayClip.
                    AudioManager.Instance.RemoveAudioEvent(GetInstanceID());
                }
            }
        }
    }


    public AudioEvent Play(Transform worldTransform)
    {
        if (clips == null || clips.Count == 0)
        {
            Debug.LogError("No audio clips assigned for : " + this.name);
            return null;
        }

        return Play(true, worldTransform.position);
    }

    public AudioEvent Play(Vector3 worldPosition)
    {
        if (clips == null || clips.Count == 0)
        {
            Debug.LogError("No audio clips assigned for : " + this.name);
            return null;
        }

        return Play(true, worldPosition);
    }

    public AudioEvent Play()
    {
        return Play(false,Vector3.zero);
    }

    /// <summary>
    /// Returns null when there are no clips, when PlayClip finds the group's mixer volume silent,
    /// or when every voice up to maxVoices is busy.
    /// </summary>
    public AudioEvent Play(bool useWorldPosition, Vector3 position)
    {
        if (clips == null || clips.Count == 0)
        {
            return null;
        }

        return AudioManager.Instance.PlayClip(GetInstanceID(), this, useWorldPosition, position);
    }

    private bool ShowForEffects()
    {
        return group == AudioGroup.Effect;
    }
}
