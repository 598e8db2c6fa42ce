/*
 * Maps the main table's columns to stable keys and to the column states users see, reading the
 * live table from AppServices.my_dataGridView_main and the fixed column indexes from
 * AppServices.columns. Changes to additional properties go to the saved property rows first; then
 * the table's columns are synchronised from them and the hidden column indexes are saved again.
 * Fixed and evaluated columns keep their visibility in the settings string, while each additional
 * property keeps it in its own row, so a visibility change writes both stores when it touches both
 * kinds. When no table is open, reads return nothing and changes report an error code instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ralroto.Forms.Main;
using ralroto.Models;
using ralroto.Models.Tables;
using ralroto.Models.Windows;
using ralroto.Properties;
using ralroto.Services.Localization;
using ralroto.Services.Tables;
using ralroto.Services.Windows;

namespace ralroto.Services
{
    /// <summary>
    /// The main table's columns as the settings, the add-ins and the assistant see them: their
    /// keys, their visibility (saved as the hidden column indexes) and the additional property
    /// columns they add or delete.
    /// </summary>
    internal static class MainTableColumnsService
    {
        /// <summary>Key of each fixed column, by the column index AppServices.columns holds.</summary>
        private static IEnumerable<KeyValuePair<string, int>> GetFixedColumns()
        {
            // Indexes are read from AppServices.columns on each call; if two keys ever shared an
            // index, GetPropertyKey would return the one listed first here.
            var columns = AppServices.columns;
            yield return new KeyValuePair<string, int>("path", columns.path);
            yield return new KeyValuePair<string, int>("file_name", columns.file_name);
            yield return new KeyValuePair<string, int>("configuration_name", columns.name_config);
            yield return new KeyValuePair<string, int>("original_file_name", columns.file_name_first_load);
            yield return new KeyValuePair<string, int>("file_number", columns.file_number);
            yield return new KeyValuePair<string, int>("has_drawing", columns.has_drawing);
            yield return new KeyValuePair<string, int>("model_preview", columns.model_preview);
        }

        /// <summary>The key of a fixed column, or null for any other column.</summary>
        internal static string GetPropertyKey(int columnIndex)
        {
            if (columnIndex < 0) return null;
            // A linear search over the fixed columns; additional property and evaluated columns
            // give null.
            return GetFixedColumns().Where(pair => pair.Value == columnIndex).Select(pair => pair.Key).FirstOrDefault();
        }

        /// <summary>
        /// The column of a fixed key, or of the additional property that carries the key as its
        /// legacy key; -1 when the table has none.
        /// </summary>
        internal static int GetPropertyColumnIndex(string key)
        {
            if (string.IsNullOrEmpty(key)) return -1;
            // Fixed keys are checked first, so a property whose legacy key equals a fixed key is
            // never reached.
            foreach (KeyValuePair<string, int> pair in GetFixedColumns())
                if (pair.Key == key) return pair.Value;
            TableState table = AppServices.my_dataGridView_main;
            if (table == null) return -1;
            // The column must carry its property definition as Tag and still be recognised as an
            // additional property column; the first match in column order wins.
            TableColumn column = table.Columns.FirstOrDefault(item =>
                (item.Tag as AdditionalPropertyDefinition)?.LegacyKey == key && AdditionalPropertiesService.IsAdditionalPropertyColumn(item));
            return column?.Index ?? -1;
        }

        /// <summary>Columns that only identify the row: always hidden, offered to nobody.</summary>
        internal static bool IsInternalColumn(TableColumn column)
        {
            return column != null && column.Index == AppServices.columns.file_number;
        }

        internal static string GetClearanceColumnLabel()
        {
            return LocalizationText.Common("MainTableClearanceColumn", "Overall dimensions");
        }

        /// <summary>The columns users can show or hide, in screen order.</summary>
        internal static List<MainTableColumnState> GetColumns()
        {
            TableState table = AppServices.my_dataGridView_main;
            if (table == null) return new List<MainTableColumnState>();
            // The internal and evaluated columns are left out. Ordering by DisplayIndex gives the
            // order on screen, which can differ from Index once columns have been moved.
            return table.Columns
                .Where(column => !IsInternalColumn(column) && !MainTableEvaluatedColumnsService.IsEvaluatedColumn(column))
                .OrderBy(column => column.DisplayIndex)
                .Select(CreateState)
                .ToList();
        }

        /// <summary>
        /// Applies the changes by column name (or title). One column always stays visible, so a
        /// change that would hide every column is refused whole.
        /// </summary>
        internal static ColumnsVisibilityResult SetVisibility(IList<ColumnVisibilityUpdate> updates)
        {
            TableState table = AppServices.my_dataGridView_main;
            if (table == null) return ColumnsVisibilityResult.Failed("[COLUMNS-001] The main table is not open.");
            List<string> unknown = new List<string>();
            Dictionary<TableColumn, bool> changes = new Dictionary<TableColumn, bool>();
            // A null list acts as empty. When the same column is named twice, the last update wins
            // because the dictionary is keyed by column, and unknown names are collected without
            // stopping the others.
            foreach (ColumnVisibilityUpdate update in updates ?? new List<ColumnVisibilityUpdate>())
            {
                TableColumn column = FindColumn(table, update.Name);
                if (column == null) unknown.Add(update.Name);
                else changes[column] = update.IsVisible;
            }
            // Checked before anything is touched, by overlaying the pending changes on the listed
            // columns' current state: with A shown and B and C hidden, hiding A leaves none
            // visible, so the whole request is refused. An empty request also fails when no listed
            // column is visible now.
            bool anyVisible = GetColumns().Any(state =>
            {
                TableColumn column = table.Columns[state.Index];
                return changes.ContainsKey(column) ? changes[column] : column.Visible;
            });
            if (!anyVisible) return ColumnsVisibilityResult.Failed("[COLUMNS-002] At least one column must stay visible.");
            if (changes.Count > 0)
            {
                List<AdditionalPropertyDefinition> rows = AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows();
                bool rowsChanged = false;
                foreach (KeyValuePair<TableColumn, bool> change in changes)
                {
                    // An additional property column also keeps its visibility in its saved row, so
                    // the row is updated to match; the rows are saved once, and only if some row
                    // actually changed.
                    change.Key.Visible = change.Value;
                    AdditionalPropertyDefinition row = FindRow(rows, change.Key);
                    if (row != null && row.IsVisible != change.Value)
                    {
                        row.IsVisible = change.Value;
                        rowsChanged = true;
                    }
                }
                if (rowsChanged) AdditionalPropertySettingsService.SaveAdditionalPropertyRows(rows);
                // Evaluated columns are synchronised after the new visibility is set, then the
                // hidden indexes are saved, and the table is notified last, after all state is
                // written.
                MainTableEvaluatedColumnsService.SynchronizeColumns(table);
                SaveVisibility(table);
                table.NotifyColumnsChanged();
            }
            // Success carries the columns read again after the changes, plus the names that
            // matched nothing.
            return ColumnsVisibilityResult.Success(GetColumns(), unknown);
        }

        /// <summary>Saves the indexes of the hidden columns, for example "0;3;4".</summary>
        internal static void SaveVisibility(TableState table)
        {
            if (table == null) return;
            // Additional property columns are left out because their visibility lives in their
            // rows; the invariant culture keeps the digits readable by GetHiddenColumnIndexes.
            Settings.Default.columns_visibility = string.Join(";", table.Columns
                .Where(column => !column.Visible && !AdditionalPropertiesService.IsAdditionalPropertyColumn(column))
                .Select(column => column.Index.ToString(CultureInfo.InvariantCulture)));
            Settings.Default.Save();
        }

        internal static IEnumerable<int> GetHiddenColumnIndexes(string saved)
        {
            foreach (string item in (saved ?? "").Split(';'))
            {
                int index;
                // NumberStyles.None accepts digits only, so "0; 3;x;-2" yields 0 and 3, while
                // empty items and a null string yield nothing; items are read lazily as the caller
                // enumerates.
                if (int.TryParse(item.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out index)) yield return index;
            }
        }

        /// <summary>
        /// Adds an additional property and its column; an existing property of that name is
        /// returned as it is (created false). Null, with an error, for an empty name.
        /// </summary>
        internal static MainTableColumnState CreateAdditionalPropertyColumn(string name, bool isVisible, out bool created, out string error)
        {
            created = false;
            error = "";
            name = (name ?? "").Trim();
            TableState table = AppServices.my_dataGridView_main;
            // The name is checked before the table, so an empty name reports COLUMNS-003 even when
            // no table is open.
            if (name.Length == 0)
            {
                error = "[COLUMNS-003] The property name is required.";
                return null;
            }
            if (table == null)
            {
                error = "[COLUMNS-001] The main table is not open.";
                return null;
            }
            List<AdditionalPropertyDefinition> rows = AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows();
            // Names are compared trimmed and without case; for an existing property nothing is
            // saved and isVisible is not applied.
            if (!rows.Any(row => string.Equals((row.Name ?? "").Trim(), name, StringComparison.OrdinalIgnoreCase)))
            {
                rows.Add(new AdditionalPropertyDefinition(name, isVisible));
                AdditionalPropertySettingsService.SaveAdditionalPropertyRows(rows);
                // The rows are saved before the columns are synchronised from them, and the hidden
                // indexes are then saved again.
                AdditionalPropertiesService.SynchronizeColumns(table);
                SaveVisibility(table);
                created = true;
            }
            // The column is found by header text, without case; if none exists, the call fails
            // with COLUMNS-004 even though created may already be true.
            TableColumn column = table.Columns.FirstOrDefault(item => AdditionalPropertiesService.IsAdditionalPropertyColumn(item)
                && string.Equals(item.HeaderText, name, StringComparison.OrdinalIgnoreCase));
            if (column == null)
            {
                error = "[COLUMNS-004] The column of property \"" + name + "\" was not created.";
                return null;
            }
            return CreateState(column);
        }

        internal static bool DeleteAdditionalPropertyColumn(string name, out string error)
        {
            error = "";
            TableState table = AppServices.my_dataGridView_main;
            List<AdditionalPropertyDefinition> rows = AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows();
            // Every row with the name is removed, compared trimmed and without case, so duplicates
            // go together.
            int removed = rows.RemoveAll(row => string.Equals((row.Name ?? "").Trim(), (name ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
            if (removed == 0)
            {
                error = "[COLUMNS-005] No additional property is named \"" + name + "\".";
                return false;
            }
            AdditionalPropertySettingsService.SaveAdditionalPropertyRows(rows);
            // With no table open, only the saved rows change.
            if (table != null)
            {
                AdditionalPropertiesService.SynchronizeColumns(table);
                SaveVisibility(table);
            }
            return true;
        }

        private static MainTableColumnState CreateState(TableColumn column)
        {
            return new MainTableColumnState(column.Index, column.Name, column.HeaderText, column.Visible,
                AdditionalPropertiesService.IsAdditionalPropertyColumn(column));
        }

        private static TableColumn FindColumn(TableState table, string name)
        {
            // An exact, case-sensitive Name match is tried before a header-text match without
            // case, so one column's name wins over another column's title; the internal column is
            // never found and ends among the unknown names.
            return table.Columns.FirstOrDefault(column => !IsInternalColumn(column) && column.Name == name)
                ?? table.Columns.FirstOrDefault(column => !IsInternalColumn(column)
                    && string.Equals(column.HeaderText, name, StringComparison.OrdinalIgnoreCase));
        }

        private static AdditionalPropertyDefinition FindRow(List<AdditionalPropertyDefinition> rows, TableColumn column)
        {
            if (!AdditionalPropertiesService.IsAdditionalPropertyColumn(column)) return null;
            // Rows are matched through the column name AdditionalPropertiesService derives from
            // the row, not by header text; fixed columns get no row.
            return rows.FirstOrDefault(row => AdditionalPropertiesService.GetColumnName(row) == column.Name);
        }
    }
}
