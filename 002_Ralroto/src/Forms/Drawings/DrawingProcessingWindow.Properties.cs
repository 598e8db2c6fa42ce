/*
 * Handles property editing and saving for the drawing table. A cell edit goes to _service and
 * schedules a search refresh, Ctrl+Z undoes the last edit through the service, and Ctrl+F opens
 * search. Ctrl+S and the menu item follow one save path: commit the row edit, pick the rows to
 * save, confirm with their count, then run the SaveProperties command and show its result.
 * Deleting all properties works the same way, but it counts selected drawing paths and asks with a
 * warning dialog. Both commands run inside RunDrawingCommandAsync.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralroto.AddIn;
using ralroto.Forms.Common;
using ralroto.Models.ComponentNumbers;
using ralroto.Services.Drawings;

// ReSharper disable once CheckNamespace
namespace ralroto.Forms.Drawings
{
    // Drawings feature partial for drawing processing window.
    public partial class DrawingProcessingWindow
    {
        /// <summary>
        /// The edit is recorded in the service first, and the search refresh is only scheduled, not
        /// run at once.
        /// </summary>
        private void DrawingRow_PropertyEdited(DrawingPropertyEdit edit)
        {
            _service.SetPropertyEdit(edit);
            ScheduleSearchRefresh();
        }

        private void UndoPropertyEdit()
        {
            _service.UndoPropertyEdit();
        }

        private async void DrawingProcessingWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must equal Control alone, so Ctrl+Shift+S and other combinations fall
            // through unhandled.
            if (Keyboard.Modifiers != ModifierKeys.Control)
            {
                return;
            }

            if (e.Key == Key.F)
            {
                OpenSearch();
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Z)
            {
                UndoPropertyEdit();
                e.Handled = true;
                return;
            }

            if (e.Key != Key.S)
            {
                return;
            }

            // Handled is set before the await, because code after the await runs only after the
            // key event has finished dispatching.
            e.Handled = true;
            await RunDrawingCommandAsync(SaveModifiedPropertiesAsync);
        }

        private async void SavePropertiesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            await RunDrawingCommandAsync(SaveModifiedPropertiesAsync);
        }

        private async System.Threading.Tasks.Task SaveModifiedPropertiesAsync()
        {
            // CommitEdit returns false when the pending row edit cannot be committed, and the save
            // is then abandoned.
            if (!DrawingTable.CommitEdit(DataGridEditingUnit.Row, true))
            {
                return;
            }

            // Coding counts as available when at least one drawing code setting loads, and this
            // flag changes which rows GetRowsToSave returns.
            bool isCodingAvailable = DrawingCodeSettingsService.Load().Count > 0;
            List<DrawingProcessingTableItem> rows = DrawingsTableService.GetRowsToSave(GetSelectedRows(), isCodingAvailable);
            // For an empty result, the message depends on the coding flag: with coding it is
            // reported as no selection, and without it as no unsaved values.
            if (rows.Count == 0)
            {
                if (isCodingAvailable)
                {
                    ShowNoDrawingSelection();
                    return;
                }

                ShowInformation(
                    GetText("NoModifiedPropertiesText", "The selected rows have no unsaved property values."));
                return;
            }

            // With 3 rows, the default text reads "3 rows will be written to their drawings.
            // Continue?".
            if (!IsPropertySaveConfirmed(rows.Count))
            {
                return;
            }

            var result = await _service.ExecuteCommandAsync(
                DrawingsTableCommand.SaveProperties,
                rows, CreateCommandOptions(DrawingsTableCommand.SaveProperties, null));
            ShowCommandResult(DrawingsTableCommand.SaveProperties, result);
        }

        private bool IsPropertySaveConfirmed(int rowCount)
        {
            string message = string.Format(
                CultureInfo.CurrentCulture,
                GetText("SavePropertiesConfirmText", "{0} rows will be written to their drawings. Continue?"),
                rowCount);
            // Only an explicit Yes counts as confirmation.
            return MessageBox.Show(
                       HostWindow,
                       message,
                       Title,
                       MessageBoxButton.YesNo,
                       MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        private void ApplyDeleteAllPropertiesContextMenu(bool hasDrawings)
        {
            // The item is hidden when the table has no drawings, and its enabled state follows the
            // ribbon binding.
            DeleteAllPropertiesContextMenuItem.Header = GetText(
                "DeleteAllPropertiesContextMenuItem.Text",
                "Delete all properties");
            DeleteAllPropertiesContextMenuItem.Visibility = GetMenuVisibility(hasDrawings);
            SetRibbonBoundMenuItemState(DeleteAllPropertiesContextMenuItem);
        }

        private async void DeleteAllPropertiesContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            await RunDrawingCommandAsync(DeleteAllSelectedDrawingPropertiesAsync);
        }

        private async System.Threading.Tasks.Task DeleteAllSelectedDrawingPropertiesAsync()
        {
            // Any pending row edit is committed before the selection is read; the result of the
            // commit is not checked here.
            DrawingTable.CommitEdit(DataGridEditingUnit.Row, true);
            List<string> paths = GetSelectedDrawingPaths();
            // The confirmation shows the number of selected drawing paths, while the command
            // itself receives the selected rows.
            if (paths.Count == 0)
            {
                ShowNoDrawingSelection();
                return;
            }

            if (!IsPropertyDeletionConfirmed(paths.Count))
            {
                return;
            }

            var result = await _service.ExecuteCommandAsync(
                DrawingsTableCommand.DeleteAllProperties,
                GetSelectedRows(), CreateCommandOptions(DrawingsTableCommand.DeleteAllProperties, null));
            ShowCommandResult(DrawingsTableCommand.DeleteAllProperties, result);
        }

        private bool IsPropertyDeletionConfirmed(int drawingCount)
        {
            string message = string.Format(
                CultureInfo.CurrentCulture,
                GetText(
                    "DeleteAllPropertiesConfirmText",
                    "Delete all properties from the selected drawings ({0})? This cannot be undone."),
                drawingCount);
            // The warning dialog defaults to No, so pressing Enter without choosing declines the
            // deletion.
            return MessageBox.Show(
                       HostWindow,
                       message,
                       Title,
                       MessageBoxButton.YesNo,
                       MessageBoxImage.Warning,
                       MessageBoxResult.No) == MessageBoxResult.Yes;
        }
    }
}
