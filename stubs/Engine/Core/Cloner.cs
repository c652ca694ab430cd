// Stand-in for the Unity engine's object cloning behind Object.Instantiate: deep clone of a GameObject hierarchy
// and its components' serialized fields (public + [SerializeField]; lists/arrays and [Serializable] classes copied,
// references inside the clone remapped to the clones), then Awake/OnEnable on the clone if active.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class SerialFields
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

        internal static bool IsEngineType(Type t) { return t.Assembly == s_EngineAssembly; }

        // Plain classes the engine serializes by value: [Serializable] game classes; engine data classes
        // (UnityEngine.* / TMPro namespaces, or [Serializable] somewhere in their engine base chain).
        internal static bool IsSerializableClass(Type t)
        {
            if (!t.IsClass || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || IsFrameworkType(t)) return false;
            if (!IsEngineType(t)) return t.IsDefined(typeof(SerializableAttribute), false);
            var ns = t.Namespace ?? "";
            if (ns == "UnityEngine" || ns.StartsWith("UnityEngine.") || ns == "TMPro") return true;
            for (var b = t; b != null && IsEngineType(b); b = b.BaseType)
                if (b.IsDefined(typeof(SerializableAttribute), false)) return true;
            return false;
        }

        internal static bool IsFrameworkType(Type t)
        {
            var ns = t.Namespace ?? "";
            return ns == "System" || ns.StartsWith("System.") || ns.StartsWith("Microsoft.") || ns.StartsWith("Newtonsoft.");
        }

        // Core engine base classes whose state is copied explicitly, never by field walking.
        static bool IsCoreBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject) || t == typeof(ScriptableObject)
                || t == typeof(object) || t == typeof(ValueType);
        }

        internal static bool IsUnitySerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral) return false;
            if (f.IsDefined(typeof(NonSerializedAttribute), true)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true);
        }

        // Fields that Instantiate copies: Unity-serialized fields of game types; every (non-delegate) instance
        // field of engine stand-in types (their state stands in for the engine's native serialized data).
        internal static FieldInfo[] CopiedFields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var arr)) return arr;
                var list = new List<FieldInfo>();
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (var t = type; t != null && !IsCoreBase(t); t = t.BaseType)
                {
                    bool engine = IsEngineType(t);
                    foreach (var f in t.GetFields(flags))
                    {
                        if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        if (engine ? (f.IsLiteral || f.IsStatic) : !IsUnitySerialized(f)) continue;
                        list.Add(f);
                    }
                }
                arr = list.ToArray();
                s_Fields[type] = arr;
                return arr;
            }
        }

        internal static object NewInstance(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null) return ctor.Invoke(null);
            return RuntimeHelpers.GetUninitializedObject(t);
        }
    }

    internal static class Cloner
    {
        sealed class RefEq : IEqualityComparer<object>
        {
            public static readonly RefEq Instance = new RefEq();
            public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) return CloneAsset(original);

            var map = new Dictionary<object, object>(RefEq.Instance);
            GameObject root;
            Lifecycle.Suspend();
            try
            {
                var pairs = new List<KeyValuePair<Component, Component>>();
                root = CloneStructure(srcGo, map, pairs, true);
                foreach (var p in pairs) CopyFields(p.Key, p.Value, map);

                var srcT = srcGo.transform;
                var t = root.transform;
                if (!ReferenceEquals(parent, null)) t.SetParent(parent, false);
                if (position.HasValue)
                {
                    t.position = position.Value;
                    t.rotation = rotation ?? Quaternion.identity;
                }
                else if (ReferenceEquals(parent, null) || worldSpace)
                {
                    t.position = srcT.position;
                    t.rotation = srcT.rotation;
                    if (srcT.parent != null || !ReferenceEquals(parent, null))
                    {
                        var ws = srcT.lossyScale;
                        var ps = ReferenceEquals(parent, null) ? Vector3.one : parent.lossyScale;
                        t.localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
                    }
                }
            }
            finally
            {
                Lifecycle.Resume();
            }
            Lifecycle.ActivateNewTree(root);
            return (Object)map[original];
        }

        static float Div(float a, float b) { return Mathf.Abs(b) < 1e-8f ? a : a / b; }

        static GameObject CloneStructure(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs, bool isRoot)
        {
            var go = new GameObject(isRoot ? src.name + "(Clone)" : src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.layer = src.layer;
            go.tag = src.tag;
            go.hideFlags = src.hideFlags;
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            go.transform.CopyLocal(src.transform);
            map[src.transform] = go.transform;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || !Object.IsAlive(c)) continue;
                var cc = (Component)SerialFields.NewInstance(c.GetType());
                cc.m_GameObject = go;
                cc.hideFlags = c.hideFlags;
                if (c is Behaviour b) ((Behaviour)cc).m_Enabled = b.m_Enabled;
                go.m_Components.Add(cc);
                Lifecycle.ComponentAdded(cc);
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (var child in src.transform.m_Children.ToArray())
            {
                if (!Object.IsAlive(child)) continue;
                var cgo = CloneStructure(child.m_GameObject, map, pairs, false);
                cgo.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(cgo.transform);
            }
            return go;
        }

        static Object CloneAsset(Object original)
        {
            var map = new Dictionary<object, object>(RefEq.Instance);
            var clone = (Object)SerialFields.NewInstance(original.GetType());
            map[original] = clone;
            CopyFields(original, clone, map);
            clone.name = original.name + "(Clone)";
            clone.hideFlags = original.hideFlags;
            return clone;
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in SerialFields.CopiedFields(src.GetType()))
            {
                object v = f.GetValue(src);
                bool ok;
                var copy = CopyValue(v, f.FieldType, map, out ok);
                if (ok) f.SetValue(dst, copy);
            }
        }

        // Returns the copied value; ok=false means "not serializable: keep the clone's own value".
        static object CopyValue(object v, Type declared, Dictionary<object, object> map, out bool ok)
        {
            ok = true;
            // A null field stays null in the clone here. Unity's serializer, outside
            // [SerializeReference], gives a null field of a [Serializable] class, list or array
            // type a fresh empty instance in the clone instead.
            if (v == null) return null;
            if (v is Object uo)
            {
                return map.TryGetValue(uo, out var m) ? m : uo;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            // Structs are returned as the boxed value, so any lists they hold stay shared and any
            // object references they hold keep pointing at the originals. Unity serializes the
            // fields of a [Serializable] struct the way it serializes a class's, so it copies
            // those lists and remaps those references to the clones.
            if (t.IsValueType) return v;
            if (v is Delegate) { ok = false; return null; }
            // Through map, two fields that hold the same list or plain object share one copy in
            // the clone here. Unity, outside [SerializeReference], serializes each occurrence
            // inline, so its clone gets separate copies.
            if (map.TryGetValue(v, out var already)) return already;
            // Element types are not checked, so nested collections such as int[][] or
            // List<List<int>> are copied here. Unity does not serialize these, so its clone keeps
            // the field's own initial value.
            if (t.IsArray)
            {
                var arr = (Array)v;
                if (arr.Rank != 1) { ok = false; return null; }
                var et = t.GetElementType();
                var na = Array.CreateInstance(et, arr.Length);
                map[v] = na;
                for (int i = 0; i < arr.Length; i++)
                {
                    bool eok;
                    var e = CopyValue(arr.GetValue(i), et, map, out eok);
                    if (eok) na.SetValue(e, i);
                }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = t.GetGenericArguments()[0];
                var src = (IList)v;
                var nl = (IList)Activator.CreateInstance(t, src.Count);
                map[v] = nl;
                foreach (var item in src)
                {
                    bool eok;
                    var e = CopyValue(item, et, map, out eok);
                    if (eok) nl.Add(e);
                }
                return nl;
            }
            if (SerialFields.IsSerializableClass(t))
            {
                object n;
                try { n = SerialFields.NewInstance(t); }
                catch (Exception) { ok = false; return null; }
                map[v] = n;
                CopyFields(v, n, map);
                return n;
            }
            ok = false;
            return null;
        }
    }
}
