/*
 * Keeps the drawing-processing table's rows in step with their sources: loading them from the main
 * models table, the active assembly, a model folder, the active drawing or a drawings folder, and
 * swapping background-read results into placeholder rows. Commands run through
 * RunGatedCommandAsync, which sets _isCommandRunning, disables the ribbon, table and mode
 * selector, and awaits the shared ChatDesktopToolService.ExecutionGate before running.
 * LoadPendingGroupAsync waits on the same gate, so background row reads and commands never
 * overlap. The rest handles preview tooltips and the viewer, the discard-changes prompt, opening
 * files in SolidWorks, right-click selection, context-menu state and row selection helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using SolidWorks.Interop.sldworks;
using System.ComponentModel;
using System.Threading;
using ClosedXML.Excel;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using Ralroto.AddIn;
using ralroto.Models;
using ralroto.Services.Drawings;
using ralroto.Models.Drawings;
using ralroto.Services.SolidWorks;
using ralroto.Forms.Common;
using ralroto.Services;
using ralroto.Forms.Main;
using ralroto.Resources;
using ralroto.Services.Localization;
using ralroto.Services.Chat;
using ralroto.Services.Excel;

namespace ralroto.Forms.Drawings
{
    public partial class DrawingProcessingWindow
    {
        /// <summary>
        /// Reads one group of placeholder rows and applies the results. Nothing is read if the mode
        /// is inactive or a command holds the table; those rows stay pending until
        /// ResumePendingLoading runs again at the end of RunGatedCommandAsync. Cancellation
        /// propagates to the caller. Any other failure marks every row in the group as failed with
        /// a DRAWLOAD-003 message.
        /// </summary>
        private async System.Threading.Tasks.Task LoadPendingGroupAsync(List<DrawingProcessingTableItem> pending, CancellationToken cancellation)
        {
            // The wait sits before the try, so a cancellation during the wait throws without
            // reaching the finally, and a gate that was never acquired is never released.
            await ChatDesktopToolService.ExecutionGate.WaitAsync(cancellation);
            try
            {
                if (!_isModeActive || _isCommandRunning)
                    return;

                List<DrawingProcessingTableItem> loaded = await _readRowsAsync(pending, cancellation);
                // Checked again after the read so that results of a cancelled load are not applied
                // to the table.
                cancellation.ThrowIfCancellationRequested();
                // The window can be closed while the read is in progress; results are dropped in
                // that case.
                if (!_isDisposed)
                {
                    ApplyLoadedRows(pending, loaded);
                }
            }
            catch (OperationCanceledException)
            {
                // Rethrown so cancellation is not turned into a per-row load error by the handler
                // below.
                throw;
            }
            catch (Exception ex)
            {
                // Failures after closing or cancelling are ignored, because the rows no longer
                // matter.
                if (_isDisposed || cancellation.IsCancellationRequested)
                    return;

                foreach (DrawingProcessingTableItem row in pending)
                {
                    // The false argument ends the loading state, and the message gives each row
                    // its error text. HasLoadError rows can later be reset by
                    // RetryLoadingButton_Click.
                    row.SetLoadingState(false, "[DRAWLOAD-003] " + ex.Message);
                }
            }
            finally { ChatDesktopToolService.ExecutionGate.Release(); }
        }

        /// <summary>
        /// Applies read results in one of two ways, chosen by the first pending row; pending must
        /// not be empty. When it can create a drawing, loaded[i] is merged into pending[i], so
        /// loaded must have at least as many items, in the same order. Otherwise the pending rows
        /// are removed and the loaded rows are inserted as one block where the first pending row
        /// stood, so the counts may differ.
        /// </summary>
        private void ApplyLoadedRows(List<DrawingProcessingTableItem> pending, List<DrawingProcessingTableItem> loaded)
        {
            if (pending[0].CanCreateDrawing)
            {
                for (int index = 0; index < pending.Count; index++)
                {
                    _tableService.ApplyLoadedRow(pending[index], loaded[index]);
                }

                ApplyComponentNumberMarks(pending);
                return;
            }

            // If the first placeholder is no longer in the table, the results are discarded, for
            // example after the table was cleared.
            int position = _rows.IndexOf(pending[0]);
            if (position < 0)
                return;

            foreach (DrawingProcessingTableItem row in pending)
            {
                // Handlers are detached so removed rows no longer raise status updates or edit
                // events into this window.
                row.PropertyChanged -= DrawingRow_PropertyChanged;
                row.SetEditSink(null);
                _rows.Remove(row);
            }

            foreach (DrawingProcessingTableItem row in loaded)
            {
                row.PropertyChanged += DrawingRow_PropertyChanged;
                row.SetEditSink(DrawingRow_PropertyEdited);
                // position++ keeps loaded rows in their own order. With position 4 and three
                // loaded rows, they land at 4, 5 and 6.
                _rows.Insert(position++, row);
            }

            ApplyComponentNumberMarks(loaded);
            UpdateStatus();
        }

        /// <summary>
        /// Wraps a synchronous action so it goes through the same busy checks, gate and error
        /// reporting as asynchronous commands.
        /// </summary>
        private Task RunDrawingActionAsync(Action action)
        {
            return RunDrawingCommandAsync(() =>
            {
                action();
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// A request made while the window is closed, a command is running or rows are being found
        /// is dropped silently as a completed task. Otherwise the running task is kept in
        /// _commandTask.
        /// </summary>
        private Task RunDrawingCommandAsync(Func<Task> command)
        {
            if (_isDisposed || _isCommandRunning || _isFindingRows)
                return Task.CompletedTask;

            _commandTask = ExecuteDrawingCommandAsync(command);
            return _commandTask;
        }

        /// <summary>
        /// Errors from the command are shown as DRAWLOAD-004 and not rethrown. The null object only
        /// satisfies the class-constrained result type of RunGatedCommandAsync.
        /// </summary>
        private Task ExecuteDrawingCommandAsync(Func<Task> command)
        {
            return RunGatedCommandAsync(async () =>
            {
                try
                {
                    await command();
                }
                catch (Exception ex)
                {
                    if (!_isDisposed)
                        ShowError("[DRAWLOAD-004] Drawing command failed: " + ex.Message);
                }

                return (object)null;
            }, isGateHeld: false);
        }

        /// <summary>
        /// Entry point for callers through IDrawingsTableView. When busy it returns a null result
        /// instead of queuing. isGateHeld true means the caller already holds ExecutionGate, so it
        /// is neither awaited nor released here.
        /// </summary>
        Task<T> IDrawingsTableView.RunCommandAsync<T>(Func<Task<T>> command, bool isGateHeld)
        {
            if (_isDisposed || _isCommandRunning || _isFindingRows)
                return Task.FromResult<T>(null);

            Task<T> commandTask = RunGatedCommandAsync(command, isGateHeld);
            _commandTask = commandTask;
            return commandTask;
        }

        private async Task<T> RunGatedCommandAsync<T>(Func<Task<T>> command, bool isGateHeld) where T : class
        {
            // The flag is set before the gate is awaited, so the UI disables at once and
            // RunDrawingCommandAsync refuses new commands even while this one is still waiting for
            // the gate.
            _isCommandRunning = true;
            _commandSummary = "";
            UpdateCommandAvailability();
            if (!isGateHeld)
                await ChatDesktopToolService.ExecutionGate.WaitAsync().ConfigureAwait(true);

            try
            {
                // If the window closed while waiting for the gate, the command is skipped and null
                // is returned.
                return _isDisposed ? null : await command().ConfigureAwait(true);
            }
            finally
            {
                // The gate is released only when this method acquired it, matching the wait above.
                if (!isGateHeld)
                    ChatDesktopToolService.ExecutionGate.Release();

                _isCommandRunning = false;
                if (!_isDisposed)
                {
                    UpdateCommandAvailability();
                    // Restarts the row loading that LoadPendingGroupAsync skipped while the
                    // command held the table.
                    ResumePendingLoading();
                }
            }
        }

        /// <summary>
        /// The table and mode selector are locked only by a running command. The ribbon and retry
        /// button are also locked while rows are being found.
        /// </summary>
        private void UpdateCommandAvailability()
        {
            DrawingRibbon.IsEnabled = !_isCommandRunning && !_isFindingRows;
            DrawingTable.IsEnabled = !_isCommandRunning;
            ModeSelector.IsEnabled = !_isCommandRunning;
            RetryLoadingButton.IsEnabled = !_isCommandRunning && !_isFindingRows;
            UpdateStatus();
        }

        private void RetryLoadingButton_Click(object sender, RoutedEventArgs e)
        {
            // The failed rows are collected into a list before the loop, so the set being reset is
            // fixed before any row's state changes.
            foreach (DrawingProcessingTableItem row in GetPrimaryRows().Where(item => item.HasLoadError).ToList())
            {
                // Resetting to loading with an empty message clears the error, so
                // ResumePendingLoading picks these rows up again.
                row.SetLoadingState(true, "");
            }

            ResumePendingLoading();
        }

        private async void LoadMainTableMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!IsUnsavedValuesDiscardConfirmed())
                return;

            // showEmptyMessage is true only for this explicit menu action, so the user is told
            // when the main table has nothing to load.
            await LoadModelsFromMainTableAsync(showEmptyMessage: true);
        }

        private async Task LoadModelsFromMainTableAsync(bool showEmptyMessage = false)
        {
            ActionResult result = await LoadMainTableRowsAsync();
            ShowLoadResult(result, showEmptyMessage);
        }

        /// <summary>
        /// Records the main table's model order in _mainTableOrder, the baseline
        /// SyncRowOrderWithMainTable compares against, and then builds rows from the current
        /// models.
        /// </summary>
        private Task<ActionResult> LoadMainTableRowsAsync()
        {
            IReadOnlyList<SWModelsData> models = _mainModelsProvider();
            AssemblyStructure structure = _mainStructureProvider();
            _mainTableOrder = _tableService.GetModelOrder(models);
            return LoadRowListAsync(() => _tableService.CreateFromModels(models), structure);
        }

        /// <summary>
        /// Reorders rows to follow the main table. It does nothing while busy or when no row came
        /// from a main-table model. It stops early when the main order is unchanged or the
        /// reordering gives the same sequence. The visible table is rebuilt only in flat mode; the
        /// tree view keeps its own layout.
        /// </summary>
        private void SyncRowOrderWithMainTable()
        {
            if (_isFindingRows || _isCommandRunning || !_flatRows.Any(row => row.SourceModel != null))
                return;

            IReadOnlyList<SWModelsData> models = _mainModelsProvider();
            List<string> order = _tableService.GetModelOrder(models);
            // Compares the model order key by key with the order recorded at the last load or
            // sync.
            if (order.SequenceEqual(_mainTableOrder))
                return;

            _mainTableOrder = order;
            List<DrawingProcessingTableItem> orderedRows = _tableService.OrderByModels(_flatRows, models);
            // The order is already updated above, so an unchanged row sequence still moves the
            // baseline forward.
            if (orderedRows.SequenceEqual(_flatRows))
                return;

            _flatRows.Clear();
            _flatRows.AddRange(orderedRows);
            if (!IsTreeActive)
                SetTableRows(_flatRows);
        }

        private async void LoadActiveAssemblyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!IsUnsavedValuesDiscardConfirmed())
                return;

            await RunDrawingActionAsync(LoadActiveAssembly);
        }

        /// <summary>
        /// Runs inside the command pipeline. No SolidWorks connection means a silent return. A
        /// non-empty error from the path service is shown and nothing is loaded. Otherwise
        /// placeholder rows are created for the model paths, together with the assembly structure.
        /// </summary>
        private void LoadActiveAssembly()
        {
            SldWorks solidWorks = AppServices.solid_connect();
            if (solidWorks == null)
                return;

            string error;
            AssemblyStructure structure;
            List<string> paths = _assemblyPathService.GetActiveAssemblyModelPaths(
                solidWorks,
                out structure,
                out error);
            if (error.Length > 0)
            {
                ShowError(error);
                return;
            }

            SetPendingRows(
                _tableService.CreateFromModelPaths(paths),
                structure);
        }

        private async void LoadModelsFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!IsUnsavedValuesDiscardConfirmed())
                return;

            // An empty string from the folder dialog means no folder was chosen.
            string folder = SelectFolder(Globalization.FolderSettingsChooseFolderContainsSoldWorksFilesSubfolderInclude);
            if (folder.Length == 0)
                return;

            // The chosen folder is remembered, so the next folder dialog opens there.
            _tableService.SetSelectedFolder(folder);
            var searchOption = GetFolderSearchOption(Globalization.TopLevelOnly);
            await LoadRowsAsync(() => _tableService.CreateModelsFromFolder(folder, searchOption), true, null);
        }

        private async void LoadActiveDrawingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!IsUnsavedValuesDiscardConfirmed())
                return;

            await RunDrawingActionAsync(LoadActiveDrawing);
        }

        /// <summary>
        /// The drawing session is disposed when the method exits. A drawing that has never been
        /// saved has no file path to reload from, so the user is asked to save it first. The single
        /// path becomes one placeholder row with no assembly structure.
        /// </summary>
        private void LoadActiveDrawing()
        {
            SldWorks solidWorks = AppServices.solid_connect();
            if (solidWorks == null)
                return;

            using DrawingDocumentSession drawing = DrawingDocumentSession.Open(
                solidWorks,
                "",
                out string error);
            if (drawing == null)
            {
                ShowError(error);
                return;
            }

            if (string.IsNullOrWhiteSpace(drawing.FilePath))
            {
                ShowInformation(GetText(
                    "SaveActiveDrawingFirstText",
                    "Save the active drawing before loading it into the table."));
                return;
            }

            SetPendingRows(
                _tableService.CreatePendingDrawings(new[] { drawing.FilePath }),
                null);
        }

        private async void LoadDrawingsFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!IsUnsavedValuesDiscardConfirmed())
                return;

            string folder = SelectFolder(Globalization.PlaceForSearchingCDF_drawing);
            if (folder.Length == 0)
                return;

            _tableService.SetSelectedFolder(folder);
            var searchOption = GetFolderSearchOption(Globalization.PlaceForSearchingCDF_drawing);
            // A user setting decides whether backup copies are skipped when the drawing files are
            // listed.
            bool excludeBackupCopies = Properties.Settings.Default.drawings_exclude_backup_copies;
            await LoadRowsAsync(() => _tableService.CreatePendingDrawings(
                _inspectionService.GetDrawingFiles(folder, searchOption, excludeBackupCopies)), true, null);
        }

        /// <summary>
        /// The dialog starts in the last selected folder and is owned by this window's handle.
        /// </summary>
        private string SelectFolder(string description)
        {
            return _folderSelectionService.SelectFolder(
                description,
                _tableService.GetSelectedFolder(),
                GetWindowHandle());
        }

        /// <summary>
        /// Yes searches only the chosen folder; any other answer searches all subfolders as well.
        /// </summary>
        private SearchOption GetFolderSearchOption(string title)
        {
            return MessageBox.Show(
                HostWindow,
                Globalization.TopLevelOrSubfolderInclude,
                title,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes
                    ? SearchOption.TopDirectoryOnly
                    : SearchOption.AllDirectories;
        }

        /// <summary>
        /// Drops the old rows through ClearRows, which also detaches their handlers, and attaches
        /// handlers to each new row. A null sequence leaves the table empty. Sheet templates are
        /// then assigned across all rows.
        /// </summary>
        private void ReplaceRows(IEnumerable<DrawingProcessingTableItem> rows)
        {
            ClearRows();
            if (rows != null)
            {
                foreach (DrawingProcessingTableItem row in rows)
                {
                    row.PropertyChanged += DrawingRow_PropertyChanged;
                    row.SetEditSink(DrawingRow_PropertyEdited);
                    _rows.Add(row);
                }
            }

            _tableService.SetSheetTemplates(_rows, _sheetTemplates);
            UpdateStatus();
        }

        /// <summary>
        /// Only the existence and readiness properties affect the status line. Every change still
        /// refreshes the search and is passed on to the service by name.
        /// </summary>
        private void DrawingRow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName is nameof(DrawingProcessingTableItem.DrawingExists)
                or nameof(DrawingProcessingTableItem.IsReady))
            {
                UpdateStatus();
            }

            ScheduleSearchRefresh();
            _service.NotifyRowChanged(e.PropertyName);
        }

        private void DrawingTable_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Editing is allowed only on ready table rows; any other row item cancels the edit.
            e.Cancel = !(e.Row.Item is DrawingProcessingTableItem row) || !row.IsReady;
        }

        /// <summary>
        /// The large tooltip preview is suppressed while cursor preview is on, when no row is under
        /// the element, or when no large image could be loaded. Handling ToolTipOpening stops WPF
        /// from showing the tooltip.
        /// </summary>
        private void ModelPreviewImage_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if (_isCursorPreviewEnabled)
            {
                e.Handled = true;
                return;
            }

            DrawingProcessingTableItem row = GetPreviewRow(sender);
            if (row == null)
            {
                e.Handled = true;
                return;
            }

            _tableService.LoadLargeModelPreview(row);
            if (row.ModelPreviewLarge == null)
                e.Handled = true;
        }

        private void DrawingPreviewImage_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if (_isCursorPreviewEnabled)
            {
                e.Handled = true;
                return;
            }

            DrawingProcessingTableItem row = GetPreviewRow(sender);
            if (row == null)
            {
                e.Handled = true;
                return;
            }

            _tableService.LoadLargeDrawingPreview(row);
            if (row.DrawingPreviewLarge == null)
                e.Handled = true;
        }

        /// <summary>
        /// Large previews are released when the tooltip closes, so they are held only while shown.
        /// </summary>
        private void PreviewImage_ToolTipClosing(object sender, ToolTipEventArgs e)
        {
            DrawingProcessingTableItem row = GetPreviewRow(sender);
            row?.ClearLargePreviews();
        }

        private void ModelPreviewImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DrawingProcessingTableItem row = GetPreviewRow(sender);
            if (row == null)
                return;

            ShowPreviewViewer(_tableService.CreateModelViewerPreview(row));
        }

        private void DrawingPreviewImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DrawingProcessingTableItem row = GetPreviewRow(sender);
            if (row == null)
                return;

            ShowPreviewViewer(_tableService.CreateDrawingViewerPreview(row));
        }

        /// <summary>
        /// A null preview does nothing. The cursor preview is closed before the modal viewer opens
        /// over the host window.
        /// </summary>
        private void ShowPreviewViewer(BitmapSource preview)
        {
            if (preview == null)
                return;

            CloseCursorPreview();
            WpfWindowService.ShowDialog(
                new DrawingPreviewViewerWindow(preview),
                HostWindow);
        }

        private static DrawingProcessingTableItem GetPreviewRow(object sender)
        {
            // The row comes from the DataContext of the element that raised the event; any other
            // sender gives null.
            return sender is FrameworkElement element ? element.DataContext as DrawingProcessingTableItem : null;
        }

        private void ClearTableMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!IsUnsavedValuesDiscardConfirmed())
                return;

            ClearRows();
            UpdateStatus();
        }

        /// <summary>
        /// Asks before rows with edited property values are thrown away. With none, it goes ahead
        /// without a prompt. With three such rows the prompt reads "Rows with unsaved property
        /// values: 3. Discard the changes?", and the default button is No, so only an explicit Yes
        /// discards.
        /// </summary>
        private bool IsUnsavedValuesDiscardConfirmed()
        {
            int count = GetPrimaryRows().Count(row => row.HasModifiedProperties);
            if (count == 0)
                return true;

            string message = string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                GetText("DiscardUnsavedValuesConfirmText", "Rows with unsaved property values: {0}. Discard the changes?"),
                count);
            return MessageBox.Show(
                HostWindow,
                message,
                Title,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Resets the table: the command summary, loading, the cursor preview, every row's
        /// handlers, the property edit history and the tree state, and finally the row collection
        /// itself.
        /// </summary>
        private void ClearRows()
        {
            _commandSummary = "";
            CancelLoading();
            CloseCursorPreview();
            foreach (DrawingProcessingTableItem row in _rows)
            {
                row.PropertyChanged -= DrawingRow_PropertyChanged;
                row.SetEditSink(null);
            }

            _propertyEditHistory.ClearHistory();
            ClearTreeState();
            _rows.Clear();
        }

        private async void OpenSelectedDrawingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            await RunDrawingActionAsync(ExecuteOpenSelectedDrawingMenuItem);
        }

        private void ExecuteOpenSelectedDrawingMenuItem()
        {
            // Only the first selected row whose drawing file exists is opened. When there is none,
            // the zero-rows-selected message is shown.
            string path = GetSelectedRows()
                .Select(item => item.DrawingPath)
                .FirstOrDefault(File.Exists) ?? "";
            if (path.Length == 0)
            {
                ShowInformation(Globalization.ZeroRowsSelected);
                return;
            }

            OpenSolidWorksDocuments(new List<string> { path });
        }

        private async void OpenSelectedModelsContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            await RunDrawingActionAsync(() => OpenSolidWorksDocuments(
                DrawingsTableService.GetModelPaths(GetSelectedRows())));
        }

        private async void OpenAllModelsContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            await RunDrawingActionAsync(() => OpenSolidWorksDocuments(
                DrawingsTableService.GetModelPaths(GetVisibleRows())));
        }

        private async void OpenSelectedDrawingsContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            await RunDrawingActionAsync(() => OpenSolidWorksDocuments(
                DrawingsTableService.GetDrawingPaths(GetSelectedRows())));
        }

        private async void OpenAllDrawingsContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            await RunDrawingActionAsync(() => OpenSolidWorksDocuments(
                DrawingsTableService.GetDrawingPaths(GetVisibleRows())));
        }

        /// <summary>
        /// An empty list does nothing, and the user may decline through the bulk-open prompt.
        /// Failures are rows whose status is "failed"; they are listed in one error. SolidWorks is
        /// brought forward unless every path failed: with 5 paths and 2 failures, the error lists 2
        /// and SolidWorks is still activated.
        /// </summary>
        private void OpenSolidWorksDocuments(List<string> paths)
        {
            if (paths.Count == 0)
                return;

            if (!BulkOpenConfirmation.IsConfirmed(HostWindow, paths.Count))
                return;

            SldWorks solidWorks = AppServices.solid_connect();
            if (solidWorks == null)
                return;

            List<DrawingOpenItemResult> failures = _drawingOpenService
                .Open(solidWorks, paths)
                .Where(result => result.Status == "failed")
                .ToList();
            if (failures.Count > 0)
                ShowError(GetOpenFailureMessage(failures));

            if (failures.Count == paths.Count)
                return;

            SolidWorksConnectionService.ShowAndActivate(solidWorks);
        }

        private static string GetOpenFailureMessage(List<DrawingOpenItemResult> failures)
        {
            // One line per failure: the message, a space, then the drawing path.
            return string.Join(
                Environment.NewLine,
                failures.Select(result => result.Message + " " + result.DrawingPath));
        }

        /// <summary>
        /// Makes a right-click act on the clicked cell. A click outside any row clears the current
        /// item. A disabled row leaves the selection as it is. Clicks on the tree column, or
        /// outside any column, use the selection column instead. If the cell is already selected, a
        /// multi-cell selection is kept; otherwise it is replaced by this cell.
        /// </summary>
        private void DrawingTable_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject source = e.OriginalSource as DependencyObject;
            SetContextMenuColumn(source);
            DataGridRow row = DrawingTable.ContainerFromElement(source)
                as DataGridRow;
            if (row == null)
            {
                DrawingTable.CurrentItem = null;
                return;
            }

            if (!row.IsEnabled)
                return;

            DataGridColumn column = GetColumnFromSource(source);
            if (column == null || column == _treeColumn)
                column = GetSelectionColumn();

            if (column == null)
                return;

            var cell = new DataGridCellInfo(row.Item, column);
            if (!DrawingTable.SelectedCells.Contains(cell))
            {
                DrawingTable.SelectedCells.Clear();
                DrawingTable.SelectedCells.Add(cell);
            }

            DrawingTable.CurrentCell = cell;
        }

        /// <summary>
        /// Menu state is rebuilt on every opening. Whether changes are available is worked out once
        /// and reused for the code and delete-all-properties items.
        /// </summary>
        private void DrawingTable_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ApplyOpenContextMenu();
            ApplyCreateDrawingContextMenu();
            bool changeAvailable = ApplyChangeContextMenu();
            ApplyCodeContextMenu(changeAvailable);
            ApplyDeleteAllPropertiesContextMenu(changeAvailable);
            ApplyNumbersContextMenu();
            ApplyColumnContextMenu();
            ApplySelectionContextMenu();
            ApplyRowOrderContextMenu();
            ApplyCursorPreviewContextMenu();
            ApplyRowHeightContextMenu();
            ApplyTreeContextMenu();
        }

        /// <summary>
        /// The parent Open model and Open drawing items are shown only when their All item is
        /// enabled, that is when at least one visible row has an existing file of that kind.
        /// </summary>
        private void ApplyOpenContextMenu()
        {
            OpenModelContextMenuItem.Header = GetText(
                "OpenModelContextMenuItem.Text",
                "Open model");
            OpenDrawingContextMenuItem.Header = GetText(
                "OpenDrawingContextMenuItem.Text",
                "Open drawing");
            var selectedRows = GetSelectedRows();
            var visibleRows = GetVisibleRows();
            SetOpenMenuItemState(
                OpenSelectedModelsContextMenuItem,
                "openSelectedModelsContextMenu",
                "Selected models",
                "The selected rows have no model files.",
                IsAnyFileToOpen(selectedRows, row => row.ModelPath));
            SetOpenMenuItemState(
                OpenAllModelsContextMenuItem,
                "openAllModelsContextMenu",
                "All models",
                "The visible rows have no model files.",
                IsAnyFileToOpen(visibleRows, row => row.ModelPath));
            SetOpenMenuItemState(
                OpenSelectedDrawingsContextMenuItem,
                "openSelectedDrawingsContextMenu",
                "Selected drawings",
                "No drawings were found for the selected rows.",
                IsAnyFileToOpen(selectedRows, row => row.DrawingPath));
            SetOpenMenuItemState(
                OpenAllDrawingsContextMenuItem,
                "openAllDrawingsContextMenu",
                "All drawings",
                "No drawings were found for the visible rows.",
                IsAnyFileToOpen(visibleRows, row => row.DrawingPath));
            OpenModelContextMenuItem.Visibility = GetMenuVisibility(
                OpenAllModelsContextMenuItem.IsEnabled);
            OpenDrawingContextMenuItem.Visibility = GetMenuVisibility(
                OpenAllDrawingsContextMenuItem.IsEnabled);
        }

        /// <summary>
        /// Resource keys are built from mainFormItemName plus ".Text" for the header and
        /// "UnavailableHint.Text" for the reason shown when disabled. The fallback strings are used
        /// when a key is not found.
        /// </summary>
        private static void SetOpenMenuItemState(
            MenuItem item,
            string mainFormItemName,
            string fallbackText,
            string fallbackReason,
            bool isEnabled)
        {
            item.Header = GetMainFormText(mainFormItemName + ".Text", fallbackText);
            MenuItemAvailability.Set(
                item,
                isEnabled,
                GetMainFormText(mainFormItemName + "UnavailableHint.Text", fallbackReason));
        }

        private static bool IsAnyFileToOpen(
            IEnumerable<DrawingProcessingTableItem> rows,
            Func<DrawingProcessingTableItem, string> getPath)
        {
            // File.Exists returns false for null or empty paths, so rows without a path never
            // enable an open item.
            return rows.Any(row => File.Exists(getPath(row)));
        }

        private void ApplySelectionContextMenu()
        {
            SelectAllDrawingsContextMenuItem.Header = GetText(
                "SelectAllDrawingsContextMenuItem.Text",
                "Select all drawings");
            SelectAllRowsContextMenuItem.Header = GetText(
                "SelectAllRowsContextMenuItem.Text",
                "Select all rows");
        }

        private void SelectAllDrawingsContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Only rows whose drawing file exists are passed on; SelectRows then also skips rows
            // that are not ready or are hidden.
            SelectRows(_rows.Where(item => File.Exists(item.DrawingPath)));
        }

        private void SelectAllRowsContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SelectRows(_rows);
        }

        private void DrawingTable_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Selection changes made as a batch skip the per-change updates.
            if (_isSelectionBatch) return;
            UpdateSelectionState();
        }

        private void UpdateSelectionState()
        {
            UpdateStatus();
            UpdateRelatedRows();
            ScheduleFillHandleUpdate();
            _service.NotifySelectionChanged();
        }

        /// <summary>
        /// Selects one cell per ready, visible row in the selection column. The selection is
        /// cleared first, so with no visible column the result is an empty selection.
        /// </summary>
        private void SelectRows(IEnumerable<DrawingProcessingTableItem> rows)
        {
            DataGridColumn column = GetSelectionColumn();
            DrawingTable.SelectedCells.Clear();
            if (column == null)
                return;

            foreach (DrawingProcessingTableItem row in rows.Where(item => item.IsReady && !item.IsHidden))
            {
                DrawingTable.SelectedCells.Add(new DataGridCellInfo(row, column));
            }
        }

        /// <summary>
        /// Picks the column in this order: the current column if it is visible, then NameColumn if
        /// it is visible, then the visible column with the lowest DisplayIndex. Returns null when
        /// no column is visible.
        /// </summary>
        private DataGridColumn GetSelectionColumn()
        {
            DataGridColumn column = DrawingTable.CurrentColumn;
            if (column != null && column.Visibility == Visibility.Visible)
                return column;

            if (NameColumn.Visibility == Visibility.Visible)
                return NameColumn;

            return DrawingTable.Columns
                .Where(item => item.Visibility == Visibility.Visible)
                .OrderBy(item => item.DisplayIndex)
                .FirstOrDefault();
        }

        private DrawingProcessingTableItem GetCurrentRow()
        {
            // Falls back to the first selected row when the current item is not a table row. A row
            // that is not ready counts as none.
            DrawingProcessingTableItem row = DrawingTable.CurrentItem as DrawingProcessingTableItem
                ?? GetSelectedRows().FirstOrDefault();
            return row != null && row.IsReady ? row : null;
        }

        private static Visibility GetMenuVisibility(bool isVisible)
        {
            return isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private string GetBusyMenuReason()
        {
            // The file-list reason is given only while rows are being found and no command is
            // running; every other case uses the command reason.
            if (!_isFindingRows || _isCommandRunning)
                return GetText("CommandRunningContextMenu.DisabledToolTip", "Wait until the current command finishes.");

            return GetText("LoadingFilesContextMenu.DisabledToolTip", "Wait until the file list is loaded.");
        }

        /// <summary>
        /// The item follows the ribbon's enabled state, so it is unavailable in the same busy
        /// cases, with a reason only when disabled.
        /// </summary>
        private void SetRibbonBoundMenuItemState(MenuItem item)
        {
            bool isAvailable = DrawingRibbon.IsEnabled;
            MenuItemAvailability.Set(item, isAvailable, isAvailable ? null : GetBusyMenuReason());
        }

        private List<DrawingProcessingTableItem> GetSelectedRows()
        {
            // Each selected cell contributes its row item, so a row with several selected cells
            // appears once per cell before GetCommandRows filters the list.
            return GetCommandRows(DrawingTable.SelectedCells
                .Select(cell => cell.Item)
                .OfType<DrawingProcessingTableItem>());
        }

        private List<DrawingProcessingTableItem> GetVisibleRows()
        {
            return GetCommandRows(_rows);
        }
    }
}
