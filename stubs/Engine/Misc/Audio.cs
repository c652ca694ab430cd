// Stand-in for the Unity engine's audio API (UnityEngine.AudioSource/AudioClip/AudioListener and
// UnityEngine.Audio.AudioMixer/AudioMixerGroup/AudioMixerSnapshot), no audio output: values set are kept and
// given back; a playing source reports isPlaying until Stop or until its clip's length has elapsed in engine time.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public enum AudioSourceCurveType { CustomRolloff = 0, SpatialBlend = 1, ReverbZoneMix = 2, Spread = 3 }

    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    /// <summary>An audio asset: a name and a length; its sample data is not kept.</summary>
    public class AudioClip : Object
    {
        [SerializeField] private float m_Length;
        [SerializeField] private int m_Samples;
        [SerializeField] private int m_Frequency = 44100;
        [SerializeField] private bool m_PreloadAudioData = true;
        [NonSerialized] private AudioDataLoadState m_LoadState = AudioDataLoadState.Loaded;
        [NonSerialized] private bool m_StateSet;

        public AudioClip() { }

        /// <summary>Clip of lengthSamples samples per channel at frequency Hz (length = samples / frequency).</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            var clip = new AudioClip();
            clip.name = name;
            clip.m_Samples = Math.Max(0, lengthSamples);
            clip.m_Frequency = Math.Max(1, frequency);
            clip.m_Length = (float)clip.m_Samples / clip.m_Frequency;
            return clip;
        }

        public float length { get { return m_Length; } }

        public AudioDataLoadState loadState
        {
            get
            {
                if (!m_StateSet) return m_PreloadAudioData ? AudioDataLoadState.Loaded : AudioDataLoadState.Unloaded;
                return m_LoadState;
            }
        }

        public bool LoadAudioData()
        {
            m_StateSet = true;
            m_LoadState = AudioDataLoadState.Loaded;
            return true;
        }

        public bool UnloadAudioData()
        {
            m_StateSet = true;
            m_LoadState = AudioDataLoadState.Unloaded;
            return true;
        }
    }

    /// <summary>Plays a clip (no sound): keeps its settings and tracks play position in engine time.</summary>
    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private float m_SpatialBlend;
        [SerializeField] private AudioMixerGroup m_OutputAudioMixerGroup;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private AudioRolloffMode m_RolloffMode = AudioRolloffMode.Logarithmic;
        [SerializeField] private float m_MinDistance = 1f;
        [SerializeField] private float m_MaxDistance = 500f;
        [SerializeField] private float m_Spread;
        [SerializeField] private float m_ReverbZoneMix = 1f;

        [SerializeField] private AnimationCurve m_RolloffCurve;
        [SerializeField] private AnimationCurve m_SpatialBlendCurve;
        [SerializeField] private AnimationCurve m_ReverbZoneMixCurve;
        [SerializeField] private AnimationCurve m_SpreadCurve;

        // Play state: m_Playing = started and not stopped (by this very source: a clone is not playing);
        // m_Paused = paused while started.
        [NonSerialized] private int m_PlayingId;
        private bool m_Playing { get { return m_PlayingId != 0 && m_PlayingId == GetInstanceID(); } set { m_PlayingId = value ? GetInstanceID() : 0; } }
        [NonSerialized] private bool m_Paused;
        [NonSerialized] private double m_StartedAt;     // engine time at which position m_StartOffset was reached
        [NonSerialized] private float m_StartOffset;    // play position (s) at m_StartedAt
        [NonSerialized] private float m_PausedPosition;
        [NonSerialized] private float m_SetTime;        // position set while not playing
        [NonSerialized] private double m_ScheduledAt = -1;

        // Engine callbacks: an enabled source with playOnAwake and a clip starts playing; disabling stops it.
        private void OnEnable() { if (m_PlayOnAwake && m_Clip != null) Play(); }

        private void OnDisable() { Stop(); }

        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                if (!ReferenceEquals(m_Clip, value)) { m_Clip = value; m_SetTime = 0f; }
            }
        }

        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = Math.Max(-3f, Math.Min(3f, value)); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = Mathf.Clamp01(value); } }
        public AudioMixerGroup outputAudioMixerGroup { get { return m_OutputAudioMixerGroup; } set { m_OutputAudioMixerGroup = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public AudioRolloffMode rolloffMode { get { return m_RolloffMode; } set { m_RolloffMode = value; } }
        public float minDistance { get { return m_MinDistance; } set { m_MinDistance = Math.Max(0f, value); } }
        public float maxDistance { get { return m_MaxDistance; } set { m_MaxDistance = Math.Max(0f, value); } }

        private float Rate { get { return Math.Abs(m_Pitch); } }

        private float ClipLength { get { return m_Clip != null ? m_Clip.length : 0f; } }

        /// <summary>Raw position since start (no wrap), in clip seconds.</summary>
        private float RawPosition()
        {
            if (!m_Playing) return m_SetTime;
            if (m_Paused) return m_PausedPosition;
            double now = MiscClock.Now;
            if (m_ScheduledAt >= 0 && now < m_ScheduledAt) return m_StartOffset;
            double from = m_ScheduledAt >= 0 ? m_ScheduledAt : m_StartedAt;
            return m_StartOffset + (float)((now - from) * Rate);
        }

        private bool Finished()
        {
            float len = ClipLength;
            return m_Playing && !m_Loop && len > 0f && RawPosition() >= len;
        }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused || m_Clip == null) return false;
                if (m_ScheduledAt >= 0 && MiscClock.Now < m_ScheduledAt) return true;
                if (Finished()) { m_Playing = false; m_SetTime = 0f; return false; }
                return true;
            }
        }

        /// <summary>Play position in seconds (wraps for looping clips).</summary>
        public float time
        {
            get
            {
                if (m_Playing && Finished()) { m_Playing = false; m_SetTime = 0f; }
                float p = RawPosition();
                float len = ClipLength;
                if (len > 0f && m_Loop) p %= len;
                return p;
            }
            set
            {
                float v = Math.Max(0f, value);
                float len = ClipLength;
                if (len > 0f && v > len) v = len;
                if (!m_Playing) { m_SetTime = v; return; }
                if (m_Paused) { m_PausedPosition = v; return; }
                m_StartOffset = v;
                m_StartedAt = MiscClock.Now;
                m_ScheduledAt = -1;
            }
        }

        private void StartAt(double at)
        {
            MiscClock.Ensure();
            if (m_Clip != null && m_Clip.loadState != AudioDataLoadState.Loaded) m_Clip.LoadAudioData();
            float offset = m_Playing ? 0f : m_SetTime;
            m_Playing = true;
            m_Paused = false;
            m_StartOffset = offset;
            m_StartedAt = MiscClock.Now;
            m_ScheduledAt = at;
            m_SetTime = 0f;
        }

        public void Play() { StartAt(-1); }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_ScheduledAt = -1;
            m_SetTime = 0f;
        }

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve)
        {
            switch (type)
            {
                case AudioSourceCurveType.CustomRolloff: m_RolloffCurve = curve; break;
                case AudioSourceCurveType.SpatialBlend: m_SpatialBlendCurve = curve; break;
                case AudioSourceCurveType.ReverbZoneMix: m_ReverbZoneMixCurve = curve; break;
                default: m_SpreadCurve = curve; break;
            }
        }

        /// <summary>The curve set for that type, else the default curve (rolloff 1 -> 0, others constant at the current value).</summary>
        public AnimationCurve GetCustomCurve(AudioSourceCurveType type)
        {
            switch (type)
            {
                case AudioSourceCurveType.CustomRolloff: return m_RolloffCurve ?? AnimationCurve.Linear(0f, 1f, 1f, 0f);
                case AudioSourceCurveType.SpatialBlend: return m_SpatialBlendCurve ?? AnimationCurve.Constant(0f, 1f, m_SpatialBlend);
                case AudioSourceCurveType.ReverbZoneMix: return m_ReverbZoneMixCurve ?? AnimationCurve.Constant(0f, 1f, m_ReverbZoneMix);
                default: return m_SpreadCurve ?? AnimationCurve.Constant(0f, 1f, m_Spread);
            }
        }
    }

    /// <summary>The listener (nothing to hear here).</summary>
    public class AudioListener : Behaviour { }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer asset: exposed float parameters, its groups and snapshots, the snapshot last transitioned to.</summary>
    public class AudioMixer : Object
    {
        private static AudioMixer s_Shared;

        [NonSerialized] private readonly Dictionary<string, float> m_Params = new Dictionary<string, float>();
        [NonSerialized] private readonly List<AudioMixerGroup> m_Groups = new List<AudioMixerGroup>();
        [NonSerialized] private readonly List<AudioMixerSnapshot> m_Snapshots = new List<AudioMixerSnapshot>();

        public AudioMixer() { }

        internal static void ResetState() { s_Shared = null; }

        /// <summary>The one mixer used by groups and snapshots that were given none (stand-in).</summary>
        internal static AudioMixer Shared
        {
            get
            {
                if (s_Shared == null) { s_Shared = new AudioMixer(); s_Shared.name = "Mixer"; }
                return s_Shared;
            }
        }

        /// <summary>Snapshot given by the last TransitionTo on this mixer (null before any).</summary>
        public AudioMixerSnapshot currentSnapshot { get; internal set; }

        public bool SetFloat(string name, float value)
        {
            if (string.IsNullOrEmpty(name)) return false;
            m_Params[name] = value;
            return true;
        }

        /// <summary>Value last set; a parameter never set reads 0 (0 dB). False for an empty name.</summary>
        public bool GetFloat(string name, out float value)
        {
            value = 0f;
            if (string.IsNullOrEmpty(name)) return false;
            float v;
            if (m_Params.TryGetValue(name, out v)) value = v;
            return true;
        }

        internal void Register(AudioMixerGroup g) { if (!m_Groups.Contains(g)) m_Groups.Add(g); }

        internal void Register(AudioMixerSnapshot s) { if (!m_Snapshots.Contains(s)) m_Snapshots.Add(s); }
    }

    /// <summary>A mixer group; one without a mixer belongs to the shared stand-in mixer.</summary>
    public class AudioMixerGroup : Object
    {
        [SerializeField] private AudioMixer m_AudioMixer;

        public AudioMixerGroup() { }

        public AudioMixer audioMixer
        {
            get
            {
                if (m_AudioMixer == null) m_AudioMixer = AudioMixer.Shared;
                m_AudioMixer.Register(this);
                return m_AudioMixer;
            }
            set { m_AudioMixer = value; if (value != null) value.Register(this); }
        }
    }

    /// <summary>A mixer snapshot; TransitionTo records itself as its mixer's current snapshot.</summary>
    public class AudioMixerSnapshot : Object
    {
        [SerializeField] private AudioMixer m_AudioMixer;

        public AudioMixerSnapshot() { }

        public AudioMixer audioMixer
        {
            get
            {
                if (m_AudioMixer == null) m_AudioMixer = AudioMixer.Shared;
                m_AudioMixer.Register(this);
                return m_AudioMixer;
            }
            set { m_AudioMixer = value; if (value != null) value.Register(this); }
        }

        /// <summary>Number of TransitionTo calls (stand-in record).</summary>
        public int transitionCount { get; private set; }

        public void TransitionTo(float timeToReach)
        {
            transitionCount++;
            var mixer = audioMixer;
            mixer.currentSnapshot = this;
        }
    }
}
