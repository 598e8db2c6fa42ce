using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using ralroto.Models;
using ralroto.Models.Tables;
using ralroto.Resources;
using ralroto.Services;
using ralroto.Services.Access;
using ralroto.Services.Tables;

namespace ralroto.Forms.Main
{
    /// <summary>
    /// Shared state of the main window: the models store, the main table, the edit history, the
    /// progress of long jobs and the column indexes. MainForm fills the references when it is
    /// built; services and dialogs reach them from here.
    /// </summary>
    internal static partial class AppServices
    {
        internal static TableState my_dataGridView_main;
        internal static ModelsStore models_store = new ModelsStore(() => DesktopAccessService.Current.GetCurrentModelLimit());
        internal static string my_main_assembly_path = "";
        /// <summary>File names as first loaded, before renames; null when nothing was loaded.</summary>
        internal static string[] files_first_load;
        internal static ArrayList selected_cells = new ArrayList();
        internal static readonly columns_class columns = new columns_class();
        internal static readonly history_class history = new history_class();
        internal static readonly load_process_class load_process = new load_process_class();
        internal static readonly context_menu_data context_menu_class = new context_menu_data();
        internal static readonly preview_data preview_class = new preview_data();
        internal static readonly service_class service = new service_class();
        internal static bool IsSameValueCheckEnabled { get; set; }

        private static bool sameValueUpdatePending;

        /// <summary>Property links a fill command writes ("SW-Mass@Part1.SLDPRT" and the like).</summary>
        internal enum link_type_e
        {
            material,
            mass,
            volume,
            surface,
            density,
            center_of_mass_x,
            center_of_mass_y,
            center_of_mass_z
        }

        /// <summary>Indexes of the fixed main-table columns; -1 for a column the table lacks.</summary>
        internal sealed class columns_class
        {
            internal int path = -1;
            internal int file_name = -1;
            internal int name_config = -1;
            internal int file_name_first_load = -1;
            internal int file_number = -1;
            internal int has_drawing = -1;
            internal int model_preview = -1;
            internal int description = -1;
            internal int nomination = -1;
            internal int project = -1;
            internal int position = -1;
            internal int thickness = -1;
            internal int width = -1;
            internal int length = -1;
            internal int autor = -1;
            internal int checker = -1;
            internal int approver = -1;
            internal int material = -1;
            internal int material_calculated = -1;
            internal int weight = -1;
            internal int weight_calculated = -1;

            /// <summary>
            /// Points each property index at the column of its property, as the column service
            /// finds it by key, and each calculated one at that column's evaluated column.
            /// </summary>
            internal void SetPropertyColumns()
            {
                Func<string, int> find = MainTableColumnsService.GetPropertyColumnIndex;
                description = find("description"); nomination = find("name"); project = find("project"); position = find("position");
                thickness = find("height"); width = find("width"); length = find("length");
                autor = find("author"); checker = find("checked_by"); approver = find("approved_by");
                material = find("material"); weight = find("weight");
                material_calculated = GetEvaluatedColumnIndex(material);
                weight_calculated = GetEvaluatedColumnIndex(weight);
            }

            private static int GetEvaluatedColumnIndex(int column)
            {
                return column < 0 ? -1 : MainTableEvaluatedColumnsService.GetEvaluatedColumn(my_dataGridView_main.Columns[column])?.Index ?? -1;
            }
        }

        /// <summary>
        /// Undo history: each entry is { previous value, column, row, step key }. Entries written
        /// inside one RunAsOneStep share a step key and are undone together.
        /// </summary>
        internal sealed class history_class
        {
            private object currentStep;
            private int nextStep;

            internal readonly ArrayList text_thread = new ArrayList();
            /// <summary>True while changed cells are shown in colour.</summary>
            internal bool my_datagridview_history_show = true;

            internal void write_history(string previousValue, int column, int row)
            {
                text_thread.Add(new object[] { previousValue ?? "", column, row, currentStep ?? ++nextStep });
                UpdateUndoCounter();
            }

            internal object GetStepKey(object entry)
            {
                object[] step = entry as object[];
                return step != null && step.Length > 3 ? step[3] : null;
            }

            internal void RunAsOneStep(Action action)
            {
                RunAsOneStep<object>(() => { action(); return null; });
            }

            internal T RunAsOneStep<T>(Func<T> action)
            {
                // A nested call joins the step already open.
                if (currentStep != null) return action();
                currentStep = ++nextStep;
                try
                {
                    return action();
                }
                finally
                {
                    currentStep = null;
                    UpdateUndoCounter();
                }
            }

