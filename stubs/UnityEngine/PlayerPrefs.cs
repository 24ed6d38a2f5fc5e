// Stand-in for UnityEngine.PlayerPrefs: the preferences in memory.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

        public static string GetString(string key, string defaultValue) { lock (s_Values) return s_Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static string GetString(string key) => GetString(key, "");
        public static void SetString(string key, string value) { lock (s_Values) s_Values[key] = value; }
        public static int GetInt(string key, int defaultValue = 0) { lock (s_Values) return s_Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static void SetInt(string key, int value) { lock (s_Values) s_Values[key] = value; }
        public static float GetFloat(string key, float defaultValue = 0f) { lock (s_Values) return s_Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
        public static void SetFloat(string key, float value) { lock (s_Values) s_Values[key] = value; }
        public static bool HasKey(string key) { lock (s_Values) return s_Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Values) s_Values.Remove(key); }
        /// <summary>
        /// Nothing is written: the values last only as long as the process, unlike Unity, which
        /// keeps them on disk between runs.
        /// </summary>
        public static void Save() { }
    }
}
