// Stand-in for the Unity engine's animation API (UnityEngine.Animator, AnimatorStateInfo, AnimatorClipInfo,
// RuntimeAnimatorController, AnimationClip, AnimationEvent, AnimationCurve, Keyframe, WrapMode),
// no skeleton or state machine: the Animator keeps the parameters and the state it is told to play and reports
// that state's clip and time; curves really evaluate between their keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    /// <summary>One key of an AnimationCurve.</summary>
    [Serializable]
    public struct Keyframe
    {
        [SerializeField] private float m_Time;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_InTangent;
        [SerializeField] private float m_OutTangent;

        public Keyframe(float time, float value) { m_Time = time; m_Value = value; m_InTangent = 0f; m_OutTangent = 0f; }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
        }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    /// <summary>Curve of keys, evaluated with cubic Hermite segments from the keys' tangents.</summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private List<Keyframe> m_Curve = new List<Keyframe>();
        [SerializeField] private WrapMode m_PreInfinity = WrapMode.ClampForever;
        [SerializeField] private WrapMode m_PostInfinity = WrapMode.ClampForever;

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys)
        {
            if (keys != null) m_Curve.AddRange(keys);
            Sort();
        }

        private List<Keyframe> Keys { get { return m_Curve ?? (m_Curve = new List<Keyframe>()); } }

        private void Sort() { Keys.Sort((a, b) => a.time.CompareTo(b.time)); }

        public Keyframe[] keys
        {
            get { return Keys.ToArray(); }
            set { Keys.Clear(); if (value != null) Keys.AddRange(value); Sort(); }
        }

        public int length { get { return Keys.Count; } }

        public Keyframe this[int index] { get { return Keys[index]; } }

        public WrapMode preWrapMode { get { return m_PreInfinity; } set { m_PreInfinity = value; } }
        public WrapMode postWrapMode { get { return m_PostInfinity; } set { m_PostInfinity = value; } }

        public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }

        /// <summary>Adds the key; -1 when a key already sits at that time.</summary>
        public int AddKey(Keyframe key)
        {
            for (int i = 0; i < Keys.Count; i++)
                if (Keys[i].time == key.time) return -1;
            Keys.Add(key);
            Sort();
            return Keys.IndexOf(key);
        }

        public int MoveKey(int index, Keyframe key)
        {
            Keys.RemoveAt(index);
            Keys.Add(key);
            Sort();
            return Keys.IndexOf(key);
        }

        public void RemoveKey(int index) { Keys.RemoveAt(index); }

        public void ClearKeys() { Keys.Clear(); }

        public float Evaluate(float time)
        {
            var k = Keys;
            if (k.Count == 0) return 0f;
            if (k.Count == 1) return k[0].value;
            float start = k[0].time, end = k[k.Count - 1].time, span = end - start;
            if (time < start) time = Wrap(time, start, span, m_PreInfinity);
            else if (time > end) time = Wrap(time, start, span, m_PostInfinity);
            if (time <= start) return k[0].value;
            if (time >= end) return k[k.Count - 1].value;
            int i = 0;
            while (i < k.Count - 2 && time > k[i + 1].time) i++;
            return Segment(k[i], k[i + 1], time);
        }

        private static float Wrap(float time, float start, float span, WrapMode mode)
        {
            if (span <= 0f) return start;
            if (mode == WrapMode.Loop)
            {
                float r = (time - start) % span;
                if (r < 0) r += span;
                return start + r;
            }
            if (mode == WrapMode.PingPong)
            {
                float r = (time - start) % (2f * span);
                if (r < 0) r += 2f * span;
                return start + (r <= span ? r : 2f * span - r);
            }
            return time < start ? start : start + span;
        }

        private static float Segment(Keyframe a, Keyframe b, float time)
        {
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (time - a.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float m0 = a.outTangent * dt, m1 = b.inTangent * dt;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * m0
                 + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * m1;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            return new AnimationCurve(new Keyframe(timeStart, value, 0f, 0f), new Keyframe(timeEnd, value, 0f, 0f));
        }
    }

    /// <summary>An event placed on an AnimationClip (kept as data; the stand-in does not fire it).</summary>
    [Serializable]
    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;

        public AnimationEvent() { }
    }

    /// <summary>An animation asset: a name, a length (the last key time of its curves), events.</summary>
    public class AnimationClip : Object
    {
        [SerializeField] private float m_Length;
        [SerializeField] private float m_FrameRate = 60f;
        [SerializeField] private WrapMode m_WrapMode = WrapMode.Default;
        [SerializeField] private bool m_Legacy;
        [SerializeField] private List<AnimationEvent> m_Events = new List<AnimationEvent>();

        public AnimationClip() { }

        public float length { get { return m_Length; } }
        public float frameRate { get { return m_FrameRate; } set { m_FrameRate = value; } }
        public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
        public bool legacy { get { return m_Legacy; } set { m_Legacy = value; } }
        public bool isLooping { get { return m_WrapMode == WrapMode.Loop; } }

        public AnimationEvent[] events
        {
            get { return (m_Events ?? new List<AnimationEvent>()).ToArray(); }
            set { m_Events = value == null ? new List<AnimationEvent>() : new List<AnimationEvent>(value); }
        }

        public void AddEvent(AnimationEvent evt)
        {
            if (m_Events == null) m_Events = new List<AnimationEvent>();
            m_Events.Add(evt);
        }

        /// <summary>Keeps no curve data; the clip's length grows to the curve's last key time.</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            if (curve != null && curve.length > 0)
                m_Length = Math.Max(m_Length, curve[curve.length - 1].time);
        }
    }

    /// <summary>An animator controller asset: its clips (the first is the default state).</summary>
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] private AnimationClip[] m_AnimationClips = new AnimationClip[0];

        public RuntimeAnimatorController() { }

        public AnimationClip[] animationClips
        {
            get { return m_AnimationClips ?? new AnimationClip[0]; }
            set { m_AnimationClips = value; }
        }
    }

    public struct AnimatorClipInfo
    {
        private AnimationClip m_Clip;
        private float m_Weight;

        internal AnimatorClipInfo(AnimationClip clip, float weight) { m_Clip = clip; m_Weight = weight; }

        public AnimationClip clip { get { return m_Clip; } }
        public float weight { get { return m_Weight; } }
    }

    public struct AnimatorStateInfo
    {
        private int m_FullPath;
        private int m_Name;
        private int m_Tag;
        private float m_NormalizedTime;
        private float m_Length;
        private float m_Speed;
        private bool m_Loop;

        internal AnimatorStateInfo(int fullPath, int shortName, float normalizedTime, float length, float speed, bool loop)
        {
            m_FullPath = fullPath; m_Name = shortName; m_Tag = 0;
            m_NormalizedTime = normalizedTime; m_Length = length; m_Speed = speed; m_Loop = loop;
        }

        public int fullPathHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_Name; } }
        public int nameHash { get { return m_FullPath; } }
        public int tagHash { get { return m_Tag; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }
        public float speedMultiplier { get { return 1f; } }
        public bool loop { get { return m_Loop; } }

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == m_FullPath || h == m_Name;
        }

        public bool IsTag(string tag) { return Animator.StringToHash(tag) == m_Tag; }
    }

    /// <summary>
    /// Keeps parameters (floats, ints, bools, triggers by name hash) and, per layer, the state last played
    /// (Play/CrossFade; else the controller's first clip), whose time runs with engine time times speed.
    /// </summary>
    public class Animator : Behaviour
    {
        private class LayerState
        {
            public int hash;          // short name hash; 0 = default state
            public string name;
            public double startedAt;  // engine time at which normalized time was startNorm
            public float startNorm;
            public float manual;      // seconds added through Update(dt)
        }

        [SerializeField] private RuntimeAnimatorController m_Controller;
        [SerializeField] private float m_Speed = 1f;
        [SerializeField] private bool m_ApplyRootMotion;
        [SerializeField] private bool m_KeepAnimatorStateOnDisable;

        [NonSerialized] private Dictionary<int, float> m_Floats;
        [NonSerialized] private Dictionary<int, int> m_Ints;
        [NonSerialized] private Dictionary<int, bool> m_Bools;
        [NonSerialized] private HashSet<int> m_Triggers;
        [NonSerialized] private Dictionary<int, LayerState> m_Layers;
        [NonSerialized] private List<string> m_TriggerLog;

        // Engine callback: disabling resets the state and parameters unless keepAnimatorStateOnDisable.
        private void OnDisable() { if (!m_KeepAnimatorStateOnDisable) Rebind(); }

        private Dictionary<int, float> Floats { get { return m_Floats ?? (m_Floats = new Dictionary<int, float>()); } }
        private Dictionary<int, int> Ints { get { return m_Ints ?? (m_Ints = new Dictionary<int, int>()); } }
        private Dictionary<int, bool> Bools { get { return m_Bools ?? (m_Bools = new Dictionary<int, bool>()); } }
        private HashSet<int> Triggers { get { return m_Triggers ?? (m_Triggers = new HashSet<int>()); } }
        private Dictionary<int, LayerState> Layers { get { return m_Layers ?? (m_Layers = new Dictionary<int, LayerState>()); } }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; m_Layers = null; }
        }

        public float speed { get { return m_Speed; } set { m_Speed = value; } }
        public bool applyRootMotion { get { return m_ApplyRootMotion; } set { m_ApplyRootMotion = value; } }
        public bool keepAnimatorStateOnDisable { get { return m_KeepAnimatorStateOnDisable; } set { m_KeepAnimatorStateOnDisable = value; } }
        public bool isInitialized { get { return m_Controller != null; } }
        public bool hasBoundPlayables { get { return m_Controller != null; } }
        public int layerCount { get { return 1; } }

        /// <summary>Names of the triggers set by name, oldest first (stand-in record, last 64).</summary>
        public IList<string> triggerLog { get { return (m_TriggerLog ?? (m_TriggerLog = new List<string>())).AsReadOnly(); } }

        /// <summary>CRC-32 of the UTF-8 name, as an int.</summary>
        public static int StringToHash(string name)
        {
            if (name == null) name = string.Empty;
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        // Parameters ------------------------------------------------------------------------------

        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
            if (m_TriggerLog == null) m_TriggerLog = new List<string>();
            m_TriggerLog.Add(name);
            if (m_TriggerLog.Count > 64) m_TriggerLog.RemoveAt(0);
        }

        public void SetTrigger(int id) { Triggers.Add(id); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { Triggers.Remove(id); }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { Bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }

        /// <summary>A bool parameter's value; for a trigger, whether it is set.</summary>
        public bool GetBool(int id)
        {
            bool v;
            if (Bools.TryGetValue(id, out v)) return v;
            return Triggers.Contains(id);
        }

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { Floats[id] = value; }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(StringToHash(name), value, dampTime, deltaTime); }

        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float cur = GetFloat(id);
            float k = dampTime <= 0f ? 1f : Math.Min(1f, deltaTime / dampTime);
            Floats[id] = cur + (value - cur) * k;
        }

        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { float v; return Floats.TryGetValue(id, out v) ? v : 0f; }

        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { Ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { int v; return Ints.TryGetValue(id, out v) ? v : 0; }

        // States ----------------------------------------------------------------------------------

        private AnimationClip ClipFor(LayerState s)
        {
            if (m_Controller == null) return null;
            var clips = m_Controller.animationClips;
            if (clips.Length == 0) return null;
            if (s == null || s.hash == 0) return clips[0];
            foreach (var c in clips)
                if (c != null && StringToHash(c.name) == s.hash) return c;
            return null;
        }

        private LayerState State(int layer)
        {
            if (layer < 0) layer = 0;
            LayerState s;
            if (!Layers.TryGetValue(layer, out s))
            {
                MiscClock.Ensure();
                s = new LayerState { hash = 0, startedAt = MiscClock.Now };
                Layers[layer] = s;
            }
            return s;
        }

        private int ShortHash(LayerState s)
        {
            if (s.hash != 0) return s.hash;
            var clip = ClipFor(s);
            return clip != null ? StringToHash(clip.name) : 0;
        }

        private void Enter(int hash, string name, int layer, float normalizedTime)
        {
            var s = State(layer);
            bool restart = !float.IsNegativeInfinity(normalizedTime) || s.hash != hash;
            s.hash = hash;
            if (name != null) s.name = name;
            if (restart)
            {
                s.startedAt = MiscClock.Now;
                s.startNorm = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
                s.manual = 0f;
            }
        }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { Enter(StringToHash(ShortName(stateName)), ShortName(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer, float normalizedTime) { Enter(stateNameHash, null, layer, normalizedTime); }

        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity)
        {
            float len = 0f;
            var clip = FindClip(StringToHash(ShortName(stateName)));
            if (clip != null) len = clip.length;
            Play(stateName, layer, float.IsNegativeInfinity(fixedTime) ? fixedTime : (len > 0f ? fixedTime / len : 0f));
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration) { CrossFade(stateName, normalizedTransitionDuration, -1, float.NegativeInfinity); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { CrossFade(stateName, normalizedTransitionDuration, layer, float.NegativeInfinity); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { Play(stateName, layer, normalizedTimeOffset); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { Play(stateHashName, layer, normalizedTimeOffset); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) { PlayInFixedTime(stateName, layer, fixedTimeOffset); }

        private static string ShortName(string stateName)
        {
            if (stateName == null) return string.Empty;
            int dot = stateName.LastIndexOf('.');
            return dot >= 0 ? stateName.Substring(dot + 1) : stateName;
        }

        private AnimationClip FindClip(int hash)
        {
            if (m_Controller == null) return null;
            foreach (var c in m_Controller.animationClips)
                if (c != null && StringToHash(c.name) == hash) return c;
            return null;
        }

        /// <summary>True for a state named after one of the controller's clips or one already played.</summary>
        public bool HasState(int layerIndex, int stateID)
        {
            if (FindClip(stateID) != null) return true;
            foreach (var s in Layers.Values)
                if (s.hash == stateID) return true;
            return false;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var s = State(layerIndex);
            var clip = ClipFor(s);
            float len = clip != null && clip.length > 0f ? clip.length : 1f;
            float elapsed = (float)(MiscClock.Now - s.startedAt) * m_Speed + s.manual;
            float norm = s.startNorm + elapsed / len;
            int shortHash = ShortHash(s);
            string name = s.name ?? (clip != null ? clip.name : null);
            int full = name != null ? StringToHash("Base Layer." + name) : shortHash;
            bool loop = clip != null && clip.isLooping;
            return new AnimatorStateInfo(full, shortHash, norm, len, m_Speed, loop);
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }

        public bool IsInTransition(int layerIndex) { return false; }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var clip = ClipFor(State(layerIndex));
            return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo(clip, 1f) };
        }

        public int GetCurrentAnimatorClipInfoCount(int layerIndex) { return GetCurrentAnimatorClipInfo(layerIndex).Length; }

        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }

        /// <summary>Back to the default state with every parameter cleared.</summary>
        public void Rebind()
        {
            m_Floats = null; m_Ints = null; m_Bools = null; m_Triggers = null; m_Layers = null;
        }

        /// <summary>Advances the current states by deltaTime times speed.</summary>
        public void Update(float deltaTime)
        {
            foreach (var s in Layers.Values) s.manual += deltaTime * m_Speed;
        }

        public void StopPlayback() { }
        public void WriteDefaultValues() { }
    }
}
