/*
 * Runs the main table's column-header and cell context menus, the keyboard shortcuts on the table,
 * and the commands they trigger. These include column freezing, column visibility, filtering and
 * selecting by value or colour, sorting, moving rows, inserting values, reloading properties and
 * opening previews or links. Most handlers do not receive the clicked position as an argument.
 * They read it from the shared AppServices.context_menu_class, using column_index for header menus
 * and cell_param for cell menus. Menu items are rebuilt each time a menu opens, and the old items
 * are disposed. The effective cell back colour from GridRenderer drives the colour filter and the
 * "changed cells" selections. RememberSelectedCells and RestoreSelection share
 * AppServices.selected_cells around row moves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Drawing;
using System.Windows.Threading;
using ralroto.Forms.Common;
using ralroto.Forms.Dialogs;
using ralroto.Models;
using ralroto.Models.Files;
using ralroto.Models.Tables;
using ralroto.Resources;
using ralroto.Services;
using ralroto.Services.Tables;
using ralroto.Services.Windows;

namespace ralroto.Forms.Main
{
    public partial class MainForm : DesktopWindow
    {
        /// <summary>
        /// Turns tree sort mode on or off through MainTableTreeModeService; while that mode is
        /// active, MoveSelectedRows returns without moving anything.
        /// </summary>
        private void SetTreeSortMode(bool enabled)
        {
            MainTableTreeModeService.SetEnabled(enabled);
        }

        /// <summary>
        /// Collapses or expands every assembly node through the tree mode service.
        /// </summary>
        private void SetAllAssembliesCollapsed(bool collapsed)
        {
            MainTableTreeModeService.SetAllCollapsed(collapsed);
        }
        /// <summary>
        /// Freezes or unfreezes the column under the header menu, using the freeze item's Checked
        /// state at the time the event runs as the target state.
        /// </summary>
        private void SetColumnFreezeState(object sender, EventArgs e)
        {
            MainTableLayoutService.SetColumnFrozen(dataGridView_main, AppServices.context_menu_class.column_index, freezeColumnMenuItem.Checked);
        }

        /// <summary>
        /// Fills the filter combo with each distinct cell text of the column, in first-seen row
        /// order. Convert.ToString turns a null value into an empty string, so rows "A", null, "A",
        /// "B" give the items "A", "", "B". The List.Contains check makes this quadratic in the row
        /// count.
        /// </summary>
        private void SetColumnFilterValues(int columnIndex)
        {
            var values = new List<string>();

            foreach (TableRow row in dataGridView_main.Rows)
            {
                string value = Convert.ToString(row.Cells[columnIndex].Value);
                if (!values.Contains(value))
                {
                    values.Add(value);
                }
            }

            var filterCombo = toolStripComboBox1;
            filterCombo.Items.Clear();
            // Clears the typed text so that a filter from an earlier column is not still shown;
            // with empty text ApplyTypedColumnFilter does nothing.
            filterCombo.Text = string.Empty;
            filterCombo.Items.AddRange(values.ToArray());
        }

        /// <summary>
        /// Rebuilds the "select by colour" submenu from the column's distinct effective colours,
        /// disposing the previous items first. The submenu is disabled with a hint when no colour
        /// was found, which happens when the table has no rows.
        /// </summary>
        private void SetColumnFilterColors(int columnIndex)
        {
            ClearColorFilterItems();

            foreach (Color color in GetColumnColors(columnIndex))
            {
                toolStripMenuItem_colors.DropDownItems.Add(CreateColorFilterItem(color));
            }

            MenuItemAvailability.Set(
                toolStripMenuItem_colors,
                toolStripMenuItem_colors.DropDownItems.Count > 0,
                GetMenuText("selectByColorUnavailableHint"));
        }

        /// <summary>
        /// Collects the distinct effective back colours of one column in row order.
        /// System.Drawing.Color equality also compares the name and kind of the colour, so a named
        /// colour and the same ARGB value made with FromArgb count as two entries.
        /// SelectColumnCellsByColor uses the same equality, so the two stay consistent.
        /// </summary>
        private List<Color> GetColumnColors(int columnIndex)
        {
            var colors = new List<Color>();

            for (int rowIndex = 0; rowIndex < dataGridView_main.Rows.Count; rowIndex++)
            {
                Color color = GetCellBackColor(rowIndex, columnIndex);
                if (!colors.Contains(color))
                {
                    colors.Add(color);
                }
            }

            return colors;
        }

        /// <summary>
        /// Copies the items out before clearing, so that disposing them does not touch the
        /// collection being enumerated. Each item's swatch bitmap is disposed as well, because
        /// CreateColorSample makes a new Bitmap for every item.
        /// </summary>
        private void ClearColorFilterItems()
        {
            var items = new DesktopMenuItem[toolStripMenuItem_colors.DropDownItems.Count];
            toolStripMenuItem_colors.DropDownItems.CopyTo(items, 0);
            toolStripMenuItem_colors.DropDownItems.Clear();

            foreach (DesktopMenuItem item in items)
            {
                if (item.Image != null)
                {
                    item.Image.Dispose();
                    item.Image = null;
                }

                item.Dispose();
            }
        }

        /// <summary>
        /// The Color is kept in Tag, so the click handler can recover it without parsing the text.
        /// </summary>
        private DesktopMenuItem CreateColorFilterItem(Color color)
        {
            var item = new DesktopMenuItem(GetColorItemText(color))
            {
                Image = CreateColorSample(color),
                Tag = color
            };
            item.Click += ColorFilterToolStripMenuItem_Click;
            return item;
        }

        /// <summary>
        /// Color.Empty gets a fixed label. Other colours show Color.Name, which is the known colour
        /// name or, for a colour that has no name, its ARGB value in hex.
        /// </summary>
        private static string GetColorItemText(Color color)
        {
            return color == Color.Empty
                ? "No color"
                : color.Name;
        }

        /// <summary>
        /// Draws a 16x16 swatch. For Color.Empty the fill is skipped and the bitmap keeps its
        /// transparent background, so only the gray frame shows. The frame is drawn with size 15
        /// because DrawRectangle covers width plus one pixel, so 0..15 stays inside the 16-pixel
        /// image.
        /// </summary>
        private static Image CreateColorSample(Color color)
        {
            var image = new Bitmap(16, 16);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                if (color != Color.Empty)
                {
                    using (var brush = new SolidBrush(color))
                    {
                        graphics.FillRectangle(brush, 0, 0, 16, 16);
                    }
                }

                graphics.DrawRectangle(Pens.Gray, 0, 0, 15, 15);
            }

            return image;
        }

        /// <summary>
        /// Ignores senders that are not menu items or that carry no Color tag.
        /// </summary>
        private void ColorFilterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var item = sender as DesktopMenuItem;
            if (item == null || !(item.Tag is Color))
            {
                return;
            }

            SelectColumnCellsByColor((Color)item.Tag);
        }
        /// <summary>
        /// Maps the grid row index directly to a model index in models_store, so this overload
        /// assumes both use the same order.
        /// </summary>
        private Color GetCellBackColor(int rowIndex, int columnIndex)
        {
            return GetCellBackColor(AppServices.models_store.GetByIndex(rowIndex), rowIndex, columnIndex);
        }

        /// <summary>
        /// Asks GridRenderer for the colour the cell is actually painted with, including the
        /// history highlight setting. Every colour-based selection in this file compares against
        /// this value.
        /// </summary>
        private Color GetCellBackColor(SWModelsData model, int rowIndex, int columnIndex)
        {
            return GridRenderer.GetEffectiveBackColor(dataGridView_main, model, rowIndex, columnIndex, AppServices.history.my_datagridview_history_show, false);
        }

        /// <summary>
        /// Enables "show evaluated values" only for columns the service can evaluate; otherwise the
        /// item is disabled with a hint. The item is shown as checked only if the column is
        /// eligible and its evaluated column is currently shown.
        /// </summary>
        private void UpdateEvaluatedValuesMenu(int columnIndex)
        {
            bool canShow = MainTableEvaluatedColumnsService.CanShowEvaluatedColumn(dataGridView_main, columnIndex);
            MenuItemAvailability.Set(showEvaluatedValuesMenuItem, canShow, GetMenuText("solidWorksPropertyUnavailableHint"));
            showEvaluatedValuesMenuItem.ToolTipText = GetMenuToolTip(showEvaluatedValuesMenuItem.Name);
            showEvaluatedValuesMenuItem.Checked = canShow &&
                                                  MainTableEvaluatedColumnsService.IsEvaluatedColumnShown(dataGridView_main, columnIndex);
        }

        /// <summary>
        /// Applies the item's Checked state to the column under the header menu.
        /// </summary>
        private void SetEvaluatedValuesShown(object sender, RoutedEventArgs e)
        {
            MainTableEvaluatedColumnsService.SetEvaluatedColumnShown(
                dataGridView_main,
                AppServices.context_menu_class.column_index,
                showEvaluatedValuesMenuItem.Checked);
        }

        /// <summary>
        /// A null property name means the column is not an additional property, so the item is
        /// disabled and unchecked. Otherwise the check mark shows the stored write-to-SolidWorks
        /// setting for that property.
        /// </summary>
        private void UpdateWriteToSolidWorksMenu(int columnIndex)
        {
            string propertyName = AdditionalPropertiesService.GetPropertyName(dataGridView_main, columnIndex);
            MenuItemAvailability.Set(
                writeToSolidWorksMenuItem,
                propertyName != null,
                GetMenuText("solidWorksPropertyUnavailableHint"));
            writeToSolidWorksMenuItem.ToolTipText = GetMenuToolTip(writeToSolidWorksMenuItem.Name);
            writeToSolidWorksMenuItem.Checked = propertyName != null &&
                                                AdditionalPropertySettingsService.IsWrittenToSolidWorks(propertyName);
        }

        /// <summary>
        /// Looks up the property again from the current column index instead of trusting the menu
        /// state. It returns early for columns that are not properties. After saving the setting,
        /// it refreshes the headers.
        /// </summary>
        private void SetColumnWrittenToSolidWorks(object sender, RoutedEventArgs e)
        {
            string propertyName = AdditionalPropertiesService.GetPropertyName(
                dataGridView_main,
                AppServices.context_menu_class.column_index);
            if (propertyName == null)
            {
                return;
            }

            AdditionalPropertySettingsService.SetWrittenToSolidWorks(propertyName, writeToSolidWorksMenuItem.Checked);
            MainTableHeaderService.UpdateHeaders(dataGridView_main);
        }
        /// <summary>
        /// Rebuilds the column visibility submenu with one item per column from
        /// MainTableColumnsService, then syncs the check marks and enabled states with the grid.
        /// </summary>
        private void SetColumnVisibilityItems()
        {
            ClearColumnVisibilityItems();

            foreach (MainTableColumnState column in MainTableColumnsService.GetColumns())
            {
                toolStripMenuItem_columns_visibility.DropDownItems.Add(CreateColumnVisibilityItem(column));
            }

            UpdateColumnVisibilityItems();
        }

        /// <summary>
        /// Each item's Tag holds the column name and is looked up by name in the grid; items with
        /// no matching column are skipped. The only visible column's item is disabled so that the
        /// last column cannot be hidden. For example, with three columns and only "Name" visible,
        /// "Name" is checked and disabled, and the two hidden columns are unchecked and enabled.
        /// </summary>
        private void UpdateColumnVisibilityItems()
        {
            bool isSingleVisibleColumn = GetVisibleColumnCount() == 1;
            string reason = GetMenuText("hideColumnUnavailableHint");
            foreach (object entry in toolStripMenuItem_columns_visibility.DropDownItems)
            {
                var item = entry as DesktopMenuItem;
                TableColumn column = item == null
                    ? null
                    : dataGridView_main.Columns[Convert.ToString(item.Tag)];
                if (column == null)
                {
                    continue;
                }

                item.Checked = column.Visible;
                MenuItemAvailability.Set(item, !(column.Visible && isSingleVisibleColumn), reason);
            }
        }

        /// <summary>
        /// Copies the items out before clearing, then disposes each one, in the same way as the
        /// colour submenu.
        /// </summary>
        private void ClearColumnVisibilityItems()
        {
            var items = new DesktopMenuItem[toolStripMenuItem_columns_visibility.DropDownItems.Count];
            toolStripMenuItem_columns_visibility.DropDownItems.CopyTo(items, 0);
            toolStripMenuItem_columns_visibility.DropDownItems.Clear();

            foreach (DesktopMenuItem item in items)
            {
                item.Dispose();
            }
        }

        /// <summary>
        /// StaysOpenOnClick keeps the submenu open, so several columns can be toggled in one go.
        /// The click handler takes item.Checked as the requested visibility.
        /// </summary>
        private DesktopMenuItem CreateColumnVisibilityItem(MainTableColumnState column)
        {
            var item = new DesktopMenuItem(GetColumnItemText(column))
            {
                CheckOnClick = true,
                StaysOpenOnClick = true,
                Tag = column.Name
            };
            item.Click += ColumnVisibilityToolStripMenuItem_Click;
            return item;
        }

        /// <summary>
        /// Falls back to the internal column name when the column has an empty title.
        /// </summary>
        private static string GetColumnItemText(MainTableColumnState column)
        {
            return column.Title.Length > 0
                ? column.Title
                : column.Name;
        }

        /// <summary>
        /// Applies the new visibility and then refreshes every item and the "hide column" command,
        /// because the visible column count may have crossed the single-column limit.
        /// </summary>
        private void ColumnVisibilityToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var item = sender as DesktopMenuItem;
            if (item == null)
            {
                return;
            }

            SetColumnVisibility(Convert.ToString(item.Tag), item.Checked);
            UpdateColumnVisibilityItems();
            SetHideColumnItemState();
        }

        /// <summary>
        /// The "hide column" command is enabled only while more than one column is visible.
        /// </summary>
        private void SetHideColumnItemState()
        {
            MenuItemAvailability.Set(
                toolStripMenuItem_hide_column,
                GetVisibleColumnCount() > 1,
                GetMenuText("hideColumnUnavailableHint"));
        }

        /// <summary>
        /// An index outside the grid's columns, such as -1, does nothing.
        /// </summary>
        private void HideClickedColumn()
        {
            int columnIndex = AppServices.context_menu_class.column_index;
            if (columnIndex < 0 || columnIndex >= dataGridView_main.Columns.Count)
            {
                return;
            }

            SetColumnVisibility(dataGridView_main.Columns[columnIndex].Name, false);
        }

        /// <summary>
        /// Wraps the single change in the list form that MainTableColumnsService.SetVisibility
        /// takes.
        /// </summary>
        private void SetColumnVisibility(string columnName, bool isVisible)
        {
            MainTableColumnsService.SetVisibility(new List<ColumnVisibilityUpdate>
            {
                new ColumnVisibilityUpdate(columnName, isVisible)
            });
        }

        private int GetVisibleColumnCount()
        {
            int visibleCount = 0;
            foreach (TableColumn column in dataGridView_main.Columns)
            {
                if (column.Visible)
                {
                    visibleCount++;
                }
            }

            return visibleCount;
        }

        /// <summary>
        /// Selects every cell of the clicked column, because the predicate always returns true.
        /// </summary>
        private void SelectAllColumnCells()
        {
            SelectColumnCells(row => true);
        }

        /// <summary>
        /// Selects the clicked column's cells in rows whose file is a part.
        /// </summary>
        private void SelectPartColumnCells()
        {
            SelectColumnCells(row => IsSolidWorksFile(row, SolidWorksPartExtension));
        }

        private void SelectAssemblyColumnCells()
        {
            SelectColumnCells(row => IsSolidWorksFile(row, SolidWorksAssemblyExtension));
        }

        /// <summary>
        /// Reads the file name from the file_name_first_load column and compares its extension
        /// without regard to case. Path.GetExtension returns the leading dot, so the constant
        /// matches only if it is written with that dot. A null cell becomes "" and never matches.
        /// </summary>
        private bool IsSolidWorksFile(TableRow row, string extension)
        {
            string fileName = Convert.ToString(row.Cells[AppServices.columns.file_name_first_load].Value);
            return string.Equals(Path.GetExtension(fileName), extension, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Clears the whole table's selection first, so afterwards only cells of the clicked column
        /// that pass the predicate remain selected.
        /// </summary>
        private void SelectColumnCells(Func<TableRow, bool> isSelected)
        {
            dataGridView_main.ClearSelection();

            int columnIndex = AppServices.context_menu_class.column_index;
            foreach (TableRow row in dataGridView_main.Rows)
            {
                row.Cells[columnIndex].Selected = isSelected(row);
            }
        }

        /// <summary>
        /// Sorting goes through AppServices.sort_cell.
        /// </summary>
        private void SortColumnAscending()
        {
            AppServices.sort_cell(ListSortDirection.Ascending);
        }

        private void SortColumnDescending()
        {
            AppServices.sort_cell(ListSortDirection.Descending);
        }

        /// <summary>
        /// Closes the menu and then selects the cells whose text equals the combo text exactly,
        /// which is an ordinal, case-sensitive comparison. Empty combo text therefore selects cells
        /// that are empty or null.
        /// </summary>
        private void ApplySelectedColumnFilter()
        {
            contextMenuStrip_columns.Close();

            string filter = toolStripComboBox1.Text;

            SelectColumnCells(row => GetCurrentColumnValue(row) == filter);
        }

        /// <summary>
        /// Selects cells that contain the typed text anywhere, ignoring case under the current
        /// culture. Empty text returns early: IndexOf("") is 0, so without that check every row
        /// would be selected.
        /// </summary>
        private void ApplyTypedColumnFilter()
        {
            string filter = toolStripComboBox1.Text;
            if (filter == string.Empty)
            {
                return;
            }

            SelectColumnCells(row => GetCurrentColumnValue(row).IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0);
        }

        /// <summary>
        /// Reads the clicked column's value as text, with null becoming "".
        /// </summary>
        private string GetCurrentColumnValue(TableRow row)
        {
            int columnIndex = AppServices.context_menu_class.column_index;
            return Convert.ToString(row.Cells[columnIndex].Value);
        }

        /// <summary>
        /// Closes the menu, then keeps only the cells whose effective colour equals the chosen
        /// entry under Color equality.
        /// </summary>
        private void SelectColumnCellsByColor(Color color)
        {
            contextMenuStrip_columns.Close();

            int columnIndex = AppServices.context_menu_class.column_index;
            SelectColumnCells(row => GetCellBackColor(row.Index, columnIndex) == color);
        }

        /// <summary>
        /// Flips the selection of the clicked column's cells and leaves the selection in other
        /// columns unchanged, unlike SelectColumnCells.
        /// </summary>
        private void InvertColumnSelection()
        {
            int columnIndex = AppServices.context_menu_class.column_index;
            foreach (TableRow row in dataGridView_main.Rows)
            {
                TableCell cell = row.Cells[columnIndex];
                cell.Selected = !cell.Selected;
            }
        }

        /// <summary>
        /// Flips the selection state of every cell in the table.
        /// </summary>
        private void InvertTableSelection()
        {
            foreach (TableRow row in dataGridView_main.Rows)
            {
                foreach (TableCell cell in row.Cells)
                {
                    cell.Selected = !cell.Selected;
                }
            }
        }

        /// <summary>
        /// A cell counts as changed when its effective back colour is Color.LightGreen. The model
        /// is looked up once per row and reused for all of that row's cells.
        /// </summary>
        private void SelectChangedTableCells()
        {
            dataGridView_main.ClearSelection();

            foreach (TableRow row in dataGridView_main.Rows)
            {
                SWModelsData model = AppServices.models_store.GetByIndex(row.Index);
                foreach (TableCell cell in row.Cells)
                {
                    cell.Selected = GetCellBackColor(model, row.Index, cell.ColumnIndex) == Color.LightGreen;
                }
            }
        }

        /// <summary>
        /// Same LightGreen rule as SelectChangedTableCells, limited to the clicked column, with the
        /// rest of the selection cleared.
        /// </summary>
        private void SelectChangedColumnCells()
        {
            int columnIndex = AppServices.context_menu_class.column_index;
            SelectColumnCells(row => GetCellBackColor(row.Index, columnIndex) == Color.LightGreen);
        }

        /// <summary>
        /// Replaces AppServices.selected_cells with the cell objects selected right now, for
        /// RestoreSelection to use.
        /// </summary>
        private void RememberSelectedCells()
        {
            AppServices.selected_cells = new System.Collections.ArrayList();
            foreach (TableCell cell in dataGridView_main.SelectedCells)
            {
                AppServices.selected_cells.Add(cell);
            }
        }

        /// <summary>
        /// Reselects the grid positions given by each stored cell's ColumnIndex and RowIndex, read
        /// at the time this method runs.
        /// </summary>
        private void RestoreSelection()
        {
            dataGridView_main.ClearSelection();

            foreach (TableCell cell in AppServices.selected_cells)
            {
                dataGridView_main[cell.ColumnIndex, cell.RowIndex].Selected = true;
            }
        }

        private void MoveSelectedRowsUp()
        {
            MoveSelectedRows(-1);
        }

        private void MoveSelectedRowsDown()
        {
            MoveSelectedRows(1);
        }

        /// <summary>
        /// Does nothing in tree mode. Otherwise it saves the selection, moves each selected row one
        /// step in the given direction (-1 is up, +1 is down) through replace_cells, and then
        /// restores the selection.
        /// </summary>
        private void MoveSelectedRows(int direction)
        {
            if (MainTableTreeModeService.IsActive)
            {
                return;
            }

            RememberSelectedCells();

            int[] rowIndexes = GetSelectedCellRowIndexes(direction);
            int lastProcessedRow = -1;
            int blockedRowIndex = -1;
            int lastRowIndex = dataGridView_main.Rows.Count - 1;

            // Rows are handled starting from the edge they move toward, so the blocked-row check
            // sees an edge row before its neighbour. For example, moving rows 0, 1 and 3 up: row 0
            // would go to -1, so it stays and is blocked; row 1 would go to 0, which is blocked,
            // so it stays too; row 3 is swapped with row 2.
            for (int count = 0; count < rowIndexes.Length; count++)
            {
                int rowIndex = rowIndexes[count];
                // A row with several selected cells appears several times in a row after sorting,
                // and is moved only once.
                if (rowIndex == lastProcessedRow)
                {
                    continue;
                }

                lastProcessedRow = rowIndex;
                int targetRowIndex = rowIndex + direction;
                // A row already at the top or bottom edge is left in place rather than moved out
                // of range, and so is a selected row next to one left in place, so a selection
                // touching an edge moves only its rows that are not stacked against it.
                if (targetRowIndex >= 0 && targetRowIndex <= lastRowIndex && targetRowIndex != blockedRowIndex)
                {
                    AppServices.replace_cells(rowIndex, targetRowIndex);
                }
                else
                {
                    blockedRowIndex = rowIndex;
                }
            }

            RestoreSelection();
        }

        /// <summary>
        /// Returns one row index per selected cell, so a row with three selected cells is listed
        /// three times. The list is sorted ascending for moving up and descending for moving down.
        /// </summary>
        private int[] GetSelectedCellRowIndexes(int direction)
        {
            var rowIndexes = new int[dataGridView_main.SelectedCells.Count];
            int count = 0;

            foreach (TableCell cell in dataGridView_main.SelectedCells)
            {
                rowIndexes[count] = cell.RowIndex;
                count++;
            }

            Array.Sort(rowIndexes);
            if (direction > 0)
            {
                Array.Reverse(rowIndexes);
            }

            return rowIndexes;
        }

        /// <summary>
        /// Saving selected file names reuses the existing rename handler with the same arguments.
        /// </summary>
        private void SaveSelectedFileNames(object sender, RoutedEventArgs e)
        {
            fileNameChangingToolStripMenuItem1_Click(sender, e);
        }

        /// <summary>
        /// Inserts the chosen "values from file" entry into the context cell; does nothing if no
        /// entry is selected.
        /// </summary>
        private void InsertSelectedFileValue(object sender, EventArgs e)
        {
            if (toolStripComboBox_all_data_from_file.SelectedItem == null)
            {
                return;
            }

            SetContextCellValue(Convert.ToString(toolStripComboBox_all_data_from_file.SelectedItem));
        }

        /// <summary>
        /// Dictionary entries have the form key=value. Everything after the first '=' is inserted,
        /// so "Mat=Steel=S235" inserts "Steel=S235". A null selection becomes "", has no '=', and
        /// does nothing.
        /// </summary>
        private void InsertSelectedDictionaryValue(object sender, EventArgs e)
        {
            string value = Convert.ToString(toolStripComboBox_library.SelectedItem);
            int separatorIndex = value.IndexOf('=');
            if (separatorIndex < 0)
            {
                return;
            }

            SetContextCellValue(value.Substring(separatorIndex + 1));
        }

        /// <summary>
        /// cell_param holds the row at index 0 and the column at index 1, matching the CellUpdate
        /// argument order. A missing or too-short array does nothing. The cell menu is closed only
        /// after the value has been written.
        /// </summary>
        private void SetContextCellValue(string value)
        {
            object[] cellParam = AppServices.context_menu_class.cell_param;
            if (cellParam == null || cellParam.Length < 2)
            {
                return;
            }

            AppServices.SetTableValues(new List<CellUpdate>
            {
                new CellUpdate((int)cellParam[0], (int)cellParam[1], value)
            });
            contextMenuStrip_cell.Close();
        }

        /// <summary>
        /// Reloads SolidWorks properties for each model behind the selected rows, once per model.
        /// Rows are deduplicated and sorted, rows with no model are dropped, and the models are
        /// deduplicated again in case several rows share one.
        /// </summary>
        private void ReloadSelectedProperties(object sender, EventArgs e)
        {
            List<SWModelsData> models = dataGridView_main.SelectedCells
                                                           .Cast<TableCell>()
                                                           .Select(cell => cell.RowIndex)
                                                           .Distinct()
                                                           .OrderBy(row => row)
                                                           .Select(row => AppServices.models_store.GetByIndex(row))
                                                           .Where(model => model != null)
                                                           .Distinct()
                                                           .ToList();
            if (models.Count == 0)
            {
                return;
            }

            // The main window is brought back to the front after the connect attempt whether or
            // not it succeeded. A null connection returns before the progress bar starts.
            var connect = AppServices.solid_connect();
            AppServices.activate_main_window();
            if (connect == null)
            {
                return;
            }

            AppServices.progress_bar_start(models.Count, progressBar_main);

            try
            {
                bool connectionFailed = !MainTableDocumentService.ReloadProperties(
                    connect,
                    models,
                    processed =>
                    {
                        if (!AppServices.progress_bar_next_value(progressBar_main, 0))
                        {
                            return false;
                        }

                        AppServices.SetProgressCounter(processed, models.Count);
                        return true;
                    });

                // A false result from ReloadProperties is reported as a connection failure to the
                // user.
                if (connectionFailed)
                {
                    System.Windows.Forms.MessageBox.Show(this, Globalization.CannotConnectToSolidWorksFile);
                }
            }
            finally
            {
                // Runs even if the reload throws: it redraws the grid, refreshes the
                // duplicate-value marks, and closes the progress bar.
                dataGridView_main.Invalidate();
                AppServices.UpdateSameValueDuplicateMarks(-1);
                AppServices.progress_bar_close(progressBar_main);
            }
        }

        /// <summary>
        /// Loads the preview for the model of the first cell in the SelectedCells enumeration. It
        /// returns silently when there is no selection, no model or no SolidWorks connection.
        /// </summary>
        private void LoadSelectedPreview(object sender, EventArgs e)
        {
            TableCell selectedCell = dataGridView_main.SelectedCells.Cast<TableCell>().FirstOrDefault();
            if (selectedCell == null)
            {
                return;
            }

            SWModelsData model = AppServices.models_store.GetByIndex(selectedCell.RowIndex);
            if (model == null)
            {
                return;
            }

            if (AppServices.solid_connect() == null)
            {
                return;
            }

            // The wait cursor is reset in finally, so an exception in LoadPreview cannot leave it
            // stuck.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            bool loaded;
            try
            {
                loaded = MainTableDocumentService.LoadPreview(model);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }

            if (!loaded)
            {
                System.Windows.Forms.MessageBox.Show(this, Globalization.CannotConnectToSolidWorksFile);
            }
        }

        /// <summary>
        /// Reads row and column from cell_param indexes 0 and 1, the same layout that
        /// SetContextCellValue uses.
        /// </summary>
        private void openLinkToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            int cellRow = (int)AppServices.context_menu_class.cell_param[0];
            int cellColumn = (int)AppServices.context_menu_class.cell_param[1];
            OpenCellLink(cellRow, cellColumn);
        }

        private void OpenCellLink(int rowIndex, int columnIndex)
        {
            string url = GetCellLinkUrl(rowIndex, columnIndex);
            if (url == null)
            {
                return;
            }

            ExternalLinkService.OpenUrl(url);
        }

        /// <summary>
        /// Negative indexes return null. Otherwise the displayed cell value is handed to
        /// ExternalLinkService, where null means the value is not a link. ShowCellContextMenu uses
        /// this same method to decide whether "open link" is visible.
        /// </summary>
        private string GetCellLinkUrl(int rowIndex, int columnIndex)
        {
            if (rowIndex < 0 || columnIndex < 0)
            {
                return null;
            }

            return ExternalLinkService.GetLinkUrl(
                GridRenderer.GetCellValue(dataGridView_main, AppServices.models_store, rowIndex, columnIndex));
        }

        /// <summary>
        /// Builds and opens the cell menu; a row with no model gets no menu. The clicked cell is
        /// selected before the rename and material items are evaluated, because both read the
        /// current selection.
        /// </summary>
        private void ShowCellContextMenu(int rowIndex, int columnIndex)
        {
            SWModelsData model = GridRenderer.GetModel(AppServices.models_store, dataGridView_main.Rows[rowIndex]);
            if (model == null)
            {
                return;
            }

            FillCellValuesFromFile(model);
            FillValueHistory(columnIndex);
            openLinkToolStripMenuItem.Visible = GetCellLinkUrl(rowIndex, columnIndex) != null;
            SelectRightClickedCell(rowIndex, columnIndex);
            // "Save file name" appears only in the file name column, and only when some selected
            // rename candidate has a changed name.
            SaveFileNameToolStripMenuItem1.Visible = columnIndex == AppServices.columns.file_name &&
                                                     GetRenameCandidates().Any(row => row.IsSelected && row.IsNameChanged);
            assignMaterialContextMenuItem.Visible = HasSelectedPartRows();
            UpdateRowActionAvailability();
            // The column index is kept in Tag for the "fill automatically" item.
            fillAutomaticallyToolStripMenuItem.Tag = columnIndex;
            contextMenuStrip_cell.OpenAtPointer();
        }

        /// <summary>
        /// Checks every selected row once and reports whether any of them is a part file.
        /// </summary>
        private bool HasSelectedPartRows()
        {
            return dataGridView_main.SelectedCells
                                         .Cast<TableCell>()
                                         .Select(cell => cell.RowIndex)
                                         .Distinct()
                                         .Any(row => IsSolidWorksFile(dataGridView_main.Rows[row], SolidWorksPartExtension));
        }

        /// <summary>
        /// If the right-clicked cell is already selected, a multi-cell selection is kept. Otherwise
        /// the selection is replaced by that one cell. Right-clicking inside a selected block of 5
        /// cells keeps all 5, while right-clicking outside it leaves one.
        /// </summary>
        private void SelectRightClickedCell(int rowIndex, int columnIndex)
        {
            TableCell cell = dataGridView_main[columnIndex, rowIndex];

            if (cell.Selected)
            {
                return;
            }

            dataGridView_main.ClearSelection();
            cell.Selected = true;
        }

        /// <summary>
        /// Clears the old entries first, so a non-editable column never shows the history of the
        /// previous column. Non-editable columns and columns with empty history are disabled with
        /// different hints.
        /// </summary>
        private void FillValueHistory(int columnIndex)
        {
            ClearValueHistoryItems();

            if (!GridRenderer.IsEditablePropertyColumn(dataGridView_main, columnIndex))
            {
                MenuItemAvailability.Set(
                    valueHistoryToolStripMenuItem,
                    false,
                    GetMenuText("valueHistoryNotEditableHint"));
                return;
            }

            string columnName = dataGridView_main.Columns[columnIndex].Name;
            System.Collections.Generic.IReadOnlyList<string> values =
                MainTableValueHistoryService.Default.GetValues(columnName);
            foreach (string value in values)
            {
                valueHistoryToolStripMenuItem.DropDownItems.Add(CreateValueHistoryItem(value));
            }

            MenuItemAvailability.Set(
                valueHistoryToolStripMenuItem,
                values.Count > 0,
                GetMenuText("valueHistoryEmptyHint"));
        }

        private void ClearValueHistoryItems()
        {
            var items = new DesktopMenuItem[valueHistoryToolStripMenuItem.DropDownItems.Count];
            valueHistoryToolStripMenuItem.DropDownItems.CopyTo(items, 0);
            valueHistoryToolStripMenuItem.DropDownItems.Clear();

            foreach (DesktopMenuItem item in items)
            {
                item.Dispose();
            }
        }

        /// <summary>
        /// The value is stored in Tag and in the tooltip; the tooltip shows the full text when the
        /// item is too narrow.
        /// </summary>
        private static DesktopMenuItem CreateValueHistoryItem(string value)
        {
            return new DesktopMenuItem(value)
            {
                Tag = value,
                ToolTipText = value
            };
        }

        /// <summary>
        /// Writes the chosen history value from Tag into every selected cell. Each cell keeps its
        /// own column, so a selection that spans columns gets the same value in each of them.
        /// </summary>
        private void ValueHistoryToolStripMenuItem_DropDownItemClicked(object sender, DesktopMenuItemEventArgs e)
        {
            string value = e.ClickedItem == null ? null : e.ClickedItem.Tag as string;
            if (value == null)
            {
                return;
            }

            AppServices.SetTableValues(GetSelectedCellUpdates(value));
        }

        private List<CellUpdate> GetSelectedCellUpdates(string value)
        {
            var updates = new List<CellUpdate>();
            foreach (TableCell cell in dataGridView_main.SelectedCells)
            {
                updates.Add(new CellUpdate(cell.RowIndex, cell.ColumnIndex, value));
            }

            return updates;
        }

        /// <summary>
        /// Makes the combo read-only and refills it. It looks values up first by the full path key
        /// (path, a backslash, then the first-load file name), then by file number. If neither
        /// exists, it adds a single placeholder item.
        /// </summary>
        private void FillCellValuesFromFile(SWModelsData model)
        {
            toolStripComboBox_all_data_from_file.IsEditable = false;
            toolStripComboBox_all_data_from_file.Items.Clear();

            string fileKey = model.path + "\\" + model.file_name_first_load;
            if (AppServices.context_menu_class.all_data_from_file.ContainsKey(fileKey))
            {
                AddCellValueItems(AppServices.context_menu_class.all_data_from_file[fileKey]);
                return;
            }

            if (AppServices.context_menu_class.all_data_from_file_by_number.ContainsKey(model.file_number))
            {
                AddCellValueItems(AppServices.context_menu_class.all_data_from_file_by_number[model.file_number]);
                return;
            }

            toolStripComboBox_all_data_from_file.Items.Add(Globalization.DatasNotFound);
        }

        /// <summary>
        /// Adds each value's ToString text as a combo item.
        /// </summary>
        private void AddCellValueItems(System.Collections.IEnumerable values)
        {
            foreach (object value in values)
            {
                toolStripComboBox_all_data_from_file.Items.Add(value.ToString());
            }
        }
        /// <summary>
        /// Returns true when the key was consumed. Delete is handled whatever the modifiers are.
        /// The other shortcuts need exactly the listed modifier, so Ctrl+Shift+Z is not treated as
        /// undo.
        /// </summary>
        private bool HandleMainGridShortcut(Key key, ModifierKeys modifiers)
        {
            if (key == Key.Delete)
            {
                HandleDeleteShortcut();
                return true;
            }

            if (modifiers == ModifierKeys.Alt && key == Key.Up)
            {
                MoveSelectedRowsUp();
                return true;
            }

            if (modifiers == ModifierKeys.Alt && key == Key.Down)
            {
                MoveSelectedRowsDown();
                return true;
            }

            if (modifiers == ModifierKeys.Control && key == Key.Z)
            {
                MainTableEditService.Undo(dataGridView_main);
                return true;
            }

            if (modifiers == ModifierKeys.Control && key == Key.V)
            {
                MainTableEditService.PasteText(dataGridView_main, GetClipboardText());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clipboard access can throw ExternalException (COMException derives from it), for example
        /// while another process holds the clipboard. Paste then gets an empty string instead of
        /// failing.
        /// </summary>
        private static string GetClipboardText()
        {
            try
            {
                return Clipboard.GetText();
            }
            catch (ExternalException)
            {
                return "";
            }
        }
        /// <summary>
        /// A row counts as selected if at least one of its cells is selected.
        /// </summary>
        private bool IsRowSelected(TableRow row)
        {
            foreach (TableCell cell in row.Cells)
            {
                if (cell.Selected)
                {
                    return true;
                }
            }

            return false;
        }

        private int GetSelectedRowCount(TableState grid)
        {
            int count = 0;

            foreach (TableRow row in grid.Rows)
            {
                if (IsRowSelected(row))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Yields rows lazily, so the selection is read while the caller enumerates, not when this
        /// method is called.
        /// </summary>
        private IEnumerable<TableRow> GetSelectedRows(TableState grid)
        {
            foreach (TableRow row in grid.Rows)
            {
                if (IsRowSelected(row))
                {
                    yield return row;
                }
            }
        }
        private void ShowNameConstructor(object sender, EventArgs e)
        {
            OpenNameConstructor();
        }

        /// <summary>
        /// Only exactly Ctrl+H opens the name constructor; it returns false for everything else so
        /// other handlers can process the key.
        /// </summary>
        private bool TryHandleNameConstructorShortcut(Key key, ModifierKeys modifiers)
        {
            if (key != Key.H || modifiers != ModifierKeys.Control)
            {
                return false;
            }

            OpenNameConstructor();
            return true;
        }

        /// <summary>
        /// Commits any cell edit in progress first; if the commit fails, the constructor is not
        /// opened. The presenter receives a factory rather than a form instance.
        /// </summary>
        private void OpenNameConstructor()
        {
            if (!dataGridView_main.EndEdit())
            {
                return;
            }

            nameConstructorPresenter.Show(() => new NameConstructorForm(), this);
        }

        private void ClearTableMarks(object sender, EventArgs e)
        {
            MainTableEditService.ClearMarks(dataGridView_main);
        }

        /// <summary>
        /// Commits any pending edit first, then restores the snapshot with true;
        /// RestoreAllCellValues does the same with false.
        /// </summary>
        private void RestoreSelectedCellValues(object sender, RoutedEventArgs e)
        {
            if (!dataGridView_main.EndEdit())
            {
                return;
            }

            MainTableEditService.RestoreSnapshot(dataGridView_main, true);
        }

        private void RestoreAllCellValues(object sender, RoutedEventArgs e)
        {
            if (!dataGridView_main.EndEdit())
            {
                return;
            }

            MainTableEditService.RestoreSnapshot(dataGridView_main, false);
        }
    }
}