            /// <summary>Shows the number of steps that can be undone.</summary>
            internal void UpdateUndoCounter()
            {
                int steps = text_thread.Cast<object>().Select(GetStepKey).Distinct().Count();
                if (service.tool_strip_status_label_ctrl_z != null)
                    service.tool_strip_status_label_ctrl_z.Text = steps == 0 ? "" : "Ctrl+Z: " + steps.ToString(CultureInfo.CurrentCulture);
            }

            internal void show_changed_cells()
            {
                my_dataGridView_main?.Invalidate();
            }
        }

        /// <summary>Progress of a long job; the progress dialog polls it and sets cancel.</summary>
        internal sealed class load_process_class
        {
            internal bool cancel;
            internal int maximum;
            internal int value;
            internal bool load_form_is_run;
        }

        internal sealed class context_menu_data
        {
            /// <summary>Column the column menu was opened on.</summary>
            internal int column_index = -1;
            /// <summary>{ row, column } of the cell the cell menu was opened on.</summary>
            internal object[] cell_param = { -1, -1 };
            /// <summary>Values read from each file, by "path\file name".</summary>
            internal Dictionary<string, string[]> all_data_from_file = new Dictionary<string, string[]>();
            /// <summary>Values read from each file, by file number.</summary>
            internal Dictionary<int, string[]> all_data_from_file_by_number = new Dictionary<int, string[]>();
        }

        internal sealed class preview_data
        {
            /// <summary>Keys of the models whose preview image was saved.</summary>
            internal ArrayList images_preview;
            /// <summary>Folder the preview images are saved in.</summary>
            internal string images_preview_path;
        }

        internal sealed class service_class
        {
            internal StatusValue tool_strip_status_label_counter;
            internal StatusValue tool_strip_status_label_time;
            internal StatusValue tool_strip_status_label_ctrl_z;
        }

        internal static int GetMainTableRowCount()
        {
            return models_store == null ? 0 : models_store.Count;
        }

        /// <summary>Rows with a selected cell, in table order.</summary>
        internal static List<int> GetSelectedRowIndexes()
        {
            if (my_dataGridView_main == null) return new List<int>();
            return my_dataGridView_main.SelectedCells.Select(cell => cell.RowIndex).Where(row => row >= 0).Distinct().OrderBy(row => row).ToList();
        }

        /// <summary>
        /// Selects rows by kind, or the given row indexes; add keeps the current selection.
        /// Indexes outside the table come back as UnknownRows.
        /// </summary>
        internal static MainTableSelectionResult SelectMainTableRows(MainTableSelectionMode mode, IEnumerable<int> rows, bool add)
        {
            TableState table = my_dataGridView_main;
            if (table == null || models_store == null) return MainTableSelectionResult.Failed("[MAINTABLE-001] The main table is not open.");
            if (!table.EndEdit()) return MainTableSelectionResult.Failed("[MAINTABLE-002] The cell being edited could not be saved.");
            int count = Math.Min(table.RowCount, models_store.Count);
            List<int> unknown = new List<int>();
            List<int> selected = new List<int>();
            for (int row = 0; row < count; row++)
            {
                SWModelsData model = models_store.GetByIndex(row);
                if (mode == MainTableSelectionMode.All
                    || (mode == MainTableSelectionMode.Parts && model != null && !model.IsAssembly())
                    || (mode == MainTableSelectionMode.Assemblies && model != null && model.IsAssembly()))
                    selected.Add(row);
            }
            if (mode == MainTableSelectionMode.Rows)
            {
                foreach (int row in (rows ?? Enumerable.Empty<int>()).Distinct())
                {
                    if (row >= 0 && row < count) selected.Add(row);
                    else unknown.Add(row);
                }
            }
            IEnumerable<TableCell> cells = selected.SelectMany(row => table.Rows[row].Cells.Where(cell => cell.OwningColumn.Visible));
            if (add) cells = table.SelectedCells.Concat(cells);
            table.SetSelection(cells.ToList());
            return MainTableSelectionResult.Success(GetSelectedRowIndexes(), unknown);
        }

        /// <summary>
        /// Writes the values as one undo step. Cells outside the table, in read-only columns or in
        /// the internal columns are skipped with a reason.
        /// </summary>
        internal static TableWriteResult SetTableValues(IEnumerable<CellUpdate> updates)
        {
            TableWriteResult result = new TableWriteResult();
            TableState table = my_dataGridView_main;
            if (updates == null) return result;
            List<CellUpdate> list = updates.Where(update => update != null).ToList();
            if (table == null)
            {
                foreach (CellUpdate update in list) result.AddSkipped(update.Row, update.Column, "The main table is not open.");
                return result;
            }
            history.RunAsOneStep(() =>
            {
                table.BeginUpdate();
                try
                {
                    foreach (CellUpdate update in list)
                    {
                        string reason = GetWriteRefusal(table, update.Row, update.Column);
                        if (reason != null)
                        {
                            result.AddSkipped(update.Row, update.Column, reason);
                            continue;
                        }
                        string previous = GridRenderer.GetCellValue(table, models_store, update.Row, update.Column);
                        if (previous == update.Value)
                        {
                            result.MarkUpdated();
                            continue;
                        }
                        history.write_history(previous, update.Column, update.Row);
                        GridRenderer.SetValue(table, models_store, update.Row, update.Column, update.Value);
                        result.MarkUpdated();
                    }
                }
                finally
                {
                    table.EndUpdate();
                }
            });
            models_store.Reindex();
            UpdateSameValueDuplicateMarks(-1);
            table.Invalidate();
            return result;
        }

