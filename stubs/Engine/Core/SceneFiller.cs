// Stand-in for the Unity engine's scene/prefab files (stand-in helper, not engine API): in the engine a scene file
// sets each serialized reference field; here the reference fields that a builder left null get blank objects of
// the field's type (a child named after the field; ScriptableObject via CreateInstance; blank assets), bounded in
// depth. Prefab-like fields ("prefab"/"template" in the name) get inactive template objects outside the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Walks a scene root or data asset by reflection, giving each engine-serialized field that is
    /// still null a value, with Lifecycle deferred so Awake/OnEnable of newly made objects run
    /// afterwards. Each Run tracks visited engine objects by reference, so cycles are filled once.
    /// It binds a null component reference to an existing game-script component under the same
    /// root, else to any outside templates. Depth rises for each nested blank, asset or plain
    /// object and stops at MaxDepth. Concrete caches, per abstract type, the nearest concrete
    /// subclass, with ties going to a UGUI name and then to ordinal full-name order.
    /// </summary>
    public static class SceneFiller
    {
        /// <summary>How many levels of created blank objects may nest.</summary>
        public static int MaxDepth { get; set; } = 4;

        /// <summary>When true (default), also give null serialized plain fields (strings, lists/arrays,
        /// [Serializable] classes, UnityEvents) an empty value, as the engine's deserializer never leaves them null.</summary>
        public static bool FillPlainData { get; set; } = true;

        sealed class RefEq : IEqualityComparer<object>
        {
            public static readonly RefEq Instance = new RefEq();
            public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
        }

        static readonly Dictionary<Type, Type> s_Concrete = new Dictionary<Type, Type>();

        /// <summary>Fills null serialized reference fields of every component under root (and of the
        /// ScriptableObjects they reference). Awake/OnEnable of objects it creates run at the end.</summary>
        public static void Fill(GameObject root)
        {
            if (!Object.IsAlive(root)) return;
            Lifecycle.BeginDefer();
            try { FillNoDefer(root); }
            finally { Lifecycle.EndDefer(); }
        }

        /// <summary>Fills null serialized reference fields of a data asset (and what it references).</summary>
        public static void Fill(ScriptableObject asset)
        {
            if (!Object.IsAlive(asset)) return;
            Lifecycle.BeginDefer();
            try { new Run().FillObject(asset, null, 0); }
            finally { Lifecycle.EndDefer(); }
        }

        /// <summary>Creates an inactive prefab template outside the scene (runs nothing until instantiated).</summary>
        public static GameObject NewTemplate(string name, params Type[] components)
        {
            Lifecycle.Suspend();
            try { return GameObject.CreateTemplate(name, components); }
            finally { Lifecycle.Resume(); }
        }

        /// <summary>Turns an existing root object into a prefab template (removed from the scene, inactive).</summary>
        public static GameObject MakeTemplate(GameObject go)
        {
            if (go.transform.parent != null) go.transform.SetParent(null, false);
            bool was = go.activeInHierarchy;
            go.m_IsTemplate = true;
            go.SetSceneRecursive(0);
            if (was) Lifecycle.HierarchyActiveChanged(go, false);
            return go;
        }

        internal static void FillNoDefer(GameObject root)
        {
            new Run().FillGameObject(root, 0);
        }

        static bool IsPrefabName(string fieldName)
        {
            var n = fieldName.ToLowerInvariant();
            return n.Contains("prefab") || n.Contains("template");
        }

        static string CleanName(string fieldName)
        {
            // backing field of an auto-property: <Name>k__BackingField
            if (fieldName.StartsWith("<"))
            {
                int end = fieldName.IndexOf('>');
                if (end > 1) return fieldName.Substring(1, end - 1);
            }
            return fieldName;
        }

        sealed class Run
        {
            readonly HashSet<object> m_Visited = new HashSet<object>(RefEq.Instance);
            // components of game scripts that existed before this fill: a null reference to such a type binds to
            // an existing one (as a scene file would point at the scene's object) instead of making a duplicate
            readonly List<Component> m_Existing = new List<Component>();

            public Run()
            {
                foreach (var go in GameObject.AllIncludingTemplates())
                {
                    if (!Object.IsAlive(go)) continue;
                    foreach (var c in go.m_Components)
                        if (Object.IsAlive(c) && !SerialFields.IsEngineType(c.GetType())) m_Existing.Add(c);
                }
            }

            Component FindExisting(Type ct, GameObject owner)
            {
                if (owner == null || SerialFields.IsEngineType(ct)) return null;
                var root = owner.transform.root;
                foreach (var c in m_Existing)
                    if (Object.IsAlive(c) && ct.IsInstanceOfType(c) && c.transform.IsChildOf(root)) return c;
                if (owner.IsInTemplate) return null;
                foreach (var c in m_Existing)
                    if (Object.IsAlive(c) && ct.IsInstanceOfType(c) && !c.gameObject.IsInTemplate) return c;
                return null;
            }

            public void FillGameObject(GameObject go, int depth)
            {
                if (!m_Visited.Add(go)) return;
                foreach (var c in go.ComponentsSnapshot())
                    if (Object.IsAlive(c)) FillObject(c, go, depth);
                foreach (var child in go.transform.m_Children.ToArray())
                    FillGameObject(child.m_GameObject, depth);
            }

            public void FillObject(object target, GameObject owner, int depth)
            {
                if (target is Object && !(target is Component) && !m_Visited.Add(target)) return;
                if (target is Component && !m_Visited.Add(target)) return;
                var type = target.GetType();
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (var t = type; t != null && !SerialFields.IsEngineType(t) && t != typeof(object); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(flags))
                    {
                        if (!SerialFields.IsUnitySerialized(f)) continue;
                        try { FillField(target, f, owner, depth); }
                        catch (Exception e) { Debug.LogWarning("SceneFiller: " + type.Name + "." + f.Name + ": " + e.Message); }
                    }
                }
            }

            void FillField(object target, FieldInfo f, GameObject owner, int depth)
            {
                var ft = f.FieldType;
                var value = f.GetValue(target);
                string name = CleanName(f.Name);

                if (typeof(Object).IsAssignableFrom(ft))
                {
                    if (value != null)
                    {
                        // descend into referenced data assets
                        if (value is ScriptableObject so && depth < MaxDepth) FillObject(so, null, depth + 1);
                        return;
                    }
                    bool template = IsPrefabName(name) || owner == null; // assets reference prefabs, not scene objects
                    if (!template && typeof(Component).IsAssignableFrom(ft))
                    {
                        var existing = FindExisting(ft, owner);
                        if (existing != null) { f.SetValue(target, existing); return; }
                    }
                    if (depth >= MaxDepth) return;
                    var blank = CreateBlank(ft, name, owner, depth, template);
                    if (blank != null) f.SetValue(target, blank);
                    return;
                }

                var elem = ElementType(ft);
                if (elem != null)
                {
                    if (value == null)
                    {
                        if (typeof(Object).IsAssignableFrom(elem) || FillPlainData) f.SetValue(target, EmptyCollection(ft, elem));
                        return;
                    }
                    if (depth < MaxDepth && !typeof(Object).IsAssignableFrom(elem) && IsPlainSerializable(elem))
                        foreach (var item in (IEnumerable)value)
                            if (item != null) FillObject(item, owner, depth + 1);
                    if (depth < MaxDepth && typeof(ScriptableObject).IsAssignableFrom(elem))
                        foreach (var item in (IEnumerable)value)
                            if (item is ScriptableObject so2 && Object.IsAlive(so2)) FillObject(so2, null, depth + 1);
                    return;
                }

                if (ft == typeof(string))
                {
                    if (value == null && FillPlainData) f.SetValue(target, "");
                    return;
                }

                if (value == null && FillPlainData && IsCreatablePlain(ft))
                {
                    value = SerialFields.NewInstance(ft);
                    f.SetValue(target, value);
                }
                if (value != null && IsPlainSerializable(ft) && depth < MaxDepth) FillObject(value, owner, depth + 1);
            }

            static bool IsPlainSerializable(Type t)
            {
                return t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
                    && !SerialFields.IsFrameworkType(t) && !SerialFields.IsEngineType(t);
            }

            // plain data classes the engine's deserializer would create: [Serializable] game classes and engine
            // stand-in classes (UnityEvent, ...), not delegates, interfaces or framework types
            static bool IsCreatablePlain(Type t)
            {
                if (!t.IsClass || t.IsAbstract || t.ContainsGenericParameters || typeof(Object).IsAssignableFrom(t)) return false;
                if (typeof(Delegate).IsAssignableFrom(t) || SerialFields.IsFrameworkType(t)) return false;
                if (!SerialFields.IsSerializableClass(t)) return false;
                return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
            }

            static Type ElementType(Type ft)
            {
                if (ft.IsArray) return ft.GetElementType();
                if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return ft.GetGenericArguments()[0];
                return null;
            }

            static object EmptyCollection(Type ft, Type elem)
            {
                if (ft.IsArray) return Array.CreateInstance(elem, 0);
                return Activator.CreateInstance(ft);
            }

            Object CreateBlank(Type ft, string name, GameObject owner, int depth, bool asTemplate)
            {
                if (ft == typeof(Object)) return null;
                if (ft == typeof(GameObject))
                {
                    var go = NewObject(name, owner, asTemplate, null);
                    return go;
                }
                if (typeof(Component).IsAssignableFrom(ft))
                {
                    var ct = Concrete(ft);
                    if (ct == null) return null;
                    var go = NewObject(name, owner, asTemplate, ct);
                    Component comp;
                    if (typeof(Transform).IsAssignableFrom(ct)) comp = ct == typeof(RectTransform) ? go.EnsureRectTransform() : go.transform;
                    else comp = go.GetComponent(ct) ?? go.AddComponent(ct);
                    FillGameObject(go, depth + 1);
                    return comp;
                }
                if (typeof(ScriptableObject).IsAssignableFrom(ft))
                {
                    var st = Concrete(ft);
                    if (st == null) return null;
                    var so = ScriptableObject.CreateInstance(st);
                    so.name = name;
                    FillObject(so, null, depth + 1);
                    return so;
                }
                // other assets (Sprite, Texture2D, AudioClip, Material...)
                var at = Concrete(ft);
                if (at == null) return null;
                var asset = NewAsset(at);
                if (asset != null) asset.name = name;
                return asset;
            }

            static GameObject NewObject(string name, GameObject owner, bool asTemplate, Type component)
            {
                bool rect = component == typeof(RectTransform) || (owner != null && owner.transform is RectTransform && !asTemplate)
                    || (asTemplate && owner != null && owner.transform is RectTransform);
                var types = rect ? new[] { typeof(RectTransform) } : Type.EmptyTypes;
                if (asTemplate)
                {
                    var tpl = GameObject.CreateTemplate(name, types);
                    if (component != null && !typeof(Transform).IsAssignableFrom(component)) tpl.AddComponent(component);
                    return tpl;
                }
                var go = new GameObject(name, types);
                if (owner != null)
                {
                    go.transform.SetParent(owner.transform, false);
                }
                if (component != null && !typeof(Transform).IsAssignableFrom(component)) go.AddComponent(component);
                return go;
            }

            static Object NewAsset(Type t)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                var ctor = t.GetConstructor(flags, null, Type.EmptyTypes, null);
                if (ctor != null) return (Object)ctor.Invoke(null);
                foreach (var c in t.GetConstructors(flags))
                {
                    var ps = c.GetParameters();
                    if (ps.Length == 0) continue;
                    bool allInt = true;
                    foreach (var p in ps) if (p.ParameterType != typeof(int)) { allInt = false; break; }
                    if (!allInt) continue;
                    var args = new object[ps.Length];
                    for (int i = 0; i < args.Length; i++) args[i] = 1;
                    try { return (Object)c.Invoke(args); } catch (Exception) { }
                }
                return null;
            }
        }

        // A concrete type usable for a field of type t (t itself unless abstract: then the closest concrete subclass).
        static Type Concrete(Type t)
        {
            if (!t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters) return t;
            lock (s_Concrete)
            {
                if (s_Concrete.TryGetValue(t, out var c)) return c;
                Type best = null; int bestDepth = int.MaxValue;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (asm.IsDynamic) continue;
                    Type[] types;
                    try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                    foreach (var x in types)
                    {
                        if (x == null || x.IsAbstract || x.IsInterface || x.ContainsGenericParameters || !t.IsAssignableFrom(x)) continue;
                        int d = 0; for (var b = x; b != null && b != t; b = b.BaseType) d++;
                        bool better = d < bestDepth
                            || (d == bestDepth && best != null && Prefer(x, best));
                        if (better) { best = x; bestDepth = d; }
                    }
                }
                s_Concrete[t] = best;
                return best;
            }
        }

        static bool Prefer(Type a, Type b)
        {
            bool ua = a.Name.Contains("UGUI"), ub = b.Name.Contains("UGUI");
            if (ua != ub) return ua;
            return string.CompareOrdinal(a.FullName, b.FullName) < 0;
        }
    }
}
