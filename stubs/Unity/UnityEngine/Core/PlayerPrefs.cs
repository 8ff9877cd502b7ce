// Stand-in for the Unity engine API (UnityEngine.PlayerPrefs); not Unity's code.
// Backed by a JSON file under Engine.DataRoot (PlayerPrefs.json); each set is kept in memory, Save writes the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        sealed class Entry { public string Type { get; set; } public string Value { get; set; } }

        static readonly object s_Lock = new object();
        static Dictionary<string, Entry> s_Values;

        static string FilePath => Path.Combine(Engine.DataRoot, "PlayerPrefs.json");

        internal static void Reload()
        {
            // Drops the cache so the next access rereads the file; sets made since the last Save
            // are lost.
            lock (s_Lock) s_Values = null;
        }

        static Dictionary<string, Entry> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, Entry>();
                try
                {
                    // The store is loaded once, on first access. A file that cannot be read or
                    // parsed logs a warning and leaves an empty store, which the next Save writes
                    // over.
                    if (File.Exists(FilePath))
                        s_Values = JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, Entry>();
                }
                catch (Exception e) when (e is IOException || e is JsonException)
                {
                    Debug.LogWarning("PlayerPrefs file unreadable, starting empty: " + e.Message);
                }
                return s_Values;
            }
        }

        static void Set(string key, string type, string value)
        {
            lock (s_Lock) Values[key] = new Entry { Type = type, Value = value };
        }

        static Entry Get(string key)
        {
            lock (s_Lock) return Values.TryGetValue(key, out var e) ? e : null;
        }

        public static void SetInt(string key, int value) => Set(key, "int", value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, "string", value ?? string.Empty);

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue)
        {
            var e = Get(key);
            return e != null && e.Type == "int" && int.TryParse(e.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;
        }

        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue)
        {
            var e = Get(key);
            return e != null && e.Type == "float" && float.TryParse(e.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : defaultValue;
        }

        public static string GetString(string key) => GetString(key, string.Empty);
        public static string GetString(string key, string defaultValue)
        {
            var e = Get(key);
            return e != null && e.Type == "string" ? e.Value : defaultValue;
        }

        public static bool HasKey(string key) => Get(key) != null;

        public static void DeleteKey(string key)
        {
            lock (s_Lock) Values.Remove(key);
        }

        public static void Save()
        {
            string json;
            lock (s_Lock) json = JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true });
            Directory.CreateDirectory(Engine.DataRoot);
            File.WriteAllText(FilePath, json);
        }
    }
}
