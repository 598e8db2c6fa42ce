/*
 * Refreshes the main table's column headers. UpdateHeaders reads the saved automatic fill rules
 * and column comments once, hides internal columns, gives evaluated columns a fixed tooltip, and
 * hands every other column to UpdateHeader. UpdateHeader resolves each column's rule, comment and
 * flags in one of two ways: from its property key, or, for a column without a key, from a saved
 * additional-property row matched by header text. It then sets the header flags, the colors and a
 * tooltip built by GetToolTip. A settings store that fails to parse does not stop the refresh:
 * ReadSettings turns its FormatException into a message that is appended to each ordinary column's
 * tooltip.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ralroto.Models.Tables;
using ralroto.Models.Windows;
using ralroto.Properties;
using ralroto.Resources;
using ralroto.Services.Localization;
using ralroto.Services.Tables;

namespace ralroto.Services.Windows
{
    internal static class MainTableHeaderService
    {
        internal static void UpdateHeaders(TableState grid)
        {
            // A null table leaves nothing to update, and in that case no settings are read at all.
            if (grid == null)
            {
                return;
            }

            // Both stores are read once for the whole refresh rather than once per column; a
            // failed read gives a null dictionary and a non-empty error text.
            string rulesError;
            Dictionary<string, string> rules = ReadSettings(
                PropertyAutomaticFillSettingsService.GetRules,
                out rulesError);
            string commentsError;
            Dictionary<string, string> comments = ReadSettings(
                PropertyCommentSettingsService.GetComments,
                out commentsError);
            // Only non-empty errors are joined, one per line. When both reads succeed, error is
            // the empty string, which UpdateHeader tests by its length.
            string error = string.Join(Environment.NewLine,
                new[] { rulesError, commentsError }.Where(value => value.Length > 0));
            // Additional property rows are loaded once and shared by every column lookup in the
            // loop.
            List<AdditionalPropertyDefinition> additional =
                AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows();
            foreach (TableColumn column in grid.Columns)
            {
                // Internal columns are hidden on every refresh and get no colors or tooltip.
                if (MainTableColumnsService.IsInternalColumn(column))
                {
                    column.Visible = false;
                    continue;
                }
                // Evaluated columns skip the rule and comment lookup entirely and never show the
                // settings error.
                if (MainTableEvaluatedColumnsService.IsEvaluatedColumn(column))
                {
                    UpdateEvaluatedHeader(column);
                    continue;
                }
                UpdateHeader(column, rules, comments, additional, error);
            }
            // Called once after all columns have changed, not once per column.
            grid.NotifyColumnsChanged();
        }

        /// <summary>
        /// A column whose index has no property key is treated as an additional property. It is
        /// matched by comparing its header text, ignoring case, with each row name after trimming:
        /// for example, a header "Finish" matches a row named " finish ". Keyed columns take their
        /// rule and comment from the dictionaries instead, and a null dictionary (unreadable
        /// settings) gives an empty value.
        /// </summary>
        private static void UpdateHeader(TableColumn column, IDictionary<string, string> rules,
            IDictionary<string, string> comments, List<AdditionalPropertyDefinition> additional, string error)
        {
            string key = MainTableColumnsService.GetPropertyKey(column.Index);
            AdditionalPropertyDefinition additionalProperty = key == null
                ? additional.FirstOrDefault(item => string.Equals(item.Name?.Trim(),
                    column.HeaderText, StringComparison.OrdinalIgnoreCase))
                : null;
            // With no key and no matching row, both the rule and the comment are empty.
            string rule = key == null ? additionalProperty?.AutomaticFillRule ?? ""
                : rules == null ? "" : PropertyAutomaticFillSettingsService.GetRule(key, rules);
            string propertyComment = key == null ? additionalProperty?.Comment ?? ""
                : comments == null ? "" : PropertyCommentSettingsService.GetComment(key, comments);
            // The drawing column falls back to a localized default comment only when no comment is
            // configured.
            string comment = key == "has_drawing" && string.IsNullOrEmpty(propertyComment)
                ? Globalization.ExistADrawingWithTheSameName : propertyComment;
            // Only file_name reads its calculation and overwrite flags from dedicated settings.
            // Every other keyed column has no matched row, so both flags default to true, as they
            // do for unmatched additional columns.
            bool isCalculationEnabled = key == "file_name"
                ? PropertyAutomaticFillSettingsService.GetFileNameCalculationEnabled()
                : additionalProperty?.IsCalculationEnabled ?? true;
            // Unreadable rules are replaced by an empty dictionary, because passing null would
            // make GetFileNameOverwriteExisting read the settings again, and that read could
            // throw.
            bool overwriteExisting = key == "file_name"
                ? PropertyAutomaticFillSettingsService.GetFileNameOverwriteExisting(rules ?? new Dictionary<string, string>())
                : additionalProperty?.OverwriteExisting ?? true;
            // Any non-empty rule, even plain literal text, marks the header as having an automatic
            // fill rule.
            column.Header.HasAutomaticFillRule = !string.IsNullOrEmpty(rule);
            column.Header.IsCalculationEnabled = isCalculationEnabled;
            column.Header.OverwriteExisting = overwriteExisting;
            column.Header.IsWrittenToSolidWorks = additionalProperty?.IsWrittenToSolidWorks ?? true;
            SetHeaderColors(column);
            // The settings error, if any, goes on a new line after the tooltip, so every ordinary
            // column reports it.
            column.ToolTipText = GetToolTip(comment, rule, column.ReadOnly, column.Header)
                + (error.Length == 0 ? "" : Environment.NewLine + error);
        }

        private static void UpdateEvaluatedHeader(TableColumn column)
        {
            SetHeaderColors(column);
            column.ToolTipText = LocalizationText.Common("EvaluatedValueColumnToolTip",
                "Values evaluated by SolidWorks: formulas and links are shown as results. Read-only. Refreshed when properties are read from files, including after saving.");
        }

        /// <summary>
        /// Only FormatException is caught, which is the type both settings readers wrap their parse
        /// failures in; any other exception still propagates. On success error stays empty, never
        /// null, which the Length check in UpdateHeaders relies on.
        /// </summary>
        private static Dictionary<string, string> ReadSettings(
            Func<Dictionary<string, string>> read,
            out string error)
        {
            error = "";
            try
            {
                return read();
            }
            catch (FormatException exception)
            {
                error = exception.Message;
                return null;
            }
        }

        /// <summary>
        /// Read-only columns get a different background and selection color from editable ones. The
        /// text color is the same for both kinds and stays unchanged when selected.
        /// </summary>
        internal static void SetHeaderColors(TableColumn column)
        {
            TableCellStyle style = column.Header.Style;
            style.BackColor = column.ReadOnly
                ? Color.FromArgb(205, 215, 227)
                : Color.FromArgb(242, 245, 249);
            style.ForeColor = Color.FromArgb(23, 32, 51);
            style.SelectionBackColor = column.ReadOnly
                ? Color.FromArgb(178, 194, 214)
                : Color.FromArgb(220, 234, 251);
            style.SelectionForeColor = style.ForeColor;
        }

        /// <summary>
        /// Builds the settings block in a fixed order: an optional calculation-disabled notice, the
        /// automatic fill line, the overwrite line, then a not-written notice. A non-empty comment
        /// goes above the block, separated by a blank line. For a read-only column with comment
        /// "Part mark", the English result is "Part mark", a blank line, then "Automatic fill:
        /// Read-only column".
        /// </summary>
        private static string GetToolTip(string comment, string rule, bool readOnly,
            TableColumnHeader header)
        {
            string description = readOnly ? LocalizationText.Common("ColumnRuleReadOnly", "Read-only column")
                : PropertyAutomaticFillSettingsService.GetRuleDescription(rule);
            string settings = LocalizationText.Common("ColumnRuleLabel", "Automatic fill") + ": " + description;
            // Read-only columns never get the calculation notice or the overwrite line. The
            // not-written notice still applies to them.
            if (!readOnly && !header.IsCalculationEnabled)
            {
                settings = LocalizationText.Common("ColumnCalculationDisabled",
                    "Calculation disabled. Enable Calculate to fill this column.")
                    + Environment.NewLine + settings;
            }
            if (!readOnly)
            {
                settings += Environment.NewLine + (header.OverwriteExisting
                    ? LocalizationText.Common("ColumnOverwriteEnabled", "Overwrite enabled: automatic fill can replace existing values.")
                    : LocalizationText.Common("ColumnOverwriteDisabled", "Overwrite disabled: automatic fill only fills empty cells."));
            }
            if (!header.IsWrittenToSolidWorks)
            {
                settings += Environment.NewLine + LocalizationText.Common("ColumnSolidWorksWriteDisabled",
                    "Not written to SolidWorks: saving to files skips this property and leaves it unchanged in the models.");
            }
            return string.IsNullOrEmpty(comment) ? settings : comment + Environment.NewLine + Environment.NewLine + settings;
        }
    }
}
