using System.Collections.Generic;
using UnityEngine;

namespace GarriTec
{
    /// Runtime localisation over the game's Russian-literal UI strings: translations ship as
    /// text resources (key<TAB>value, \n and \t escapes, # comments). Russian, an unknown
    /// language code or a missing resource all fall back to the string as written.
    /// A language table only needs the entries that differ from English.
    public static class Loc
    {
        public static string Lang { get; private set; } = "ru";
        private static Dictionary<string, string> s_en, s_own;

        /// Loads the translation tables for the player's language. English is the fallback
        /// for every non-Russian language.
        public static void Set(string lang)
        {
            // Unknown or null codes become "ru", so Lang is always one of Codes.
            Lang = System.Array.IndexOf(Codes, lang) >= 0 ? lang : "ru";
            if (Lang != "ru" && s_en == null)
            {
                s_en = Load("Lang/en");
            }
            // Only de, pt-br and zh load their own table. The English table stays loaded after
            // switching back to Russian.
            s_own = Lang == "ru" || Lang == "en" ? null : Load("Lang/" + Lang);
        }

        /// Language for a first-time player, taken from the OS language.
        public static string SystemDefault() => Application.systemLanguage switch
        {
            SystemLanguage.Russian or SystemLanguage.Belarusian or SystemLanguage.Ukrainian => "ru",
            SystemLanguage.German => "de",
            SystemLanguage.Portuguese => "pt-br",
            SystemLanguage.Chinese or SystemLanguage.ChineseSimplified or SystemLanguage.ChineseTraditional => "zh",
            _ => "en",
        };

        /// Culture for ToString of numbers and dates, matching the current language.
        public static System.Globalization.CultureInfo Culture() =>
            new(Lang == "en" ? "en-US" : Lang == "de" ? "de-DE" : Lang == "pt-br" ? "pt-BR" : Lang == "zh" ? "zh-CN" : "ru-RU");

        /// Reads a key<TAB>value table from a text resource; returns an empty table if it is missing.
        private static Dictionary<string, string> Load(string path)
        {
            var table = new Dictionary<string, string>();
            TextAsset asset = Resources.Load<TextAsset>(path);
            if (asset == null) return table;
            foreach (string raw in asset.text.Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                if (line.Length == 0 || line[0] == '#') continue;
                int tab = line.IndexOf('\t');
                // Lines with no tab, a leading tab or an empty value are skipped. Such keys then
                // fall back instead of mapping to blank text.
                if (tab > 0 && tab != line.Length - 1)
                {
                    // A repeated key keeps its last value. Keys are unescaped too, so they must
                    // match the literal with real newlines.
                    table[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                }
            }
            return table;
        }

        private static string Unescape(string s) => s.Replace("\\n", "\n").Replace("\\t", "\t");

        /// <summary>
        /// This array is index-aligned with Names: entry i of Names is the display name of
        /// Codes[i].
        /// </summary>
        public static readonly string[] Codes = { "ru", "en", "de", "pt-br", "zh" };
        public static readonly string[] Names = { "Русский", "English", "Deutsch", "Português", "中文" };

        public static string L(string ru)
        {
            // Until Set has run with a non-Russian code, s_en is null and every string comes back
            // unchanged. Null and empty input are returned as they are.
            if (Lang == "ru" || s_en == null || string.IsNullOrEmpty(ru)) return ru;
            // A key present in the own-language table wins. Otherwise English is used, and then
            // the Russian text, so a partial table still shows something on every line.
            if (s_own != null && s_own.TryGetValue(ru, out var t)) return t;
            return s_en.TryGetValue(ru, out var e) ? e : ru;
        }

        /// Russian game format string (with {0} placeholders) → localised format
        public static string L(string ru, params object[] args) => string.Format(L(ru), args);
    }
}
