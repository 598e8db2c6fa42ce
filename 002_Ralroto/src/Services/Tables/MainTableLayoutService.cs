/*
 * Stores and restores the main table's column order, frozen boundary, column widths, row height
 * and cursor-preview options in application Settings. The layout is JSON made by
 * JavaScriptSerializer: column names in display order, plus the name of the last frozen column.
 * Widths are kept in a separate "header=width;" string. ApplySavedLayout merges the saved order
 * with the current columns and then puts additional-property columns into the requested property
 * order. Freeze, move and width edits re-pair evaluated columns and then call SaveLayout, which
 * writes only on change, updates the saved property-row order when the layout changed, and raises
 * LayoutChanged.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Web.Script.Serialization;
using ralroto.Models.Tables;
using ralroto.Properties;
using ralroto.Services.Drawings;
using ralroto.Services.Windows;

namespace ralroto.Services.Tables
{
    internal static class MainTableLayoutService
    {
        /// <summary>
        /// ColumnOrder holds column names in display order. FrozenThrough names the last frozen
        /// column, or holds no column name when nothing is frozen.
        /// </summary>
        private sealed class LayoutPreferences
        {
            public string[] ColumnOrder { get; set; } = Array.Empty<string>();

            public string FrozenThrough { get; set; } = "";
        }

        internal const int DefaultRowHeight = 48;

        internal static event EventHandler LayoutChanged;

        internal static void ApplySavedLayout(TableState table, IEnumerable<string> propertyOrder)
        {
            if (table == null)
            {
                return;
            }

            // The saved order is applied first. The property order then overrides only the slots
            // that hold additional-property columns.
            var saved = GetSavedLayout();
            var columns = GetOrderedColumns(table, saved.ColumnOrder);
            ApplyPropertyOrder(columns, propertyOrder);

            // The update is batched so the grid applies all index, frozen and height changes at
            // once. The finally block ensures EndUpdate runs even if an assignment throws.
            table.BeginUpdate();
            try
            {
                for (var i = 0; i < columns.Count; i++)
                {
                    columns[i].DisplayIndex = i;
                }

                table.FrozenColumnCount = GetFrozenColumnCount(columns, saved);
                table.RowHeight = GetRowHeight();
            }
            finally
            {
                table.EndUpdate();
            }
        }

        private static List<TableColumn> GetOrderedColumns(TableState table, IEnumerable<string> savedOrder)
        {
            var current = table.Columns.OrderBy(column => column.DisplayIndex).ToList();
            // Saved names come first, then current names, and duplicates and names without a
            // column are dropped. For example, saved B, X, A with current A, B, C gives B, A, C: X
            // is unknown, and new column C is appended.
            return (savedOrder ?? Array.Empty<string>()).Concat(current.Select(column => column.Name)).Distinct()
                .Select(name => current.FirstOrDefault(column => column.Name == name))
                .Where(column => column != null).ToList();
        }

        private static void ApplyPropertyOrder(List<TableColumn> columns, IEnumerable<string> propertyOrder)
        {
            // The dictionary requires property column names to be unique.
            var properties = columns.Where(AdditionalPropertiesService.IsAdditionalPropertyColumn)
                .ToDictionary(column => column.Name);
            // The queue holds requested names that exist, then the remaining properties in their
            // current order, each exactly once. Its length therefore equals the number of property
            // slots, so Dequeue never runs dry.
            var queue = new Queue<TableColumn>((propertyOrder ?? Array.Empty<string>()).Where(properties.ContainsKey)
                .Concat(properties.Keys).Distinct().Select(name => properties[name]));

            // Non-property columns keep their positions, and property slots are refilled in queue
            // order. For example, A, P1, B, P2 with order P2, P1 becomes A, P2, B, P1.
            for (var i = 0; i < columns.Count; i++)
            {
                if (AdditionalPropertiesService.IsAdditionalPropertyColumn(columns[i]))
                {
                    columns[i] = queue.Dequeue();
                }
            }
        }

        private static int GetFrozenColumnCount(List<TableColumn> columns, LayoutPreferences saved)
        {
            // When the last frozen name is not in the saved order, nothing is frozen.
            var index = Array.IndexOf(saved.ColumnOrder, saved.FrozenThrough);
            if (index < 0)
            {
                return 0;
            }

            // Every column saved at or before the frozen edge counts as frozen, and the count
            // reaches the last of them in the new order. For example, saved A, B, C frozen through
            // B, with new order A, C, B, gives 3, so C is frozen too.
            var frozen = new HashSet<string>(saved.ColumnOrder.Take(index + 1));
            return columns.FindLastIndex(column => frozen.Contains(column.Name)) + 1;
        }

        private static LayoutPreferences GetSavedLayout()
        {
            var saved = Settings.Default.main_table_layout;
            if (string.IsNullOrWhiteSpace(saved))
            {
                return new LayoutPreferences();
            }

            try
            {
                // A null result or a null order becomes empty, and blank or duplicate names are
                // dropped. Parse failures fall back to defaults with a warning, while other
                // exception types propagate.
                var layout = new JavaScriptSerializer()
                    .Deserialize<LayoutPreferences>(saved) ?? new LayoutPreferences();
                layout.ColumnOrder = (layout.ColumnOrder ?? Array.Empty<string>())
                    .Where(name => !string.IsNullOrWhiteSpace(name)).Distinct().ToArray();
                return layout;
            }
            catch (Exception exception)
                when (exception is ArgumentException || exception is InvalidOperationException)
            {
                Trace.TraceWarning("[MAINLAYOUT-001] Saved table layout is invalid (" + exception.GetType().Name + ").");
                return new LayoutPreferences();
            }
        }

        internal static bool IsColumnFrozen(TableState table, int columnIndex)
        {
            // A column is frozen when its display index, not its collection index, lies below the
            // frozen count.
            return table != null && columnIndex >= 0 && columnIndex < table.Columns.Count
                && table.Columns[columnIndex].DisplayIndex < table.FrozenColumnCount;
        }

        internal static void SetColumnFrozen(TableState table, int columnIndex, bool frozen)
        {
            if (table == null || columnIndex < 0 || columnIndex >= table.Columns.Count)
            {
                return;
            }

            // Freezing sets the boundary at this column, which freezes everything to its left.
            // Unfreezing clears all freezing, and the re-pairing step may then extend the boundary
            // to cover a companion column.
            table.FrozenColumnCount = frozen ? table.Columns[columnIndex].DisplayIndex + 1 : 0;
            MainTableEvaluatedColumnsService.KeepColumnsNextToProperties(table);
            SaveLayout(table);
        }

        internal static void MoveColumn(TableState table, string name, int direction)
        {
            if (table == null || direction != -1 && direction != 1)
            {
                return;
            }

            // Internal and evaluated columns are skipped, so a move steps over them. Companions
            // are brought back beside their properties by KeepColumnsNextToProperties.
            var columns = table.Columns.Where(column => !MainTableColumnsService.IsInternalColumn(column)
                && !MainTableEvaluatedColumnsService.IsEvaluatedColumn(column)).OrderBy(column => column.DisplayIndex).ToList();
            var index = columns.FindIndex(column => column.Name == name);
            var target = index + direction;
            if (index < 0 || target < 0 || target >= columns.Count)
            {
                return;
            }

            // The column takes its neighbour's display index, and the grid shifts the other
            // columns.
            columns[index].DisplayIndex = columns[target].DisplayIndex;
            MainTableEvaluatedColumnsService.KeepColumnsNextToProperties(table);
            SaveLayout(table);
        }

        internal static void SaveLayout(TableState table)
        {
            if (table == null || table.IsDisposed)
            {
                return;
            }

            var columns = table.Columns.OrderBy(column => column.DisplayIndex).ToList();
            var layout = new LayoutPreferences
            {
                ColumnOrder = columns.Select(column => column.Name).ToArray(),
                FrozenThrough = table.FrozenColumnCount == 0
                    ? "" : columns[table.FrozenColumnCount - 1].Name
            };
            var serialized = new JavaScriptSerializer().Serialize(layout);
            // Widths are keyed by header text and listed in collection order, not display order.
            var widths = string.Join(";", table.Columns.Select(
                column => column.HeaderText + "=" + column.Width)) + ";";

            // The comparison covers the whole serialized layout, so a freeze-only change also
            // counts as an order change.
            var orderChanged = Settings.Default.main_table_layout != serialized;
            if (!orderChanged && Settings.Default.main_table_columns_width == widths)
            {
                return;
            }

            Settings.Default.main_table_layout = serialized;
            Settings.Default.main_table_columns_width = widths;
            if (orderChanged)
            {
                // Saved property rows are reordered only when the layout changed, so width-only
                // saves leave them alone.
                SavePropertyOrder(columns);
            }

            SaveSettings();

            if (orderChanged)
            {
                // The event fires after saving, so handlers read the persisted settings.
                // Width-only changes do not raise it.
                LayoutChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        private static void SavePropertyOrder(List<TableColumn> columns)
        {
            // Maps each column name to its display position.
            var positions = columns.Select((column, index) => new
            {
                column.Name,
                Index = index
            }).ToDictionary(column => column.Name, column => column.Index);
            var properties = AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows();
            // OrderBy is stable, so properties without a column go last and keep their relative
            // order.
            var reordered = properties
                .OrderBy(property => positions.TryGetValue(AdditionalPropertiesService.GetColumnName(property), out var position)
                    ? position
                    : int.MaxValue)
                .ToList();
            // The rows are written only when their order actually changed.
            if (properties.SequenceEqual(reordered))
            {
                return;
            }

            AdditionalPropertySettingsService.SaveAdditionalPropertyRows(reordered);
        }

        internal static bool IsValidColumnWidth(int width)
        {
            return DrawingProcessingLayoutSettingsService.IsValidColumnWidth(width);
        }

        internal static void SetColumnWidth(TableState table, int columnIndex, int width)
        {
            if (table == null || table.IsDisposed || columnIndex < 0 || columnIndex >= table.Columns.Count)
            {
                return;
            }

            if (!IsValidColumnWidth(width))
            {
                return;
            }

            table.Columns[columnIndex].Width = width;
            table.NotifyColumnsChanged();
            SaveLayout(table);
        }

        internal static int GetRowHeight()
        {
            // The stored height is clamped, so an out-of-range setting never reaches the grid.
            return DrawingProcessingLayoutSettingsService.ClampRowHeight(Settings.Default.main_table_row_height);
        }

        internal static int SetRowHeight(TableState table, int height)
        {
            var safeHeight = DrawingProcessingLayoutSettingsService.ClampRowHeight(height);
            Settings.Default.main_table_row_height = safeHeight;
            if (table != null)
            {
                // Per-row overrides are cleared so the new default applies to every row.
                foreach (var row in table.Rows)
                {
                    row.Height = null;
                }

                table.RowHeight = safeHeight;
            }

            SaveSettings();
            LayoutChanged?.Invoke(null, EventArgs.Empty);
            return safeHeight;
        }

        internal static int GetRowHeight(TableRow row)
        {
            // The row's own height wins. Otherwise the table's height is used if it is positive,
            // and otherwise the saved setting. A null row gets the saved setting.
            return row?.Height ?? (row == null || row.Table.RowHeight <= 0 ? GetRowHeight() : row.Table.RowHeight);
        }

        internal static void SetRowHeight(TableState table, int rowIndex, int height)
        {
            if (table == null || table.IsDisposed || rowIndex < 0 || rowIndex >= table.Rows.Count)
            {
                return;
            }

            // Per-row heights are clamped but kept only on the row, not written to Settings.
            table.Rows[rowIndex].Height = DrawingProcessingLayoutSettingsService.ClampRowHeight(height);
            table.Invalidate();
        }

        internal static bool IsValidRowHeight(int height)
        {
            // A height is valid exactly when clamping leaves it unchanged.
            return height == DrawingProcessingLayoutSettingsService.ClampRowHeight(height);
        }

        internal static bool IsCursorPreviewEnabled => Settings.Default.main_table_cursor_preview_enabled;

        internal static int GetCursorPreviewSize()
        {
            return DrawingProcessingLayoutSettingsService.ClampCursorPreviewSize(Settings.Default.main_table_cursor_preview_size);
        }

        internal static void SetCursorPreviewEnabled(bool enabled)
        {
            Settings.Default.main_table_cursor_preview_enabled = enabled;
            SaveSettings();
        }

        internal static int SetCursorPreviewSize(int size)
        {
            var safeSize = DrawingProcessingLayoutSettingsService.ClampCursorPreviewSize(size);
            Settings.Default.main_table_cursor_preview_size = safeSize;
            SaveSettings();
            return safeSize;
        }

        private static void SaveSettings()
        {
            try
            {
                // Save errors of type ConfigurationErrorsException are logged as warnings and not
                // thrown, so the in-memory settings still take effect.
                Settings.Default.Save();
            }
            catch (ConfigurationErrorsException exception)
            {
                Trace.TraceWarning("[MAINLAYOUT-002] Table layout could not be saved (" + exception.GetType().Name + ").");
            }
        }
    }
}
