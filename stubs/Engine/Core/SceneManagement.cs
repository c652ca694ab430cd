// Stand-in for the Unity engine's UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode): a scene is
// built by a builder registered by name (stand-in helper RegisterBuilder); loading a scene destroys the old
// scene's objects except DontDestroyOnLoad ones, fills null serialized references (SceneFiller), then runs
// Awake/OnEnable and raises sceneLoaded. LoadSceneAsync waits at progress 0.9 until allowSceneActivation.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        internal int handle { get { return m_Handle; } }

        public string name { get { return SceneManager.NameOf(m_Handle); } }

        /// <summary>
        /// An invalid or unloaded scene handle gives an empty array in this stub; Unity throws an
        /// ArgumentException for such a scene.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            foreach (var go in GameObject.SceneObjects())
                if (go.transform.parent == null && go.m_SceneHandle == m_Handle) list.Add(go);
            return list.ToArray();
        }

        public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
        public override bool Equals(object other) { return other is Scene s && Equals(s); }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        internal const int DontDestroyOnLoadHandle = -1;
        const int DefaultSceneHandle = 1;

        sealed class SceneInfo
        {
            public string Name;
        }

        static readonly Dictionary<int, SceneInfo> s_Scenes = new Dictionary<int, SceneInfo>();
        static readonly List<int> s_Loaded = new List<int>();
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static readonly List<string> s_BuildOrder = new List<string>();
        static int s_NextHandle = 2;
        static int s_Active = DefaultSceneHandle;
        static int s_LoadingHandle; // scene under construction (new objects go there)

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static SceneManager() { ResetState(); }

        // EngineLoop.Reset: a fresh play session (listeners of destroyed objects are dropped too)
        internal static void ResetAll()
        {
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
            ResetState();
        }

        internal static void ResetState()
        {
            s_Scenes.Clear();
            s_Loaded.Clear();
            s_Scenes[DontDestroyOnLoadHandle] = new SceneInfo { Name = "DontDestroyOnLoad" };
            s_Scenes[DefaultSceneHandle] = new SceneInfo { Name = "Untitled" };
            s_Loaded.Add(DefaultSceneHandle);
            s_Active = DefaultSceneHandle;
            s_LoadingHandle = 0;
            s_NextHandle = 2;
        }

        internal static int ActiveHandleForNewObjects { get { return s_LoadingHandle != 0 ? s_LoadingHandle : s_Active; } }

        internal static string NameOf(int handle) { return s_Scenes.TryGetValue(handle, out var s) ? s.Name : null; }

        // ---- stand-in helpers ----
        /// <summary>Registers the builder of a scene (creates its root objects). The registration order gives
        /// the build index. Re-registering replaces the builder.</summary>
        public static void RegisterBuilder(string sceneName, Action build)
        {
            s_Builders[sceneName] = build;
            if (!s_BuildOrder.Contains(sceneName)) s_BuildOrder.Add(sceneName);
        }

        /// <summary>Removes every registered builder (tests).</summary>
        public static void ClearBuilders() { s_Builders.Clear(); s_BuildOrder.Clear(); }

        // ---- engine API ----
        public static Scene GetActiveScene() { return new Scene(s_Active); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        // Like the engine, LoadScene completes in the next frame.
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            CheckKnown(sceneName);
            EngineLoop.PostEarly(() => DoLoad(sceneName, mode));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            CheckKnown(sceneName);
            // For a scene name with no registered builder, this stub only logs an error and still
            // returns an operation, which completes on a later frame without loading anything.
            // Unity returns null in that case.
            var op = new SceneLoadOperation(sceneName, mode);
            op.Begin();
            return op;
        }

        static void CheckKnown(string sceneName)
        {
            if (!s_Builders.ContainsKey(sceneName))
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings (no builder registered)");
        }

        static void Unload(int handle)
        {
            if (!s_Loaded.Contains(handle)) return;
            foreach (var go in new Scene(handle).GetRootGameObjects()) Lifecycle.DestroyNow(go);
            s_Loaded.Remove(handle);
            sceneUnloaded?.Invoke(new Scene(handle));
            if (s_Active == handle)
            {
                if (s_Loaded.Count > 0) s_Active = s_Loaded[0];
                else
                {
                    s_Loaded.Add(DefaultSceneHandle);
                    s_Active = DefaultSceneHandle;
                }
            }
        }

        internal static void DoLoad(string sceneName, LoadSceneMode mode)
        {
            if (!s_Builders.TryGetValue(sceneName, out var build)) return;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var h in s_Loaded.ToArray()) Unload(h);
                // the placeholder scene added by Unload is not needed
                s_Loaded.Remove(DefaultSceneHandle);
            }
            int handle = s_NextHandle++;
            s_Scenes[handle] = new SceneInfo { Name = sceneName };
            s_Loaded.Add(handle);
            var old = GetActiveScene();
            if (mode == LoadSceneMode.Single) s_Active = handle;
            int prevLoading = s_LoadingHandle;
            s_LoadingHandle = handle;
            Lifecycle.BeginDefer();
            try
            {
                try { build(); }
                catch (Exception e) { Debug.LogException(e); }
                foreach (var root in new Scene(handle).GetRootGameObjects()) SceneFiller.FillNoDefer(root);
            }
            finally
            {
                s_LoadingHandle = prevLoading;
                Lifecycle.EndDefer();
            }
            if (mode == LoadSceneMode.Single && old.handle != handle) activeSceneChanged?.Invoke(old, new Scene(handle));
            var loaded = sceneLoaded;
            if (loaded != null)
            {
                foreach (Action<Scene, LoadSceneMode> h in loaded.GetInvocationList())
                {
                    try { h(new Scene(handle), mode); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }

        sealed class SceneLoadOperation : AsyncOperation
        {
            readonly string m_Name;
            readonly LoadSceneMode m_Mode;
            bool m_Allow = true;
            bool m_Loading;

            public SceneLoadOperation(string name, LoadSceneMode mode) { m_Name = name; m_Mode = mode; }

            public override bool allowSceneActivation
            {
                get { return m_Allow; }
                set { m_Allow = value; }
            }

            public void Begin()
            {
                // loading "takes" a frame; then the operation waits at 0.9 until activation is allowed
                EngineLoop.PostEarly(Tick);
            }

            void Tick()
            {
                if (isDone || m_Loading) return;
                SetProgress(0.9f);
                if (!m_Allow) { EngineLoop.PostEarly(Tick); return; }
                m_Loading = true;
                DoLoad(m_Name, m_Mode);
                MarkDone();
            }
        }
    }
}
