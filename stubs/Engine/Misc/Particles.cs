// Stand-in for the Unity engine's UnityEngine.ParticleSystem (with its MainModule, EmissionModule,
// ColorOverLifetimeModule, MinMaxCurve, MinMaxGradient) and its enums, no rendering: a system keeps its settings,
// runs its clock on the frame loop (duration, looping, emission rate, particle lifetimes as counts), plays on
// activation when playOnAwake, and on stopping performs its stopAction (Callback sends OnParticleSystemStopped).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }

    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }

    public class ParticleSystem : Component
    {
        // ---- value types -------------------------------------------------------------------------

        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] private ParticleSystemCurveMode m_Mode;
            [SerializeField] private float m_CurveMultiplier;
            [SerializeField] private AnimationCurve m_CurveMin;
            [SerializeField] private AnimationCurve m_CurveMax;
            [SerializeField] private float m_ConstantMin;
            [SerializeField] private float m_ConstantMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant; m_CurveMultiplier = 0f; m_CurveMin = null; m_CurveMax = null;
                m_ConstantMin = 0f; m_ConstantMax = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                m_Mode = ParticleSystemCurveMode.TwoConstants; m_CurveMultiplier = 0f; m_CurveMin = null; m_CurveMax = null;
                m_ConstantMin = min; m_ConstantMax = max;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                m_Mode = ParticleSystemCurveMode.Curve; m_CurveMultiplier = multiplier; m_CurveMin = null; m_CurveMax = curve;
                m_ConstantMin = 0f; m_ConstantMax = 0f;
            }

            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max)
            {
                m_Mode = ParticleSystemCurveMode.TwoCurves; m_CurveMultiplier = multiplier; m_CurveMin = min; m_CurveMax = max;
                m_ConstantMin = 0f; m_ConstantMax = 0f;
            }

            public ParticleSystemCurveMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float constantMin { get { return m_ConstantMin; } set { m_ConstantMin = value; } }
            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float curveMultiplier { get { return m_CurveMultiplier; } set { m_CurveMultiplier = value; } }
            public AnimationCurve curve { get { return m_CurveMax; } set { m_CurveMax = value; } }
            public AnimationCurve curveMin { get { return m_CurveMin; } set { m_CurveMin = value; } }
            public AnimationCurve curveMax { get { return m_CurveMax; } set { m_CurveMax = value; } }

            public float Evaluate(float time) { return Evaluate(time, 1f); }

            /// <summary>Value at normalized time; lerpFactor picks between min and max in the two-value modes.</summary>
            public float Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemCurveMode.Constant: return m_ConstantMax;
                    case ParticleSystemCurveMode.TwoConstants: return m_ConstantMin + (m_ConstantMax - m_ConstantMin) * lerpFactor;
                    case ParticleSystemCurveMode.Curve: return (m_CurveMax != null ? m_CurveMax.Evaluate(time) : 0f) * m_CurveMultiplier;
                    default:
                        float a = m_CurveMin != null ? m_CurveMin.Evaluate(time) : 0f;
                        float b = m_CurveMax != null ? m_CurveMax.Evaluate(time) : 0f;
                        return (a + (b - a) * lerpFactor) * m_CurveMultiplier;
                }
            }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] private ParticleSystemGradientMode m_Mode;
            [SerializeField] private Gradient m_GradientMin;
            [SerializeField] private Gradient m_GradientMax;
            [SerializeField] private Color m_ColorMin;
            [SerializeField] private Color m_ColorMax;

            public MinMaxGradient(Color color)
            {
                m_Mode = ParticleSystemGradientMode.Color; m_GradientMin = null; m_GradientMax = null;
                m_ColorMin = new Color(0f, 0f, 0f, 0f); m_ColorMax = color;
            }

            public MinMaxGradient(Gradient gradient)
            {
                m_Mode = ParticleSystemGradientMode.Gradient; m_GradientMin = null; m_GradientMax = gradient;
                m_ColorMin = new Color(0f, 0f, 0f, 0f); m_ColorMax = new Color(0f, 0f, 0f, 0f);
            }

            public MinMaxGradient(Color min, Color max)
            {
                m_Mode = ParticleSystemGradientMode.TwoColors; m_GradientMin = null; m_GradientMax = null;
                m_ColorMin = min; m_ColorMax = max;
            }

            public MinMaxGradient(Gradient min, Gradient max)
            {
                m_Mode = ParticleSystemGradientMode.TwoGradients; m_GradientMin = min; m_GradientMax = max;
                m_ColorMin = new Color(0f, 0f, 0f, 0f); m_ColorMax = new Color(0f, 0f, 0f, 0f);
            }

            public ParticleSystemGradientMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public Color color { get { return m_ColorMax; } set { m_ColorMax = value; } }
            public Color colorMin { get { return m_ColorMin; } set { m_ColorMin = value; } }
            public Color colorMax { get { return m_ColorMax; } set { m_ColorMax = value; } }
            public Gradient gradient { get { return m_GradientMax; } set { m_GradientMax = value; } }
            public Gradient gradientMin { get { return m_GradientMin; } set { m_GradientMin = value; } }
            public Gradient gradientMax { get { return m_GradientMax; } set { m_GradientMax = value; } }

            public Color Evaluate(float time) { return Evaluate(time, 1f); }

            public Color Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemGradientMode.Color: return m_ColorMax;
                    case ParticleSystemGradientMode.TwoColors: return Lerp(m_ColorMin, m_ColorMax, lerpFactor);
                    case ParticleSystemGradientMode.TwoGradients:
                        return Lerp(m_GradientMin != null ? m_GradientMin.Evaluate(time) : White,
                                    m_GradientMax != null ? m_GradientMax.Evaluate(time) : White, lerpFactor);
                    case ParticleSystemGradientMode.RandomColor: return m_GradientMax != null ? m_GradientMax.Evaluate(lerpFactor) : White;
                    default: return m_GradientMax != null ? m_GradientMax.Evaluate(time) : White;
                }
            }

            private static Color White { get { return new Color(1f, 1f, 1f, 1f); } }

            private static Color Lerp(Color a, Color b, float t)
            {
                return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
            }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
        }

        // ---- modules: views that read and write the system's settings ------------------------------

        public struct MainModule
        {
            private readonly ParticleSystem m_PS;
            internal MainModule(ParticleSystem ps) { m_PS = ps; }

            public float duration { get { return m_PS.m_Duration; } set { m_PS.m_Duration = Math.Max(0.05f, value); } }
            public bool loop { get { return m_PS.m_Loop; } set { m_PS.m_Loop = value; } }
            public bool prewarm { get { return m_PS.m_Prewarm; } set { m_PS.m_Prewarm = value; } }
            public MinMaxCurve startDelay { get { return m_PS.m_StartDelay; } set { m_PS.m_StartDelay = value; } }
            public float startDelayMultiplier { get { return m_PS.m_StartDelay.constant; } set { m_PS.m_StartDelay.constant = value; } }
            public MinMaxCurve startLifetime { get { return m_PS.m_StartLifetime; } set { m_PS.m_StartLifetime = value; } }
            public float startLifetimeMultiplier { get { return m_PS.m_StartLifetime.constant; } set { m_PS.m_StartLifetime.constant = value; } }
            public MinMaxCurve startSpeed { get { return m_PS.m_StartSpeed; } set { m_PS.m_StartSpeed = value; } }
            public float startSpeedMultiplier { get { return m_PS.m_StartSpeed.constant; } set { m_PS.m_StartSpeed.constant = value; } }
            public MinMaxCurve startSize { get { return m_PS.m_StartSize; } set { m_PS.m_StartSize = value; } }
            public float startSizeMultiplier { get { return m_PS.m_StartSize.constant; } set { m_PS.m_StartSize.constant = value; } }
            public MinMaxCurve startRotation { get { return m_PS.m_StartRotation; } set { m_PS.m_StartRotation = value; } }
            public MinMaxGradient startColor { get { return m_PS.m_StartColor; } set { m_PS.m_StartColor = value; } }
            public MinMaxCurve gravityModifier { get { return m_PS.m_GravityModifier; } set { m_PS.m_GravityModifier = value; } }
            public float gravityModifierMultiplier { get { return m_PS.m_GravityModifier.constant; } set { m_PS.m_GravityModifier.constant = value; } }
            public float simulationSpeed { get { return m_PS.m_SimulationSpeed; } set { m_PS.m_SimulationSpeed = Math.Max(0f, value); } }
            public ParticleSystemSimulationSpace simulationSpace { get { return m_PS.m_SimulationSpace; } set { m_PS.m_SimulationSpace = value; } }
            public ParticleSystemScalingMode scalingMode { get { return m_PS.m_ScalingMode; } set { m_PS.m_ScalingMode = value; } }
            public bool useUnscaledTime { get { return m_PS.m_UseUnscaledTime; } set { m_PS.m_UseUnscaledTime = value; } }
            public bool playOnAwake { get { return m_PS.m_PlayOnAwake; } set { m_PS.m_PlayOnAwake = value; } }
            public int maxParticles { get { return m_PS.m_MaxParticles; } set { m_PS.m_MaxParticles = Math.Max(0, value); } }
            public ParticleSystemStopAction stopAction { get { return m_PS.m_StopAction; } set { m_PS.m_StopAction = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_PS;
            internal EmissionModule(ParticleSystem ps) { m_PS = ps; }

            public bool enabled { get { return m_PS.m_EmissionEnabled; } set { m_PS.m_EmissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return m_PS.m_RateOverTime; } set { m_PS.m_RateOverTime = value; } }
            public float rateOverTimeMultiplier { get { return m_PS.m_RateOverTime.constant; } set { m_PS.m_RateOverTime.constant = value; } }
            public MinMaxCurve rateOverDistance { get { return m_PS.m_RateOverDistance; } set { m_PS.m_RateOverDistance = value; } }
            public float rateOverDistanceMultiplier { get { return m_PS.m_RateOverDistance.constant; } set { m_PS.m_RateOverDistance.constant = value; } }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem m_PS;
            internal ColorOverLifetimeModule(ParticleSystem ps) { m_PS = ps; }

            public bool enabled { get { return m_PS.m_ColorOverLifetimeEnabled; } set { m_PS.m_ColorOverLifetimeEnabled = value; } }
            public MinMaxGradient color { get { return m_PS.m_ColorOverLifetime; } set { m_PS.m_ColorOverLifetime = value; } }
        }

        // ---- settings (serialized, so Instantiate copies them) -------------------------------------

        [SerializeField] internal float m_Duration = 5f;
        [SerializeField] internal bool m_Loop = true;
        [SerializeField] internal bool m_Prewarm;
        [SerializeField] internal MinMaxCurve m_StartDelay = new MinMaxCurve(0f);
        [SerializeField] internal MinMaxCurve m_StartLifetime = new MinMaxCurve(5f);
        [SerializeField] internal MinMaxCurve m_StartSpeed = new MinMaxCurve(5f);
        [SerializeField] internal MinMaxCurve m_StartSize = new MinMaxCurve(1f);
        [SerializeField] internal MinMaxCurve m_StartRotation = new MinMaxCurve(0f);
        [SerializeField] internal MinMaxGradient m_StartColor = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));
        [SerializeField] internal MinMaxCurve m_GravityModifier = new MinMaxCurve(0f);
        [SerializeField] internal float m_SimulationSpeed = 1f;
        [SerializeField] internal ParticleSystemSimulationSpace m_SimulationSpace = ParticleSystemSimulationSpace.Local;
        [SerializeField] internal ParticleSystemScalingMode m_ScalingMode = ParticleSystemScalingMode.Local;
        [SerializeField] internal bool m_UseUnscaledTime;
        [SerializeField] internal bool m_PlayOnAwake = true;
        [SerializeField] internal int m_MaxParticles = 1000;
        [SerializeField] internal ParticleSystemStopAction m_StopAction = ParticleSystemStopAction.None;
        [SerializeField] internal bool m_EmissionEnabled = true;
        [SerializeField] internal MinMaxCurve m_RateOverTime = new MinMaxCurve(10f);
        [SerializeField] internal MinMaxCurve m_RateOverDistance = new MinMaxCurve(0f);
        [SerializeField] internal bool m_ColorOverLifetimeEnabled;
        [SerializeField] internal MinMaxGradient m_ColorOverLifetime = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));
        [SerializeField] private bool m_UseAutoRandomSeed = true;
        [SerializeField] private uint m_RandomSeed;

        // ---- run state ---------------------------------------------------------------------------

        [NonSerialized] private bool m_Playing;       // started and not fully stopped
        [NonSerialized] private bool m_Paused;
        [NonSerialized] private bool m_Emitting;
        [NonSerialized] private float m_Time;         // seconds since Play (simulation time, before the delay is removed)
        [NonSerialized] private float m_Delay;
        [NonSerialized] private float m_EmitCarry;
        [NonSerialized] private readonly List<float> m_Deaths = new List<float>(); // death time of each live particle
        [NonSerialized] private bool m_SeenActive;
        [NonSerialized] private int m_ObservedId;   // instance id of the system that owns the run state

        // False for a fresh system and for a clone made by Instantiate (which copies the fields but has another id).
        private bool m_Observed { get { return m_ObservedId != 0 && m_ObservedId == GetInstanceID(); } }

        private void TakeOwnership(bool seenActive)
        {
            m_ObservedId = GetInstanceID();
            m_Playing = false; m_Paused = false; m_Emitting = false; m_Time = 0f; m_EmitCarry = 0f; m_Deaths.Clear();
            m_SeenActive = seenActive;
        }

        private static readonly List<ParticleSystem> s_All = new List<ParticleSystem>();
        private static bool s_Hooked;

        public ParticleSystem()
        {
            lock (s_All)
            {
                s_All.Add(this);
                if (!s_Hooked) { s_Hooked = true; EngineLoop.OnFrame += TickAll; }
            }
            MiscClock.Ensure();
        }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }

        public bool isPlaying { get { return m_Playing && !m_Paused; } }
        public bool isEmitting { get { return m_Playing && !m_Paused && m_Emitting; } }
        public bool isStopped { get { return !m_Playing && !m_Paused; } }
        public bool isPaused { get { return m_Paused; } }
        public int particleCount { get { return m_Deaths.Count; } }
        public bool useAutoRandomSeed { get { return m_UseAutoRandomSeed; } set { m_UseAutoRandomSeed = value; } }
        public uint randomSeed { get { return m_RandomSeed; } set { m_RandomSeed = value; } }

        /// <summary>Play position within the current loop, in seconds.</summary>
        public float time
        {
            get
            {
                float t = Math.Max(0f, m_Time - m_Delay);
                if (m_Loop && m_Duration > 0f) t %= m_Duration;
                else t = Math.Min(t, m_Duration);
                return t;
            }
            set { m_Time = m_Delay + Math.Max(0f, value); }
        }

        /// <summary>Seconds simulated since Play, over every loop.</summary>
        public float totalTime { get { return Math.Max(0f, m_Time - m_Delay); } }

        private IEnumerable<ParticleSystem> Targets(bool withChildren)
        {
            if (!withChildren || gameObject == null) return new[] { this };
            return gameObject.GetComponentsInChildren<ParticleSystem>(true);
        }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (var ps in Targets(withChildren)) ps.PlaySelf();
        }

        private void PlaySelf()
        {
            Observe();
            if (m_Paused) { m_Paused = false; return; }
            if (m_Playing && m_Emitting) return;
            if (!m_Playing) { m_Time = 0f; m_EmitCarry = 0f; m_Delay = Math.Max(0f, m_StartDelay.Evaluate(0f, (float)Rand())); }
            m_Playing = true;
            m_Emitting = true;
            if (m_Prewarm && m_Loop) Advance(m_Duration, false);
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }

        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Targets(withChildren)) ps.StopSelf(stopBehavior);
        }

        private void StopSelf(ParticleSystemStopBehavior stopBehavior)
        {
            Observe();
            bool wasRunning = m_Playing || m_Paused;
            m_Emitting = false;
            m_Paused = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) m_Deaths.Clear();
            if (wasRunning && m_Deaths.Count == 0) Finish();
        }

        public void Pause() { Pause(true); }

        public void Pause(bool withChildren)
        {
            foreach (var ps in Targets(withChildren)) { ps.Observe(); if (ps.m_Playing) ps.m_Paused = true; }
        }

        public void Clear() { Clear(true); }

        public void Clear(bool withChildren)
        {
            foreach (var ps in Targets(withChildren)) ps.m_Deaths.Clear();
        }

        public bool IsAlive() { return IsAlive(true); }

        public bool IsAlive(bool withChildren)
        {
            foreach (var ps in Targets(withChildren))
                if ((ps.m_Playing && ps.m_Emitting) || ps.m_Deaths.Count > 0) return true;
            return false;
        }

        public void Emit(int count)
        {
            Observe();
            for (int i = 0; i < count && m_Deaths.Count < m_MaxParticles; i++) m_Deaths.Add(m_Time + Lifetime());
        }

        public void Simulate(float t) { Simulate(t, true, true, true); }
        public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true, true); }
        public void Simulate(float t, bool withChildren, bool restart) { Simulate(t, withChildren, restart, true); }

        /// <summary>Runs the system for t seconds (from the start when restart) and leaves it paused.</summary>
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            foreach (var ps in Targets(withChildren))
            {
                ps.Observe();
                if (restart || !ps.m_Playing)
                {
                    ps.m_Deaths.Clear();
                    ps.m_Playing = false;
                    ps.m_Paused = false;
                    ps.PlaySelf();
                }
                ps.Advance(t, false);
                if (ps.m_Playing) ps.m_Paused = true;
            }
        }

        // ---- simulation ----------------------------------------------------------------------------

        private static readonly System.Random s_Random = new System.Random();

        private static double Rand() { lock (s_Random) return s_Random.NextDouble(); }

        private float Lifetime() { return Math.Max(0.0001f, m_StartLifetime.Evaluate(0f, (float)Rand())); }

        private void Observe()
        {
            if (!m_Observed && gameObject != null) TakeOwnership(gameObject.activeInHierarchy);
        }

        private void Advance(float dt, bool allowFinish)
        {
            if (dt <= 0f) return;
            float before = m_Time;
            m_Time += dt;
            m_Deaths.RemoveAll(d => d <= m_Time);
            if (m_Emitting)
            {
                float start = Math.Max(before, m_Delay);
                float end = m_Time;
                float stopAt = m_Loop ? float.MaxValue : m_Delay + m_Duration;
                if (end > stopAt) end = stopAt;
                if (end > start && m_EmissionEnabled)
                {
                    float span = m_Duration > 0f ? m_Duration : 1f;
                    float norm = ((start - m_Delay) % span) / span;
                    m_EmitCarry += Math.Max(0f, m_RateOverTime.Evaluate(norm, (float)Rand())) * (end - start);
                    int n = (int)m_EmitCarry;
                    m_EmitCarry -= n;
                    for (int i = 0; i < n && m_Deaths.Count < m_MaxParticles; i++) m_Deaths.Add(end + Lifetime());
                }
                if (m_Time >= stopAt) m_Emitting = false;
            }
            if (allowFinish && !m_Emitting && m_Deaths.Count == 0) Finish();
        }

        private void Finish()
        {
            m_Playing = false;
            m_Paused = false;
            m_Emitting = false;
            var go = gameObject;
            if (go == null) return;
            switch (m_StopAction)
            {
                case ParticleSystemStopAction.Callback:
                    MiscMessages.Send(go, "OnParticleSystemStopped", null);
                    break;
                case ParticleSystemStopAction.Disable:
                    go.SetActive(false);
                    break;
                case ParticleSystemStopAction.Destroy:
                    Destroy(go);
                    break;
            }
        }

        private void Tick(float dt)
        {
            var go = gameObject;
            if (go == null) return;
            bool active = go.activeInHierarchy;
            if (!m_Observed) TakeOwnership(false);
            if (active != m_SeenActive)
            {
                m_SeenActive = active;
                if (active)
                {
                    if (m_PlayOnAwake) { m_Playing = false; m_Paused = false; m_Deaths.Clear(); PlaySelf(); }
                }
                else
                {
                    // Deactivation stops and clears the system without a stop action.
                    m_Playing = false; m_Paused = false; m_Emitting = false; m_Deaths.Clear();
                }
            }
            if (!active || !m_Playing || m_Paused) return;
            Advance(dt * m_SimulationSpeed, true);
        }

        private static void TickAll()
        {
            ParticleSystem[] all;
            lock (s_All)
            {
                s_All.RemoveAll(p => !IsAliveObject(p));
                all = s_All.ToArray();
            }
            float dt = Time.deltaTime;
            foreach (var ps in all)
            {
                try { ps.Tick(dt); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        private static bool IsAliveObject(Object o) { return o != null; }
    }
}