        private static string GetWriteRefusal(TableState table, int row, int column)
        {
            if (row < 0 || row >= table.RowCount || row >= GetMainTableRowCount()) return "Row " + row + " is not in the table.";
            if (column < 0 || column >= table.Columns.Count) return "Column " + column + " is not in the table.";
            if (table.Columns[column].ReadOnly) return "Column " + table.Columns[column].Name + " is read-only.";
            return null;
        }

        /// <summary>Visible columns in screen order and their values, as the table shows them.</summary>
        internal static TableSnapshot GetTableSnapshot()
        {
            TableSnapshot snapshot = new TableSnapshot();
            TableState table = my_dataGridView_main;
            if (table == null || models_store == null) return snapshot;
            List<TableColumn> columns = table.Columns
                .Where(column => column.Visible && !MainTableColumnsService.IsInternalColumn(column))
                .OrderBy(column => column.DisplayIndex).ToList();
            for (int row = 0; row < GetMainTableRowCount(); row++)
            {
                snapshot.Rows.Add(columns.Select(column => GridRenderer.GetCellValue(table, models_store, row, column.Index)).ToList());
                if (models_store.IsRepeatedRow(row)) snapshot.RepeatedRows.Add(row);
            }
            for (int position = 0; position < columns.Count; position++)
            {
                TableColumn column = columns[position];
                snapshot.Columns.Add(new TableColumnInfo
                {
                    Index = column.Index,
                    Name = column.Name,
                    Title = column.HeaderText,
                    ValueType = GetColumnValueType(snapshot.Rows.Select(values => values[position])),
                    Editable = !column.ReadOnly,
                    IsAdditionalProperty = AdditionalPropertiesService.IsAdditionalPropertyColumn(column)
                });
            }
            return snapshot;
        }

