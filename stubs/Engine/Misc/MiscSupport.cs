// Stand-in support (not engine API) for the Unity engine subsystems in stubs/Engine/Misc: an engine-time
// clock fed by the frame loop and small vector/rotation helpers the stand-ins share.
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
            QualitySettings.ResetState();
            Screen.ResetState();
            Cursor.ResetState();
            AudioListener.ResetState();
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

        /// <summary>Frames run since the clock was first used.</summary>
        public static int Frame { get { return _frame; } }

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
        public static Vector3 Rotate(Quaternion q, Vector3 v)
        {
            float x = q.x * 2f, y = q.y * 2f, z = q.z * 2f;
            float xx = q.x * x, yy = q.y * y, zz = q.z * z;
            float xy = q.x * y, xz = q.x * z, yz = q.y * z;
            float wx = q.w * x, wy = q.w * y, wz = q.w * z;
            return new Vector3(
                (1f - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
                (xy + wz) * v.x + (1f - (xx + zz)) * v.y + (yz - wx) * v.z,
                (xz - wy) * v.x + (yz + wx) * v.y + (1f - (xx + yy)) * v.z);
        }

        public static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n <= 0f) return new Quaternion(0f, 0f, 0f, 1f);
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        public static Vector3 Add(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 Sub(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 Mul(Vector3 a, float s) { return new Vector3(a.x * s, a.y * s, a.z * s); }
        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        public static float Length(Vector3 a) { return (float)Math.Sqrt(Dot(a, a)); }

        public static Vector3 Normalize(Vector3 a)
        {
            float l = Length(a);
            return l > 1e-6f ? Mul(a, 1f / l) : new Vector3(0f, 0f, 0f);
        }

        /// <summary>World scale: the product of the local scales up the hierarchy (ignores skew).</summary>
        public static Vector3 LossyScale(Transform t)
        {
            var s = new Vector3(1f, 1f, 1f);
            while (t != null)
            {
                s = Scale(s, t.localScale);
                t = t.parent;
            }
            return s;
        }

        /// <summary>Local point to world point using position, rotation and lossy scale.</summary>
        public static Vector3 ToWorld(Transform t, Vector3 local)
        {
            return Add(t.position, Rotate(t.rotation, Scale(LossyScale(t), local)));
        }

        /// <summary>World-space axis-aligned box around a local box (center, size) of a transform: the 8 corners' AABB.</summary>
        public static void WorldBox(Transform t, Vector3 center, Vector3 size, out Vector3 min, out Vector3 max)
        {
            var pos = t.position;
            var rot = t.rotation;
            var sc = LossyScale(t);
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            for (int i = 0; i < 8; i++)
            {
                var c = new Vector3(
                    center.x + size.x * ((i & 1) == 0 ? -0.5f : 0.5f),
                    center.y + size.y * ((i & 2) == 0 ? -0.5f : 0.5f),
                    center.z + size.z * ((i & 4) == 0 ? -0.5f : 0.5f));
                var w = Add(pos, Rotate(rot, Scale(sc, c)));
                min = new Vector3(Math.Min(min.x, w.x), Math.Min(min.y, w.y), Math.Min(min.z, w.z));
                max = new Vector3(Math.Max(max.x, w.x), Math.Max(max.y, w.y), Math.Max(max.z, w.z));
            }
        }

        public static Bounds MakeBounds(Vector3 min, Vector3 max)
        {
            return new Bounds(Mul(Add(min, max), 0.5f), Sub(max, min));
        }

        public static float Clamp01(float v) { return v < 0f ? 0f : (v > 1f ? 1f : v); }
    }
}
