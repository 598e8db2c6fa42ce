/*
 * Stores two lists of column names for the drawing processing tables in user settings, each list
 * as a single string with newline-separated names. Every read and write goes through
 * NormalizeNames. That method trims names, drops blanks and removes case-insensitive duplicates
 * while keeping the first occurrence of each in order. Any load or save failure is traced with a
 * DRAWCOLS code. A failed load then returns an empty list, and a failed save leaves the method
 * without rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ralroto.Services.Drawings
{
    /// <summary>
    /// Loads and saves named property columns and hidden columns for drawing processing tables.
    /// </summary>
    internal sealed class DrawingTableColumnsService
    {
        /// <summary>
        /// Names are joined and split on this character, so it cannot survive inside a stored name:
        /// text on either side of it comes back as two separate names.
        /// </summary>
        private const char NameSeparator = '\n';

        /// <summary>
        /// Gets the saved names of property columns.
        /// </summary>
        public IReadOnlyList<string> GetPropertyColumns()
        {
            try
            {
                return ParseNames(
                    Properties.Settings.Default.DrawingProcessingPropertyColumns);
            }
            catch (Exception exception)
            {
                Trace.TraceWarning(
                    "[DRAWCOLS-001] Could not load the saved property columns. " +
                    exception.Message);

                return new string[0];
            }
        }

        /// <summary>
        /// Saves property column names.
        /// </summary>
        public void SavePropertyColumns(IEnumerable<string> names)
        {
            try
            {
                // The setting is changed in memory before Save is called. If Save throws, the new
                // value stays in effect for this session even though it may not have been stored.
                Properties.Settings.Default.DrawingProcessingPropertyColumns =
                    SerializeNames(names);

                Properties.Settings.Default.Save();
            }
            catch (Exception exception)
            {
                Trace.TraceWarning(
                    "[DRAWCOLS-002] Could not save the property columns. " +
                    exception.Message);
            }
        }

        /// <summary>
        /// Gets the identifiers of hidden columns.
        /// </summary>
        public IReadOnlyList<string> GetHiddenColumns()
        {
            try
            {
                return ParseNames(
                    Properties.Settings.Default.DrawingProcessingHiddenColumns);
            }
            catch (Exception exception)
            {
                Trace.TraceWarning(
                    "[DRAWCOLS-003] Could not load the hidden columns. " +
                    exception.Message);

                return new string[0];
            }
        }

        /// <summary>
        /// Saves the identifiers of hidden columns.
        /// </summary>
        public void SaveHiddenColumns(IEnumerable<string> identifiers)
        {
            try
            {
                Properties.Settings.Default.DrawingProcessingHiddenColumns =
                    SerializeNames(identifiers);

                Properties.Settings.Default.Save();
            }
            catch (Exception exception)
            {
                Trace.TraceWarning(
                    "[DRAWCOLS-004] Could not save the hidden columns. " +
                    exception.Message);
            }
        }

        internal static IReadOnlyList<string> NormalizeNames(
            IEnumerable<string> names)
        {
            var result = new List<string>();
            // OrdinalIgnoreCase makes "Weight" and "WEIGHT" count as one column, and the spelling
            // seen first is the one kept.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            if (names == null)
            {
                return result;
            }

            foreach (var name in names)
            {
                // Trimming happens before the duplicate check, so " Mass " and "mass" count as the
                // same name.
                var normalized = (name ?? "").Trim();

                // seen.Add returns false for a repeat, so this single call both records a new name
                // and rejects a duplicate.
                if (normalized.Length == 0 || !seen.Add(normalized))
                {
                    continue;
                }

                result.Add(normalized);
            }

            return result;
        }

        internal static IReadOnlyList<string> ParseNames(string value)
        {
            // Example: "A\n\n b\na" splits into four parts and normalizes to ["A", "b"], because
            // the empty part is dropped and "a" repeats "A". A null setting gives an empty list.
            return NormalizeNames(
                (value ?? "").Split(new[] { NameSeparator }));
        }

        internal static string SerializeNames(IEnumerable<string> names)
        {
            // Normalizing before joining means the saved string never holds empty or repeated
            // entries. As a result, ParseNames(SerializeNames(x)) equals NormalizeNames(x) unless
            // a name contains a newline.
            return string.Join(
                NameSeparator.ToString(),
                NormalizeNames(names));
        }
    }
}
