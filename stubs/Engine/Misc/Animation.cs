// Stand-in for the Unity engine's animation API (UnityEngine.Animator, AnimatorClipInfo, RuntimeAnimatorController,
// AnimationClip, AnimationCurve, Keyframe, WrapMode), no skeleton or state machine: the Animator keeps the
// parameters and the state it is told to play and reports that state's clip; curves really evaluate between their keys.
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
        /// <summary>
        /// There are no preWrapMode or postWrapMode properties in this stub, unlike Unity, so a
        /// curve not loaded from serialized data always clamps at both ends.
        /// </summary>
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

    /// <summary>An animation asset: a name.</summary>
    public class AnimationClip : Object
    {
        /// <summary>
        /// This stub's clip has only a name; Unity's AnimationClip also carries a length, a frame
        /// rate and events.
        /// </summary>
        public AnimationClip() { }
    }

    /// <summary>An animator controller asset: its clips (the first is the default state).</summary>
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] private AnimationClip[] m_AnimationClips = new AnimationClip[0];

        public RuntimeAnimatorController() { }

        public AnimationClip[] animationClips
        {
            get { return m_AnimationClips ?? new AnimationClip[0]; }
            // This is settable here, unlike Unity, where animationClips is read-only and filled
            // from the controller's states.
            set { m_AnimationClips = value; }
        }
    }

    public struct AnimatorClipInfo
    {
        private AnimationClip m_Clip;

        internal AnimatorClipInfo(AnimationClip clip) { m_Clip = clip; }

        public AnimationClip clip { get { return m_Clip; } }
    }

    /// <summary>
    /// Keeps parameters (bools, triggers by name hash) and, per layer, the state last played (Play; else the
    /// controller's first clip).
    /// </summary>
    public class Animator : Behaviour
    {
        private class LayerState
        {
            public int hash;          // short name hash; 0 = default state
        }

        [SerializeField] private RuntimeAnimatorController m_Controller;
        [SerializeField] private float m_Speed = 1f;
        [SerializeField] private bool m_KeepAnimatorStateOnDisable;

        [NonSerialized] private Dictionary<int, bool> m_Bools;
        [NonSerialized] private HashSet<int> m_Triggers;
        [NonSerialized] private Dictionary<int, LayerState> m_Layers;
        [NonSerialized] private List<string> m_TriggerLog;

        // Engine callback: disabling resets the state and parameters unless keepAnimatorStateOnDisable.
        private void OnDisable() { if (!m_KeepAnimatorStateOnDisable) Rebind(); }

        private Dictionary<int, bool> Bools { get { return m_Bools ?? (m_Bools = new Dictionary<int, bool>()); } }
        private HashSet<int> Triggers { get { return m_Triggers ?? (m_Triggers = new HashSet<int>()); } }
        private Dictionary<int, LayerState> Layers { get { return m_Layers ?? (m_Layers = new Dictionary<int, LayerState>()); } }

        /// <summary>
        /// Speed is only stored: nothing plays over time in this stub, so unlike Unity it has no
        /// effect.
        /// </summary>
        public float speed { get { return m_Speed; } set { m_Speed = value; } }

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

        /// <summary>
        /// A trigger stays set until ResetTrigger or Rebind because no transition consumes it here,
        /// unlike Unity, where a transition that fires on a trigger resets it.
        /// </summary>
        public void SetTrigger(int id) { Triggers.Add(id); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { Triggers.Remove(id); }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { Bools[id] = value; }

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
                s = new LayerState();
                Layers[layer] = s;
            }
            return s;
        }

        /// <summary>
        /// normalizedTime is ignored here, unlike Unity, which starts the state at that point. The
        /// state's clip is found later by matching clip names against the part of the name after
        /// the last dot.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) { State(layer).hash = StringToHash(ShortName(stateName)); }

        private static string ShortName(string stateName)
        {
            if (stateName == null) return string.Empty;
            int dot = stateName.LastIndexOf('.');
            return dot >= 0 ? stateName.Substring(dot + 1) : stateName;
        }

        /// <summary>
        /// This returns at most one entry with no blend weight, unlike Unity, which can report
        /// several weighted clips during a transition.
        /// </summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var clip = ClipFor(State(layerIndex));
            return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo(clip) };
        }

        /// <summary>Back to the default state with every parameter cleared.</summary>
        public void Rebind()
        {
            m_Bools = null; m_Triggers = null; m_Layers = null;
        }
    }
}
