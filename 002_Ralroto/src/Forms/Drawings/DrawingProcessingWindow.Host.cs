using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Ralroto.AddIn;
using ralroto.Forms.Main;
using ralroto.Models;
using ralroto.Models.Drawings;
using ralroto.Services.Drawings;
using ralroto.Services.Localization;
using ralroto.Services.SolidWorks;

namespace ralroto.Forms.Drawings
{
    // Host part of the drawing processing window: texts and messages, the status line, row
    // loading with its pause and stop for the main window, localization and disposal.
    public partial class DrawingProcessingWindow
    {
        private CancellationTokenSource? _runningLoad;

        /// <summary>True while rows are read or a command runs; the main window waits for it before closing.</summary>
        internal bool IsWorking => _runningLoad != null || !_loadingTask.IsCompleted || !_commandTask.IsCompleted;

        private string CreateDrawingsText => GetText("CreateDrawingContextMenuItem.Text", "Create drawings");

        internal static string GetText(string key, string fallback)
        {
            return TextProvider.GetString(key, fallback);
        }

        private static string GetCountText(string text, int count)
        {
            return count > 0 ? text + " (" + count + ")" : text;
        }

        private void ShowError(string message)
        {
            MessageBox.Show(HostWindow, message ?? "", Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void ShowInformation(string message)
        {
            MessageBox.Show(HostWindow, message ?? "", Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>The outcome of the last command stays in the status line until the next one.</summary>
        private void ShowCommandSummary(string summary)
        {
            _commandSummary = summary ?? "";
            UpdateStatus();
        }

        private void UpdateStatus()
        {
            if (_isDisposed) return;
            List<DrawingProcessingTableItem> rows = GetPrimaryRows().ToList();
            string text = GetText("RowsStatusText", "Rows") + ": " + rows.Count
                + "   " + GetText("DrawingsStatusText", "Drawings") + ": " + rows.Count(row => row.DrawingExists);
            int loading = rows.Count(row => row.IsLoading);
            if (loading > 0) text += "   " + GetText("LoadingStatusText", "Loading") + ": " + loading;
            int failed = rows.Count(row => row.HasLoadError);
            if (failed > 0) text += "   " + GetText("LoadErrorsStatusText", "Not read") + ": " + failed;
            if (_commandSummary.Length > 0) text += "   " + _commandSummary;
            StatusTextBlock.Text = text;
            RetryLoadingButton.Visibility = failed > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private System.Windows.Forms.IWin32Window GetWindowHandle()
        {
            Window? window = HostWindow;
            return new WindowHandle(window == null ? IntPtr.Zero : new WindowInteropHelper(window).Handle);
        }

        private int GetDrawingCreationCount()
        {
            return GetSelectedRows().Count(row => row.IsDrawingCreationAvailable);
        }

        private async Task ExecuteCreateDrawingsAsync(string documentTemplatePath)
        {
            List<NewDrawingCreationItem> items = DrawingsTableService.CreateCreationItems(GetSelectedRows());
            if (items.Count == 0)
            {
                ShowNoDrawingSelection();
                return;
            }

            NewDrawingCreationResult result = await _service.CreateDrawingsAsync(
                items,
                documentTemplatePath,
                (application, path) => AppServices.ConfirmFileVersion(SolidWorksDocumentVersionService.GetStatus(application, path), true),
                CreateDrawingsText,
                ShowError);
            if (result.Failure != null)
            {
                ShowError("[DRAWCREATE-001] " + result.Failure.Code + ": " + result.Failure.ModelPath
                    + Environment.NewLine + result.Failure.Detail);
                return;
            }

            if (!result.IsSilentlyAborted) ShowCommandSummary(ralroto.Resources.Globalization.Done);
        }

        private void SheetTemplateMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The first entry clears the choice: its Tag is null.
            _tableService.SetSheetTemplate(GetSelectedRows(), (sender as FrameworkElement)?.Tag as DrawingSheetTemplateDefinition);
            UpdateStatus();
        }

        /// <summary>Ribbon commands show their text when asked to, or when they have no icon.</summary>
        private void ApplyMenuAppearance()
        {
            foreach (MainMenuTab tab in DrawingRibbon.Items.OfType<MainMenuTab>())
            {
                foreach (MainMenuGroup group in tab.Groups)
                {
                    foreach (MainMenuCommand command in group.Items)
                        command.ShowText = Properties.Settings.Default.show_ribbon_button_text || command.Icon == null;
                }
            }
        }

        /// <summary>Reads the rows the factory gives and reports how it went.</summary>
        private async Task LoadRowsAsync(Func<List<DrawingProcessingTableItem>> createRows, bool showEmptyMessage, AssemblyStructure? structure)
        {
            ShowLoadResult(await LoadRowListAsync(createRows, structure), showEmptyMessage);
        }

        /// <summary>
        /// Finds the rows off the UI thread, puts them in the table in the loading state and starts
        /// reading them; the result counts the rows found.
        /// </summary>
        private async Task<ActionResult> LoadRowListAsync(Func<List<DrawingProcessingTableItem>> createRows, AssemblyStructure? structure)
        {
            if (_isDisposed || _isCommandRunning || _isFindingRows)
                return ActionResult.Failure("busy", GetText("BusyText", "Wait until the current command finishes."));

            _isFindingRows = true;
            UpdateCommandAvailability();
            List<DrawingProcessingTableItem> rows;
            try
            {
                rows = await Task.Run(createRows);
            }
            catch (Exception exception) when (exception is System.IO.IOException || exception is UnauthorizedAccessException ||
                exception is ArgumentException || exception is NotSupportedException || exception is System.Security.SecurityException)
            {
                return ActionResult.Failure("load_failed", "[DRAWLOAD-001] " + exception.Message);
            }
            finally
            {
                _isFindingRows = false;
                if (!_isDisposed) UpdateCommandAvailability();
            }

            if (_isDisposed)
                return ActionResult.Failure("closed", "");

            SetPendingRows(rows, structure);
            return ActionResult.Success(rows.Count);
        }

        private void ShowLoadResult(ActionResult result, bool showEmptyMessage)
        {
            if (!result.IsSuccessful)
            {
                if (result.Message.Length > 0) ShowError(result.Message);
                return;
            }

            if (showEmptyMessage && result.UpdatedCells == 0)
                ShowInformation(GetText("NoFilesFoundText", "No files were found."));
        }

        /// <summary>Shows the rows at once, marked as loading, and reads them in the background.</summary>
        private void SetPendingRows(List<DrawingProcessingTableItem> rows, AssemblyStructure? structure)
        {
            foreach (DrawingProcessingTableItem row in rows)
                row.SetLoadingState(true, "");

            SetRowSource(rows, structure);
            ResumePendingLoading();
        }

        /// <summary>
        /// Starts reading the rows still marked as loading, unless reading already runs for the
        /// current table, the mode is paused or a command holds the table.
        /// </summary>
        private void ResumePendingLoading()
        {
            if (_isDisposed || !_isModeActive || _isCommandRunning || ReferenceEquals(_runningLoad, _loadCancellation))
                return;

            _runningLoad = _loadCancellation;
            _loadingTask = LoadPendingRowsAsync(_loadCancellation);
        }

        private async Task LoadPendingRowsAsync(CancellationTokenSource source)
        {
            try
            {
                DrawingProcessingTableItem? next;
                while ((next = GetPrimaryRows().FirstOrDefault(row => row.IsLoading)) != null)
                {
                    await LoadPendingGroupAsync(new List<DrawingProcessingTableItem> { next }, source.Token);
                    // A batch skipped for a paused mode or a running command keeps its rows
                    // loading; ResumePendingLoading brings them back later.
                    if (_isDisposed || !_isModeActive || _isCommandRunning || next.IsLoading)
                        break;
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                if (ReferenceEquals(_runningLoad, source)) _runningLoad = null;
                if (!_isDisposed) UpdateStatus();
            }
        }

        /// <summary>Stops reading rows; a table cleared or replaced gets a new token.</summary>
        private void CancelLoading()
        {
            _loadCancellation.Cancel();
            _loadCancellation = new CancellationTokenSource();
        }

        /// <summary>Pauses reading while the window is hidden and waits for the batch in progress.</summary>
        internal async Task SuspendLoadingAsync()
        {
            _isModeActive = false;
            await WaitQuietlyAsync(_loadingTask);
        }

        internal void ResumeLoading()
        {
            _isModeActive = true;
            ResumePendingLoading();
        }

        /// <summary>Cancels reading and waits until the batch and the command in progress have ended.</summary>
        internal async Task StopWorkAsync()
        {
            _isModeActive = false;
            CancelLoading();
            await WaitQuietlyAsync(_loadingTask);
            await WaitQuietlyAsync(_commandTask);
        }

        private static async Task WaitQuietlyAsync(Task task)
        {
            try
            {
                await task;
            }
            catch (Exception)
            {
                // The outcome was already reported where the task ran.
            }
        }

        public void ApplyLocalization()
        {
            ModeSelector.ApplyLocalization();
            DrawingRibbonToggle.Content = GetMainFormText("showRibbonToggle.Text", "Ribbon");
            DrawingRibbonToggle.ToolTip = DrawingRibbonToggle.Content;
            RetryLoadingButton.Content = GetText("RetryLoadingButton.Text", "Read again");
            ApplyRegularElementsMenuLocalization();
            ApplyAdditionalMenuLocalization();
            ApplyTreeMenuLocalization();
            ApplyTableLayoutLocalization();
            ApplyCodeLocalization();
            ApplyAddInsLocalization();
            ApplyQuickCommandLocalization();
            ApplyMenuAppearance();
            UpdateStatus();
        }

        private void LocalizationService_LanguageChanged(object? sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
                ApplyLocalization();
            else
                Dispatcher.Invoke(ApplyLocalization);
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;
            CancelLoading();
            LocalizationService.Current.LanguageChanged -= LocalizationService_LanguageChanged;
            Properties.Settings.Default.PropertyChanged -= DrawingResourceSettingsChanged;
            Properties.Settings.Default.PropertyChanged -= DrawingCodeSettingsChanged;
            if (_ownerWindow != null) _ownerWindow.Deactivated -= DrawingProcessingWindow_Deactivated;
            ReleaseComponentNumberMarks();
            ReleaseQuickCommandBar();
            ReleaseAddInsTab();
            foreach (DrawingProcessingTableItem row in _rows)
            {
                row.PropertyChanged -= DrawingRow_PropertyChanged;
                row.SetEditSink(null);
            }

            _service.UnregisterView(this);
            CloseCursorPreview();
        }
    }
}
