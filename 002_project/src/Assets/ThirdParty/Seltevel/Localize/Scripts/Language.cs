using System.Globalization;

namespace AlvoVel
{
    /// <summary>
    /// Language codes as the Localize databases write them: ISO-639 language and region, lower case, "en-us".
    /// </summary>
    public static class Language
    {
        const string DEFAULT_CODE = "en-us";

        /// <summary>The system's UI language, or en-us when it names none.</summary>
        public static string GetSystemLanguageCode()
        {
            var name = CultureInfo.CurrentUICulture.Name;
            return string.IsNullOrEmpty(name) ? DEFAULT_CODE : GetLanguageCode(name);
        }

        /// <summary>The code in the databases' form: lower case, '-' between language and region.</summary>
        public static string GetLanguageCode(string languageCode)
        {
            return languageCode.Trim().Replace('_', '-').ToLowerInvariant();
        }
    }
}
