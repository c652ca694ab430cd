// Stand-in for the Unity engine's PlayerLoop (stand-in helper, not engine API): Step() runs one frame in the
// engine's order, advancing Time; a SynchronizationContext installed on the loop thread makes `await` in async
// methods resume on the loop, pumped once per frame.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>The loop's SynchronizationContext: posted callbacks run in the next frame on the loop thread.</summary>
        public sealed class LoopSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { EngineLoop.Enqueue(() => d(state)); }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread.ManagedThreadId == s_LoopThreadId) { d(state); return; }
                using (var done = new ManualResetEventSlim(false))
                {
                    Exception error = null;
                    EngineLoop.Enqueue(() =>
                    {
                        try { d(state); } catch (Exception e) { error = e; }
                        finally { done.Set(); }
                    });
                    done.Wait();
                    if (error != null) throw error;
                }
            }

            public override SynchronizationContext CreateCopy() { return this; }
        }

        public const float FrameTime = 1f / 60f;

        static readonly LoopSynchronizationContext s_Context = new LoopSynchronizationContext();
        static readonly object s_Lock = new object();
        static List<Action> s_Posted = new List<Action>();
        static List<Action> s_Early = new List<Action>();
        static int s_LoopThreadId = -1;
        static readonly Stopwatch s_Real = new Stopwatch();
        static double s_LastReal;
        static bool s_InStep;

        /// <summary>When true, each Step advances Time by the real time elapsed since the previous Step
        /// (clamped by Time.maximumDeltaTime) instead of a fixed 1/60 s.</summary>
        public static bool RealTime { get; set; }

        /// <summary>Set by Application.Quit (or anyone) to ask the runner to stop.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Raised each frame after Update and coroutines, before LateUpdate (tweens and other stand-ins).</summary>
        public static event Action OnFrame;

        /// <summary>Raised at the start of each frame, before FixedUpdate (input devices and other stand-ins).</summary>
        public static event Action OnBeginFrame;

        /// <summary>Runs an action on the loop next frame (thread-safe).</summary>
        public static void Post(Action a) { Enqueue(a); }

        internal static void Enqueue(Action a)
        {
            if (a == null) return;
            lock (s_Lock) s_Posted.Add(a);
        }

        // Engine-internal work (scene loads) run at the beginning of the next frame.
        internal static void PostEarly(Action a)
        {
            lock (s_Lock) s_Early.Add(a);
        }

        /// <summary>Runs an action now with the loop's SynchronizationContext installed, so that awaits inside it
        /// resume on the loop (use it when calling game code from outside Step, e.g. from a test or the console).</summary>
        public static void Run(Action a)
        {
            var prev = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            if (s_LoopThreadId < 0) s_LoopThreadId = Thread.CurrentThread.ManagedThreadId;
            try { a(); }
            finally { SynchronizationContext.SetSynchronizationContext(prev ?? s_Context); }
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            if (s_InStep) throw new InvalidOperationException("EngineLoop.Step called from inside a frame");
            var prev = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            s_LoopThreadId = Thread.CurrentThread.ManagedThreadId;
            s_InStep = true;
            try { Frame(); }
            finally
            {
                s_InStep = false;
                // a thread without a context of its own (the start's main thread) keeps the loop's context
                SynchronizationContext.SetSynchronizationContext(prev ?? s_Context);
            }
        }

        static void Frame()
        {
            // ---- time ----
            float dt;
            if (RealTime)
            {
                if (!s_Real.IsRunning) { s_Real.Start(); s_LastReal = 0; }
                double now = s_Real.Elapsed.TotalSeconds;
                dt = (float)(now - s_LastReal);
                s_LastReal = now;
                if (dt > Time.maximumDeltaTime) dt = Time.maximumDeltaTime;
                if (Time.frameCount == 0) dt = FrameTime;
            }
            else dt = FrameTime;
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;

            Safe(OnBeginFrame);

            // ---- engine work queued last frame (scene loads) ----
            RunQueue(ref s_Early);

            // ---- initialization ----
            Lifecycle.RunStarts();

            // ---- fixed update ----
            float frameDelta = Time.deltaTime;
            if (Time.fixedDeltaTime > 0f)
            {
                int steps = 0;
                while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-6f && steps < 10)
                {
                    Time.fixedTime += Time.fixedDeltaTime;
                    Time.fixedUnscaledTime += Time.fixedDeltaTime;
                    Time.deltaTime = Time.fixedDeltaTime;
                    Lifecycle.Run(Lifecycle.Phase.FixedUpdate);
                    Coroutines.Run(CoroutinePhase.FixedUpdate);
                    steps++;
                }
                if (steps == 10) Time.fixedTime = Time.time;
            }
            Time.deltaTime = frameDelta;

            // ---- posted callbacks (SynchronizationContext continuations, EngineLoop.Post) ----
            RunQueue(ref s_Posted);

            // ---- update ----
            Lifecycle.RunStarts();
            Lifecycle.Run(Lifecycle.Phase.Update);
            Coroutines.Run(CoroutinePhase.Update);
            Safe(OnFrame);
            Lifecycle.Run(Lifecycle.Phase.LateUpdate);

            // ---- end of frame ----
            Coroutines.Run(CoroutinePhase.EndOfFrame);
            Lifecycle.FlushDestroys();
        }

        static void Safe(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList())
            {
                try { h(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void RunQueue(ref List<Action> queue)
        {
            List<Action> list;
            lock (s_Lock)
            {
                if (queue.Count == 0) return;
                list = queue;
                queue = new List<Action>();
            }
            foreach (var a in list)
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>Runs n frames.</summary>
        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) Step();
        }

        /// <summary>In RunUntil with fixed steps, loop time may run at most this many times faster than real
        /// time, so that real I/O (web requests, sockets) keeps up with game-time timeouts. 0 = unlimited.</summary>
        public static float MaxSpeedup { get; set; } = 10f;

        /// <summary>Runs frames until cond() is true (checked before each frame, on the loop context) or
        /// timeoutSeconds of loop time (Time.unscaledTime) pass. Returns whether cond() became true.</summary>
        public static bool RunUntil(Func<bool> cond, float timeoutSeconds)
        {
            float start = Time.unscaledTime;
            var sw = Stopwatch.StartNew();
            while (true)
            {
                if (Evaluate(cond)) return true;
                float elapsed = Time.unscaledTime - start;
                if (elapsed >= timeoutSeconds || QuitRequested) return false;
                if (!RealTime && MaxSpeedup > 0f)
                {
                    while (elapsed > sw.Elapsed.TotalSeconds * MaxSpeedup) Thread.Sleep(1);
                }
                Step();
            }
        }

        static bool Evaluate(Func<bool> cond)
        {
            bool r = false;
            Run(() => r = cond());
            return r;
        }

        /// <summary>Runs the loop in real time at ~60 frames per second until QuitRequested (for the start).</summary>
        public static void RunForever()
        {
            RealTime = true;
            var sw = Stopwatch.StartNew();
            while (!QuitRequested)
            {
                double frameStart = sw.Elapsed.TotalMilliseconds;
                Step();
                double spent = sw.Elapsed.TotalMilliseconds - frameStart;
                int sleep = (int)(1000.0 / 60.0 - spent);
                if (sleep > 0) Thread.Sleep(sleep);
            }
        }

        /// <summary>Destroys every object, stops coroutines, clears queues, resets Time and scenes (between tests).
        /// Scene builders stay registered.</summary>
        public static void Reset()
        {
            var prev = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            try
            {
                Lifecycle.ResetAll();
            }
            finally { SynchronizationContext.SetSynchronizationContext(prev ?? s_Context); }
            lock (s_Lock) { s_Posted.Clear(); s_Early.Clear(); }
            QuitRequested = false;
            RealTime = false;
            s_Real.Reset();
            s_LastReal = 0;
            Time.Reset();
            SceneManagement.SceneManager.ResetAll();
            OnReset?.Invoke();
        }

        /// <summary>Raised at the end of Reset so other stand-ins can clear their static state.</summary>
        public static event Action OnReset;
    }
}
