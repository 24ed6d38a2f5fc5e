/*
 * Keeps the chosen language code in PlayerPrefs under "localize.lang" and falls back to the system
 * language code when none is saved; it also declares an interface for keyed localized values.
 */
using AlvoVel;
using UnityEngine;

namespace Seltevel
{
    public static class LanguageUtil
    {
        /// <summary>
        /// 获取语言
        /// </summary>
        public static string GetLanguage()
        {
            return PlayerPrefs.GetString("localize.lang", Language.GetSystemLanguageCode());
        }
        /// <summary>
        /// 获取语言 第一语言
        /// </summary>
        public static string GetLanguageFirst()
        {
            var lang=PlayerPrefs.GetString("localize.lang", Language.GetSystemLanguageCode());
            // For "zh-CN" the dash sits at index 2, so Substring(0,2) returns "zh"; a code without
            // a dash is returned whole.
            var iIndex=lang.IndexOf('-');
            if(iIndex==-1) 
                return lang;
            
            return lang.Substring(0,iIndex);            
        }

        /// <summary>
        /// 设置语言
        /// </summary>
        public static void SetLanguage(string language)
        {
            if (language != null)
            {
                PlayerPrefs.SetString("localize.lang", language);
            }
            else
            {
                // Null clears the saved choice, so later reads fall back to the system language.
                PlayerPrefs.DeleteKey("localize.lang");
            }

            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// 本地化结构体接口
    /// </summary>
    public interface ILocalizeStruct<T>
    {
        string Key { get; set; }

        bool IsValid();

        T Value();
    }
}
