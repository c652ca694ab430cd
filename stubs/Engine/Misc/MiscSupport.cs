// Stand-in support (not engine API) for the Unity engine subsystems in stubs/Engine/Misc: resets their static
// settings, an engine-time clock fed by the frame loop, the engine messages (OnTriggerEnter...) sent to scripts,
// and the world-space box of a collider or renderer.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Puts the static settings of the Misc stand-ins back to their defaults on EngineLoop.Reset.</summary>
    internal static class MiscReset
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            EngineLoop.OnReset += ResetAll;
        }

        private static void ResetAll()
        {
            RenderSettings.ResetState();
            Screen.ResetState();
            Cursor.ResetState();
            Audio.AudioMixer.ResetState();
            Physics.ResetState();
        }
    }

    /// <summary>Engine time in seconds, advanced by Time.deltaTime on every EngineLoop frame.</summary>
    internal static class MiscClock
    {
        private static double _now;
        private static int _frame;

        static MiscClock()
        {
            EngineLoop.OnFrame += Tick;
        }

        private static void Tick()
        {
            _now += Time.deltaTime;
            _frame++;
        }

        /// <summary>Seconds of engine time since the clock was first used.</summary>
        public static double Now { get { return _now; } }

        /// <summary>Touch the clock so it starts counting.</summary>
        public static void Ensure() { }
    }

    /// <summary>Engine messages (OnTriggerEnter, OnTriggerExit...) sent to a GameObject's scripts.</summary>
    internal static class MiscMessages
    {
        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_Cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        private static MethodInfo Find(Type type, string name, Type argType)
        {
            var key = new KeyValuePair<Type, string>(type, name + "|" + (argType != null ? argType.FullName : ""));
            lock (s_Cache)
            {
                MethodInfo m;
                if (s_Cache.TryGetValue(key, out m)) return m;
                m = null;
                for (var t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (var c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (c.Name != name) continue;
                        var ps = c.GetParameters();
                        if (ps.Length == 0 || (ps.Length == 1 && argType != null && ps[0].ParameterType.IsAssignableFrom(argType))) { m = c; break; }
                    }
                }
                s_Cache[key] = m;
                return m;
            }
        }

        /// <summary>Calls the method of that name (any access level, no parameter or one taking arg) on each script of go.</summary>
        public static void Send(GameObject go, string name, object arg)
        {
            if (go == null) return;
            foreach (var mb in go.GetComponents<MonoBehaviour>())
            {
                if (mb == null) continue;
                var m = Find(mb.GetType(), name, arg != null ? arg.GetType() : null);
                if (m == null) continue;
                try { m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }
    }

    internal static class MiscMath
    {
        /// <summary>World-space axis-aligned box around a local box (center, size) of a transform: the 8 corners' AABB
        /// through its position, rotation and lossy scale (skew ignored).</summary>
        public static void WorldBox(Transform t, Vector3 center, Vector3 size, out Vector3 min, out Vector3 max)
        {
            var pos = t.position;
            var rot = t.rotation;
            var sc = t.lossyScale;
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            for (int i = 0; i < 8; i++)
            {
                var c = new Vector3(
                    center.x + size.x * ((i & 1) == 0 ? -0.5f : 0.5f),
                    center.y + size.y * ((i & 2) == 0 ? -0.5f : 0.5f),
                    center.z + size.z * ((i & 4) == 0 ? -0.5f : 0.5f));
                var w = pos + rot * Vector3.Scale(sc, c);
                min = Vector3.Min(min, w);
                max = Vector3.Max(max, w);
            }
        }

        public static Bounds MakeBounds(Vector3 min, Vector3 max)
        {
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }
}
