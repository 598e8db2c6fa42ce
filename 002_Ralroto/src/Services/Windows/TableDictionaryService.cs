/*
 * Lists, reads, writes, creates and deletes named dictionaries, each stored as a text file of
 * 'Text=Value' lines. Writes and deletes touch only the per-user folder. Reads fall back to a
 * legacy folder, but only for names that contain 'dictionary_', and a user file wins over a legacy
 * file of the same name. Names are checked with IsValidName before they are used as file names,
 * and entries must pass IsValidEntry before they are written, so each entry reads back as one line
 * split at its first '='.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using ralroto.Models.Windows;

namespace ralroto.Services.Windows
{
    /// <summary>
    /// Manages named value dictionaries stored as text files.
    /// </summary>
    internal sealed class TableDictionaryService
    {
        const string FileExtension = ".txt";
        const string LegacyNameMarker = "dictionary_";
        /// <summary>
        /// A legacy file qualifies only when its name contains the marker, for example
        /// materials_dictionary_1.txt.
        /// </summary>
        const string LegacyFilePattern = "*" + LegacyNameMarker + "*" + FileExtension;
        const char EntrySeparator = '=';
        const int MaxNameLength = 100;
        // UTF-8 keeps non-ASCII dictionary entries intact without changing the legacy ASCII format.
        static readonly Encoding FileEncoding = new UTF8Encoding(false);
        static readonly char[] LineBreaks = { '\r', '\n' };
        static readonly Regex ReservedNamePattern = new Regex(
            "^(CON|PRN|AUX|NUL|COM[1-9]|LPT[1-9])$",
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        readonly string userFolder;
        readonly string legacyFolder;

        public TableDictionaryService(string userFolder, string legacyFolder)
        {
            if (string.IsNullOrWhiteSpace(userFolder))
                throw new ArgumentException("[DICTIONARY-001] User folder is required.", nameof(userFolder));
            this.userFolder = userFolder;
            // A null legacy folder becomes empty, which turns off legacy lookups in GetFileNames
            // and IsLegacyName.
            this.legacyFolder = legacyFolder ?? "";
        }

        public string UserFolder { get { return userFolder; } }

        public static TableDictionaryService CreateDefault()
        {
            return new TableDictionaryService(GetDefaultUserFolder(), AppDomain.CurrentDomain.BaseDirectory);
        }

        public static string GetDefaultUserFolder()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "RALROTO",
                "Dictionaries");
        }

        public IReadOnlyList<string> GetNames()
        {
            var userNames = GetFileNames(userFolder, "*" + FileExtension);
            var legacyNames = GetFileNames(legacyFolder, LegacyFilePattern);
            // User names come first, so when the same name differs only in case between the two
            // folders, Distinct keeps the user spelling. The result is sorted without regard to
            // case.
            return userNames.Concat(legacyNames)
                .Where(IsValidName)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(name => name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        public bool IsExisting(string name)
        {
            return GetReadPath(name) != null;
        }

        public bool IsUserDictionary(string name)
        {
            if (!IsValidName(name))
                return false;
            return File.Exists(GetUserPath(name));
        }

        static IEnumerable<string> GetFileNames(string folder, string pattern)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return Enumerable.Empty<string>();
            // The extension is checked again because a three-letter extension in a search pattern
            // also matches longer extensions such as .txt1.
            return Directory.GetFiles(folder, pattern, SearchOption.TopDirectoryOnly)
                .Where(path => string.Equals(Path.GetExtension(path), FileExtension, StringComparison.OrdinalIgnoreCase))
                .Select(path => Path.GetFileNameWithoutExtension(path));
        }

        public IReadOnlyList<TableDictionaryEntry> GetEntries(string name)
        {
            var path = GetReadPath(name);
            if (path == null)
                return new List<TableDictionaryEntry>();
            // Encoding.UTF8 reads files with or without a byte order mark; lines without '=' are
            // dropped.
            return File.ReadAllLines(path, Encoding.UTF8)
                .Select(ParseEntry)
                .Where(entry => entry != null)
                .ToList();
        }

        public string[] GetMenuItems(string name)
        {
            return GetMenuItems(GetEntries(name));
        }

        public static string[] GetMenuItems(IEnumerable<TableDictionaryEntry> entries)
        {
            return (entries ?? Enumerable.Empty<TableDictionaryEntry>())
                .Where(entry => !IsBlankEntry(entry))
                .Select(FormatEntry)
                .OrderBy(line => line, StringComparer.CurrentCulture)
                .ToArray();
        }

        public void SaveEntries(string name, IList<TableDictionaryEntry> entries)
        {
            ValidateName(name);
            // Blank entries are allowed and are simply not written; any other invalid entry
            // rejects the whole save before the file is touched.
            if (entries == null || GetInvalidEntryIndex(entries) >= 0)
                throw new ArgumentException("[DICTIONARY-003] Dictionary entries are invalid.", nameof(entries));

            Directory.CreateDirectory(userFolder);
            var lines = entries.Where(entry => !IsBlankEntry(entry)).Select(FormatEntry);
            // Always writes to the user folder, so saving a dictionary that was read from the
            // legacy folder creates a user copy that hides the legacy file from then on.
            File.WriteAllLines(GetUserPath(name), lines, FileEncoding);
        }

        static TableDictionaryEntry ParseEntry(string line)
        {
            // Splits at the first '=', so 'Steel=S235=x' gives Text 'Steel' and Value 'S235=x'.
            int separatorIndex = (line ?? "").IndexOf(EntrySeparator);
            if (separatorIndex < 0)
                return null;
            return new TableDictionaryEntry(
                line.Substring(0, separatorIndex),
                line.Substring(separatorIndex + 1));
        }

        static string FormatEntry(TableDictionaryEntry entry)
        {
            return entry.Text + EntrySeparator + entry.Value;
        }

        public void CreateDictionary(string name)
        {
            ValidateName(name);
            // Checks both folders, so a legacy dictionary of the same name also blocks creation.
            if (IsExisting(name))
                throw new IOException("[DICTIONARY-004] The dictionary already exists.");

            Directory.CreateDirectory(userFolder);
            // CreateNew throws if the file appears between the check and this call; the new file
            // is empty, which GetEntries reads as no entries.
            using (new FileStream(GetUserPath(name), FileMode.CreateNew, FileAccess.Write))
            {
            }
        }

        public bool DeleteDictionary(string name)
        {
            ValidateName(name);
            // Only the user file is removed. A legacy file of the same name stays and is still
            // read, and the method returns false when only the legacy file exists.
            var path = GetUserPath(name);
            if (!File.Exists(path))
                return false;
            File.Delete(path);
            return true;
        }

        public static bool IsValidName(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name.Length > MaxNameLength)
                return false;
            // Leading or trailing whitespace and a trailing dot are rejected.
            if (name != name.Trim() || name.EndsWith(".", StringComparison.Ordinal))
                return false;
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return false;
            // Device names are rejected only on an exact match, ignoring case: 'con' and 'LPT3'
            // fail, while 'CON1' passes.
            return !ReservedNamePattern.IsMatch(name);
        }

        public static int GetInvalidEntryIndex(IList<TableDictionaryEntry> entries)
        {
            // A null list counts as having no invalid entries and returns -1.
            for (int i = 0; i < (entries != null ? entries.Count : 0); i++)
                if (!IsBlankEntry(entries[i]) && !IsValidEntry(entries[i]))
                    return i;
            return -1;
        }

        public static bool IsBlankEntry(TableDictionaryEntry entry)
        {
            return entry == null || (string.IsNullOrWhiteSpace(entry.Text) && string.IsNullOrWhiteSpace(entry.Value));
        }

        static bool IsValidEntry(TableDictionaryEntry entry)
        {
            if (string.IsNullOrWhiteSpace(entry.Text) || entry.Text.IndexOf(EntrySeparator) >= 0)
                return false;
            // Value may be empty or contain '=', because only the first '=' splits a line; a line
            // break in either part would split one entry across two lines.
            return !HasLineBreak(entry.Text) && !HasLineBreak(entry.Value);
        }

        static bool HasLineBreak(string value)
        {
            return (value ?? "").IndexOfAny(LineBreaks) >= 0;
        }

        static void ValidateName(string name)
        {
            if (!IsValidName(name))
                throw new ArgumentException("[DICTIONARY-002] Invalid dictionary name.", nameof(name));
        }

        string GetUserPath(string name)
        {
            return Path.Combine(userFolder, name + FileExtension);
        }

        string GetReadPath(string name)
        {
            if (!IsValidName(name))
                return null;
            var userPath = GetUserPath(name);
            if (File.Exists(userPath))
                return userPath;
            // Names without the marker are never read from the legacy folder.
            if (!IsLegacyName(name))
                return null;
            var legacyPath = Path.Combine(legacyFolder, name + FileExtension);
            return File.Exists(legacyPath) ? legacyPath : null;
        }

        bool IsLegacyName(string name)
        {
            return !string.IsNullOrEmpty(legacyFolder) &&
                name.IndexOf(LegacyNameMarker, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
