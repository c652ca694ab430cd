// Stand-in for the Unity engine's UnityEngine.GameObject (no native side): component list, hierarchy activation,
// layer/tag, GetComponent(s)(InChildren/InParent), plus a registry of all live objects (stand-in helper).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        static readonly List<GameObject> s_All = new List<GameObject>();
        static readonly object s_Lock = new object();

        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_IsTemplate;      // prefab template: outside the scene, never active in hierarchy
        internal int m_SceneHandle;
        internal readonly long m_Order;  // creation order
        static long s_Order;

        /// <summary>
        /// Any int is accepted here. Unity rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here. Unity throws when the tag is not defined in the tag
        /// manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_Order = ++s_Order;
            m_SceneHandle = SceneManager.ActiveHandleForNewObjects;
            bool rect = false;
            if (components != null)
                foreach (var t in components) if (t == typeof(RectTransform)) rect = true;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            lock (s_Lock) s_All.Add(this);
            if (components != null)
                foreach (var t in components)
                    if (t != null && !typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        // Creates a prefab template root (inactive in hierarchy, outside any scene). Used by SceneFiller.
        internal static GameObject CreateTemplate(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.m_IsTemplate = true;
            go.m_SceneHandle = 0;
            if (components != null)
                foreach (var t in components)
                    if (t != null)
                    {
                        if (t == typeof(RectTransform)) go.EnsureRectTransform();
                        else if (!typeof(Transform).IsAssignableFrom(t)) go.AddComponent(t);
                    }
            return go;
        }

        // ---- registry (stand-in helper) ----
        /// <summary>All live GameObjects in loaded scenes (including DontDestroyOnLoad), active or not; no templates.</summary>
        public static List<GameObject> AllObjects
        {
            get
            {
                var list = new List<GameObject>();
                foreach (var go in SceneObjects()) list.Add(go);
                return list;
            }
        }

        internal static List<GameObject> AllIncludingTemplates()
        {
            lock (s_Lock) return new List<GameObject>(s_All);
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            List<GameObject> snap;
            lock (s_Lock) snap = new List<GameObject>(s_All);
            foreach (var go in snap)
                if (IsAlive(go) && !go.IsInTemplate) yield return go;
        }

        internal static void Unregister(GameObject go)
        {
            lock (s_Lock) s_All.RemoveAll(x => ReferenceEquals(x, go));
        }

        internal bool IsInTemplate
        {
            get
            {
                var t = m_Transform;
                while (t != null)
                {
                    if (t.m_GameObject.m_IsTemplate) return true;
                    t = t.m_Parent;
                }
                return false;
            }
        }

        internal List<Component> ComponentsSnapshot() { return new List<Component>(m_Components); }

        // ---- basic properties ----
        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf || m_IsTemplate) return false;
                var p = m_Transform.m_Parent;
                return p == null || p.m_GameObject.activeInHierarchy;
            }
        }

        internal void SetSceneRecursive(int handle)
        {
            m_SceneHandle = handle;
            foreach (var c in m_Transform.m_Children) c.m_GameObject.SetSceneRecursive(handle);
        }

        /// <summary>
        /// This is a plain string comparison. Unity logs an error when the tag asked about is not
        /// defined.
        /// </summary>
        public bool CompareTag(string tag) { return this.tag == tag; }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was != now) Lifecycle.HierarchyActiveChanged(this, now);
        }

        public static GameObject Find(string name)
        {
            // Only exact name equality is tested here, so a path such as "Parent/Child" never
            // matches. Unity's Find also resolves names containing '/' as hierarchy paths.
            foreach (var go in SceneObjects())
                if (go.activeInHierarchy && go.name == name) return go;
            return null;
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        private readonly HashSet<Type> m_Adding = new HashSet<Type>();

        public Component AddComponent(Type componentType)
        {
            if (componentType == null) throw new ArgumentNullException(nameof(componentType));
            if (componentType == typeof(RectTransform)) return EnsureRectTransform();
            if (componentType == typeof(Transform)) return m_Transform;
            if (componentType.IsAbstract) throw new ArgumentException("Cannot add abstract component " + componentType);
            if (Attribute.IsDefined(componentType, typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
                return null;
            // Two components may require each other: a type already being added is not added again.
            m_Adding.Add(componentType);
            try
            {
                foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                {
                    // Only the first type named by each attribute is read here. Unity's
                    // RequireComponent can name up to three types and adds every one that is
                    // missing.
                    var req = rc.m_Type0;
                    if (req != null && GetComponent(req) == null && !req.IsAbstract && !m_Adding.Contains(req)) AddComponent(req);
                }
            }
            finally { m_Adding.Remove(componentType); }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            Lifecycle.ComponentAdded(c);
            return c;
        }

        internal RectTransform EnsureRectTransform()
        {
            if (m_Transform is RectTransform r) return r;
            var old = m_Transform;
            var rt = new RectTransform();
            rt.m_GameObject = this;
            rt.CopyFrom(old);
            int idx = m_Components.IndexOf(old);
            m_Components[idx] = rt;
            m_Transform = rt;
            old.m_Destroyed = true;
            return rt;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
                if (IsAlive(c) && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_Components) if (IsAlive(c) && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            var c = GetComponent(type);
            if (c != null) return c;
            foreach (var child in m_Transform.m_Children.ToArray())
            {
                var r = child.m_GameObject.GetComponentInChildren(type, includeInactive);
                if (r != null) return r;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(typeof(T), includeInactive, list);
            return list.ToArray();
        }

        void CollectInChildren<T>(Type type, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in m_Components)
                if (IsAlive(c) && type.IsInstanceOfType(c)) list.Add((T)(object)c);
            foreach (var child in m_Transform.m_Children.ToArray())
                child.m_GameObject.CollectInChildren(type, includeInactive, list);
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInParent(typeof(T), includeInactive);
        }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            var t = m_Transform;
            while (t != null)
            {
                var go = t.m_GameObject;
                if (includeInactive || go.activeInHierarchy)
                {
                    var c = go.GetComponent(type);
                    if (c != null) return c;
                }
                t = t.m_Parent;
            }
            return null;
        }
    }

}
