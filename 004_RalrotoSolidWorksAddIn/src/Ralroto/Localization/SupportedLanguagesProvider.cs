/*
 * Holds a fixed table of 39 interface languages and maps a culture name onto one of them. A lookup
 * first tries a case-insensitive exact match on the full culture name. If that fails, the name is
 * turned into a CultureInfo, and its parent name is matched against each language's Iso6391 value,
 * but only when exactly one language has that value. Names that stay unresolved fall back to the
 * first table entry. All methods are stateless reads of the static table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ralroto.Localization
{
    public static class SupportedLanguagesProvider
    {
        /// <summary>
        /// Order matters here: index 0 is the default language, and the exact-name search returns
        /// the first entry that matches in this order.
        /// </summary>
        private static readonly SupportedLanguage[] languages =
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

        /// <summary>
        /// Returns the backing array itself through a read-only interface, so no copy is made on
        /// each call.
        /// </summary>
        public static IReadOnlyList<SupportedLanguage> GetAll()
        {
            return languages;
        }

        /// <summary>
        /// The default is whichever entry sits first in the table, currently the one with id 1;
        /// reordering the table changes it.
        /// </summary>
        public static SupportedLanguage GetDefault()
        {
            return languages[0];
        }

        /// <summary>
        /// Never returns null: a null, blank or unknown name yields the default. For example, "xx"
        /// fails both lookup stages and returns languages[0].
        /// </summary>
        public static SupportedLanguage GetByCultureNameOrDefault(string cultureName)
        {
            SupportedLanguage language;

            return TryGetByCultureName(cultureName, out language)
                ? language
                : GetDefault();
        }

        /// <summary>
        /// Follows the thread's current UI culture. For example, for "de-AT" the exact search looks
        /// for that name, and if it fails, the parent "de" is matched against the ISO values.
        /// </summary>
        public static SupportedLanguage GetWindowsUiLanguageOrDefault()
        {
            return GetByCultureNameOrDefault(CultureInfo.CurrentUICulture.Name);
        }

        /// <summary>
        /// Two stages: an exact culture-name match, then a unique ISO match on the parent culture.
        /// The out value is null whenever this returns false.
        /// </summary>
        public static bool TryGetByCultureName(string cultureName, out SupportedLanguage language)
        {
            language = FindExactCulture(cultureName);

            if (language != null)
                return true;

            // Reached for regional variants and neutral names that have no exact entry. The result
            // is null when the parent code is unknown or shared by several languages.
            language = FindUniqueParentCulture(cultureName);

            return language != null;
        }

        private static SupportedLanguage FindExactCulture(string cultureName)
        {
            // Null and whitespace names are rejected before the scan, so they can never match a
            // table entry.
            if (string.IsNullOrWhiteSpace(cultureName))
                return null;

            foreach (SupportedLanguage language in languages)
            {
                if (IsSameCulture(language.CultureName, cultureName))
                    return language;
            }

            return null;
        }

        private static SupportedLanguage FindUniqueParentCulture(string cultureName)
        {
            CultureInfo culture = TryCreateCulture(cultureName);

            if (culture == null)
                return null;

            return FindUniqueLanguageByIso(GetParentName(culture));
        }

        /// <summary>
        /// Scans the whole table; a second hit returns null at once, so a code shared by several
        /// entries resolves to nothing rather than to the first one. A null or unmatched code also
        /// yields null.
        /// </summary>
        private static SupportedLanguage FindUniqueLanguageByIso(string iso6391)
        {
            SupportedLanguage result = null;

            foreach (SupportedLanguage language in languages)
            {
                if (!IsSameCulture(language.Iso6391, iso6391))
                    continue;

                if (result != null)
                    return null;

                result = language;
            }

            return result;
        }

        private static CultureInfo TryCreateCulture(string cultureName)
        {
            // GetCultureInfo does not accept null, so null is screened out here and unknown names
            // are turned into null by the catch below.
            if (cultureName == null)
                return null;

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
            // For a specific culture such as "fr-CA" this gives the parent name "fr"; a neutral
            // culture has no region to strip, so its own two-letter code is used.
            return culture.IsNeutralCulture || culture.Parent == null
                ? culture.TwoLetterISOLanguageName
                : culture.Parent.Name;
        }

        private static bool IsSameCulture(string left, string right)
        {
            // Ordinal and case-insensitive, so "EN-us" equals "en-US" without any culture-specific
            // comparison rules.
            return string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
        }
    }
}
