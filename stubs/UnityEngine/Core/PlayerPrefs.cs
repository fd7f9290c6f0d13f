// Stand-in for UnityEngine.PlayerPrefs (Unity engine): kept in a file under Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Every value is stored as an invariant-culture string in one dictionary, loaded lazily from
    /// playerprefs.json and written back only by Save. Unlike Unity, a key's type is not kept, so
    /// GetInt parses whatever was stored under that key.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly object gate = new object();
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Dictionary<string, string> Values
        {
            get
            {
                string path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
                    loadedFrom = path;
                }
                return values;
            }
        }

        internal static void Reload()
        {
            lock (gate) values = null;
        }

        static string Get(string key) { lock (gate) return Values.TryGetValue(key, out string v) ? v : null; }
        static void Set(string key, string value) { lock (gate) Values[key] = value; }

        public static int GetInt(string key, int defaultValue = 0) => int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => float.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key) ?? defaultValue;
        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static bool HasKey(string key) { lock (gate) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (gate) Values.Remove(key); }

        public static void Save()
        {
            lock (gate)
            {
                var sorted = Values.OrderBy(p => p.Key).ToDictionary(p => p.Key, p => p.Value);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(sorted));
            }
        }
    }
}
