// Stand-in for the Unity engine's UnityEngine.Events (UnityAction delegates, UnityEvent with runtime listeners):
// AddListener/RemoveListener/Invoke. Listeners are runtime-only (not cloned by Instantiate).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] List<Delegate> m_Calls;

        internal List<Delegate> Calls
        {
            get { if (m_Calls == null) m_Calls = new List<Delegate>(); return m_Calls; }
        }

        internal void AddCall(Delegate d)
        {
            if (d == null) return;
            Calls.Add(d);
        }

        internal void RemoveCall(Delegate d)
        {
            if (d == null || m_Calls == null) return;
            // the engine removes every registration of the same target+method
            m_Calls.RemoveAll(c => c.Equals(d));
        }

        // snapshot, so listeners added/removed while invoking take effect next time (as in the engine)
        internal Delegate[] Snapshot()
        {
            return m_Calls == null ? new Delegate[0] : m_Calls.ToArray();
        }

        public override string ToString() { return base.ToString() + " " + GetType().FullName; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }

        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }

        public void Invoke()
        {
            foreach (var d in Snapshot()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent() { }

        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }

        public void Invoke(T0 arg0)
        {
            foreach (var d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