        /// <summary>"number" when every non-empty value is a number, else "string".</summary>
        internal static string GetColumnValueType(IEnumerable<string> values)
        {
            List<string> filled = (values ?? Enumerable.Empty<string>()).Where(value => !string.IsNullOrWhiteSpace(value)).ToList();
            double number;
            return filled.Count > 0 && filled.All(value => double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                ? "number"
                : "string";
        }

        /// <summary>Sorts the rows by the clicked cell's column.</summary>
        internal static void sort_cell(ListSortDirection direction)
        {
            TableState table = my_dataGridView_main;
            int column = context_menu_class.column_index;
            if (table == null || models_store == null || column < 0 || column >= table.Columns.Count) return;
            int sign = direction == ListSortDirection.Ascending ? 1 : -1;
            models_store.SortBy((first, second) => sign * string.Compare(
                GridRenderer.GetModelValue(table, first, column), GridRenderer.GetModelValue(table, second, column), StringComparison.CurrentCultureIgnoreCase));
            history.text_thread.Clear();
            history.UpdateUndoCounter();
            table.ClearSelection();
            UpdateSameValueDuplicateMarks(-1);
            table.Invalidate();
        }

        /// <summary>Swaps the values of two rows (the models and their places in the table).</summary>
        internal static void replace_cells(int rowIndex, int targetRowIndex)
        {
            if (models_store == null || rowIndex == targetRowIndex) return;
            models_store.SwapRows(rowIndex, targetRowIndex);
            my_dataGridView_main?.Invalidate();
        }

        /// <summary>Takes the marks of one colour off a column (all columns for -1).</summary>
        internal static void clear_colors(int column, string colorName)
        {
            if (models_store == null) return;
            foreach (SWModelsData model in models_store.GetAll())
            {
                for (int index = 0; index < (my_dataGridView_main?.Columns.Count ?? 0); index++)
                {
                    if (column >= 0 && index != column) continue;
                    CellMark mark = model.GetMark(index);
                    if (mark != null && mark.BackColor.ToString() == colorName) model.ClearMark(index);
                }
            }
            my_dataGridView_main?.Invalidate();
        }

        /// <summary>Marks the cells of the column whose value another row also holds.</summary>
        internal static void find_same_cells(int column)
        {
            TableState table = my_dataGridView_main;
            if (table == null || models_store == null) return;
            foreach (int[] cell in GetSameValueCells(table, column))
                GridRenderer.SetMark(table, models_store, cell[0], cell[1], System.Drawing.Color.LightPink, "");
            table.Invalidate();
        }

        /// <summary>
        /// Marks the cells of one column, or of every editable column for -1, whose non-empty value
        /// another row holds too. Repeated rows of one model are not compared.
        /// </summary>
        internal static void UpdateSameValueDuplicateMarks(int column)
        {
            GridRenderer.ClearDuplicates(column);
            if (IsSameValueCheckEnabled && my_dataGridView_main != null && models_store != null)
            {
                foreach (int[] cell in GetSameValueCells(my_dataGridView_main, column))
                    GridRenderer.MarkDuplicate(cell[0], cell[1]);
            }
            my_dataGridView_main?.Invalidate();
        }

        private static List<int[]> GetSameValueCells(TableState table, int column)
        {
            List<int[]> cells = new List<int[]>();
            for (int index = 0; index < table.Columns.Count; index++)
            {
                if (column >= 0 ? index != column : !GridRenderer.IsEditablePropertyColumn(table, index)) continue;
                int columnIndex = index;
                var groups = Enumerable.Range(0, GetMainTableRowCount())
                    .Where(row => !models_store.IsRepeatedRow(row))
                    .GroupBy(row => GridRenderer.GetCellValue(table, models_store, row, columnIndex))
                    .Where(group => group.Key.Length > 0 && group.Count() > 1);
                foreach (var group in groups)
                    cells.AddRange(group.Select(row => new[] { row, columnIndex }));
            }
            return cells;
        }

        /// <summary>Runs one duplicate update after a burst of writes.</summary>
        internal static void ScheduleSameValueDuplicateMarksUpdate()
        {
            if (!IsSameValueCheckEnabled || sameValueUpdatePending) return;
            Action<Action> schedule = my_dataGridView_main?.Schedule;
            if (schedule == null)
            {
                UpdateSameValueDuplicateMarks(-1);
                return;
            }
            sameValueUpdatePending = true;
            schedule(() =>
            {
                sameValueUpdatePending = false;
                UpdateSameValueDuplicateMarks(-1);
            });
        }

        /// <summary>
        /// With the same-value check on, the cells holding the current cell's value are
        /// highlighted and the current cell shows how many there are.
        /// </summary>
        internal static void UpdateSelectedValueHighlight()
        {
            TableState table = my_dataGridView_main;
            TableCell cell = table?.CurrentCell;
            GridRenderer.ClearHighlightedDuplicates();
            GridRenderer.ClearSelectedDuplicate();
            if (table == null || cell == null || !IsSameValueCheckEnabled || !GridRenderer.IsDuplicateCell(cell.RowIndex, cell.ColumnIndex))
            {
                table?.Invalidate();
                return;
            }
            string value = GridRenderer.GetCellValue(table, models_store, cell.RowIndex, cell.ColumnIndex);
            List<int> rows = Enumerable.Range(0, GetMainTableRowCount())
                .Where(row => !models_store.IsRepeatedRow(row) && GridRenderer.GetCellValue(table, models_store, row, cell.ColumnIndex) == value)
                .ToList();
            foreach (int row in rows) GridRenderer.MarkHighlightedDuplicate(row, cell.ColumnIndex);
            GridRenderer.SetSelectedDuplicate(cell.RowIndex, cell.ColumnIndex, rows.Count);
            table.Invalidate();
        }

        /// <summary>Marks the cells an automatic fill refused to write, with the reason.</summary>
        internal static void SetAutomaticFillRefusalMarks(AutomaticFillResult result)
        {
            if (result == null || my_dataGridView_main == null) return;
            foreach (CellWriteIssue refusal in result.Refusals)
                GridRenderer.SetMark(my_dataGridView_main, models_store, refusal.Row, refusal.Column, GridRenderer.BlockingProblemBackColor, refusal.Reason);
            my_dataGridView_main.Invalidate();
        }

        /// <summary>Files of the folder matching the pattern, sorted by file name.</summary>
        internal static string[] get_folder_files(string folder, string pattern, SearchOption option)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return new string[0];
            return FilePathSortService.SortByFileName(Directory.GetFiles(folder, pattern, option)
                // "*.SLDASM" also matches "*.SLDASM~"; only the exact extension is kept.
                .Where(file => string.Equals(Path.GetExtension(file), pattern.TrimStart('*'), StringComparison.OrdinalIgnoreCase))).ToArray();
        }

        internal static ArrayList sort_array_list_by_file_name(ArrayList files)
        {
            return new ArrayList(FilePathSortService.SortByFileName((files ?? new ArrayList()).Cast<string>()));
        }

    }
}
