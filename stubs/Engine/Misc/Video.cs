// Stand-in for the Unity engine's UnityEngine.Video (VideoPlayer, VideoClip, VideoSource, VideoRenderMode,
// VideoAudioOutputMode) without decoding: Prepare completes on the next frame; a playing video's time runs with
// engine time and loopPointReached fires when the clip's length has elapsed (the frame after starting when the
// length is 0).
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }

    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }

    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }

    public enum VideoAspectRatio { NoScaling = 0, FitVertically = 1, FitHorizontally = 2, FitInside = 3, FitOutside = 4, Stretch = 5 }

    /// <summary>A video asset: a name, a length, a frame rate and a size (no pixels).</summary>
    public class VideoClip : Object
    {
        [SerializeField] private double m_Length;
        [SerializeField] private double m_FrameRate = 30.0;
        [SerializeField] private uint m_Width = 1920;
        [SerializeField] private uint m_Height = 1080;
        [SerializeField] private string m_OriginalPath = string.Empty;

        public VideoClip() { }

        /// <summary>Length in seconds (settable in the stand-in, as the engine reads it from the file).</summary>
        public double length { get { return m_Length; } set { m_Length = Math.Max(0.0, value); } }
        public double frameRate { get { return m_FrameRate; } set { m_FrameRate = value > 0 ? value : 30.0; } }
        public ulong frameCount { get { return (ulong)Math.Round(m_Length * m_FrameRate); } }
        public uint width { get { return m_Width; } set { m_Width = value; } }
        public uint height { get { return m_Height; } set { m_Height = value; } }
        public string originalPath { get { return m_OriginalPath; } set { m_OriginalPath = value ?? string.Empty; } }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
        public delegate void TimeEventHandler(VideoPlayer source, double seconds);

        [SerializeField] private VideoSource m_Source = VideoSource.VideoClip;
        [SerializeField] private VideoClip m_Clip;
        [SerializeField] private string m_Url = string.Empty;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_IsLooping;
        [SerializeField] private bool m_WaitForFirstFrame = true;
        [SerializeField] private bool m_SkipOnDrop = true;
        [SerializeField] private float m_PlaybackSpeed = 1f;
        [SerializeField] private VideoRenderMode m_RenderMode = VideoRenderMode.CameraFarPlane;
        [SerializeField] private RenderTexture m_TargetTexture;
        [SerializeField] private Camera m_TargetCamera;
        [SerializeField] private float m_TargetCameraAlpha = 1f;
        [SerializeField] private VideoAudioOutputMode m_AudioOutputMode = VideoAudioOutputMode.Direct;
        [SerializeField] private VideoAspectRatio m_AspectRatio = VideoAspectRatio.FitHorizontally;

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event EventHandler seekCompleted;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;
        public event TimeEventHandler clockResyncOccurred;

        [NonSerialized] private bool m_Prepared;
        [NonSerialized] private bool m_Preparing;
        [NonSerialized] private bool m_Playing;
        [NonSerialized] private bool m_Paused;
        [NonSerialized] private bool m_StartPending;
        [NonSerialized] private double m_Time;
        private static readonly List<VideoPlayer> s_Running = new List<VideoPlayer>();
        private static bool s_Hooked;
        [NonSerialized] private readonly Dictionary<ushort, bool> m_Mute = new Dictionary<ushort, bool>();
        [NonSerialized] private readonly Dictionary<ushort, float> m_Volume = new Dictionary<ushort, float>();

        // Engine callbacks: an enabled player with playOnAwake and content starts playing; disabling stops it.
        private void OnEnable() { if (m_PlayOnAwake && HasContent) Play(); }

        private void OnDisable() { if (m_Playing || m_Preparing) Stop(); }

        public VideoSource source { get { return m_Source; } set { m_Source = value; } }

        public VideoClip clip
        {
            get { return m_Clip; }
            set { if (!ReferenceEquals(m_Clip, value)) { m_Clip = value; Unload(); } }
        }

        public string url
        {
            get { return m_Url; }
            set { if (m_Url != value) { m_Url = value ?? string.Empty; Unload(); } }
        }

        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public bool isLooping { get { return m_IsLooping; } set { m_IsLooping = value; } }
        public bool waitForFirstFrame { get { return m_WaitForFirstFrame; } set { m_WaitForFirstFrame = value; } }
        public bool skipOnDrop { get { return m_SkipOnDrop; } set { m_SkipOnDrop = value; } }
        public float playbackSpeed { get { return m_PlaybackSpeed; } set { m_PlaybackSpeed = Math.Max(0f, value); } }
        public VideoRenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
        public Camera targetCamera { get { return m_TargetCamera; } set { m_TargetCamera = value; } }
        public float targetCameraAlpha { get { return m_TargetCameraAlpha; } set { m_TargetCameraAlpha = value; } }
        public VideoAudioOutputMode audioOutputMode { get { return m_AudioOutputMode; } set { m_AudioOutputMode = value; } }
        public VideoAspectRatio aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; } }

        public bool isPrepared { get { return m_Prepared; } }
        public bool isPlaying { get { return m_Playing && !m_Paused; } }
        public bool isPaused { get { return m_Paused; } }
        public bool canSetTime { get { return true; } }
        public bool canStep { get { return true; } }
        public bool canSetPlaybackSpeed { get { return true; } }

        private bool HasContent { get { return m_Source == VideoSource.Url ? !string.IsNullOrEmpty(m_Url) : m_Clip != null; } }

        /// <summary>Length of the clip in seconds (0 for a URL source).</summary>
        public double length { get { return m_Source == VideoSource.VideoClip && m_Clip != null ? m_Clip.length : 0.0; } }

        public float frameRate { get { return m_Source == VideoSource.VideoClip && m_Clip != null ? (float)m_Clip.frameRate : 30f; } }

        public ulong frameCount { get { return m_Source == VideoSource.VideoClip && m_Clip != null ? m_Clip.frameCount : 0UL; } }

        public uint width { get { return m_Clip != null ? m_Clip.width : 0u; } }
        public uint height { get { return m_Clip != null ? m_Clip.height : 0u; } }

        public double time
        {
            get { return m_Time; }
            set { m_Time = Math.Max(0.0, value); if (seekCompleted != null) seekCompleted(this); }
        }

        public long frame
        {
            get { return m_Prepared ? (long)Math.Floor(m_Time * frameRate) : -1; }
            set { time = value / (double)frameRate; }
        }

        public ushort audioTrackCount { get { return 1; } }
        public ushort controlledAudioTrackCount { get; set; } = 1;

        public void SetDirectAudioMute(ushort trackIndex, bool mute) { m_Mute[trackIndex] = mute; }
        public bool GetDirectAudioMute(ushort trackIndex) { bool m; return m_Mute.TryGetValue(trackIndex, out m) && m; }
        public void SetDirectAudioVolume(ushort trackIndex, float volume) { m_Volume[trackIndex] = Mathf.Clamp01(volume); }
        public float GetDirectAudioVolume(ushort trackIndex) { float v; return m_Volume.TryGetValue(trackIndex, out v) ? v : 1f; }
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }

        private void Unload()
        {
            m_Prepared = false; m_Preparing = false; m_Playing = false; m_Paused = false; m_StartPending = false; m_Time = 0.0;
        }

        // Players preparing or playing are ticked by one frame-loop handler.
        private void Hook()
        {
            lock (s_Running)
            {
                if (!s_Running.Contains(this)) s_Running.Add(this);
                if (!s_Hooked) { s_Hooked = true; EngineLoop.OnFrame += TickAll; }
            }
        }

        private void Unhook()
        {
            lock (s_Running) s_Running.Remove(this);
        }

        private static void TickAll()
        {
            VideoPlayer[] all;
            lock (s_Running) all = s_Running.ToArray();
            foreach (var p in all)
            {
                try { p.Tick(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>Starts preparing; prepareCompleted is raised on the next frame.</summary>
        public void Prepare()
        {
            if (m_Prepared || m_Preparing) return;
            if (!HasContent) return;
            m_Preparing = true;
            Hook();
        }

        public void Play()
        {
            if (!HasContent) { Raise(errorReceived, "VideoPlayer has no clip or URL to play."); return; }
            if (m_Playing && !m_Paused) return;
            if (m_Paused) { m_Paused = false; Hook(); return; }
            m_Playing = true;
            m_Paused = false;
            m_StartPending = true;
            if (!m_Prepared) Prepare();
            Hook();
        }

        public void Pause()
        {
            if (!HasContent) return;
            if (!m_Prepared && !m_Preparing) Prepare();
            m_Playing = true;
            m_Paused = true;
        }

        /// <summary>Stops playback, rewinds to the start and drops the prepared state.</summary>
        public void Stop()
        {
            Unload();
            Unhook();
        }

        public void StepForward()
        {
            if (!m_Prepared) return;
            m_Time += 1.0 / frameRate;
            m_Paused = true;
            m_Playing = true;
        }

        private void Raise(ErrorEventHandler h, string message)
        {
            if (h == null) { Debug.LogError(message); return; }
            try { h(this, message); } catch (Exception e) { Debug.LogException(e); }
        }

        private void Raise(EventHandler h)
        {
            if (h == null) return;
            try { h(this); } catch (Exception e) { Debug.LogException(e); }
        }

        private void Tick()
        {
            if (this == null) { Unhook(); return; }
            if (gameObject == null || !gameObject.activeInHierarchy || !enabled) return;
            if (m_Preparing)
            {
                m_Preparing = false;
                m_Prepared = true;
                Raise(prepareCompleted);
            }
            if (!m_Playing) { if (!m_Preparing) Unhook(); return; }
            if (m_Paused || !m_Prepared) return;

            if (m_StartPending)
            {
                // The first frame shown: time starts running from the next frame.
                m_StartPending = false;
                Raise(started);
                return;
            }

            m_Time += Time.deltaTime * m_PlaybackSpeed;
            double len = length;
            if (m_Time >= len)
            {
                Raise(loopPointReached);
                if (m_IsLooping && len > 0.0)
                {
                    m_Time = len > 0.0 ? m_Time % len : 0.0;
                }
                else if (m_IsLooping)
                {
                    m_Time = 0.0;
                }
                else
                {
                    m_Playing = false;
                    m_Time = 0.0;
                    Unhook();
                }
            }
        }
    }
}
