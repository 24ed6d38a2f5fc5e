/*
 * Process-wide registry that answers localization lookups for the selected language. Databases are
 * kept sorted by descending priority, and ReorderDatabase picks from them the countries whose code
 * or support codes match the language. Lookups scan those countries in order, and the first hit
 * wins. Initialize loads the database asset from Resources and reads the language; SetLanguage
 * rebuilds the country list and forces every enabled localized component to refresh. EditVersion
 * is bumped on each change so components can tell their content is stale.
 */
using AlvoVel;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Seltevel
{
    public static class Localize
    {
        private const string TAG = "Localize";

        public const string PREFS_LANG_KEY = "localize.lang";

        public static bool Initialized { get; private set; }
        /// <summary>
        /// Starts at 1, and every bump skips 0. After int.MaxValue it wraps to int.MinValue and
        /// keeps counting, so it is never 0.
        /// </summary>
        public static int EditVersion { get; private set; } = 1;

        static List<LocalizeDatabase> databases = new List<LocalizeDatabase>();

        static List<LocalizeCountry> countries = new List<LocalizeCountry>();
        public static List<LocalizeCountry> Countries { get => countries; }
        /// <summary>
        /// Unique codes of every country in every registered database, whatever the selected
        /// language, in database priority order.
        /// </summary>
        public static List<string> CountryNames { get; } = new List<string>();

        /// <summary>
        /// Replaced by Initialize and SetLanguage; ReorderDatabase matches countries against it.
        /// </summary>
        static string selectLanguageCode = "en-us";


        static Font osFont;

        /// <summary>
        /// Built lazily once. The installed OS font names are searched for a fixed sequence of name
        /// fragments, and the first name containing the earliest fragment that matches is taken.
        /// The first installed font is the last fallback, and with no installed fonts at all,
        /// indexing element 0 throws.
        /// </summary>
        static Font OSFont
        {
            get
            {
                if (osFont == null)
                {
                    var installedFonts = Font.GetOSInstalledFontNames();

                    var selectFontName = installedFonts.Where( f => f.Contains( "NanumGothic" ) ).FirstOrDefault();
                    if (selectFontName == null)
                    {
                        selectFontName = installedFonts.Where( f => f.Contains( "NanumBaruenGothic" ) ).FirstOrDefault();
                        if (selectFontName == null)
                        {
                            selectFontName = installedFonts.Where( f => f.Contains( "고딕" ) ).FirstOrDefault();
                            if (selectFontName == null)
                            {
                                selectFontName = installedFonts.Where( f => f.Contains( "Gothic" ) ).FirstOrDefault();
                                if (selectFontName == null)
                                {
                                    selectFontName = installedFonts.Where( f => f.Contains( "Arial" ) ).FirstOrDefault();
                                }
                            }
                        }
                    }

                    if (selectFontName == null)
                        selectFontName = installedFonts[0];

                    // The size 16 is fixed. Initialize with reload destroys this font, so the next
                    // access rebuilds it.
                    osFont = Font.CreateDynamicFontFromOSFont( selectFontName, 16 );
                }

                return osFont;
            }
        }

        /// <summary>
        /// Reverse lookup from a value to its key, supported only for string and Sprite; any other
        /// T returns null. Only countries of the selected language are searched.
        /// </summary>
        public static string FindKey<T>(T value)
            where T : class
        {
            Initialize();

            if (typeof( T ) == typeof( string ))
            {
                for (int i = 0; i < countries.Count; ++i)
                {
                    var key = countries[i].GetKey<string>( value as string );
                    if (key != null)
                        return key;
                }
            }
            else if (typeof( T ) == typeof( Sprite ))
            {
                for (int i = 0; i < countries.Count; ++i)
                {
                    var key = countries[i].GetKey<Sprite>( value as Sprite );
                    if (key != null)
                        return key;
                }
            }

            return null;
        }

        public static LocalizeItem GetOrNull(string key)
        {
            Initialize();

            // Countries are in database priority order. With two databases of priority 10 and 0
            // that both hold the key, the priority 10 item is returned.
            for (int i = 0; i < countries.Count; ++i)
            {
                var item = countries[i].Get( key );
                if (item != null)
                    return item;
            }

            return null;
        }

        public static LocalizeItem<T> GetOrNull<T>(string key)
            where T : class
        {
            Initialize();

            for (int i = 0; i < countries.Count; ++i)
            {
                var item = countries[i].Get<T>( key );
                if (item != null)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Unlike the lookups, this does not call Initialize, so before initialization the country
        /// list is empty and it returns null. Otherwise the first matching country that has a font
        /// for the requested weight supplies it.
        /// </summary>
        public static Font GetFont(bool isBold)
        {
            for (int i = 0; i < countries.Count; ++i)
            {
                var font = countries[i].GetFont( isBold );
                if (font)
                    return font;
            }

            return null;
        }

        /// <summary>
        /// Same lookup as GetOrNull, but a missing key is logged as an error before null is
        /// returned.
        /// </summary>
        public static LocalizeItem<T> Get<T>(string key)
            where T : class
        {
            var item = GetOrNull<T>( key );
            if (item != null)
            {
                return item;
            }
            else
            {
                SLog.ErrorFormat( TAG, "Not found localize Text Key : {0}", key );

                return null;
            }
        }

        /// <summary>
        /// Lazy and idempotent: without reload, repeated calls return after the first. With reload,
        /// databases, countries and the cached OS font are dropped before loading again, so
        /// databases added through AddDatabase are dropped too.
        /// </summary>
        public static void Initialize(bool reload = false)
        {
            if (reload)
            {
                Initialized = false;
                databases.Clear();
                countries.Clear();
                if (osFont)
                    Object.DestroyImmediate( osFont );
                osFont = null;
            }
            if (Initialized)
                return;

            Initialized = true;

            // The language must be set before AddDatabase, because its reorder uses the language
            // to pick countries.
            selectLanguageCode = LanguageUtil.GetLanguage();

            SLog.Info( TAG, $"Initialize({reload})" );

            // The asset name is the TAG constant. A missing asset leaves no databases, and lookups
            // then return null.
            var databaseAsset = Resources.Load<LocalizeDatabaseAsset>( TAG );
            if (databaseAsset)
            {
                AddDatabase( databaseAsset.database );
            }

            do { EditVersion++; } while (EditVersion == 0);
        }

        public static void AddDatabase(LocalizeDatabase db)
        {
            // Adding the same instance again is ignored and does not bump EditVersion.
            if (databases.Contains( db ))
                return;

            SLog.Info( TAG, $"AddDatabase({db})" );

            databases.Add( db );
            ReorderDatabase();

            do { EditVersion++; } while (EditVersion == 0);
        }

        public static void RemoveDatabase(LocalizeDatabase db)
        {
            if (databases.Contains( db ))
            {
                SLog.Info( TAG, $"RemoveDatabase({db})" );
                databases.Remove( db );
                ReorderDatabase();
            }

            // EditVersion is bumped even when the database was not registered.
            do { EditVersion++; } while (EditVersion == 0);
        }

        public static void ReorderDatabase()
        {
            // Sorts by descending priority. List.Sort is not stable, so databases with equal
            // priority may end up in any order.
            databases.Sort( (a, b) => b.Priority.CompareTo( a.Priority ) );

            countries.Clear();

            CountryNames.Clear();

            for (int i = 0; i < databases.Count; ++i)
            {
                for (int k = 0; k < databases[i].Countries.Length; ++k)
                {
                    if (!CountryNames.Contains( databases[i].Countries[k].Code ))
                    {
                        CountryNames.Add( databases[i].Countries[k].Code );
                    }

                    if (databases[i].Countries[k].IsMatch( selectLanguageCode ))
                    {
                        SLog.Info( TAG, $"AddCountries({databases[i].Countries[k].Code})" );
                        // Init rebuilds the country's key dictionary on every reorder; a duplicate
                        // key within one country makes Dictionary.Add throw here.
                        databases[i].Countries[k].Init();
                        countries.Add( databases[i].Countries[k] );
                    }
                }
            }
        }

        public static string GetLanguage()
        {
            // Null falls back to the system language code; otherwise the selected code is
            // returned.
            if (selectLanguageCode == null)
            {
                return Language.GetSystemLanguageCode();
            }
            else
            {
                return selectLanguageCode;
            }
        }
        public static void SetLanguage(string languageCode)
        {
            SLog.Info( TAG, $"SetLanguage({languageCode})" );

            // The normalized code is stored, handed to LanguageUtil, and used by the reorder
            // below.
            selectLanguageCode = Language.GetLanguageCode( languageCode );

            LanguageUtil.SetLanguage( selectLanguageCode );

            ReorderDatabase();

            do { EditVersion++; } while (EditVersion == 0);

            // Runs after the reorder and the version bump, so components see the new countries and
            // a forced update.
            RefreshAllComponents();
        }

        static void RefreshAllComponents()
        {
            var list = BaseLocalizeComponent.localizes;
            for (int i = 0; i < list.Count; ++i)
            {
                // Forced, so each component re-applies even when its own change checks would see
                // no difference.
                list[i].OnRefresh( true );
            }
        }
    }
}
