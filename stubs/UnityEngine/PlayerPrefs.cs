// Stand-in for UnityEngine.PlayerPrefs: typed key/value pairs kept in a JSON file (EngineHost.PlayerPrefsPath), read on first use, written on each change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;

        static Store Data
        {
            get
            {
                if (store == null)
                {
                    var path = EngineHost.PlayerPrefsPath;
                    store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
                }
                return store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Data.ints.TryGetValue(key, out int v) ? v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Data.floats.TryGetValue(key, out float v) ? v : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Data.strings.TryGetValue(key, out string v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(Data.ints, key, value);
        }

        public static void SetFloat(string key, float value)
        {
            Set(Data.floats, key, value);
        }

        public static void SetString(string key, string value)
        {
            Set(Data.strings, key, value);
        }

        public static bool HasKey(string key)
        {
            return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (Data.ints.Remove(key) | Data.floats.Remove(key) | Data.strings.Remove(key))
            {
                Save();
            }
        }

        public static void DeleteAll()
        {
            store = new Store();
            Save();
        }

        public static void Save()
        {
            EngineHost.SaveJson(EngineHost.PlayerPrefsPath, Data);
        }

        internal static void Unload()
        {
            store = null;
        }

        static void Set<T>(Dictionary<string, T> values, string key, T value)
        {
            if (values.TryGetValue(key, out T old) && EqualityComparer<T>.Default.Equals(old, value))
            {
                return;
            }
            Data.ints.Remove(key);
            Data.floats.Remove(key);
            Data.strings.Remove(key);
            values[key] = value;
            Save();
        }
    }
}
