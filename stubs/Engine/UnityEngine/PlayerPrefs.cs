// Stand-in for Unity's engine API: PlayerPrefs, kept in one JSON file (stand-in-only FilePath; written on every change).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static string path;
        static Dictionary<string, object> values;

        public static string FilePath
        {
            get
            {
                if (path != null) return path;
                var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(string.IsNullOrEmpty(root) ? Path.GetTempPath() : root, "BCGame", "playerprefs.json");
            }
            set { path = value; values = null; }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                try
                {
                    if (File.Exists(FilePath))
                        foreach (var kv in JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>())
                            values[kv.Key] = kv.Value is long l ? (int)l : kv.Value is double d ? (float)d : kv.Value?.ToString();
                }
                catch (Exception e) { Debug.LogError("PlayerPrefs: cannot read " + FilePath + ": " + e.Message); }
                return values;
            }
        }

        /// <summary>
        /// Every SetInt, SetFloat or SetString rewrites the whole JSON file through Save, unlike
        /// Unity, which keeps changes in memory until Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }
        static T Get<T>(string key, T def) => Values.TryGetValue(key, out var v) && v is T t ? t : def;

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static bool HasKey(string key) => Values.ContainsKey(key);
        /// <summary>
        /// DeleteKey and DeleteAll also write the file at once, unlike Unity, which applies them on
        /// the next save.
        /// </summary>
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }

        public static void Save()
        {
            var file = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            File.WriteAllText(file, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }
}
