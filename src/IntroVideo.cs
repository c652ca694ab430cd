using System;
using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// Plays the intro clip once on the first launch. It survives scene loads, so the clip can be
/// prepared during loading and played when the lobby opens.
/// </summary>
public class IntroVideo : MonoBehaviour
{
    public static IntroVideo Instance { get; private set; }

    [SerializeField] private VideoPlayer player;

    /// <summary>
    /// Shown only while the clip plays.
    /// </summary>
    [SerializeField] private GameObject view;

    private Action _onFinished;

    public bool IsPrepared => player.isPrepared;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Starts preparing the intro clip; IsPrepared turns true once it can play.
    /// </summary>
    public void Initialize()
    {
        player.playOnAwake = false;
        player.isLooping = false;
        player.clip = Database.Prefabs.introVideo;
        player.loopPointReached -= OnLoopPointReached;
        player.loopPointReached += OnLoopPointReached;
        player.Prepare();
    }

    /// <summary>
    /// onFinished runs once when the clip reaches its end.
    /// </summary>
    public void Play(Action onFinished)
    {
        _onFinished = onFinished;

        // No clip to play: it finishes at once.
        if (player.clip == null)
        {
            OnLoopPointReached(player);
            return;
        }

        view.SetActive(true);
        player.Play();
    }

    private void OnLoopPointReached(VideoPlayer source)
    {
        player.Stop();
        view.SetActive(false);

        var callback = _onFinished;
        _onFinished = null;
        callback?.Invoke();
    }
}
