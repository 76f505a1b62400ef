// Stand-in for UnityEngine.PlayerPrefs: a JSON file (PlayerPrefs.json) in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Store store;

        static string FilePath { get { return Path.Combine(Player.PersistentDataPath, "PlayerPrefs.json"); } }

        static Store Data
        {
            get
            {
                if (store == null)
                    store = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) ?? new Store() : new Store();
                return store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) { return Data.ints.TryGetValue(key, out int v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Data.floats.TryGetValue(key, out float v) ? v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Data.strings.TryGetValue(key, out string v) ? v : defaultValue; }

        /// <summary>
        /// Each setter writes the whole JSON file at once in this stub; Unity's PlayerPrefs keeps
        /// changes in memory until Save is called or the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Remove(key); Data.floats[key] = value; Save(); }
        public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value ?? ""; Save(); }

        public static void DeleteAll() { store = new Store(); Save(); }

        public static void Save()
        {
            Directory.CreateDirectory(Player.PersistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data, Formatting.Indented));
        }

        static void Remove(string key) { Data.ints.Remove(key); Data.floats.Remove(key); Data.strings.Remove(key); }

        internal static void Reset() { store = null; }
    }
}
