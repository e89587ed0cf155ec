// Stands in for Unity's UnityEngine.Application, for running the game's scripts without the engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Answers from static fields that the host resets, and takes its paths from the program's base
    /// directory.
    /// </summary>
    public static class Application
    {
        private static string persistentPath;

        // Scene names the host declares as part of the build; when empty, any non-empty name loads.
        internal static readonly HashSet<string> buildScenes = new HashSet<string>();

        // What the game asked for, for the host and tests to read.
        internal static string lastOpenedUrl;
        internal static bool quitCalled;

        // Lets the host pin the language instead of taking it from the current culture.
        internal static SystemLanguage? systemLanguageOverride;

        public static string persistentDataPath
        {
            get
            {
                if (persistentPath == null)
                {
                    // Defaults to a PersistentData folder beside the program, unlike Unity, which
                    // uses a per-platform location built from the company and product names.
                    persistentPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
                }
                Directory.CreateDirectory(persistentPath);
                return persistentPath;
            }
            internal set
            {
                persistentPath = value;
            }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        public static string dataPath
        {
            get { return AppContext.BaseDirectory; }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                if (systemLanguageOverride.HasValue)
                {
                    return systemLanguageOverride.Value;
                }
                CultureInfo culture = CultureInfo.CurrentUICulture;
                if (string.IsNullOrEmpty(culture.Name))
                {
                    culture = CultureInfo.CurrentCulture;
                }
                // Only Chinese, Japanese and English cultures are recognised; every other culture
                // gives Unknown, unlike Unity, which reports many more languages.
                return LanguageOf(culture.Name);
            }
        }

        public static bool isFocused { get; internal set; } = true;

        public static int targetFrameRate { get; set; } = -1;

        public static bool CanStreamedLevelBeLoaded(string levelName)
        {
            if (string.IsNullOrEmpty(levelName))
            {
                return false;
            }
            if (AssetBundle.HasScene(levelName))
            {
                return true;
            }
            return buildScenes.Count == 0 || buildScenes.Contains(levelName);
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("[OpenURL] " + url);
            lastOpenedUrl = url;
        }

        /// <summary>
        /// Only records the call and the program keeps running, unlike a Unity player, which
        /// closes.
        /// </summary>
        public static void Quit()
        {
            Console.WriteLine("[Quit]");
            quitCalled = true;
        }

        // Called by Host.Reset; the persistent path and the build scene list are the host's to set.
        internal static void ResetState()
        {
            lastOpenedUrl = null;
            quitCalled = false;
            isFocused = true;
            targetFrameRate = -1;
            systemLanguageOverride = null;
        }

        internal static SystemLanguage LanguageOf(string cultureName)
        {
            string name = cultureName ?? "";
            if (name == "zh" || name.StartsWith("zh-", StringComparison.OrdinalIgnoreCase))
            {
                bool traditional = name.Contains("Hant", StringComparison.OrdinalIgnoreCase)
                    || name.EndsWith("-TW", StringComparison.OrdinalIgnoreCase)
                    || name.EndsWith("-HK", StringComparison.OrdinalIgnoreCase)
                    || name.EndsWith("-MO", StringComparison.OrdinalIgnoreCase);
                return traditional ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
            }
            if (name == "ja" || name.StartsWith("ja-", StringComparison.OrdinalIgnoreCase))
            {
                return SystemLanguage.Japanese;
            }
            if (name == "en" || name.StartsWith("en-", StringComparison.OrdinalIgnoreCase))
            {
                return SystemLanguage.English;
            }
            return SystemLanguage.Unknown;
        }
    }
}
