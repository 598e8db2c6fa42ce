/*
 * Holds a fixed table of 39 supported interface languages and picks one from a culture name. A
 * lookup first tries an exact, case-insensitive culture name match. Failing that, it builds the
 * culture and matches its parent name, or a neutral culture's two-letter code, against the
 * languages' ISO codes, but only when exactly one entry shares that code. Anything that still does
 * not match falls back to the first entry of the table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ralroto.Localization
{
    public static class SupportedLanguagesProvider
    {
        public static IReadOnlyList<SupportedLanguage> GetAll()
        {
            return languages;
        }

        /// <summary>
        /// The default is whatever entry sits first in the languages array, so reordering the array
        /// changes the fallback language.
        /// </summary>
        public static SupportedLanguage GetDefault()
        {
            return languages[0];
        }

        public static SupportedLanguage GetByCultureNameOrDefault(string cultureName)
        {
            SupportedLanguage language;
            return TryGetByCultureName(cultureName, out language) ? language : GetDefault();
        }

        /// <summary>
        /// Uses the current thread's UI culture name, which goes through the same exact-then-parent
        /// lookup.
        /// </summary>
        public static SupportedLanguage GetWindowsUiLanguageOrDefault()
        {
            return GetByCultureNameOrDefault(CultureInfo.CurrentUICulture.Name);
        }

        /// <summary>
        /// For example, "uk-UA" matches exactly. "de" has no exact entry, but as a neutral culture
        /// its code "de" matches exactly one entry. When two entries share the parent's code, as
        /// with a regional Portuguese culture other than the two listed, no language is returned.
        /// </summary>
        public static bool TryGetByCultureName(string cultureName, out SupportedLanguage language)
        {
            language = FindExactCulture(cultureName);
            if (language != null)
            {
                return true;
            }

            language = FindUniqueParentCulture(cultureName);
            return language != null;
        }

        private static SupportedLanguage FindExactCulture(string cultureName)
        {
            // Null, empty and whitespace names never match exactly, but a non-null name still goes
            // on to the parent lookup.
            if (string.IsNullOrWhiteSpace(cultureName))
            {
                return null;
            }

            foreach (SupportedLanguage language in languages)
            {
                if (IsSameCulture(language.CultureName, cultureName))
                {
                    return language;
                }
            }

            return null;
        }

        private static SupportedLanguage FindUniqueParentCulture(string cultureName)
        {
            CultureInfo culture = TryCreateCulture(cultureName);
            if (culture == null)
            {
                return null;
            }

            return FindUniqueLanguageByIso(GetParentName(culture));
        }

        /// <summary>
        /// A second match returns null at once, so a code shared by several entries never selects
        /// any of them.
        /// </summary>
        private static SupportedLanguage FindUniqueLanguageByIso(string iso6391)
        {
            SupportedLanguage result = null;
            foreach (SupportedLanguage language in languages)
            {
                if (!IsSameCulture(language.Iso6391, iso6391))
                {
                    continue;
                }

                if (result != null)
                {
                    return null;
                }

                result = language;
            }

            return result;
        }

        private static CultureInfo TryCreateCulture(string cultureName)
        {
            // The null check is needed because GetCultureInfo throws on a null name. An unknown
            // name throws CultureNotFoundException, which is turned into null here.
            if (cultureName == null)
            {
                return null;
            }

            try
            {
                return CultureInfo.GetCultureInfo(cultureName);
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }

        private static string GetParentName(CultureInfo culture)
        {
            // A specific culture such as "fr-CA" yields its parent name "fr". A neutral culture
            // yields its own two-letter code.
            return culture.IsNeutralCulture || culture.Parent == null
                ? culture.TwoLetterISOLanguageName
                : culture.Parent.Name;
        }

        private static bool IsSameCulture(string left, string right)
        {
            return string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Entries that share an ISO code can only be reached by an exact culture name match.
        /// </summary>
        private static readonly SupportedLanguage[] languages = new SupportedLanguage[]
        {
            new SupportedLanguage(1, "English", "English", "en", "en", "english.png"),
            new SupportedLanguage(2, "Ukrainian", "Українська", "uk", "uk-UA", "ua.png"),
            new SupportedLanguage(3, "Esperanto", "Esperanto", "eo", "eo", "esperanto.png"),
            new SupportedLanguage(4, "Czech", "Čeština", "cs", "cs-CZ", "cz.png"),
            new SupportedLanguage(5, "French", "Français", "fr", "fr-FR", "fr.png"),
            new SupportedLanguage(6, "German", "Deutsch", "de", "de-DE", "de.png"),
            new SupportedLanguage(7, "Italian", "Italiano", "it", "it-IT", "it.png"),
            new SupportedLanguage(8, "Japanese", "日本語", "ja", "ja-JP", "jp.png"),
            new SupportedLanguage(9, "Korean", "한국어", "ko", "ko-KR", "kr.png"),
            new SupportedLanguage(10, "Polish", "Polski", "pl", "pl-PL", "pl.png"),
            new SupportedLanguage(11, "Portuguese, Brazil", "Português (Brasil)", "pt", "pt-BR", "br.png"),
            new SupportedLanguage(12, "Portuguese, Portugal", "Português (Portugal)", "pt", "pt-PT", "pt.png"),
            new SupportedLanguage(13, "Spanish", "Español", "es", "es-ES", "es.png"),
            new SupportedLanguage(14, "Spanish, Latin America", "Español (Latinoamérica)", "es", "es-419", "spanish.png"),
            new SupportedLanguage(15, "Turkish", "Türkçe", "tr", "tr-TR", "tr.png"),
            new SupportedLanguage(16, "Dutch", "Nederlands", "nl", "nl-NL", "nl.png"),
            new SupportedLanguage(17, "Danish", "Dansk", "da", "da-DK", "dk.png"),
            new SupportedLanguage(18, "Finnish", "Suomi", "fi", "fi-FI", "fi.png"),
            new SupportedLanguage(19, "Hungarian", "Magyar", "hu", "hu-HU", "hu.png"),
            new SupportedLanguage(20, "Norwegian", "Norsk bokmål", "nb", "nb-NO", "no.png"),
            new SupportedLanguage(21, "Swedish", "Svenska", "sv", "sv-SE", "se.png"),
            new SupportedLanguage(22, "Chinese, Simplified", "简体中文", "zh", "zh-Hans-CN", "cn.png"),
            new SupportedLanguage(23, "Chinese, Traditional, Taiwan", "繁體中文", "zh", "zh-Hant-TW", "tw.png"),
            new SupportedLanguage(24, "Russian", "Русский", "ru", "ru-RU", "ru.png"),
            new SupportedLanguage(25, "Slovak", "Slovenčina", "sk", "sk-SK", "sk.png"),
            new SupportedLanguage(26, "Slovenian", "Slovenščina", "sl", "sl-SI", "si.png"),
            new SupportedLanguage(27, "Malay", "Bahasa Melayu", "ms", "ms-MY", "my.png"),
            new SupportedLanguage(28, "Thai", "ไทย", "th", "th-TH", "th.png"),
            new SupportedLanguage(29, "Vietnamese", "Tiếng Việt", "vi", "vi-VN", "vn.png"),
            new SupportedLanguage(30, "Hindi", "हिन्दी", "hi", "hi-IN", "in.png"),
            new SupportedLanguage(31, "Indonesian", "Bahasa Indonesia", "id", "id-ID", "id.png"),
            new SupportedLanguage(32, "Bulgarian", "Български", "bg", "bg-BG", "bg.png"),
            new SupportedLanguage(33, "Croatian", "Hrvatski", "hr", "hr-HR", "hr.png"),
            new SupportedLanguage(34, "Serbian", "Српски", "sr", "sr-RS", "rs.png"),
            new SupportedLanguage(35, "Romanian", "Română", "ro", "ro-RO", "ro.png"),
            new SupportedLanguage(36, "Greek", "Ελληνικά", "el", "el-GR", "gr.png"),
            new SupportedLanguage(37, "Estonian", "Eesti", "et", "et-EE", "ee.png"),
            new SupportedLanguage(38, "Latvian", "Latviešu", "lv", "lv-LV", "lv.png"),
            new SupportedLanguage(39, "Lithuanian", "Lietuvių", "lt", "lt-LT", "lt.png")
        };
    }
}
