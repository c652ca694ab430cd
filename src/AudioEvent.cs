/*
 * Pooled playback object: AudioManager fetches one per play request, SetAudioData routes and
 * configures its AudioSource, and IsBusy tells the pool whether it can be reused.
 */
using UnityEngine;

public class AudioEvent : MonoBehaviour
{
	private AudioData _data;
    private AudioSource _audioSource;

	private bool _delayed;

	public AudioSource Source
	{
		get
		{
			if (_audioSource == null)
            {
				_audioSource = GetComponent<AudioSource>();
            }

			return _audioSource;
		}
	}

	public bool IsBusy => Source.isPlaying || _delayed;

    public bool IsMusic => _data.group==AudioGroup.Background;

    /// <summary>
    /// Uses the asset's customMixer if one is set, otherwise the mixer group for its AudioGroup; a
    /// new clip is drawn on each call.
    /// </summary>
    public void SetAudioData(AudioData data)
	{
		_data = data;

        if (data.customMixer == null)
        {
            Source.outputAudioMixerGroup = AudioManager.Instance.GetGroupByType(data.group);
        }
        else
        {
            Source.outputAudioMixerGroup = data.customMixer;
        }

		Source.loop = data.loop;
		Source.playOnAwake = false;

        Source.volume = 100;

        Source.clip = data.GetRandomClip();
	}
}
