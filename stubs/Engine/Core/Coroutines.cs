// Stand-in for the Unity engine's coroutine machinery: UnityEngine.YieldInstruction, Coroutine, WaitForSeconds,
// WaitForEndOfFrame, WaitForFixedUpdate, WaitUntil, WaitWhile, CustomYieldInstruction and
// AsyncOperation; the scheduler resumes coroutines from EngineLoop.Step in the engine's phases.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    /// <summary>Engine async operation. Subclasses complete it with <see cref="MarkDone"/> and report
    /// progress with <see cref="SetProgress"/> (stand-in helpers; call them on the loop thread).</summary>
    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;
        float m_Progress;

        public bool isDone { get { return m_IsDone; } }
        public virtual float progress { get { return m_IsDone ? 1f : m_Progress; } }
        /// <summary>
        /// This class only stores the flag, so setting it false holds back neither isDone nor
        /// progress. In Unity, a scene load with the flag false stops at 0.9 progress until the
        /// flag is set back to true.
        /// </summary>
        public virtual bool allowSceneActivation { get; set; } = true;

        protected void SetProgress(float value) { m_Progress = value; }

        protected void MarkDone()
        {
            if (m_IsDone) return;
            m_IsDone = true;
            m_Progress = 1f;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal object m_Wait;          // what the top routine yielded
        internal int m_YieldFrame;       // frame in which it yielded
        internal float m_WaitUntilTime;  // for WaitForSeconds

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }

        internal void Stop()
        {
            if (m_Done) return;
            m_Done = true;
            m_Stack.Clear();
            if (m_Owner != null) m_Owner.m_Coroutines.Remove(this);
            Coroutines.Remove(this);
        }
    }

    internal enum CoroutinePhase { FixedUpdate, Update, EndOfFrame }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_Active = new List<Coroutine>();

        internal static void Start(Coroutine co)
        {
            s_Active.Add(co);
            Advance(co);
        }

        internal static void Remove(Coroutine co) { s_Active.Remove(co); }

        internal static void Clear()
        {
            foreach (var co in s_Active.ToArray()) co.Stop();
            s_Active.Clear();
        }

        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0) { co.Stop(); return; }
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                    co.Stop();
                    return;
                }
                if (co.m_Done) return; // stopped from inside
                if (!moved)
                {
                    co.m_Stack.Pop();
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                co.m_Wait = y;
                co.m_YieldFrame = Time.frameCount;
                if (y is WaitForSeconds ws) co.m_WaitUntilTime = Time.time + ws.m_Seconds;
                return;
            }
        }

        static bool Ready(Coroutine co, CoroutinePhase phase)
        {
            var w = co.m_Wait;
            switch (w)
            {
                case WaitForEndOfFrame _:
                    return phase == CoroutinePhase.EndOfFrame;
                case WaitForFixedUpdate _:
                    return phase == CoroutinePhase.FixedUpdate;
                case WaitForSeconds _:
                    return phase == CoroutinePhase.Update && co.m_YieldFrame < Time.frameCount && Time.time >= co.m_WaitUntilTime;
                case Coroutine other:
                    return phase == CoroutinePhase.Update && other.m_Done;
                case AsyncOperation op:
                    return phase == CoroutinePhase.Update && op.isDone;
                default:
                    return phase == CoroutinePhase.Update && co.m_YieldFrame < Time.frameCount;
            }
        }

        internal static void Run(CoroutinePhase phase)
        {
            if (s_Active.Count == 0) return;
            var snap = s_Active.ToArray();
            foreach (var co in snap)
            {
                if (co.m_Done) continue;
                var owner = co.m_Owner;
                if (!Object.IsAlive(owner) || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
                {
                    co.Stop();
                    continue;
                }
                if (!Ready(co, phase)) continue;
                co.m_Wait = null;
                Advance(co);
            }
        }
    }
}
