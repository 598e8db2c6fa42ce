/*
 * Parses, validates and evaluates counter rules written as "{counter:start:grouping}", where
 * grouping is rows or files. GetValue returns the start value plus the zero-based position of the
 * cell's row or file in a sequence kept per column and rule text. Commit appends the cell's key to
 * the sequence of each counter rule in the cell's rule, whether the rule is itself a counter or a
 * formula whose auto parts hold counters. A key not yet committed gets the next free position, and
 * sequences live as long as the instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ralroto.Models;

namespace ralroto.Services
{
    internal sealed class PropertyCounterService
    {
        internal const string DefaultRule = "{counter:0001:rows}";
        private const string RulePrefix = "{counter:";

        internal static bool IsCounterRule(string rule) => rule == "{counter}" || (rule?.StartsWith(RulePrefix, StringComparison.Ordinal) ?? false);

        internal static PropertyCounterSettings Parse(string rule)
        {
            if (rule?.StartsWith(RulePrefix, StringComparison.Ordinal) != true || !rule.EndsWith("}", StringComparison.Ordinal)) throw new FormatException("[COUNTER-001] Invalid counter rule.");
            // For example, "{counter:0001:rows}" splits into "0001" and "rows".
            var options = rule.Substring(RulePrefix.Length, rule.Length - RulePrefix.Length - 1).Split(':');
            // A three-part form whose middle option is "all" or "empty", such as
            // "{counter:01:empty:files}", is also accepted; the middle option is dropped from the
            // returned settings.
            bool migratable = options.Length == 3 && (options[1] == "all" || options[1] == "empty");
            if (options.Length != 2 && !migratable) throw new FormatException("[COUNTER-004] Invalid counter options.");
            string grouping = options[options.Length - 1];
            if (grouping != "rows" && grouping != "files") throw new FormatException("[COUNTER-005] Invalid counter grouping.");
            // Called only to validate the start text; it throws on bad input.
            GetStartValue(options[0]);
            return new PropertyCounterSettings { StartText = options[0], CountByFile = grouping == "files" };
        }

        internal static string Build(PropertyCounterSettings settings)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));
            GetStartValue(settings.StartText);
            return RulePrefix + settings.StartText + ":" + (settings.CountByFile ? "files" : "rows") + "}";
        }

        private static long GetStartValue(string text)
        {
            // Only plain digits, at most 19 of them, with no sign or spaces. "9999999999999999999"
            // passes the length and digit checks, but TryParse fails on overflow, so it throws
            // too.
            if (string.IsNullOrEmpty(text) || text.Length > 19 || text.Any(character => character < '0' || character > '9') || !long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out long value))
                throw new FormatException("[COUNTER-002] Enter 1 to 19 digits, from 0 to 9223372036854775807. Leading zeros are allowed.");
            return value;
        }

        private static IEnumerable<string> GetCounterRules(string rule)
        {
            if (IsCounterRule(rule)) return new[] { rule };
            if (!PropertyFormulaService.IsFormula(rule)) return Enumerable.Empty<string>();
            // Only auto-sourced parts that are counter rules count, and duplicates are collapsed
            // so a rule is committed once per cell.
            return PropertyFormulaService.Parse(rule).Parts.Where(part => part.Source == "auto" && IsCounterRule(part.Value)).Select(part => part.Value).Distinct(StringComparer.Ordinal);
        }

        internal static string GetMigratedCounter(string rule, ref bool overwriteExisting)
        {
            var settings = Parse(rule);
            string migratedRule = Build(settings);
            // The rebuilt rule loses the middle option; "empty" turns overwriteExisting off, while
            // "all" leaves the caller's value unchanged.
            if (rule.EndsWith(":empty:rows}", StringComparison.Ordinal) || rule.EndsWith(":empty:files}", StringComparison.Ordinal)) overwriteExisting = false;
            return migratedRule;
        }

        internal string GetValue(AutomaticFillCell cell, string rule)
        {
            var settings = Parse(rule);
            var sequence = GetSequence(cell.Column, rule);
            string key = GetSequenceKey(cell, settings);
            // An uncommitted key takes the next position: start "0001" with two keys committed
            // gives position 2 and "0003" for a new row.
            if (!sequence.TryGetValue(key, out int position)) position = sequence.Count;
            long value = GetStartValue(settings.StartText);
            // Rejects any start plus position that would exceed long.MaxValue, before the addition
            // can overflow.
            if (value > long.MaxValue - position) throw new InvalidOperationException("[COUNTER-003] The counter exceeds 9223372036854775807.");
            // Padding keeps the start's width: start "007" at position 5 gives "012", while wider
            // results are not cut, so "99" at position 5 gives "104".
            return (value + position).ToString(CultureInfo.InvariantCulture).PadLeft(settings.StartText.Length, '0');
        }

        internal void Commit(AutomaticFillCell cell)
        {
            foreach (string counterRule in GetCounterRules(cell.Rule))
            {
                var sequence = GetSequence(cell.Column, counterRule);
                string key = GetSequenceKey(cell, Parse(counterRule));
                // Only the first commit of a key fixes its position, so committing a row or file
                // again does not shift later numbers.
                if (!sequence.ContainsKey(key)) sequence.Add(key, sequence.Count);
            }
        }

        /// <summary>
        /// Keyed by column index and exact rule text, so different rules in the same column count
        /// separately.
        /// </summary>
        private readonly Dictionary<Tuple<int, string>, Dictionary<string, int>> sequences = new Dictionary<Tuple<int, string>, Dictionary<string, int>>();

        private Dictionary<string, int> GetSequence(int column, string rule)
        {
            var scope = Tuple.Create(column, rule);
            if (!sequences.TryGetValue(scope, out var sequence))
            {
                // Keys compare case-insensitively, so file paths that differ only in case share
                // one number.
                sequence = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                sequences.Add(scope, sequence);
            }
            return sequence;
        }

        private static string GetSequenceKey(AutomaticFillCell cell, PropertyCounterSettings settings)
        {
            if (!settings.CountByFile) return cell.Row.ToString(CultureInfo.InvariantCulture);
            // Row grouping keys on the row index; file grouping keys on the folder plus
            // file_name_first_load, falling back to file_name.
            return System.IO.Path.Combine(cell.Model.path ?? "", cell.Model.file_name_first_load ?? cell.Model.file_name ?? "");
        }
    }
}
