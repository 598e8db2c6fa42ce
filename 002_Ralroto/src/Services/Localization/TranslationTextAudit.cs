/*
 * Audits translated resource strings in two ways. LocalizationTextFormat.IsCompatible compares a
 * neutral string with its translation for placeholders, line breaks, mnemonic ampersands and
 * surrounding whitespace, and SetTranslation records a FormatMismatch issue when they differ.
 * SetTranslation also groups entries by culture and neutral text, skipping listed context-specific
 * keys, and GetIssues flags every entry in a group whose translations differ. Entries build up in
 * the instance, so GetIssues should follow the SetTranslation calls; its consistency part is
 * computed when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ralroto.Models.Localization;

namespace ralroto.Services.Localization
{
    /// <summary>
    /// Provides deterministic localization format checks.
    /// </summary>
    public static class LocalizationTextFormat
    {
        /// <summary>
        /// Matches indexed placeholders with an optional alignment or format part, such as {0},
        /// {1,5} and {0:N2}.
        /// </summary>
        private static readonly Regex PlaceholderPattern = new Regex(
            @"\{\d+(?:[,:][^}]*)?\}");

        /// <summary>
        /// Counts an &amp; that starts a word and is not itself preceded by &amp;, so &amp;Open
        /// counts once and the escaped pair in &amp;&amp;Open does not count.
        /// </summary>
        private static readonly Regex MnemonicPattern = new Regex(
            @"(?<!&)&(?=\w)");

        /// <summary>Checks that a translation preserves every format contract.</summary>
        public static bool IsCompatible(string neutralText, string translatedText)
        {
            // Null counts as empty, and CRLF becomes LF so that a\r\nb and a\nb are treated as the
            // same text.
            var neutral = NormalizeLineBreaks(neutralText);
            var translated = NormalizeLineBreaks(translatedText);
            // Placeholders are sorted before comparing, so a translation may reorder them but must
            // contain exactly the same texts: {0} of {1} against {1} von {0} passes, while {0}
            // against {0:N2} fails.
            return GetPlaceholders(neutral).SequenceEqual(
                    GetPlaceholders(translated), StringComparer.Ordinal)
                && CountLineBreaks(neutral) == CountLineBreaks(translated)
                && MnemonicPattern.Matches(neutral).Count
                    == MnemonicPattern.Matches(translated).Count
                && GetLeadingWhitespace(neutral)
                    == GetLeadingWhitespace(translated)
                && GetTrailingWhitespace(neutral)
                    == GetTrailingWhitespace(translated);
        }

        private static string NormalizeLineBreaks(string text)
            => (text ?? string.Empty).Replace("\r\n", "\n");

        private static string[] GetPlaceholders(string text)
            => PlaceholderPattern.Matches(text)
                .Cast<Match>()
                .Select(match => match.Value)
                .OrderBy(value => value, StringComparer.Ordinal)
                .ToArray();

        private static int CountLineBreaks(string text)
            => text.Count(character => character == '\n');

        /// <summary>
        /// For text made only of whitespace, TrimStart leaves nothing, so the whole string counts
        /// as both leading and trailing whitespace.
        /// </summary>
        private static string GetLeadingWhitespace(string text)
            => text.Substring(0, text.Length - text.TrimStart().Length);

        private static string GetTrailingWhitespace(string text)
            => text.Substring(text.TrimEnd().Length);
    }

    /// <summary>
    /// Finds localized text that needs human review after its neutral resource set is updated.
    /// </summary>
    public sealed class TranslationTextAudit
    {
        /// <summary>
        /// Entries take the form SetName.Key, where SetName is the neutral file name without its
        /// extension, compared ordinally.
        /// </summary>
        private readonly HashSet<string> contextSpecificKeys;

        private readonly List<LocalizationAuditIssue> formatIssues =
            new List<LocalizationAuditIssue>();

        /// <summary>
        /// Keyed by culture, a newline and the neutral text, so the same neutral text under two
        /// cultures never forms one group.
        /// </summary>
        private readonly Dictionary<string, List<TranslationEntry>> entriesBySource =
            new Dictionary<string, List<TranslationEntry>>(StringComparer.Ordinal);

        /// <summary>
        /// Creates an audit that intentionally ignores keys whose values depend on screen context.
        /// </summary>
        public TranslationTextAudit(IEnumerable<string> contextSpecificKeys)
        {
            this.contextSpecificKeys = new HashSet<string>(
                contextSpecificKeys ?? Enumerable.Empty<string>(),
                StringComparer.Ordinal);
        }

        /// <summary>
        /// Adds a localized value under a stable resource-set and key identity.
        /// </summary>
        public void SetTranslation(string neutralPath, string cultureName,
            string key, string neutralText, string translatedText)
        {
            var entry = new TranslationEntry(
                neutralPath, cultureName, key, translatedText);
            // The format check runs before the context-specific skip, so those keys are still
            // checked for format and are only left out of consistency grouping.
            if (!LocalizationTextFormat.IsCompatible(neutralText, translatedText))
                formatIssues.Add(entry.CreateIssue(
                    LocalizationAuditIssueType.FormatMismatch));

            // For example, a neutral path of Resources\Main.resx with key Title is looked up as
            // Main.Title.
            if (contextSpecificKeys.Contains(GetSetName(neutralPath) + "." + key))
                return;

            var sourceKey = cultureName + "\n" + neutralText;
            if (!entriesBySource.TryGetValue(sourceKey, out List<TranslationEntry> entries))
            {
                entries = new List<TranslationEntry>();
                entriesBySource.Add(sourceKey, entries);
            }
            entries.Add(entry);
        }

        /// <summary>
        /// Returns the format and consistency issues found in the added translations.
        /// </summary>
        public IEnumerable<LocalizationAuditIssue> GetIssues()
        {
            // Every entry in a group that has more than one distinct translation is reported,
            // including those that agree with the majority; entries translated Öffnen, Öffnen and
            // Offnen produce three issues. Format issues come first in the result.
            var consistencyIssues = entriesBySource.Values
                .Where(HasDifferentTranslations)
                .SelectMany(entries => entries)
                .Select(entry => entry.CreateIssue(
                    LocalizationAuditIssueType.InconsistentTranslation));
            return formatIssues.Concat(consistencyIssues);
        }

        private static bool HasDifferentTranslations(List<TranslationEntry> entries)
            => entries.Select(entry => entry.TranslatedText)
                .Distinct(StringComparer.Ordinal).Skip(1).Any();

        private static string GetSetName(string neutralPath)
            => Path.GetFileNameWithoutExtension(neutralPath);

        /// <summary>
        /// Holds only the identity and translated text; the neutral text exists solely in the
        /// grouping key.
        /// </summary>
        private sealed class TranslationEntry
        {
            public TranslationEntry(string neutralPath, string cultureName,
                string key, string translatedText)
            {
                NeutralPath = neutralPath;
                CultureName = cultureName;
                Key = key;
                TranslatedText = translatedText ?? string.Empty;
            }

            public string NeutralPath { get; }

            public string CultureName { get; }

            public string Key { get; }

            public string TranslatedText { get; }

            public LocalizationAuditIssue CreateIssue(
                LocalizationAuditIssueType issueType)
                => new LocalizationAuditIssue(
                    issueType, NeutralPath, CultureName, Key);
        }
    }
}
