// Stand-in for the Unity engine's UnityEngine.Time: values advanced by EngineLoop.Step (fixed 1/60 s per frame
// unless EngineLoop.RealTime is set).
namespace UnityEngine
{
    /// <summary>
    /// Keeps the clock as static properties; Reset puts every value, fixedDeltaTime and timeScale
    /// included, back to its start.
    /// </summary>
    public static class Time
    {
        static float s_TimeScale = 1f;

        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedUnscaledTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; internal set; }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        internal static void Reset()
        {
            time = 0f; deltaTime = 0f; unscaledTime = 0f; unscaledDeltaTime = 0f;
            fixedTime = 0f; fixedUnscaledTime = 0f; fixedDeltaTime = 0.02f; frameCount = 0;
            s_TimeScale = 1f;
        }
    }
}
