// Stand-in for the Unity engine's script lifecycle (native side of MonoBehaviour): finds Awake/OnEnable/Start/
// FixedUpdate/Update/LateUpdate/OnDisable/OnDestroy by reflection (any access level, base classes included) and
// calls them in the engine's order; destruction at end of frame; exceptions are logged and the loop goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        internal sealed class Callbacks
        {
            public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;
            public int ExecutionOrder;
            public bool HasFrameCallbacks { get { return FixedUpdate != null || Update != null || LateUpdate != null; } }
        }

        static readonly Dictionary<Type, Callbacks> s_Cache = new Dictionary<Type, Callbacks>();
        static long s_Order;
        static readonly List<Behaviour> s_Behaviours = new List<Behaviour>(); // sorted by (order attr, creation)
        static readonly List<Behaviour> s_StartQueue = new List<Behaviour>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> s_TimedDestroy = new List<KeyValuePair<Object, float>>();
        static int s_DeferDepth;

        internal static long NextOrder() { return Interlocked.Increment(ref s_Order); }

        internal static Callbacks GetCallbacks(Type type)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(type, out var cb)) return cb;
                cb = new Callbacks
                {
                    Awake = Find(type, "Awake"),
                    OnEnable = Find(type, "OnEnable"),
                    Start = Find(type, "Start"),
                    FixedUpdate = Find(type, "FixedUpdate"),
                    Update = Find(type, "Update"),
                    LateUpdate = Find(type, "LateUpdate"),
                    OnDisable = Find(type, "OnDisable"),
                    OnDestroy = Find(type, "OnDestroy"),
                };
                // The order of a type comes only from its DefaultExecutionOrder attribute, and 0
                // without one, in this stub. Unity also applies the order set in the project's
                // Script Execution Order settings.
                var attr = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
                cb.ExecutionOrder = attr != null ? attr.order : 0;
                s_Cache[type] = cb;
                return cb;
            }
        }

        static MethodInfo Find(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length != 0) continue;
                    return m;
                }
            }
            return null;
        }

        // Calls a callback; exceptions are logged like the engine does. Returns the method's result.
        internal static object Call(Object target, MethodInfo m)
        {
            if (m == null) return null;
            try
            {
                return m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
            }
            return null;
        }

        // ---- deferral of Awake/OnEnable while a scene is built (fields are set before Awake, as from a scene file) ----
        internal static bool Deferring { get { return s_DeferDepth > 0; } }

        internal static void BeginDefer() { s_DeferDepth++; }

        // Suspend/Resume: like Begin/EndDefer but without the global activation pass (the caller activates).
        internal static void Suspend() { s_DeferDepth++; }
        internal static void Resume() { if (s_DeferDepth > 0) s_DeferDepth--; }

        internal static void ActivateNewTree(GameObject root)
        {
            if (!Deferring && root.activeInHierarchy) ActivateTree(root);
        }

        internal static void EndDefer()
        {
            if (s_DeferDepth > 0) s_DeferDepth--;
            if (s_DeferDepth == 0) ActivatePending();
        }

        // Awake + OnEnable for every behaviour on an active object that has not had them yet.
        internal static void ActivatePending()
        {
            var pending = new List<Behaviour>();
            foreach (var go in GameObject.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.m_Components)
                    if (c is Behaviour b && Object.IsAlive(b) && (!b.m_Awoken || (b.m_Enabled && !b.m_OnEnableCalled)))
                        pending.Add(b);
            }
            pending.Sort(CompareOrder);
            foreach (var b in pending) Activate(b);
        }

        static int CompareOrder(Behaviour a, Behaviour b)
        {
            int oa = a.m_Callbacks != null ? a.m_Callbacks.ExecutionOrder : 0;
            int ob = b.m_Callbacks != null ? b.m_Callbacks.ExecutionOrder : 0;
            if (oa != ob) return oa.CompareTo(ob);
            long ga = a.m_GameObject != null ? a.m_GameObject.m_Order : 0, gb = b.m_GameObject != null ? b.m_GameObject.m_Order : 0;
            if (ga != gb) return ga.CompareTo(gb);
            return a.m_Order.CompareTo(b.m_Order);
        }

        static int CompareRun(Behaviour a, Behaviour b)
        {
            int oa = a.m_Callbacks.ExecutionOrder, ob = b.m_Callbacks.ExecutionOrder;
            if (oa != ob) return oa.CompareTo(ob);
            return a.m_Order.CompareTo(b.m_Order);
        }

        // ---- component events ----
        internal static void ComponentAdded(Component c)
        {
            if (!(c is Behaviour b)) return;
            b.m_Callbacks = GetCallbacks(b.GetType());
            if (b.m_Callbacks.HasFrameCallbacks)
            {
                int i = s_Behaviours.BinarySearch(b, Comparer<Behaviour>.Create(CompareRun));
                s_Behaviours.Insert(i < 0 ? ~i : i, b);
            }
            if (!Deferring && b.m_GameObject.activeInHierarchy) Activate(b);
        }

        static void Activate(Behaviour b)
        {
            if (!Object.IsAlive(b) || !b.m_GameObject.activeInHierarchy) return;
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                Call(b, b.m_Callbacks.Awake);
                if (!Object.IsAlive(b) || !b.m_GameObject.activeInHierarchy) return;
            }
            if (b.m_Enabled) Enable(b);
        }

        static void Enable(Behaviour b)
        {
            if (b.m_OnEnableCalled) return;
            b.m_OnEnableCalled = true;
            if (!b.m_Started && !b.m_StartQueued && b.m_Callbacks != null)
            {
                b.m_StartQueued = true;
                s_StartQueue.Add(b);
            }
            Call(b, b.m_Callbacks.OnEnable);
        }

        static void Disable(Behaviour b)
        {
            if (!b.m_OnEnableCalled) return;
            b.m_OnEnableCalled = false;
            Call(b, b.m_Callbacks.OnDisable);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (Deferring || b.m_GameObject == null || !b.m_GameObject.activeInHierarchy || b.m_Callbacks == null) return;
            if (b.m_Enabled)
            {
                if (!b.m_Awoken) Activate(b);
                else Enable(b);
            }
            else Disable(b);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
        {
            if (nowActive)
            {
                if (Deferring) return;
                ActivateTree(go);
            }
            else
            {
                DeactivateTree(go);
            }
        }

        static void ActivateTree(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.ComponentsSnapshot())
            {
                if (c is Behaviour b && Object.IsAlive(b) && b.m_Callbacks != null) Activate(b);
                if (!go.activeInHierarchy) return;
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf) ActivateTree(child.m_GameObject);
        }

        static void DeactivateTree(GameObject go)
        {
            foreach (var c in go.ComponentsSnapshot())
            {
                if (!(c is Behaviour b) || !Object.IsAlive(b) || b.m_Callbacks == null) continue;
                Disable(b);
                if (b is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf) DeactivateTree(child.m_GameObject);
        }

        internal static void ScriptableObjectCreated(ScriptableObject so)
        {
            var cb = GetCallbacks(so.GetType());
            Call(so, cb.Awake);
            Call(so, cb.OnEnable);
        }

        // ---- destruction ----
        internal static void QueueDestroy(Object o) { s_DestroyQueue.Add(o); }

        internal static void QueueDestroyAt(Object o, float time) { s_TimedDestroy.Add(new KeyValuePair<Object, float>(o, time)); }

        internal static void FlushDestroys()
        {
            for (int i = s_TimedDestroy.Count - 1; i >= 0; i--)
            {
                if (s_TimedDestroy[i].Value <= Time.time)
                {
                    var o = s_TimedDestroy[i].Key;
                    s_TimedDestroy.RemoveAt(i);
                    if (Object.IsAlive(o) && !s_DestroyQueue.Contains(o)) s_DestroyQueue.Add(o);
                }
            }
            int guard = 0;
            while (s_DestroyQueue.Count > 0 && guard++ < 100)
            {
                var list = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null || obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    obj.m_DestroyQueued = false;
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                case ScriptableObject so:
                    {
                        var cb = GetCallbacks(so.GetType());
                        Call(so, cb.OnDisable);
                        Call(so, cb.OnDestroy);
                        so.OnStandInDestroyed();
                        break;
                    }
                default:
                    obj.OnStandInDestroyed();
                    break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.activeInHierarchy) DeactivateTree(go);
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (var g in all)
            {
                foreach (var c in g.ComponentsSnapshot())
                {
                    if (c is Behaviour b && b.m_Awoken && b.m_Callbacks != null && !b.m_Destroyed)
                    {
                        b.m_Awoken = false;
                        Call(b, b.m_Callbacks.OnDestroy);
                    }
                }
            }
            var t = go.m_Transform;
            if (t.m_Parent != null) { t.m_Parent.m_Children.Remove(t); t.m_Parent = null; }
            foreach (var g in all)
            {
                foreach (var c in g.m_Components)
                {
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                    if (c is Behaviour b) { s_Behaviours.Remove(b); s_StartQueue.Remove(b); }
                    c.OnStandInDestroyed();
                }
                g.OnStandInDestroyed();
                GameObject.Unregister(g);
            }
        }

        static void Collect(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var c in go.m_Transform.m_Children) Collect(c.m_GameObject, list);
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b && b.m_Callbacks != null)
            {
                Disable(b);
                if (b.m_Awoken) { b.m_Awoken = false; Call(b, b.m_Callbacks.OnDestroy); }
                if (b is MonoBehaviour mb) mb.StopAllCoroutines();
                s_Behaviours.Remove(b);
                s_StartQueue.Remove(b);
            }
            if (c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
            c.OnStandInDestroyed();
        }

        // ---- per-frame phases ----
        internal static void RunStarts()
        {
            int guard = 0;
            while (s_StartQueue.Count > 0 && guard++ < 10)
            {
                var list = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                Array.Sort(list, CompareOrder);
                foreach (var b in list)
                {
                    b.m_StartQueued = false;
                    if (b.m_Started || !Object.IsAlive(b) || !b.isActiveAndEnabled) continue;
                    b.m_Started = true;
                    var r = Call(b, b.m_Callbacks.Start);
                    if (r is IEnumerator e && b is MonoBehaviour mb && Object.IsAlive(mb) && mb.gameObject.activeInHierarchy)
                        mb.StartCoroutine(e);
                }
            }
        }

        internal enum Phase { FixedUpdate, Update, LateUpdate }

        internal static void Run(Phase phase)
        {
            var snap = s_Behaviours.ToArray();
            foreach (var b in snap)
            {
                if (!b.m_Started || b.m_Destroyed || !b.isActiveAndEnabled) continue;
                MethodInfo m = phase == Phase.Update ? b.m_Callbacks.Update : phase == Phase.LateUpdate ? b.m_Callbacks.LateUpdate : b.m_Callbacks.FixedUpdate;
                if (m != null) Call(b, m);
            }
        }

        internal static void ResetAll()
        {
            s_DeferDepth = 0;
            foreach (var go in GameObject.AllIncludingTemplates())
                if (go.m_Transform.m_Parent == null && Object.IsAlive(go)) DestroyNow(go);
            foreach (var go in GameObject.AllIncludingTemplates()) GameObject.Unregister(go);
            s_Behaviours.Clear();
            s_StartQueue.Clear();
            s_DestroyQueue.Clear();
            s_TimedDestroy.Clear();
            Coroutines.Clear();
        }
    }
}
