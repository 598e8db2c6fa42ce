/*
 * Implements the row menu and keyboard actions on the main table: row height, clearing or deleting
 * rows, moving rows to the top or bottom, and removing an assembly with its components.
 * ShowRowContextMenu stores the clicked row in rowMenuTarget, which the later menu handlers read.
 * The move, remove and delete actions first commit any open edit, then change the model store
 * through the row services. Afterwards they refresh the row count, selection, duplicate marks and
 * drawing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using ralroto.Forms.Common;
using ralroto.Forms.Dialogs;
using ralroto.Models;
using ralroto.Models.Tables;
using ralroto.Services;
using ralroto.Services.Files;
using ralroto.Services.Tables;

namespace ralroto.Forms.Main
{
    public partial class MainForm
    {
        private void ShowRowContextMenu(int rowIndex)
        {
            // Indices outside the grid are ignored, so rowMenuTarget keeps its previous row.
            if (rowIndex < 0 || rowIndex >= dataGridView_main.Rows.Count)
                return;

            // Set before the update calls below, because the visibility checks and
            // GetRowMenuTargetIndexes read it.
            rowMenuTarget = dataGridView_main.Rows[rowIndex];
            UpdateRowHeightMenuText();
            RowHeightInput.Text = MainTableLayoutService.GetRowHeight(rowMenuTarget)
                .ToString(CultureInfo.CurrentCulture);
            // The all-rows box shows the grid's own row height when it is positive, otherwise the
            // service's default height.
            int allRowsHeight = dataGridView_main.RowHeight > 0
                ? dataGridView_main.RowHeight
                : MainTableLayoutService.GetRowHeight();
            AllRowsHeightInput.Text = allRowsHeight.ToString(CultureInfo.CurrentCulture);
            UpdateRowActionAvailability();
            UpdateStandardRowActionVisibility();
            UpdateAssemblyRemovalVisibility();
            RowContextMenu.PlacementTarget = MainGrid;
            RowContextMenu.OpenAtPointer();
        }

        private void UpdateRowHeightMenuText()
        {
            RowHeightLabel.Text = GetCommonText("MainTableRowHeight", "Row height");
            AllRowsHeightLabel.Text = GetCommonText("MainTableAllRowsHeight", "All rows height");
            ApplyRowHeightButton.Content = GetCommonText("ApplyRowHeight", "Apply");
            ApplyAllRowsHeightButton.Content = ApplyRowHeightButton.Content;
            RowHeightHint.Text = string.Format(CultureInfo.CurrentCulture, GetCommonText(
                "MainTableRowHeightRange", "Enter a whole number from {0} to {1} px."),
                24,
                240);
            // Each time the menu opens, the hint goes back to grey after an earlier invalid entry
            // turned it red.
            RowHeightHint.Foreground = System.Windows.Media.Brushes.DimGray;
        }

        private void FocusRowHeightInput(object sender, System.Windows.RoutedEventArgs e)
        {
            // Runs at Input priority once the menu has opened. It does nothing if the menu has
            // already closed.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!RowContextMenu.IsOpen)
                    return;

                RowHeightInput.Focus();
                RowHeightInput.SelectAll();
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void ApplyRowHeightFromMenu(object sender,
            System.Windows.RoutedEventArgs e)
        {
            // Tag "All" picks the all-rows box. Any other tag, a null tag or a sender that is not
            // a FrameworkElement applies to the single row.
            bool allRows = Convert.ToString((sender as System.Windows.FrameworkElement)?.Tag)
                == "All";
            SetRowHeightFromInput(allRows);
            e.Handled = true;
        }

        private void ApplyRowHeightOnEnter(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            // Only Enter applies the height. Other keys keep their normal text-box behaviour.
            if (e.Key != System.Windows.Input.Key.Return)
                return;

            bool allRows = Convert.ToString((sender as System.Windows.FrameworkElement)?.Tag)
                == "All";
            SetRowHeightFromInput(allRows);
            e.Handled = true;
        }

        private void SetRowHeightFromInput(bool allRows)
        {
            System.Windows.Controls.TextBox input = allRows ? AllRowsHeightInput
                : RowHeightInput;
            int height;
            // Text that is not an integer in the current culture, or a height the service rejects,
            // turns the hint red and selects the input. The menu stays open so the user can
            // correct it.
            if (!int.TryParse(input.Text, System.Globalization.NumberStyles.Integer,
                CultureInfo.CurrentCulture, out height)
                || !MainTableLayoutService.IsValidRowHeight(height))
            {
                RowHeightHint.Foreground = System.Windows.Media.Brushes.Firebrick;
                input.Focus();
                input.SelectAll();
                return;
            }

            // A single-row change needs rowMenuTarget. Without one, nothing is resized, but the
            // menu still closes.
            if (allRows)
                MainTableLayoutService.SetRowHeight(dataGridView_main, height);
            else if (rowMenuTarget != null)
                MainTableLayoutService.SetRowHeight(dataGridView_main, rowMenuTarget.Index, height);
            RowContextMenu.Close();
        }

        private void HandleDeleteShortcut()
        {
            // A failed commit of the current edit cancels the whole action.
            if (!dataGridView_main.EndEdit())
                return;
            int[] selectedRows = GetSelectedTableRowIndexes();
            if (selectedRows.Length == 0)
                return;
            // If any selected row is fully selected, the delete dialog asks to remove or clear.
            // Cancelling it does nothing. Choosing clear then empties every editable cell of all
            // selected rows, including rows that were only partly selected.
            bool isEntireRow = selectedRows.Any(IsEntireTableRowSelected);
            if (isEntireRow)
            {
                using (MainTableDeleteDialog dialog
                    = new MainTableDeleteDialog(selectedRows.Length))
                {
                    if (WpfWindowService.ShowDialog(dialog, this) != true)
                        return;
                    if (dialog.RemoveRows)
                    {
                        RemoveTableRows(selectedRows);
                        return;
                    }
                }
            }
            AppServices.SetTableValues(GetClearCellUpdates(selectedRows, isEntireRow));
        }

        private int[] GetSelectedTableRowIndexes()
        {
            // Excludes the new-row placeholder and returns each row once, in ascending order. For
            // example, cells in rows 5, 2 and 5 give [2, 5].
            return dataGridView_main.SelectedCells.Cast<TableCell>()
                .Where(cell => !cell.OwningRow.IsNewRow)
                .Select(cell => cell.RowIndex)
                .Distinct()
                .OrderBy(index => index)
                .ToArray();
        }

        private int[] GetRowMenuTargetIndexes()
        {
            // A missing target, or one whose index is past the end after rows were removed, gives
            // an empty array.
            if (rowMenuTarget == null || rowMenuTarget.Index >= dataGridView_main.Rows.Count)
                return new int[0];

            int[] selectedRows = GetSelectedTableRowIndexes();
            // If the clicked row is part of the selection, the action covers the whole selection.
            // Otherwise it covers only the clicked row: with rows [1, 3] selected, a right click
            // on row 7 gives [7].
            return selectedRows.Contains(rowMenuTarget.Index)
                ? selectedRows
                : new[] { rowMenuTarget.Index };
        }

        private bool IsEntireTableRowSelected(int rowIndex)
        {
            TableRow row = dataGridView_main.Rows[rowIndex];
            // Hidden columns are ignored, so a row counts as whole when every visible cell is
            // selected.
            return row.Selected || row.Cells.Cast<TableCell>().Where(cell => cell.OwningColumn.Visible)
                .All(cell => cell.Selected);
        }

        private List<CellUpdate> GetClearCellUpdates(IEnumerable<int> rows, bool entireRows)
        {
            List<CellUpdate> updates = new List<CellUpdate>();
            foreach (int rowIndex in rows)
            {
                foreach (TableCell cell in dataGridView_main.Rows[rowIndex].Cells)
                {
                    // In partial mode only selected cells are cleared. In both modes, cells that
                    // are not editable are skipped.
                    if (!entireRows && !cell.Selected)
                        continue;
                    if (IsEditableMainTableCell(cell))
                        updates.Add(new CellUpdate(rowIndex, cell.ColumnIndex, string.Empty));
                }
            }
            return updates;
        }

        private void MoveSelectedRowsToTop(object sender, EventArgs e)
        {
            if (!dataGridView_main.EndEdit())
                return;
            MoveRowsToEdge(GetSelectedTableRowIndexes(), true);
        }

        private void MoveSelectedRowsToBottom(object sender, EventArgs e)
        {
            if (!dataGridView_main.EndEdit())
                return;
            MoveRowsToEdge(GetSelectedTableRowIndexes(), false);
        }

        private void MoveRowMenuTargetRowsToTop(object sender, EventArgs e)
        {
            if (!dataGridView_main.EndEdit())
                return;
            MoveRowsToEdge(GetRowMenuTargetIndexes(), true);
        }

        private void MoveRowMenuTargetRowsToBottom(object sender, EventArgs e)
        {
            if (!dataGridView_main.EndEdit())
                return;
            MoveRowsToEdge(GetRowMenuTargetIndexes(), false);
        }

        private void MoveStandardRowsToTop(object sender,
            System.Windows.RoutedEventArgs e)
        {
            if (!dataGridView_main.EndEdit())
                return;
            MoveRowsToEdge(MainTableRowOrderService.GetStandardRowIndexes(
                AppServices.models_store), true);
        }

        private void MoveStandardRowsToBottom(object sender,
            System.Windows.RoutedEventArgs e)
        {
            if (!dataGridView_main.EndEdit())
                return;
            MoveRowsToEdge(MainTableRowOrderService.GetStandardRowIndexes(
                AppServices.models_store), false);
        }

        private void MoveRowsToEdge(int[] rows, bool toTop)
        {
            // Moves do nothing in tree mode. UpdateRowActionAvailability disables the matching
            // menu items there with a hint.
            if (MainTableTreeModeService.IsActive)
                return;
            if (rows.Length == 0)
                return;

            // The selection is captured before the move, so it can be mapped to the rows' new
            // positions afterwards.
            List<TableCell> selectedCells = dataGridView_main.SelectedCells.Cast<TableCell>().ToList();
            if (toTop)
                MainTableRowOrderService.MoveRowsToTop(AppServices.models_store, rows, AppServices.history.text_thread);
            else
                MainTableRowOrderService.MoveRowsToBottom(AppServices.models_store, rows, AppServices.history.text_thread);
            SelectMovedCells(selectedCells, rows, toTop);
            AppServices.UpdateSameValueDuplicateMarks(-1);
            dataGridView_main.Invalidate();
        }

        private void SelectMovedCells(List<TableCell> cells, int[] movedRows, bool toTop)
        {
            // The i-th moved row maps to firstRow + i. For example, with 10 rows, moving [2, 5] to
            // the bottom gives firstRow 8, so 2 maps to 8 and 5 maps to 9. Moving to the top maps
            // 2 to 0 and 5 to 1.
            int firstRow = toTop ? 0
                : AppServices.models_store.Count - movedRows.Length;
            Dictionary<int, int> targets = new Dictionary<int, int>();
            for (int i = 0; i < movedRows.Length; i++)
                targets[movedRows[i]] = firstRow + i;

            // Selected cells in rows that were not moved are left out of the new selection.
            dataGridView_main.SetSelection(cells.Where(cell => targets.ContainsKey(cell.RowIndex))
                .Select(cell => dataGridView_main[cell.ColumnIndex, targets[cell.RowIndex]])
                .ToList());
        }

        private void UpdateRowActionAvailability()
        {
            bool enabled = !MainTableTreeModeService.IsActive;
            string hint = GetMenuText("moveRowsUnavailableHint");
            foreach (DesktopMenuItem item in new[] { moveRowsToTopToolStripMenuItem,
                moveRowsToBottomToolStripMenuItem, moveCellRowsToTopMenuItem,
                moveCellRowsToBottomMenuItem, moveStandardRowsToTopMenuItem,
                moveStandardRowsToBottomMenuItem })
                MenuItemAvailability.Set(item, enabled, hint);
        }

        private void UpdateStandardRowActionVisibility()
        {
            // The standard-row move items appear only when the right-clicked row is itself a
            // standard row.
            bool visible = rowMenuTarget != null
                && MainTableRowOrderService.IsStandardRow(
                    AppServices.models_store, rowMenuTarget.Index);
            moveStandardRowsToTopMenuItem.Visible = visible;
            moveStandardRowsToBottomMenuItem.Visible = visible;
        }

        private void RemoveRowMenuTargetRows(object sender, EventArgs e)
        {
            if (!dataGridView_main.EndEdit())
                return;
            int[] rows = GetRowMenuTargetIndexes();
            if (rows.Length == 0)
                return;
            string message = string.Format(GetCommonText(
                "RemoveTableRowsConfirmation",
                "Remove the selected rows from the table ({0})?"), rows.Length);
            // No is the default button, so pressing Enter on the prompt keeps the rows.
            if (System.Windows.Forms.MessageBox.Show(this, message, Text,
                System.Windows.Forms.MessageBoxButtons.YesNo,
                System.Windows.Forms.MessageBoxIcon.Question,
                System.Windows.Forms.MessageBoxDefaultButton.Button2)
                != System.Windows.Forms.DialogResult.Yes)
                return;
            RemoveTableRows(rows);
        }

        private void UpdateAssemblyRemovalVisibility()
        {
            // Shown only in tree mode and only when the target rows include an assembly that has
            // components.
            removeAssemblyWithComponentsMenuItem.Visible = MainTableTreeModeService.IsActive
                && MainTableRowRemovalService.HasAssemblyWithComponents(
                    AppServices.models_store.GetTreeRows(), GetRowMenuTargetIndexes());
        }

        private void RemoveRowMenuTargetAssemblies(object sender,
            System.Windows.RoutedEventArgs e)
        {
            if (!dataGridView_main.EndEdit())
                return;
            var store = AppServices.models_store;
            var rows = MainTableRowRemovalService.GetAssemblyWithComponentsRows(
                store.GetTreeRows(), GetRowMenuTargetIndexes());
            if (rows.Length == 0)
                return;
            // The number in the prompt is the count of distinct keys among the rows to be removed.
            int assemblyCount = rows.Select(index => store.GetByIndex(index).GetKey()).Distinct().Count();
            string message = string.Format(GetCommonText(
                "RemoveAssemblyWithComponentsConfirmation",
                "Remove the assembly and its components from the table ({0})?"),
                assemblyCount);
            if (System.Windows.Forms.MessageBox.Show(this, message, Text,
                System.Windows.Forms.MessageBoxButtons.YesNo,
                System.Windows.Forms.MessageBoxIcon.Question,
                System.Windows.Forms.MessageBoxDefaultButton.Button2)
                != System.Windows.Forms.DialogResult.Yes)
                return;
            RemoveTableRows(rows);
        }

        private void RemoveTableRows(int[] rows)
        {
            // The service's return value replaces AppServices.files_first_load.
            AppServices.files_first_load = MainTableRowRemovalService.RemoveRows(
                AppServices.models_store, rows, AppServices.history.text_thread);
            // Tree mode is reapplied and the selection is cleared before the row count is reset,
            // so no selection points at rows that no longer exist.
            MainTableTreeModeService.Reapply();
            dataGridView_main.ClearSelection();
            GridRenderer.SetRowCount(dataGridView_main, AppServices.models_store);
            AppServices.history.UpdateUndoCounter();
            AppServices.UpdateSameValueDuplicateMarks(-1);
            dataGridView_main.Invalidate();
        }
    }
}
