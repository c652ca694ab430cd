// Stand-in for the Unity engine's UnityEngine.Application (no player): data folders, frame-rate setting, quit and
// OpenURL (printed). persistentDataPath = Application.SetPersistentDataPath(path) (stand-in helper), else env var
// GAME_DATA_PATH, else $HOME/.game-data (or <temp>/game-data when there is no home folder).
using System;
using System.IO;

namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2,
    }

    public static class Application
    {
        static readonly object gate = new object();
        static string persistentPath;

        /// <summary>Raised (after the change) when persistentDataPath is pointed elsewhere.</summary>
        internal static event Action PersistentDataPathChanged;

        public static string persistentDataPath
        {
            get
            {
                string path;
                lock (gate)
                {
                    if (persistentPath == null) persistentPath = Normalize(DefaultPersistentPath());
                    path = persistentPath;
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>Stand-in helper (not engine API): points persistentDataPath (and PlayerPrefs) at another folder;
        /// null or empty goes back to the default.</summary>
        public static void SetPersistentDataPath(string path)
        {
            lock (gate)
            {
                persistentPath = string.IsNullOrEmpty(path) ? null : Normalize(Path.GetFullPath(path));
            }
            PersistentDataPathChanged?.Invoke();
        }

        static string DefaultPersistentPath()
        {
            var env = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
            if (!string.IsNullOrEmpty(env)) return Path.GetFullPath(env);
            var home = Environment.GetEnvironmentVariable("HOME");
            if (string.IsNullOrEmpty(home)) home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (!string.IsNullOrEmpty(home)) return Path.Combine(home, ".game-data");
            return Path.Combine(Path.GetTempPath(), "game-data");
        }

        static string Normalize(string path)
        {
            return path.Replace('\\', '/').TrimEnd('/');
        }

        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;

        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void Quit()
        {
            EngineLoop.QuitRequested = true;
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
        }
    }
}
