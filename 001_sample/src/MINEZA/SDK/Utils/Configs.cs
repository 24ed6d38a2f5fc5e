using UnityEngine;

namespace MINEZA.Utils
{
    /// <summary>
    /// SDK 설정 저장소 / The SDK's persistent settings (caches, cookies, device id), kept in PlayerPrefs.
    /// </summary>
    public static class Configs
    {
        const string PREFIX = "MINEZA.";

        /// <summary>The stored value, or "" when there is none.</summary>
        public static string GetString(string key) => PlayerPrefs.GetString(PREFIX + key, "");

        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(PREFIX + key, value);
            PlayerPrefs.Save();
        }
    }
}
