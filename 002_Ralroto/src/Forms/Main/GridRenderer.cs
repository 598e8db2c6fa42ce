/*
 * Maps table cells onto model objects held in a store, reading and writing each value by one of
 * three routes: additional-property columns by header text, evaluated columns through their linked
 * property column, and all other columns by field index. Writes go through WriteModelValue, which
 * may rename the file, records history for editable property columns and schedules a
 * duplicate-mark update. Static sets keyed by a packed row/column number hold duplicate,
 * highlighted, selected and related-row state across calls. GetEffectiveBackColor weighs that
 * state against user marks, allowed-value lists and the original snapshot to pick a cell's back
 * colour.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ralroto.Models;
using ralroto.Models.Tables;
using ralroto.Services;
using ralroto.Services.Tables;

namespace ralroto.Forms.Main
{
    // Общая запись/чтение/отображение ячеек для основной таблицы.
    internal static class GridRenderer
    {
        internal static void BeginUpdate(TableState grid) => grid?.BeginUpdate();

        internal static void EndUpdate(TableState grid) => grid?.EndUpdate();

        /// <summary>
        /// Finds the model by a key built from the row's path, first-load file name and
        /// configuration cells, so those three cells must already hold their values; a null row or
        /// store gives null.
        /// </summary>
        internal static SWModelsData GetModel(ModelsStore store, TableRow row)
        {
            if (row == null) return null;
            return store == null ? null : store.GetByKey(BuildRowKey(row));
        }

        /// <summary>
        /// The grid is invalidated after the count changes so that visible cells are read again
        /// from the store.
        /// </summary>
        internal static void SetRowCount(TableState grid, ModelsStore store)
        {
            if (grid == null || store == null) return;
            grid.RowCount = store.Count;
            grid.Invalidate();
        }

        /// <summary>
        /// An index with no model, or a null store, yields an empty string through GetModelValue.
        /// </summary>
        internal static string GetCellValue(TableState grid, ModelsStore store, int rowIndex, int columnIndex)
        {
            return GetModelValue(grid, store?.GetByIndex(rowIndex), columnIndex);
        }

        /// <summary>
        /// Reading also records the value in history for editable property columns, so displaying a
        /// cell has that side effect; a missing model returns "" without recording anything.
        /// </summary>
        internal static string GetModelValue(TableState grid, SWModelsData model, int columnIndex)
        {
            if (model == null) return "";
            string value = GetStoredValue(grid, model, columnIndex);
            RecordValue(grid, columnIndex, value);
            return value;
        }

        private static string GetStoredValue(TableState grid, SWModelsData model, int columnIndex)
        {
            // The dynamic check comes first, so a column that is both an additional property and
            // evaluated is read as a plain parameter.
            if (IsDynamicColumn(grid, columnIndex))
            {
                return model.GetParameterValue(grid.Columns[columnIndex].HeaderText);
            }

            if (IsEvaluatedColumn(grid, columnIndex))
            {
                // An evaluated column shows the resolved value of its linked property column; with
                // no linked column the cell reads as empty.
                TableColumn property = MainTableEvaluatedColumnsService.GetPropertyColumn(grid.Columns[columnIndex]);
                return property == null ? "" : model.GetResolvedParameterValue(property.HeaderText);
            }

            return model.GetField(columnIndex);
        }

        /// <summary>
        /// Rows without a model are ignored, so nothing is written or recorded.
        /// </summary>
        internal static void SetCellValue(TableState grid, ModelsStore store, int rowIndex, int columnIndex, string value)
        {
            SWModelsData model = store?.GetByIndex(rowIndex);
            if (model == null) return;

            WriteModelValue(grid, model, columnIndex, value);
        }

        private static void WriteModelValue(TableState grid, SWModelsData model, int columnIndex, string value)
        {
            // The rename is started before the new value is stored, while model.file_name still
            // holds the old name.
            if (columnIndex == AppServices.columns.file_name)
            {
                MainTableCellFormulaService.RenameFile(model.file_name, value);
            }

            if (IsDynamicColumn(grid, columnIndex))
            {
                model.SetParameterValue(grid.Columns[columnIndex].HeaderText, value);
            }
            else if (IsEvaluatedColumn(grid, columnIndex))
            {
                AppServices.SetResolvedValue(model, MainTableEvaluatedColumnsService.GetPropertyColumn(grid.Columns[columnIndex])?.HeaderText, value);
            }
            else
            {
                model.SetField(columnIndex, value);
            }

            // History and the duplicate-mark update follow the store, so both see the value just
            // written.
            RecordValue(grid, columnIndex, value);
            AppServices.ScheduleSameValueDuplicateMarksUpdate();
        }

        private static void RecordValue(TableState grid, int columnIndex, string value)
        {
            // Out-of-range columns and non-editable columns are skipped; a null value is recorded
            // as an empty string.
            if (grid == null || columnIndex < 0 || columnIndex >= grid.Columns.Count) return;
            if (!IsEditablePropertyColumn(grid, columnIndex)) return;
            MainTableValueHistoryService.Default.Record(grid.Columns[columnIndex].Name, value ?? "");
        }

        internal static Font GetRowFont(SWModelsData model)
        {
            return GetTableFont(model != null && model.IsAssembly());
        }

        /// <summary>
        /// Assembly rows use their own font setting and fall back to the base table font when that
        /// setting is null.
        /// </summary>
        internal static Font GetTableFont(bool isAssembly)
        {
            Font baseFont = Properties.Settings.Default.table_font;
            if (!isAssembly) return baseFont;

            return Properties.Settings.Default.table_font_assembly ?? baseFont;
        }

        internal static bool IsTableFontSetting(string name)
        {
            return name == "table_font" || name == "table_font_assembly";
        }

        /// <summary>
        /// Converts a System.Drawing font to WPF control properties; size goes from points to
        /// 1/96-inch units, so 9 pt becomes 12 and the 10 pt default becomes about 13.33. Only
        /// family, size, bold and italic carry over.
        /// </summary>
        internal static void ApplyTableFont(System.Windows.Controls.Control control, Font font)
        {
            control.FontFamily = new System.Windows.Media.FontFamily(font?.Name ?? "Segoe UI");
            control.FontSize = (font?.SizeInPoints ?? 10f) * 96f / 72f;
            control.FontWeight = font?.Bold == true ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
            control.FontStyle = font?.Italic == true ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal;
        }

        internal static void ApplyLinkStyle(TableCellStyle style, string value)
        {
            // Only values that ExternalLinkService accepts as links get the link colour and an
            // underlined font.
            if (style == null || !ExternalLinkService.IsLink(value)) return;
            style.ForeColor = LinkForeColor;
            style.Font = GetUnderlinedFont(style.Font);
        }

        /// <summary>
        /// Underlined fonts are cached per source font so repeated painting does not create a new
        /// Font each time; entries are never removed, and a null font gives null.
        /// </summary>
        private static Font GetUnderlinedFont(Font font)
        {
            if (font == null) return null;
            if (underlinedFonts.TryGetValue(font, out Font underlined)) return underlined;
            underlined = new Font(font, font.Style | FontStyle.Underline);
            underlinedFonts[font] = underlined;
            return underlined;
        }

        internal static bool IsEditablePropertyColumn(TableState grid, int columnIndex)
        {
            // Editable means not read-only and either the file-name column or an
            // additional-property column.
            if (grid == null || columnIndex < 0 || columnIndex >= grid.Columns.Count) return false;
            if (grid.Columns[columnIndex].ReadOnly) return false;
            return columnIndex == AppServices.columns.file_name || AdditionalPropertiesService.IsAdditionalPropertyColumn(grid.Columns[columnIndex]);
        }

        internal static bool IsGreyForeColumn(int columnIndex)
        {
            return columnIndex == AppServices.columns.path
                || columnIndex == AppServices.columns.name_config
                || columnIndex == AppServices.columns.file_number
                || columnIndex == AppServices.columns.file_name_first_load;
        }

        /// <summary>
        /// Compares displayed values by ordinal equality; because it goes through GetModelValue,
        /// both the current and the snapshot value pass through history recording.
        /// </summary>
        internal static bool IsChangedFromSnapshot(TableState grid, SWModelsData model, int columnIndex)
        {
            if (!IsComparedWithSnapshot(model, columnIndex)) return false;
            return !string.Equals(GetModelValue(grid, model, columnIndex), GetModelValue(grid, model.OriginalSnapshot, columnIndex), StringComparison.Ordinal);
        }

        private static bool IsComparedWithSnapshot(SWModelsData model, int columnIndex)
        {
            // Without a snapshot nothing counts as changed; the drawing and preview columns are
            // never compared.
            if (model == null || model.OriginalSnapshot == null) return false;
            return columnIndex != AppServices.columns.has_drawing
                && columnIndex != AppServices.columns.model_preview;
        }

        /// <summary>
        /// Counts only primary models, one per model with at least one changed column.
        /// </summary>
        internal static int GetUnsavedRowCount(TableState grid, ModelsStore store)
        {
            if (grid == null || store == null) return 0;

            int count = 0;
            foreach (SWModelsData model in store.GetPrimaryModels())
            {
                if (HasUnsavedValue(grid, model)) count++;
            }
            return count;
        }

        private static bool HasUnsavedValue(TableState grid, SWModelsData model)
        {
            // Uses GetStoredValue rather than GetModelValue, so this scan records no history, and
            // it skips evaluated columns; it stops at the first difference.
            for (int columnIndex = 0; columnIndex < grid.Columns.Count; columnIndex++)
            {
                if (!IsComparedWithSnapshot(model, columnIndex)) continue;
                if (IsEvaluatedColumn(grid, columnIndex)) continue;
                if (!string.Equals(GetStoredValue(grid, model, columnIndex), GetStoredValue(grid, model.OriginalSnapshot, columnIndex), StringComparison.Ordinal)) return true;
            }
            return false;
        }

        /// <summary>
        /// Puts the row in the high 32 bits and the column in the low 32 bits as unsigned, so row
        /// 3, column 5 packs to 0x0000000300000005 and a column of -1 fills the low half with ones.
        /// </summary>
        private static long PackCell(int rowIndex, int columnIndex)
        {
            return ((long)rowIndex << 32) | (uint)columnIndex;
        }

        internal static void MarkDuplicate(int rowIndex, int columnIndex)
        {
            duplicateCells.Add(PackCell(rowIndex, columnIndex));
        }

        internal static bool IsDuplicateCell(int rowIndex, int columnIndex)
        {
            return duplicateCells.Contains(PackCell(rowIndex, columnIndex));
        }

        internal static void ClearDuplicates(int columnIndex = -1)
        {
            // A negative argument clears every column at once.
            if (columnIndex < 0)
            {
                duplicateCells.Clear();
                return;
            }

            // Recovers the column from the low 32 bits; for 0x0000000300000005 the mask leaves 5,
            // and 0xFFFFFFFF casts back to -1.
            duplicateCells.RemoveWhere(packed => (int)(packed & 0xFFFFFFFF) == columnIndex);
        }

        internal static void ClearHighlightedDuplicates()
        {
            highlightedDuplicateCells.Clear();
        }

        internal static void MarkHighlightedDuplicate(int rowIndex, int columnIndex)
        {
            highlightedDuplicateCells.Add(PackCell(rowIndex, columnIndex));
        }

        internal static bool IsHighlightedDuplicateCell(int rowIndex, int columnIndex)
        {
            return highlightedDuplicateCells.Contains(PackCell(rowIndex, columnIndex));
        }

        internal static void ClearSelectedDuplicate()
        {
            selectedDuplicateRow = -1;
            selectedDuplicateColumn = -1;
            selectedDuplicateCount = 0;
        }

        /// <summary>
        /// Count shown for the one selected duplicate cell; it is reset to 0 with the -1 row and
        /// column.
        /// </summary>
        private static int selectedDuplicateCount;

        internal static void SetSelectedDuplicate(int rowIndex, int columnIndex, int count)
        {
            selectedDuplicateRow = rowIndex;
            selectedDuplicateColumn = columnIndex;
            selectedDuplicateCount = count;
        }

        internal static bool IsSelectedDuplicateCell(int rowIndex, int columnIndex)
        {
            return rowIndex == selectedDuplicateRow && columnIndex == selectedDuplicateColumn;
        }

        /// <summary>
        /// Every cell other than the selected one reports 0.
        /// </summary>
        internal static int GetSelectedDuplicateCount(int rowIndex, int columnIndex)
        {
            return IsSelectedDuplicateCell(rowIndex, columnIndex) ? selectedDuplicateCount : 0;
        }

        /// <summary>
        /// Works over every model in the store, not only primary ones.
        /// </summary>
        internal static void ClearAllMarks(ModelsStore store)
        {
            if (store == null) return;
            foreach (SWModelsData model in store.GetAll())
            {
                model.ClearMarks();
            }
        }

        internal static void ClearColumnMarks(ModelsStore store, int columnIndex)
        {
            if (store == null) return;
            foreach (SWModelsData model in store.GetAll())
            {
                model.ClearMark(columnIndex);
            }
        }

        /// <summary>
        /// Priority: user mark colour, then disallowed value, evaluated column, duplicate (when
        /// duplicateAsBackColor is true), changed from snapshot (when historyShow is true). A
        /// duplicate value in a cell with a user mark therefore shows the user colour.
        /// </summary>
        internal static Color GetEffectiveBackColor(TableState grid, SWModelsData model, int rowIndex, int columnIndex, bool historyShow, bool duplicateAsBackColor = true)
        {
            if (model == null) return Color.Empty;

            CellMark userMark = model.GetMark(columnIndex);
            if (userMark != null && !userMark.BackColor.IsEmpty)
            {
                return userMark.BackColor;
            }
            if (IsNotAllowedValue(grid, model, columnIndex))
            {
                return NotAllowedValueBackColor;
            }
            if (IsEvaluatedColumn(grid, columnIndex))
            {
                return EvaluatedValueBackColor;
            }
            if (duplicateAsBackColor && IsDuplicateCell(rowIndex, columnIndex))
            {
                return Color.LightPink;
            }
            if (historyShow && IsChangedFromSnapshot(grid, model, columnIndex))
            {
                return Color.LightGreen;
            }
            return Color.Empty;
        }

        internal static bool IsRepeatedRow(TableState grid, int rowIndex)
        {
            // Only the main grid has repeated rows; any other grid gets false.
            return ReferenceEquals(grid, AppServices.my_dataGridView_main)
                && AppServices.models_store != null
                && AppServices.models_store.IsRepeatedRow(rowIndex);
        }

        /// <summary>
        /// Replaces the whole set rather than adding to it.
        /// </summary>
        internal static void SetRelatedRows(IEnumerable<int> rows)
        {
            relatedRows.Clear();
            relatedRows.UnionWith(rows);
        }

        internal static void ClearRelatedRows()
        {
            relatedRows.Clear();
        }

        internal static bool IsRelatedRow(TableState grid, int rowIndex)
        {
            // Like repeated rows, related-row state applies only to the main grid.
            return ReferenceEquals(grid, AppServices.my_dataGridView_main) && relatedRows.Contains(rowIndex);
        }

        private static SWModelsData ResolveModel(TableState grid, ModelsStore store, int rowIndex)
        {
            if (grid == null || store == null) return null;

            // When the grid reads through ReadValue, a row index is also the store index;
            // otherwise the model is found from the key cells of the displayed row.
            if (grid.ReadValue != null)
            {
                return store.GetByIndex(rowIndex);
            }

            if (rowIndex < 0 || rowIndex >= grid.Rows.Count) return null;
            return GetModel(store, grid.Rows[rowIndex]);
        }

        private static bool IsNotAllowedValue(TableState grid, SWModelsData model, int columnIndex)
        {
            System.Collections.Generic.IReadOnlyList<string> allowed = MainTableValueLists.Current.GetAllowedValues(grid, columnIndex);
            // A null allowed list means the column is unrestricted; otherwise the stored value,
            // not a resolved one, is checked against the list.
            return allowed != null && !MainTableValueLists.IsValueInList(allowed, GetStoredValue(grid, model, columnIndex));
        }

        private static bool IsEvaluatedColumn(TableState grid, int columnIndex)
        {
            return grid != null && columnIndex >= 0 && columnIndex < grid.Columns.Count && MainTableEvaluatedColumnsService.IsEvaluatedColumn(grid.Columns[columnIndex]);
        }

        private static bool IsDynamicColumn(TableState grid, int columnIndex)
        {
            return grid != null && columnIndex >= 0 && columnIndex < grid.Columns.Count && AdditionalPropertiesService.IsAdditionalPropertyColumn(grid.Columns[columnIndex]);
        }

        internal static void SetValue(TableState grid, ModelsStore store, int rowIndex, int columnIndex, string value)
        {
            // Null becomes an empty string before it reaches the model, history or the cell.
            value = value ?? "";

            SWModelsData model = ResolveModel(grid, store, rowIndex);
            if (model != null)
            {
                WriteModelValue(grid, model, columnIndex, value);
            }

            if (grid == null) return;

            // A ReadValue grid repaints the row to read the new value back; other grids get the
            // cell written directly, even when no model was found.
            if (grid.ReadValue != null)
            {
                InvalidateRow(grid, rowIndex);
            }
            else if (rowIndex >= 0 && rowIndex < grid.Rows.Count && columnIndex >= 0 && columnIndex < grid.Rows[rowIndex].Cells.Count)
            {
                grid.Rows[rowIndex].Cells[columnIndex].Value = value;
            }
        }

        private static void InvalidateRow(TableState grid, int rowIndex)
        {
            if (grid == null || grid.IsDisposed) return;
            if (rowIndex < 0 || rowIndex >= grid.RowCount) return;
            grid.InvalidateRow(rowIndex);
        }

        internal static void SetMark(TableState grid, ModelsStore store, int rowIndex, int columnIndex, Color backColor, string toolTip)
        {
            toolTip = toolTip ?? "";

            // The mark is kept on the model so it survives repainting; only grids without
            // ReadValue also get the cell style and tooltip set directly.
            SWModelsData model = ResolveModel(grid, store, rowIndex);
            if (model != null)
            {
                model.SetMark(columnIndex, backColor, toolTip);
            }

            if (grid == null || grid.ReadValue != null) return;

            if (rowIndex >= 0 && rowIndex < grid.Rows.Count && columnIndex >= 0 && columnIndex < grid.Rows[rowIndex].Cells.Count)
            {
                grid.Rows[rowIndex].Cells[columnIndex].Style.BackColor = backColor;
                grid.Rows[rowIndex].Cells[columnIndex].ToolTipText = toolTip;
            }
        }

        private static string BuildRowKey(TableRow row)
        {
            return SWModelsData.BuildKey(CellText(row, AppServices.columns.path), CellText(row, AppServices.columns.file_name_first_load), CellText(row, AppServices.columns.name_config));
        }

        /// <summary>
        /// Out-of-range columns and null cell values both read as an empty string, so the key is
        /// still built.
        /// </summary>
        private static string CellText(TableRow row, int columnIndex)
        {
            if (columnIndex < 0 || columnIndex >= row.Cells.Count) return "";
            return Convert.ToString(row.Cells[columnIndex].Value) ?? "";
        }

        private static readonly Color LinkForeColor = Color.FromArgb(29, 78, 216);
        private static readonly Dictionary<Font, Font> underlinedFonts = new Dictionary<Font, Font>();
        /// <summary>
        /// Packed row/column numbers of cells marked as duplicates; ClearDuplicates can drop one
        /// column of them.
        /// </summary>
        private static readonly HashSet<long> duplicateCells = new HashSet<long>();
        /// <summary>
        /// Separate packed set for highlighted duplicates, cleared independently of duplicateCells.
        /// </summary>
        private static readonly HashSet<long> highlightedDuplicateCells = new HashSet<long>();
        /// <summary>
        /// -1 in both selection fields means no selected duplicate cell.
        /// </summary>
        private static int selectedDuplicateRow = -1;
        private static int selectedDuplicateColumn = -1;
        /// <summary>
        /// Row indices of the main grid that IsRelatedRow reports.
        /// </summary>
        private static readonly HashSet<int> relatedRows = new HashSet<int>();
        private static readonly Color EvaluatedValueBackColor = Color.FromArgb(238, 240, 242);
        /// <summary>
        /// Same colour that GetEffectiveBackColor uses for duplicate cells.
        /// </summary>
        internal static readonly Color BlockingProblemBackColor = Color.LightPink;
        internal static readonly Color NotAllowedValueBackColor = Color.FromArgb(254, 202, 202);
    }
}
