/*
 * Shows a modal WPF dialog where the columns of a task-planner workspace can be renamed,
 * recoloured, marked done, reordered, deleted with a target for their tasks, added, or created
 * from a starter template. ShowFor attaches a context, which subscribes to the workspace's Changed
 * event and renders the rows, then detaches once the modal call returns. Every edit goes through
 * BoardColumnService, wrapped by RunRowActionAsync and CallSafelyAsync. After a successful edit
 * the dialog does not patch its rows; it waits for the Changed event to call RenderRows again. The
 * role from the context and a limit of 12 columns decide which panels are enabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ralroto.Forms.Common;
using ralroto.Forms.Dialogs;
using ralroto.Models.TaskPlanner;
using ralroto.Services;
using ralroto.Services.Chat;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{

    public partial class ColumnsDialog : DesktopWindow
    {

        #region attributes

        /// <summary>
        /// Null until Attach runs; Detach and ApplyLocalization check it before touching the
        /// workspace.
        /// </summary>
        private TaskPlannerContext context;
        private BoardColumnService columnService;
        /// <summary>
        /// Worked out once in Attach from the context role and not recomputed while the dialog is
        /// open.
        /// </summary>
        private bool canManage;
        /// <summary>
        /// Bound as the list's ItemsSource. RenderRows reuses items by column id, so the same
        /// ColumnRowItem instance stays bound across reloads.
        /// </summary>
        private readonly ObservableCollection<ColumnRowItem> rows = new ObservableCollection<ColumnRowItem>();

        #endregion

        #region constructors

        public ColumnsDialog()
        {
            this.InitializeComponent();
            // Bound before Attach, so the first RenderRows fills a collection the list already
            // shows.
            this.ColumnRows.ItemsSource = this.rows;
            this.TemplatePicker.TemplateChosen += this.TemplatePicker_TemplateChosen;
        }

        #endregion

        #region methods

        /// <summary>
        /// Opens the dialog and blocks the caller until it closes.
        /// </summary>
        internal static void ShowFor(Window owner, TaskPlannerContext context)
        {
            // Without a context there is no workspace to edit, so nothing is shown.
            if (context == null)
            {
                return;
            }

            var dialog = new ColumnsDialog();
            dialog.Attach(context);
            // The finally block unsubscribes even if ShowDialog throws; otherwise the workspace
            // would keep a reference to the closed dialog through its Changed handler.
            try
            {
                WpfWindowService.ShowDialog(dialog, owner);
            }
            finally
            {
                dialog.Detach();
            }
        }

        private void Attach(TaskPlannerContext dialogContext)
        {
            this.context = dialogContext;
            // A service per dialog, bound to the same workspace whose Changed event drives the
            // rows.
            this.columnService = new BoardColumnService(this.context.Workspace);
            this.canManage = TaskPlannerPermissions.CanManageColumns(this.context.Role);
            this.context.Workspace.Changed += this.Workspace_Changed;
            // Rendered after subscribing, so the initial rows reflect the workspace as it stands
            // when the dialog attaches.
            this.RenderRows();
        }

        private void Detach()
        {
            if (this.context != null)
            {
                this.context.Workspace.Changed -= this.Workspace_Changed;
            }
        }

        // Any column or workspace change, from this dialog or from elsewhere, reloads the rows.
        private void Workspace_Changed(object sender, TaskPlannerChangedEventArgs e)
        {
            // Other entity kinds are ignored. The IsClosed check skips rendering when an event
            // arrives after the window closed but before Detach has run.
            if ((e.Entity == "column" || e.Entity == "workspace") && !this.IsClosed)
            {
                this.RenderRows();
            }
        }

        private void RenderRows()
        {
            // Rows follow this sorted order. With three columns, each item gets an index of 0, 1
            // or 2 and a count of 3.
            List<TaskPlannerColumn> columns = BoardLayout.SortColumns(this.context.Workspace.Columns);
            var desired = new List<ColumnRowItem>();

            for (int index = 0; index < columns.Count; index++)
            {
                // A local copy used by the lookup lambda below.
                int columnIndex = index;
                // An existing row is matched by column id and updated in place; a column not seen
                // before gets a fresh item.
                ColumnRowItem item = this.rows.FirstOrDefault(row => row.ColumnId == columns[columnIndex].Id)
                                     ?? new ColumnRowItem(columns[columnIndex].Id);
                item.Update(columns[columnIndex], columnIndex, columns.Count);
                desired.Add(item);
            }

            // BoardLayout.SyncItems brings the bound collection in line with the desired order.
            BoardLayout.SyncItems(this.rows, desired);
            this.UpdatePanels(columns.Count);
        }

        private void UpdatePanels(int columnCount)
        {
            // At 11 columns adding is still enabled; at 12 or more the add panel is disabled and
            // the limit text is shown.
            bool atLimit = columnCount >= 12;

            this.ColumnRows.IsEnabled = this.canManage;
            this.AddPanel.IsEnabled = this.canManage && !atLimit;
            // The tooltip reuses whatever text the limit label currently holds, and is cleared
            // below the limit.
            this.AddColumnButton.ToolTip = atLimit ? this.LimitText.Text : null;
            this.LimitText.Visibility = atLimit ? Visibility.Visible : Visibility.Collapsed;

            // The template picker belongs with the empty board, before anything else exists.
            this.TemplatesPanel.Visibility = this.canManage && columnCount == 0
                ? Visibility.Visible : Visibility.Collapsed;

            // Users who cannot manage columns see a hint explaining why the list is disabled
            // instead of the usual intro.
            this.IntroText.Text = this.canManage
                ? this.GetText("IntroText.Text", "Changes are saved right away. Done columns mark their tasks as completed.")
                : TaskPlannerText.Get("Command.ManageColumnsDeniedHint", "Only the owner and managers can manage columns.");
        }

        private static ColumnRowItem GetRow(object sender)
        {
            // The row is the DataContext of the element that raised the event; anything else
            // yields null and the handlers do nothing.
            return (sender as FrameworkElement)?.DataContext as ColumnRowItem;
        }

        #endregion

        #region event handling methods

        private void NameBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ColumnRowItem row = GetRow(sender);
            if (row != null)
            {
                // Marks the row as being edited while its name box has focus.
                row.IsEditingName = true;
            }
        }

        private async void NameBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ColumnRowItem row = GetRow(sender);
            if (row == null)
            {
                return;
            }

            // Leaving the box saves. If Return already started a save, the busy check in
            // RunRowActionAsync drops this second call.
            row.IsEditingName = false;
            await this.SaveNameAsync(row);
        }

        private async void NameBox_KeyDown(object sender, KeyEventArgs e)
        {
            ColumnRowItem row = GetRow(sender);
            if (row == null || row.Column == null)
            {
                return;
            }

            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                // Escape restores the stored name and clears any error without calling the
                // service.
                row.Name = row.Column.Name;
                row.ErrorText = null;
                return;
            }
            if (e.Key != Key.Return)
            {
                return;
            }

            e.Handled = true;
            await this.SaveNameAsync(row);
        }

        private async Task SaveNameAsync(ColumnRowItem row)
        {
            string name = (row.Name ?? "").Trim();
            if (row.Column == null || name == row.Column.Name)
            {
                row.ErrorText = null;
                return;
            }
            // An empty name or one over 60 characters shows an error on the row and never reaches
            // the service.
            if (!IsNameValid(name))
            {
                row.ErrorText = GetNameError();
                return;
            }

            await this.UpdateColumnAsync(row, new TaskPlannerColumnInput { Name = name }, "PLANCOLUMNS-001");
        }

        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            ColumnRowItem row = GetRow(sender);
            if (row != null)
            {
                // Opens this row's colour palette.
                row.IsPaletteOpen = true;
            }
        }

        private async void PaletteColorButton_Click(object sender, RoutedEventArgs e)
        {
            PaletteColorItem color = GetPaletteColor(sender);
            ColumnRowItem row = FindPaletteRow(sender as DependencyObject);
            if (color == null || row == null)
            {
                return;
            }

            // Close first, so the section drops back down even when the color did not change at all.
            row.IsPaletteOpen = false;
            // The comparison ignores case, so picking "#ff0000" on a row showing "#FF0000" sends
            // nothing.
            if (string.Equals(color.Hex, row.ColorHex, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            await this.UpdateColumnAsync(row, new TaskPlannerColumnInput { Color = color.Hex }, "PLANCOLUMNS-002");
        }

        private static PaletteColorItem GetPaletteColor(object sender)
        {
            return (sender as FrameworkElement)?.DataContext as PaletteColorItem;
        }

        // The swatches come from the same nested palette items the row dots use, so the row comes from
        // the surrounding ItemsControl rather than from the grid's own DataContext.
        private static ColumnRowItem FindPaletteRow(DependencyObject element)
        {
            DependencyObject current = element;
            // Climbs the visual tree to the first ItemsControl ancestor; if there is none, the
            // result is null and the click is ignored.
            while (current != null && !(current is ItemsControl))
            {
                current = VisualTreeHelper.GetParent(current);
            }

            return (current as ItemsControl)?.DataContext as ColumnRowItem;
        }

        private async void DoneCheckBox_Click(object sender, RoutedEventArgs e)
        {
            ColumnRowItem row = GetRow(sender);
            if (row == null)
            {
                return;
            }

            // Sends the row's current IsDone value as the only change.
            await this.UpdateColumnAsync(row, new TaskPlannerColumnInput { IsDone = row.IsDone }, "PLANCOLUMNS-003");
        }

        private async void MoveUpButton_Click(object sender, RoutedEventArgs e)
        {
            // An offset of -1 moves the column one place up; the down button passes +1.
            await this.MoveRowAsync(GetRow(sender), -1);
        }

        private async void MoveDownButton_Click(object sender, RoutedEventArgs e)
        {
            await this.MoveRowAsync(GetRow(sender), 1);
        }

        private async Task MoveRowAsync(ColumnRowItem row, int offset)
        {
            // The busy check also runs inside RunRowActionAsync; this one returns before the
            // lambda is built.
            if (row == null || row.IsBusy)
            {
                return;
            }

            await this.RunRowActionAsync(row, () => this.columnService.MoveAsync(row.ColumnId, offset), "PLANCOLUMNS-004");
        }

        // Shared by the name, colour, and Done edits: mark the row busy, call the service, and
        // surface a failure on the row itself.
        private Task UpdateColumnAsync(ColumnRowItem row, TaskPlannerColumnInput changes, string logCode)
        {
            return this.RunRowActionAsync(row, () => this.columnService.UpdateAsync(row.ColumnId, changes), logCode);
        }

        // Offer to delete the row; the other columns are the places its tasks can move to.
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            ColumnRowItem row = GetRow(sender);
            if (row == null)
            {
                return;
            }

            // Every other row becomes a move target, identified by column id and labelled with its
            // name.
            List<TaskEditorChoice> choices = this.rows.Where(item => item != row)
                .Select(item => new TaskEditorChoice(item.ColumnId, null, item.Name)).ToList();
            row.PrepareDelete(choices);
        }

        private void CancelDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            ColumnRowItem row = GetRow(sender);
            if (row != null)
            {
                row.IsConfirmingDelete = false;
            }
        }

        private async void ConfirmDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            ColumnRowItem row = GetRow(sender);
            if (row == null || !row.CanDelete)
            {
                return;
            }

            // A move target is sent only when the column has tasks; otherwise, or when nothing is
            // selected, null is passed.
            int? moveTo = row.HasTasks ? row.SelectedMoveTarget?.Id : null;
            // Closes the confirmation before the call, so the row is back in its normal state
            // while the delete runs.
            row.IsConfirmingDelete = false;

            await this.RunRowActionAsync(row,
                () => this.columnService.DeleteAsync(row.ColumnId, moveTo), "PLANCOLUMNS-005");
        }

        private async void AddColumnButton_Click(object sender, RoutedEventArgs e)
        {
            await this.AddColumnAsync();
        }

        private async void NewColumnBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }

            e.Handled = true;
            await this.AddColumnAsync();
        }

        private void NewColumnBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The placeholder shows only while the box is empty, and any edit clears an earlier
            // add error.
            this.NewColumnPlaceholder.Visibility = this.NewColumnBox.Text.Length == 0
                ? Visibility.Visible : Visibility.Collapsed;
            this.SetAddError(null);
        }

        private async Task AddColumnAsync()
        {
            string name = this.NewColumnBox.Text.Trim();
            // When the service refuses more columns, the request returns without showing an error.
            if (!this.columnService.CanAddColumn)
            {
                return;
            }
            if (!IsNameValid(name))
            {
                this.SetAddError(GetNameError());
                this.NewColumnBox.Focus();
                return;
            }

            // Disabling the panel blocks a second submission while the create call is pending.
            // Afterwards it is re-enabled only if the service still allows adding, so reaching the
            // limit leaves it disabled.
            this.AddPanel.IsEnabled = false;
            // The colour is chosen from the columns that already exist.
            string color = BoardColumnService.GetNextColor(this.context.Workspace.Columns);
            ChatOperationResult<TaskPlannerColumn> result = await CallSafelyAsync(
                () => this.columnService.CreateAsync(name, color, false));
            this.AddPanel.IsEnabled = this.columnService.CanAddColumn;

            if (!result.IsSuccessful)
            {
                // On failure the typed name stays in the box so it can be corrected and sent
                // again.
                Trace.TraceWarning("[PLANCOLUMNS-006] Column could not be created. " + result.ErrorCode);
                this.SetAddError(TaskPlannerText.GetErrorMessage(result.ErrorCode, result.ErrorMessage));
                return;
            }

            // The new row appears through the Changed event; just clear the box for the next name.
            this.NewColumnBox.Text = "";
            this.NewColumnBox.Focus();
        }

        private void SetAddError(string message)
        {
            this.AddErrorText.Text = message ?? "";
            this.AddErrorText.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
        }

        // Applies a starter column set to the empty board.
        private async void TemplatePicker_TemplateChosen(object sender, string templateKey)
        {
            // Ignores a pick made before a context is attached or one with an empty key.
            if (this.context == null || string.IsNullOrEmpty(templateKey))
            {
                return;
            }

            this.TemplatesPanel.IsEnabled = false;
            ChatOperationResult<List<TaskPlannerColumn>> result = await CallSafelyAsync(
                () => this.columnService.ApplyTemplateAsync(templateKey));
            // Re-enabled whatever the outcome. On success the panel is hidden by RenderRows once
            // the workspace reports columns.
            this.TemplatesPanel.IsEnabled = true;

            if (result.IsSuccessful)
            {
                return;
            }

            Trace.TraceWarning("[PLANCOLUMNS-007] Column template could not be applied. " + result.ErrorCode);
            // A template failure has no row to show it on, so it opens a separate error dialog.
            this.ShowError(result.ErrorCode, result.ErrorMessage);
        }

        #endregion

        #region helper methods

        private async Task RunRowActionAsync<T>(ColumnRowItem row, Func<Task<ChatOperationResult<T>>> action, string logCode)
        {
            // A second action on a row whose first is still pending is dropped, not queued.
            if (row.IsBusy)
            {
                return;
            }

            row.IsBusy = true;
            row.ErrorText = null;
            ChatOperationResult<T> result = await CallSafelyAsync(action);
            // CallSafelyAsync turns exceptions into failed results, so the busy flag is cleared on
            // both success and failure.
            row.IsBusy = false;

            if (result.IsSuccessful)
            {
                // The service announces the change to every dialog, this one included.
                return;
            }

            Trace.TraceWarning("[" + logCode + "] Column change was rejected. " + result.ErrorCode);
            row.ErrorText = TaskPlannerText.GetErrorMessage(result.ErrorCode, result.ErrorMessage);
            // A conflict usually means another user changed the column first: take the board state.
            this.RenderRows();
        }

        private static async Task<ChatOperationResult<T>> CallSafelyAsync<T>(Func<Task<ChatOperationResult<T>>> action)
        {
            try
            {
                return await action();
            }
            catch (Exception exception) when (!(exception is OutOfMemoryException))
            {
                Trace.TraceWarning("[PLANCOLUMNS-008] Column action failed. " + exception.Message);
                return ChatOperationResult<T>.Failure(exception.Message, "");
            }
        }

        private static bool IsNameValid(string name)
        {
            // Callers trim first, so a name of 1 to 60 characters passes: 60 is accepted, while 61
            // or an all-space name fails.
            return name.Length > 0 && name.Length <= 60;
        }

        private static string GetNameError()
        {
            return TaskPlannerText.Get("Columns.NameRequired", "Enter a column name (up to 60 characters).");
        }

        private void ShowError(string errorCode, string serverMessage)
        {
            // Modal and owned by this dialog, so it blocks the dialog until it is dismissed.
            WpfWindowService.ShowDialog(new ErrorDetailsDialog(
                errorCode, TaskPlannerText.GetErrorMessage(errorCode, serverMessage)), this);
        }

        public override void ApplyLocalization()
        {
            base.ApplyLocalization();
            this.Title = TaskPlannerText.Get("Command.ManageColumns", "Manage columns");
            this.CloseButton.Content = TaskPlannerText.Get("Shell.CloseButton", "Close");
            // Stored in the window's resources under these keys so row templates can pick up the
            // localized text.
            this.Resources["Columns.ColorTooltip"] = TaskPlannerText.Get("Columns.ColorTooltip", "Change the column colour");
            this.Resources["Columns.DeleteButton"] = TaskPlannerText.Get("Columns.DeleteButton", "Delete");
            this.Resources["Columns.DoneTooltip"] = TaskPlannerText.Get("Columns.DoneTooltip", "Tasks in a done column count as completed");
            this.TemplatePicker.ApplyLocalization();
            // Rows are rebuilt only after Attach has supplied a workspace.
            if (this.context != null)
            {
                // Switching the application language mid-dialog: rebuild the rows in the new language.
                this.RenderRows();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion
    }

}
