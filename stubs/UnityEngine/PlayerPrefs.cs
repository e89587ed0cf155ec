// Stands in for Unity's UnityEngine.PlayerPrefs, for running the game's scripts without the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    // A key/value store kept in memory; Save writes it to playerprefs.json under persistentDataPath,
    // and it is read back from there at start-up and on Host.Reset.
    public static class PlayerPrefs
    {
        internal const string FileName = "playerprefs.json";

        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private static bool loaded;

        private sealed class Stored
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        internal static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, FileName); }
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out object value) && value is int i ? i : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            return Values.TryGetValue(key, out object value) && value is float f ? f : defaultValue;
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out object value) && value is string s ? s : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value ?? "";
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        public static void DeleteAll()
        {
            Values.Clear();
        }

        public static void Save()
        {
            Stored stored = new Stored();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                switch (pair.Value)
                {
                    case int i:
                        stored.ints[pair.Key] = i;
                        break;
                    case float f:
                        stored.floats[pair.Key] = f;
                        break;
                    case string s:
                        stored.strings[pair.Key] = s;
                        break;
                }
            }
            JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true };
            // Unity keeps prefs in a per-platform store. Here Save writes one indented JSON file
            // with separate int, float and string maps, so each value keeps its type when
            // ResetState reads it back.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(stored, options));
        }

        // Called by Host.Reset: forgets unsaved values and reads the file under the current persistentDataPath.
        internal static void ResetState()
        {
            values.Clear();
            loaded = true;
            string path = FilePath;
            if (!File.Exists(path))
            {
                return;
            }
            Stored stored;
            try
            {
                stored = JsonSerializer.Deserialize<Stored>(File.ReadAllText(path));
            }
            catch (JsonException e)
            {
                Console.WriteLine("[PlayerPrefs] unreadable " + path + ": " + e.Message);
                return;
            }
            if (stored == null)
            {
                return;
            }
            foreach (KeyValuePair<string, int> pair in stored.ints ?? new Dictionary<string, int>())
            {
                values[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<string, float> pair in stored.floats ?? new Dictionary<string, float>())
            {
                values[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<string, string> pair in stored.strings ?? new Dictionary<string, string>())
            {
                values[pair.Key] = pair.Value ?? "";
            }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (!loaded)
                {
                    ResetState();
                }
                return values;
            }
        }
    }
}
