using System;
using System.Globalization;

namespace Ralroto.Localization
{
    /// <summary>
    /// Stable identity for every language shown by the shared language selector.
    /// </summary>
    public sealed class SupportedLanguage
    {
        /// <summary>
        /// Only the culture name is required; the other text fields fall back to an empty string
        /// when null.
        /// </summary>
        public SupportedLanguage(int sortOrder, string englishName, string nativeName,
            string iso6391, string cultureName, string flagFileName)
        {
            if (string.IsNullOrWhiteSpace(cultureName))
                throw new ArgumentException("Culture name is required.", "cultureName");

            SortOrder = sortOrder;
            EnglishName = englishName ?? "";
            NativeName = nativeName ?? "";
            Iso6391 = iso6391 ?? "";
            CultureName = cultureName;
            FlagFileName = flagFileName ?? "";
            Culture = GetCulture(cultureName);
        }

        public int SortOrder { get; private set; }
        public string EnglishName { get; private set; }
        public string NativeName { get; private set; }
        public string Iso6391 { get; private set; }
        public string CultureName { get; private set; }
        public string FlagFileName { get; private set; }
        public CultureInfo Culture { get; private set; }
        /// <summary>
        /// The menu shows each language under its own native name.
        /// </summary>
        public string MenuText { get { return NativeName; } }

        public override string ToString() { return MenuText; }

        /// <summary>
        /// Windows knows every culture of the list; Mono lacks a few (eo, es-419, zh-Hans-CN), and
        /// those languages then read the neutral texts instead of failing the whole list.
        /// </summary>
        private static CultureInfo GetCulture(string cultureName)
        {
            try
            {
                return CultureInfo.GetCultureInfo(cultureName);
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.InvariantCulture;
            }
        }
    }
}
