/*
 * Keeps, for each column name, up to 100 distinct text values in the order they were first
 * recorded, and persists them as XML in a file loaded once when the instance is built. Record adds
 * values under a lock and marks the store dirty, and GetValues returns a copy with the newest
 * value first. Save writes only when dirty: it snapshots the XML under the lock, writes the file
 * outside it, and clears the dirty flag only if no new value arrived meanwhile, which a change
 * counter tracks. Default is one lazily created shared instance whose file is under the local
 * application data folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace ralroto.Services
{
    internal sealed class MainTableValueHistoryService
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode is thread-safe, so the shared instance and its file
        /// load happen once even when first used from several threads.
        /// </summary>
        private static readonly Lazy<MainTableValueHistoryService> DefaultInstance = new Lazy<MainTableValueHistoryService>(CreateDefault);
        /// <summary>
        /// Per-column cap; the 101st distinct value evicts the oldest one.
        /// </summary>
        private const int MaximumValuesPerColumn = 100;

        private readonly string _filePath;
        private readonly object _syncRoot = new object();
        private readonly Dictionary<string, ColumnValues> _valuesByColumn = new Dictionary<string, ColumnValues>(StringComparer.Ordinal);
        /// <summary>
        /// Incremented by each Record that adds a value, so Save can tell whether values arrived
        /// while it was writing.
        /// </summary>
        private int _changeVersion;
        private bool _isDirty;

        internal MainTableValueHistoryService(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("History file path must not be empty.", nameof(filePath));

            // Resolved once, so later changes of the current directory cannot move the history
            // file.
            _filePath = Path.GetFullPath(filePath);
            Load();
        }

        internal static MainTableValueHistoryService Default => DefaultInstance.Value;

        internal void Record(string columnName, string value)
        {
            // Blank column names and empty values are ignored, but whitespace-only values are
            // stored.
            if (string.IsNullOrWhiteSpace(columnName) || string.IsNullOrEmpty(value))
                return;

            lock (_syncRoot)
            {
                // A value already present returns false and leaves the counter and dirty flag
                // untouched; it also keeps its original position instead of becoming newest.
                if (!RecordUniqueValue(columnName, value))
                    return;

                _changeVersion++;
                _isDirty = true;
            }
        }

        internal IReadOnlyList<string> GetValues(string columnName)
        {
            lock (_syncRoot)
            {
                // A null name is looked up as "", which never holds values because blank names are
                // rejected both here and when loading, so an empty array comes back.
                if (!_valuesByColumn.TryGetValue(columnName ?? "", out var values))
                    return new string[0];

                // The copy is taken under the lock and reversed, so values recorded A, B, C come
                // back as C, B, A.
                string[] result = values.Ordered.ToArray();
                Array.Reverse(result);
                return result;
            }
        }

        private bool RecordUniqueValue(string columnName, string value)
        {
            if (!_valuesByColumn.TryGetValue(columnName, out var values))
            {
                values = new ColumnValues();
                _valuesByColumn.Add(columnName, values);
            }
            return values.Add(value, MaximumValuesPerColumn);
        }

        internal void Save()
        {
            XDocument document;
            int changeVersion;
            lock (_syncRoot)
            {
                if (!_isDirty)
                    return;
                // The document is built under the lock as a snapshot, while the slower file write
                // runs outside it so Record is not blocked.
                document = CreateDocument();
                changeVersion = _changeVersion;
            }

            // A failed write returns here with the dirty flag still set, so the next Save tries
            // again.
            if (!TrySave(document))
                return;

            // If Record added a value during the write, the version differs and the store stays
            // dirty, so that value is written next time.
            lock (_syncRoot)
            if (_changeVersion == changeVersion)
                _isDirty = false;
        }

        private void Load()
        {
            // A missing file simply means an empty history.
            if (!File.Exists(_filePath))
                return;

            try
            {
                // XDocument.Load parses the whole file before any value is recorded, so malformed
                // XML leaves the history empty; the next Save after a change then replaces the
                // file.
                using (XmlReader reader = CreateSecureReader())
                    LoadDocument(XDocument.Load(reader));
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("[VALUEHIST-001] Could not load main table value history: " + ex.GetType().Name + ".");
            }
        }

        private XmlReader CreateSecureReader()
        {
            // Prohibiting DTDs and clearing the resolver stops entity expansion and any lookup of
            // external resources while parsing.
            XmlReaderSettings settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null
            };
            return XmlReader.Create(_filePath, settings);
        }

        private void LoadDocument(XDocument document)
        {
            XElement root = document.Root;
            if (root == null)
                return;

            foreach (XElement column in root.Elements("column"))
            {
                string columnName = (string)column.Attribute("name") ?? "";
                foreach (XElement value in column.Elements("value"))
                {
                    // A column element with a blank name is skipped entirely; values load in file
                    // order, oldest first, so duplicates collapse and only the newest 100 survive.
                    if (string.IsNullOrWhiteSpace(columnName))
                        break;
                    RecordUniqueValue(columnName, value.Value);
                }
            }
        }

        private XDocument CreateDocument()
        {
            // Columns are sorted ordinally so the file content does not depend on dictionary
            // order.
            return new XDocument(new XElement("history",
                _valuesByColumn
                    .OrderBy(pair => pair.Key, StringComparer.Ordinal)
                    .Select(CreateColumnElement)));
        }

        private static XElement CreateColumnElement(KeyValuePair<string, ColumnValues> column)
        {
            // Values are written oldest first, the same order LoadDocument expects to restore.
            return new XElement("column", new XAttribute("name", column.Key), column.Value.Ordered.Select(value => new XElement("value", value)));
        }

        private bool TrySave(XDocument document)
        {
            // The temporary file sits beside the target with a unique name, so the previous
            // history file stays intact until the finished file replaces it.
            string temporaryPath = _filePath + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                string directoryPath = Path.GetDirectoryName(_filePath);
                if (!string.IsNullOrEmpty(directoryPath)) Directory.CreateDirectory(directoryPath);
                document.Save(temporaryPath, SaveOptions.DisableFormatting);
                ReplaceHistoryFile(temporaryPath);
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("[VALUEHIST-002] Could not save main table value history: " + ex.GetType().Name + ".");
                TryDeleteTemporaryFile(temporaryPath);
                return false;
            }
        }

        private void ReplaceHistoryFile(string temporaryPath)
        {
            // File.Replace swaps the new content into the existing file without keeping a backup
            // copy; Move is used on first save, when there is nothing to replace.
            if (File.Exists(_filePath)) File.Replace(temporaryPath, _filePath, null);
            else File.Move(temporaryPath, _filePath);
        }

        private static void TryDeleteTemporaryFile(string temporaryPath)
        {
            try
            {
                if (File.Exists(temporaryPath)) File.Delete(temporaryPath);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("[VALUEHIST-003] Could not remove a temporary history file: " + ex.GetType().Name + ".");
            }
        }

        private static MainTableValueHistoryService CreateDefault()
        {
            string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RALROTO");
            return new MainTableValueHistoryService(Path.Combine(directory, "MainTableValueHistory.xml"));
        }

        private sealed class ColumnValues
        {
            internal readonly List<string> Ordered = new List<string>();
            private readonly HashSet<string> _known = new HashSet<string>(StringComparer.Ordinal);

            internal bool Add(string value, int maximumCount)
            {
                // The set mirrors Ordered for fast duplicate checks, so both must be changed
                // together.
                if (!_known.Add(value))
                    return false;

                Ordered.Add(value);
                if (Ordered.Count <= maximumCount)
                    return true;

                // Over the cap, the oldest entry is removed from both the list and the set.
                _known.Remove(Ordered[0]);
                Ordered.RemoveAt(0);
                return true;
            }
        }
    }
}
