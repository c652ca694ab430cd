// Stand-in for the Unity engine's UnityEngine.PlayerPrefs: typed int/float/string values kept in memory and written
// to one JSON file, <persistentDataPath>/PlayerPrefs.json, on Save() and at process exit (as the engine saves on quit).
// The file is read again when persistentDataPath points somewhere else.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Unlike the engine's PlayerPrefs, this stub has no SetFloat, GetFloat, HasKey or DeleteKey,
    /// so the floats map is filled only when a saved file is read back.
    /// </summary>
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.json";

        class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static readonly object gate = new object();
        static Store store;
        static string loadedFile;
        static bool dirty;

        static PlayerPrefs()
        {
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                try { lock (gate) { if (dirty) Write(); } } catch (Exception) { }
            };
        }

        static Store Current()
        {
            var file = Application.persistentDataPath + "/" + FileName;
            if (store != null && file == loadedFile) return store;
            if (store != null && dirty) Write();
            loadedFile = file;
            dirty = false;
            store = Read(file);
            return store;
        }

        static Store Read(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    var s = JsonConvert.DeserializeObject<Store>(File.ReadAllText(file));
                    if (s != null)
                    {
                        if (s.ints == null) s.ints = new Dictionary<string, int>();
                        if (s.floats == null) s.floats = new Dictionary<string, float>();
                        if (s.strings == null) s.strings = new Dictionary<string, string>();
                        return s;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("PlayerPrefs: cannot read " + file + ": " + e.Message);
            }
            return new Store();
        }

        static void Write()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(loadedFile));
            var tmp = loadedFile + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(store, Formatting.Indented));
            File.Move(tmp, loadedFile, true);
            dirty = false;
        }

        static void RemoveEverywhere(Store s, string key)
        {
            s.ints.Remove(key);
            s.floats.Remove(key);
            s.strings.Remove(key);
        }

        /// <summary>Keeps the value in the map of its type, and in no other.</summary>
        static void Set<T>(Func<Store, Dictionary<string, T>> map, string key, T value)
        {
            lock (gate)
            {
                var s = Current();
                RemoveEverywhere(s, key);
                map(s)[key] = value;
                dirty = true;
            }
        }

        static T Get<T>(Func<Store, Dictionary<string, T>> map, string key, T defaultValue)
        {
            lock (gate)
            {
                T v;
                return map(Current()).TryGetValue(key, out v) ? v : defaultValue;
            }
        }

        public static void SetInt(string key, int value) { Set(s => s.ints, key, value); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(s => s.ints, key, defaultValue); }

        public static void SetString(string key, string value) { Set(s => s.strings, key, value ?? ""); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(s => s.strings, key, defaultValue); }

        public static void DeleteAll()
        {
            lock (gate)
            {
                Current();
                store = new Store();
                dirty = true;
            }
        }

        public static void Save()
        {
            lock (gate)
            {
                Current();
                Write();
            }
        }
    }
}
