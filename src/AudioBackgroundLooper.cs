/*
 * Plays one music or ambience track at a time by owning a single AudioSource, which it creates
 * through AudioManager.CreateObject and destroys when the track is replaced. PlayBackgroundMusic
 * decides whether a change is needed. It then runs at most one fade coroutine, stopping any
 * earlier one first: ChangeMusic moves to new data and SlowlyTurnOffMusic fades to silence. Update
 * runs only while the current data has randomizeOnEnd, and then picks a fresh clip whenever the
 * non-looping source finishes. SetSourceVolumeFade can add a separate LeanTween volume fade on
 * top.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioBackgroundLooper : MonoBehaviour
{
    public AudioDatabase _database;
    private AudioData _currentData;
    private AudioSource _currentSource;
    public bool logsEnabled = false;
    /// <summary>
    /// Handle of the running fade coroutine, kept so a new request can stop it before starting
    /// another.
    /// </summary>
    Coroutine fadeRoutine = null;
    /// <summary>
    /// Non-null while a SetSourceVolumeFade tween is active; PlayBackgroundMusic cancels it so the
    /// tween and a coroutine fade do not both write the volume.
    /// </summary>
    LTDescr volumeFader;
    void Update()
    {
        // Reached only for randomizeOnEnd data, since ChangeMusic disables this component
        // otherwise. Those sources never loop, so a stopped source means the clip ended, and
        // forcePlay starts another random clip with normal fades.
        if (_currentData != null && _currentData.randomizeOnEnd && !_currentSource.isPlaying)
        {
            if (_currentData != null)
            {
                PlayBackgroundMusic(_currentData,false,false,false,true);
            }
        }
    }

    public void PlayBackgroundMusic(AudioData data, bool randomTime = false, bool instantFadeout = false, bool instantFadein = false, bool forcePlay = false)
    {
        // LeanTween.cancel on this gameObject drops every tween on it, not just volumeFader.
        if (volumeFader != null)
        {
            LeanTween.cancel(this.gameObject);
            volumeFader = null;
        }

        if (data != null && data.HasClipsToPlay())
        {
            bool clipsContains = false;

            if (_currentSource != null)
                clipsContains = data.ClipsContain(_currentSource.clip);

            // Restarts when forced, when no source exists or none is playing, or when the playing
            // clip is not one of data's clips. Example: calling again with the MenuMusic asset
            // that is already playing gives clip != null true and clipsContains true, so nothing
            // happens and the track continues.
            if (forcePlay || _currentSource == null || !_currentSource.isPlaying || (_currentSource.clip != null) != clipsContains)
            {
                if (fadeRoutine != null)
                {
                    StopCoroutine(fadeRoutine);
                    fadeRoutine = null;
                }
                fadeRoutine= StartCoroutine(ChangeMusic(data, randomTime, instantFadeout, instantFadein));
            }
        }
        else
        {
            // Null data, or data with a missing clip, means silence: the current track is faded
            // out and destroyed.
            if (_currentSource != null)
            {
                if (fadeRoutine != null)
                {
                    StopCoroutine(fadeRoutine);
                    fadeRoutine = null;
                }

                fadeRoutine= StartCoroutine(SlowlyTurnOffMusic());
            }
        }
    }


    private IEnumerator ChangeMusic(AudioData data, bool randomTime = false, bool instantFadeout = false, bool instantFadein = false)
    {
        int i;
        if (_currentSource != null && _currentSource.clip != null)
        {
            // Cleared while the old track fades, so Update does not restart it if it ends meanwhile.
            _currentData = null;
            // Fades over 51 frames from 0.02*50 = 1.0 down to 0. An instant fadeout, or a source
            // that has already stopped, skips straight to destroying it.
            if (!instantFadeout && _currentSource.isPlaying)
                for (i = 50; i >= 0; i--)
                {
                    if(_currentSource!=null) _currentSource.volume = 0.02f * i;
                    
                    
                    yield return new WaitForEndOfFrame();
                }


            if (_currentSource != null)
            {
                _currentSource.Stop();
                _currentData = null;
                Destroy(_currentSource.gameObject);
            }
        }
        // For randomizeOnEnd data, loop is forced off so the clip ends and Update can pick the
        // next one; otherwise the asset's own loop flag is used.
        _currentSource = AudioManager.Instance.CreateObject(data, data.randomizeOnEnd, !data.randomizeOnEnd);

        _currentData = data;

        _currentSource.volume = 0;

        // Update is needed only for randomizeOnEnd; disabling the component does not stop this
        // coroutine, so the fade-in below still runs.
        this.enabled = data.randomizeOnEnd;

        if (randomTime)
        {
            // Starts somewhere in the first half of the clip; for example, a 120 s clip starts
            // between 0 and 60 s.
            _currentSource.time = _currentSource.clip.length * Random.Range(0f, 0.5f);
        }

        _currentSource.Play();
        if (instantFadein)
        {
            _currentSource.volume = 1;
        }
        else
        {
            // Fades in over 26 frames, rising by 0.04 per frame and reaching 1.0 at i = 25.
            for (i = 0; i <= 25; i++)
            {
                _currentSource.volume = 0.04f * i;
                yield return new WaitForEndOfFrame();
            }

            _currentSource.volume = 1;
        }
    }

    private IEnumerator SlowlyTurnOffMusic()
    {

        // Uses the same 51-frame fade as ChangeMusic, but no new source is created afterwards.
        if (_currentSource != null)
        {
            _currentData = null;
            for (int i = 50; i >= 0; i--)
            {
                if(_currentSource!=null) _currentSource.volume = 0.02f * i;
                yield return new WaitForEndOfFrame();
            }

            if (_currentSource != null)
            {
                _currentSource.Stop();
                _currentData = null;
                Destroy(_currentSource.gameObject);
            }
        }
    }

    public void SetSourceVolume(float volume)
    {
        if (_currentSource != null)
        {
            _currentSource.volume = volume;
        }
    }


    public void SetSourceVolumeFade(float volume = 1f, float time = 0.5f)
    {
        if (volumeFader != null)
        {
            LeanTween.cancel(this.gameObject);
            volumeFader = null;
        }
        if (_currentSource != null)
        {
            // Always restarts from silence, then tweens to volume over time seconds; OnValueUpdate
            // writes each tweened value to the source.
            _currentSource.volume = 0.0f;
            volumeFader = LeanTween.value(this.gameObject, OnValueUpdate, 0, volume, time);
        }
    }

    void OnValueUpdate(float value)
    {
        _currentSource.volume = value;
    }
}
