// Stand-in for the Unity engine's UnityEngine.Video (VideoPlayer, VideoClip, VideoSource) without decoding:
// Prepare completes on the next frame; a playing video's time runs with
// engine time and loopPointReached fires when the clip's length has elapsed (the frame after starting when the
// length is 0).
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }

    /// <summary>A video asset: a name, a length, a frame rate and a size (no pixels).</summary>
    public class VideoClip : Object
    {
        [SerializeField] private double m_Length;

        public VideoClip() { }

        /// <summary>Length in seconds (settable in the stand-in, as the engine reads it from the file).</summary>
        public double length { get { return m_Length; } set { m_Length = Math.Max(0.0, value); } }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        [SerializeField] private VideoSource m_Source = VideoSource.VideoClip;
        [SerializeField] private VideoClip m_Clip;
        [SerializeField] private string m_Url = string.Empty;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_IsLooping;
        [SerializeField] private float m_PlaybackSpeed = 1f;

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        [NonSerialized] private bool m_Prepared;
        [NonSerialized] private bool m_Preparing;
        [NonSerialized] private bool m_Playing;
        [NonSerialized] private bool m_Paused;
        [NonSerialized] private bool m_StartPending;
        [NonSerialized] private double m_Time;
        private static readonly List<VideoPlayer> s_Running = new List<VideoPlayer>();
        private static bool s_Hooked;

        // Engine callbacks: an enabled player with playOnAwake and content starts playing; disabling stops it.
        private void OnEnable() { if (m_PlayOnAwake && HasContent) Play(); }

        private void OnDisable() { if (m_Playing || m_Preparing) Stop(); }

        public VideoClip clip
        {
            get { return m_Clip; }
            set { if (!ReferenceEquals(m_Clip, value)) { m_Clip = value; Unload(); } }
        }

        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public bool isLooping { get { return m_IsLooping; } set { m_IsLooping = value; } }

        public bool isPrepared { get { return m_Prepared; } }

        private bool HasContent { get { return m_Source == VideoSource.Url ? !string.IsNullOrEmpty(m_Url) : m_Clip != null; } }

        /// <summary>Length of the clip in seconds (0 for a URL source).</summary>
        public double length { get { return m_Source == VideoSource.VideoClip && m_Clip != null ? m_Clip.length : 0.0; } }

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

        /// <summary>Stops playback, rewinds to the start and drops the prepared state.</summary>
        public void Stop()
        {
            Unload();
            Unhook();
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
