/*
 * Provides the main window's grid search navigation, its switching between the models, drawings,
 * PDF, file explorer and task planner workspaces, and the task planner's tray, notification and
 * screenshot-sharing integration. Search keeps the last shown match in lastFoundCell and rebuilds
 * the match list on each step. A workspace switch goes through SwitchWorkspaceModeAsync, which
 * creates each mode view lazily, leaves exactly one host visible and stores the chosen mode in
 * settings. Closing can be turned into hiding to the tray, which the flags isHiddenToTray,
 * isApplicationExitRequested, isMainWindowHidden and isSessionEnding control together with
 * windowsHiddenToTray. InitializeTaskPlannerIntegration and DisposeTaskPlannerIntegration must be
 * called as a pair, because their subscriptions and background services mirror each other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using ralroto.Forms.Chat;
using ralroto.Forms.Common;
using ralroto.Forms.Drawings;
using ralroto.Forms.FileExplorer;
using ralroto.Forms.Pdf;
using ralroto.Forms.TaskPlanner;
using ralroto.Models.Tables;
using ralroto.Models.TaskPlanner;
using ralroto.Services;
using ralroto.Services.Tables;
using ralroto.Services.TaskPlanner;
using ralroto.Services.Windows;
using Ralroto.SolidWorksAddIn;
using Image = System.Drawing.Image;

namespace ralroto.Forms.Main
{
    public partial class MainForm
    {
        /// <summary>
        /// Rebuilds the match list from the current query on every call, so matches reflect edits
        /// made since the last search, and hands it to MainGrid for highlighting before returning
        /// it.
        /// </summary>
        private TableSearchResult<TableCell> RefreshSearch()
        {
            TableSearchResult<TableCell> result = TableSearchService.Find(
                MainSearchBar.Query,
                TableSearchService.GetCells(dataGridView_main));
            MainGrid.SetSearchResult(result);

            return result;
        }

        /// <summary>
        /// Picks which match to show after the query changes: the previous match if it still
        /// matches, else the focused cell, else the first match. For matches [A, B, C] with
        /// lastFoundCell B the index is 1; if B no longer matches but the focus is on C it is 2; if
        /// neither matches it is 0. With no matches the index stays -1.
        /// </summary>
        private void ShowSearchMatches()
        {
            TableSearchResult<TableCell> result = RefreshSearch();

            int index = result.IndexOf(lastFoundCell);

            if (index < 0)
            {
                index = result.IndexOf(dataGridView_main.CurrentCell);
            }

            if (index < 0 && result.Count > 0)
            {
                index = 0;
            }

            ShowSearchMatch(result, index);
        }

        /// <summary>
        /// Recomputes the matches before stepping, so moving next or previous never walks a list
        /// that is out of date after an edit.
        /// </summary>
        private void NavigateSearch(bool forward)
        {
            TableSearchResult<TableCell> result = RefreshSearch();
            int index = TableSearchService.GetNextIndex(result, GetSearchOrigin(result), forward);
            ShowSearchMatch(result, index);
        }

        /// <summary>
        /// Navigation continues from the focused cell when the user has moved onto another match by
        /// hand; otherwise it continues from the last shown match, which may be null or no longer
        /// in the list.
        /// </summary>
        private TableCell GetSearchOrigin(TableSearchResult<TableCell> result)
        {
            TableCell current = dataGridView_main.CurrentCell;

            // Ячейка фокуса могла уже заменить найденную ячейку
            return result.Contains(current) ? current : lastFoundCell;
        }

        /// <summary>
        /// An index of -1 clears lastFoundCell and scrolls nowhere, but the search bar still gets
        /// the position and count, so it can show the empty state. Any other index must be below
        /// result.Count.
        /// </summary>
        private void ShowSearchMatch(TableSearchResult<TableCell> result, int index)
        {
            lastFoundCell = index < 0 ? null : result.Matches[index];

            if (lastFoundCell != null)
            {
                MainGrid.ShowCell(lastFoundCell);
            }

            MainSearchBar.SetMatchPosition(index, result.Count);
        }

        /// <summary>
        /// Passing null removes the highlighting, and keyboard focus goes back to the table so
        /// typing continues in the grid after the bar closes.
        /// </summary>
        private void ClearSearch()
        {
            lastFoundCell = null;
            MainGrid.SetSearchResult(null);
            Keyboard.Focus(MainGrid.TableGrid);
        }

        private async void ShowPdfMode(object sender, EventArgs e)
        {
            await SwitchWorkspaceModeAsync(WorkspaceMode.Pdf);
        }

        /// <summary>
        /// Builds the PDF view only once. The two-way binding keeps the PDF view's ribbon toggle
        /// and the main showRibbonToggle in the same state in both directions.
        /// </summary>
        private void EnsurePdfModeCreated()
        {
            if (_pdfMode != null)
            {
                return;
            }

            _pdfMode = new PdfDocumentsWindow();
            _pdfMode.BackRequested += ReturnFromPdfMode;
            _pdfMode.DrawingModeRequested += ShowDrawingMode;
            _pdfMode.PdfRibbonToggle.SetBinding(
                ToggleButton.IsCheckedProperty,
                new Binding("IsChecked")
                {
                    Source = showRibbonToggle,
                    Mode = BindingMode.TwoWay
                });
            PdfModeHost.Content = _pdfMode;
        }

        private async void ReturnFromPdfMode(object sender, EventArgs e)
        {
            await SwitchWorkspaceModeAsync(WorkspaceMode.Models);
        }

        /// <summary>
        /// Returns true when the close must stop. After the user agrees to discard the PDF changes,
        /// _isPdfDiscardConfirmed stays true, so later close attempts pass without asking again. If
        /// the user declines, the flag stays false, e.Cancel becomes true, and the next close asks
        /// again.
        /// </summary>
        private bool IsCloseCancelledByPdfMode(CancelEventArgs e)
        {
            if (_isPdfDiscardConfirmed || _pdfMode == null || !_pdfMode.HasUnsavedChanges)
            {
                return false;
            }

            _isPdfDiscardConfirmed = _pdfMode.ConfirmCloseWithUnsavedChanges();
            e.Cancel = !_isPdfDiscardConfirmed;

            return e.Cancel;
        }

        /// <summary>
        /// Detaches the back and drawing-mode handlers before disposing, so the view can no longer
        /// call into this form.
        /// </summary>
        private void DisposePdfMode()
        {
            if (_pdfMode == null)
            {
                return;
            }

            _pdfMode.BackRequested -= ReturnFromPdfMode;
            _pdfMode.DrawingModeRequested -= ShowDrawingMode;
            _pdfMode.Dispose();
        }

        /// <summary>
        /// Sets Handled before awaiting, because the code that raised the request reads the
        /// arguments as soon as this async void method reaches its first await.
        /// </summary>
        private async void OnWorkspaceModeRequested(
            object sender,
            WorkspaceModeRequestedEventArgs e)
        {
            e.Handled = true;

            await SwitchWorkspaceModeAsync(e.Mode);
        }

        /// <summary>
        /// Ignores requests while another switch is in progress, after the window has closed, or
        /// for the mode already shown, so a request that arrives mid-switch is dropped rather than
        /// queued. The steps run in order: stop drawing loads, check again for a closed window,
        /// create the target view, stop the file explorer scan, show the mode, then save it. On any
        /// exception the previous mode stays visible, and its drawing loading is resumed.
        /// </summary>
        private async Task SwitchWorkspaceModeAsync(WorkspaceMode mode)
        {
            if (_isSwitchingWorkspaceMode
                || IsClosed
                || mode == GetCurrentWorkspaceMode())
            {
                return;
            }

            // Set before the first await, so a second request that arrives during the wait returns
            // early instead of starting a second switch.
            _isSwitchingWorkspaceMode = true;

            try
            {
                // Документы чертежей создаются асинхронно — дождаться полной остановки
                if (DrawingModeHost.Visibility == Visibility.Visible)
                {
                    await _drawingMode.SuspendLoadingAsync();
                }

                // Окно могло закрыться во время ожидания остановки
                if (IsClosed)
                {
                    return;
                }

                // The target view is built before any host visibility changes, so an exception
                // from its constructor leaves the current mode fully shown.
                EnsureWorkspaceModeCreated(mode);

                // The same-mode guard means a visible explorer at this point is always the mode
                // being left, so its scan is stopped.
                if (FileExplorerModeHost.Visibility == Visibility.Visible)
                {
                    _fileExplorerMode.CancelScanning();
                }

                ShowWorkspaceMode(mode);
                // Saved only after the mode is actually shown, so a failed switch does not become
                // the mode restored at the next start.
                SaveLastWorkspaceMode(mode);
            }
            catch (Exception exception)
            {
                Trace.TraceWarning(
                    "[WORKMODE-001] Workspace mode could not be opened. "
                    + exception.Message);
                ShowErrorDetails("[WORKMODE-001] " + exception.Message);

                // Остановка могла произойти до ошибки построения вкладки
                if (DrawingModeHost.Visibility == Visibility.Visible)
                {
                    _drawingMode.ResumeLoading();
                }
            }
            finally
            {
                _isSwitchingWorkspaceMode = false;
            }
        }

        /// <summary>
        /// The current mode comes from host visibility rather than a stored field. Models is the
        /// fallback when none of the other four hosts is visible, and ShowWorkspaceMode leaves at
        /// most one of them visible.
        /// </summary>
        private WorkspaceMode GetCurrentWorkspaceMode()
        {
            if (DrawingModeHost.Visibility == Visibility.Visible)
            {
                return WorkspaceMode.Drawings;
            }

            if (PdfModeHost.Visibility == Visibility.Visible)
            {
                return WorkspaceMode.Pdf;
            }

            if (FileExplorerModeHost.Visibility == Visibility.Visible)
            {
                return WorkspaceMode.FileExplorer;
            }

            if (TaskPlannerModeHost.Visibility == Visibility.Visible)
            {
                return WorkspaceMode.TaskPlanner;
            }

            return WorkspaceMode.Models;
        }

        /// <summary>
        /// Models needs nothing created because MainWorkspace always exists. The drawings host gets
        /// its content set again on every switch to whatever GetOrCreateDrawingMode returns, while
        /// the other modes create their view only once.
        /// </summary>
        private void EnsureWorkspaceModeCreated(WorkspaceMode mode)
        {
            if (mode == WorkspaceMode.Drawings)
            {
                DrawingModeHost.Content = GetOrCreateDrawingMode();
                return;
            }

            if (mode == WorkspaceMode.Pdf)
            {
                EnsurePdfModeCreated();
                return;
            }

            if (mode == WorkspaceMode.FileExplorer)
            {
                EnsureFileExplorerModeCreated();
                return;
            }

            if (mode == WorkspaceMode.TaskPlanner)
            {
                EnsureTaskPlannerModeCreated();
            }
        }

        private void EnsureFileExplorerModeCreated()
        {
            if (_fileExplorerMode != null)
            {
                return;
            }

            _fileExplorerMode = new FileExplorerView();
            FileExplorerModeHost.Content = _fileExplorerMode;
        }

        /// <summary>
        /// Closes the grid's cursor preview first, so it does not stay over the other modes. All
        /// five visibilities are set on every call, so exactly one host is left visible. After
        /// that, the mode being shown gets focus or activation. Drawings resume the loading that
        /// SwitchWorkspaceModeAsync suspended, and the file explorer is refreshed each time it is
        /// shown.
        /// </summary>
        private void ShowWorkspaceMode(WorkspaceMode mode)
        {
            MainGrid.CloseCursorPreview();

            MainWorkspace.Visibility = GetModeVisibility(mode == WorkspaceMode.Models);
            DrawingModeHost.Visibility = GetModeVisibility(mode == WorkspaceMode.Drawings);
            PdfModeHost.Visibility = GetModeVisibility(mode == WorkspaceMode.Pdf);
            FileExplorerModeHost.Visibility = GetModeVisibility(mode == WorkspaceMode.FileExplorer);
            TaskPlannerModeHost.Visibility = GetModeVisibility(mode == WorkspaceMode.TaskPlanner);
            UpdateModeTitle();

            if (mode == WorkspaceMode.Models)
            {
                MainGrid.Focus();

                return;
            }

            if (mode == WorkspaceMode.Drawings)
            {
                _drawingMode.ResumeLoading();
                _drawingMode.Focus();

                return;
            }

            if (mode == WorkspaceMode.Pdf)
            {
                _pdfMode.Focus();

                return;
            }

            if (mode == WorkspaceMode.FileExplorer)
            {
                _fileExplorerMode.Focus();
                RefreshFileExplorerMode();

                return;
            }

            if (mode == WorkspaceMode.TaskPlanner)
            {
                _taskPlannerMode.Activate();
            }
        }

        /// <summary>
        /// Collapsed rather than Hidden, so inactive hosts take no layout space.
        /// </summary>
        private static Visibility GetModeVisibility(bool isVisible)
        {
            return isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Fire-and-forget from ShowWorkspaceMode. The view is copied into a local first, so a
        /// dispose that clears _fileExplorerMode during the await does not change which view this
        /// call refreshes. The error dialog is skipped if the window closed while the refresh was
        /// running.
        /// </summary>
        private async void RefreshFileExplorerMode()
        {
            FileExplorerView fileExplorer = _fileExplorerMode;

            if (fileExplorer == null || IsClosed)
            {
                return;
            }

            try
            {
                await fileExplorer.RefreshIfChangedAsync();
            }
            catch (Exception exception)
            {
                Trace.TraceWarning(
                    "[WORKMODE-002] File explorer could not be refreshed. "
                    + exception.Message);

                if (!IsClosed)
                {
                    ShowErrorDetails("[WORKMODE-002] " + exception.Message);
                }
            }
        }

        /// <summary>
        /// Stops the scan before disposing. The host content and the field are cleared, so a later
        /// switch to the explorer builds a new view.
        /// </summary>
        private void DisposeFileExplorerMode()
        {
            if (_fileExplorerMode == null)
            {
                return;
            }

            _fileExplorerMode.CancelScanning();
            _fileExplorerMode.Dispose();
            FileExplorerModeHost.Content = null;
            _fileExplorerMode = null;
        }

        /// <summary>
        /// When the saved mode is Models, the same-mode guard makes this a no-op on a fresh window.
        /// </summary>
        private async void RestoreLastWorkspaceMode()
        {
            await SwitchWorkspaceModeAsync(GetLastWorkspaceMode());
        }

        /// <summary>
        /// Enum.TryParse also accepts a numeric string that names no member, so IsDefined rejects
        /// such values. Any unparsable, empty or unknown value falls back to Models.
        /// </summary>
        private static WorkspaceMode GetLastWorkspaceMode()
        {
            if (Enum.TryParse(
                    Properties.Settings.Default.last_workspace_mode,
                    out WorkspaceMode mode)
                && Enum.IsDefined(typeof(WorkspaceMode), mode))
            {
                return mode;
            }

            return WorkspaceMode.Models;
        }

        /// <summary>
        /// Compares the saved string with the enum name and skips the write when they are equal, so
        /// repeated switches between the same modes touch storage only when the value changes.
        /// </summary>
        private static void SaveLastWorkspaceMode(WorkspaceMode mode)
        {
            string value = mode.ToString();

            if (Properties.Settings.Default.last_workspace_mode == value)
            {
                return;
            }

            try
            {
                DialogSettingsService.SetValue(
                    "last_workspace_mode",
                    value);
            }
            catch (Exception exception)
                when (exception is ConfigurationException
                    || exception is IOException
                    || exception is UnauthorizedAccessException)
            {
                // Новую вкладку уже показали
                Trace.TraceWarning(
                    "[WORKMODE-003] Last workspace mode could not be saved. "
                    + exception.Message);
            }
        }

        /// <summary>
        /// Built once, with the same two-way ribbon binding as the PDF view. Sign-in and settings
        /// requests from the planner are routed to the form's account and add-in settings dialogs.
        /// </summary>
        private void EnsureTaskPlannerModeCreated()
        {
            if (_taskPlannerMode != null)
            {
                return;
            }

            _taskPlannerMode = new TaskPlannerView();
            _taskPlannerMode.PlannerRibbonToggle.SetBinding(
                ToggleButton.IsCheckedProperty,
                new Binding("IsChecked") { Source = showRibbonToggle, Mode = BindingMode.TwoWay });
            _taskPlannerMode.SignInRequested += TaskPlannerMode_SignInRequested;
            _taskPlannerMode.SettingsRequested += TaskPlannerMode_SettingsRequested;
            TaskPlannerModeHost.Content = _taskPlannerMode;
        }

        /// <summary>
        /// The switch can be skipped or fail, so navigation happens only when the planner is really
        /// the visible mode afterwards. If the planner is already shown, the switch returns at once
        /// and navigation still runs. A null target opens the board view.
        /// </summary>
        internal async Task ShowTaskPlannerAsync(TaskPlannerTarget target)
        {
            await SwitchWorkspaceModeAsync(WorkspaceMode.TaskPlanner);

            if (!IsClosed && GetCurrentWorkspaceMode() == WorkspaceMode.TaskPlanner)
            {
                _taskPlannerMode.Navigate(target ?? TaskPlannerTarget.ForView("board"));
            }
        }

        private void TaskPlannerMode_SignInRequested(object sender, EventArgs e)
        {
            ShowAccount();
        }

        private void TaskPlannerMode_SettingsRequested(object sender, EventArgs e)
        {
            ShowAddInSettings(sender, e);
        }

        /// <summary>
        /// Indicator subscriptions do not depend on the view, so they are removed even when the
        /// planner view was never created.
        /// </summary>
        private void DisposeTaskPlannerMode()
        {
            StopTaskPlannerIndicator();

            if (_taskPlannerMode == null)
            {
                return;
            }

            _taskPlannerMode.SignInRequested -= TaskPlannerMode_SignInRequested;
            _taskPlannerMode.SettingsRequested -= TaskPlannerMode_SettingsRequested;
            _taskPlannerMode.Dispose();
            TaskPlannerModeHost.Content = null;
            _taskPlannerMode = null;
        }

        /// <summary>
        /// Pairs with StopTaskPlannerIndicator. Calling Start twice without Stop would subscribe
        /// every handler twice.
        /// </summary>
        private void StartTaskPlannerIndicator()
        {
            TaskPlannerStatusService.Current.StatusChanged += TaskPlannerStatus_Changed;
            TaskPlannerStatusService.Current.UnreadChanged += TaskPlannerStatus_Changed;
            TaskPlannerIndicator.Current.PropertyChanged += TaskPlannerIndicator_PropertyChanged;

            // Сеанс мог быть восстановлен, поэтому индикатор нужно проверить сразу
            UpdateTaskPlannerIndicator();
        }

        private void StopTaskPlannerIndicator()
        {
            TaskPlannerStatusService.Current.StatusChanged -= TaskPlannerStatus_Changed;
            TaskPlannerStatusService.Current.UnreadChanged -= TaskPlannerStatus_Changed;
            TaskPlannerIndicator.Current.PropertyChanged -= TaskPlannerIndicator_PropertyChanged;
        }

        /// <summary>
        /// Status events can arrive off the UI thread, so the update is run directly or queued on
        /// the dispatcher. Nothing is queued once the window is closed or the dispatcher is
        /// shutting down.
        /// </summary>
        private void TaskPlannerStatus_Changed(object sender, EventArgs e)
        {
            if (IsClosed || Dispatcher.HasShutdownStarted)
            {
                return;
            }

            if (Dispatcher.CheckAccess())
            {
                UpdateTaskPlannerIndicator();
            }
            else
            {
                Dispatcher.BeginInvoke(
                    new Action(UpdateTaskPlannerIndicator));
            }
        }

        /// <summary>
        /// A null status counts as the module being unavailable. The unread total is passed on
        /// unchanged.
        /// </summary>
        private void UpdateTaskPlannerIndicator()
        {
            if (IsClosed)
            {
                return;
            }

            TaskPlannerStatus status = TaskPlannerStatusService.Current.Status;

            TaskPlannerIndicator.Current.Update(
                status?.IsModuleAvailable == true,
                TaskPlannerStatusService.Current.UnreadTotal);
        }

        /// <summary>
        /// Only unread-count changes affect the mode title, so every other property change is
        /// ignored.
        /// </summary>
        private void TaskPlannerIndicator_PropertyChanged(
            object sender,
            PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(TaskPlannerIndicator.UnreadCount) || IsClosed)
            {
                return;
            }

            if (Dispatcher.CheckAccess())
            {
                UpdateModeTitle();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(UpdateModeTitle));
            }
        }

        /// <summary>
        /// Background services start first and the tray icon is created before the handlers that
        /// use trayIcon are attached. UpdateTrayIcon then sets the initial icon state.
        /// Application.Current can be null when the window runs without a WPF Application object,
        /// so SessionEnding is attached only when it exists.
        /// </summary>
        private void InitializeTaskPlannerIntegration()
        {
            StartTaskPlannerBackgroundServices();
            CreateTrayIcon();

            IsVisibleChanged += MainForm_TrayVisibilityChanged;
            TaskPlannerIndicator.Current.PropertyChanged += Indicator_TrayPropertyChanged;
            TaskPlannerNotificationCenter.Current.NotificationReceived += NotificationCenter_NotificationReceived;
            TaskPlannerTimerReminder.Current.ReminderDue += TimerReminder_ReminderDue;

            if (Application.Current != null)
            {
                Application.Current.SessionEnding += Application_SessionEnding;
            }

            UpdateTrayIcon();
        }

        /// <summary>
        /// TrayClosePolicy decides from the session availability, the minimize-to-tray setting, an
        /// exit request (an explicit exit and a chat-hidden main window count the same), and
        /// session ending. When it says hide, the close is cancelled and the window goes to the
        /// tray instead.
        /// </summary>
        private void RedirectCloseToTray(CancelEventArgs e)
        {
            bool shouldHide = TrayClosePolicy.ShouldHideToTray(
                TaskPlannerIndicator.Current.IsAvailable,
                Properties.Settings.Default.task_planner_minimize_to_tray,
                isApplicationExitRequested || isMainWindowHidden,
                isSessionEnding);

            if (!shouldHide)
            {
                return;
            }

            e.Cancel = true;
            HideToTray();
        }

        private void MarkApplicationExitRequested()
        {
            isApplicationExitRequested = true;
        }

        /// <summary>
        /// Reverses InitializeTaskPlannerIntegration. The tray icon is disposed before the
        /// background services stop.
        /// </summary>
        private void DisposeTaskPlannerIntegration()
        {
            IsVisibleChanged -= MainForm_TrayVisibilityChanged;
            TaskPlannerIndicator.Current.PropertyChanged -= Indicator_TrayPropertyChanged;
            TaskPlannerNotificationCenter.Current.NotificationReceived -= NotificationCenter_NotificationReceived;
            TaskPlannerTimerReminder.Current.ReminderDue -= TimerReminder_ReminderDue;

            if (Application.Current != null)
            {
                Application.Current.SessionEnding -= Application_SessionEnding;
            }

            DisposeTrayIcon();
            StopTaskPlannerBackgroundServices();
        }

        /// <summary>
        /// Set when a share arrives before startup has finished, so the share can be started once
        /// startup completes.
        /// </summary>
        internal bool ShouldStartScreenshotShare { get; set; }

        /// <summary>
        /// Before startup completes, only the flag is set. Afterwards the flag is cleared and the
        /// stored request is taken. A missing request is only logged.
        /// </summary>
        internal void StartPendingScreenshotShare()
        {
            if (!isStartupComplete)
            {
                ShouldStartScreenshotShare = true;
                return;
            }

            ShouldStartScreenshotShare = false;
            ScreenshotShareRequest request = ScreenshotShareRequest.Take();

            if (request == null)
            {
                Trace.TraceWarning("[SHARERECV-001] The screenshot share request is missing, damaged or expired.");
                return;
            }

            ShowScreenshotEditor(request);
        }

        /// <summary>
        /// If the image cannot be loaded, the user gets a warning and no editor opens. The editor
        /// is Topmost and owned by this window, and it offers the send actions built below.
        /// </summary>
        private void ShowScreenshotEditor(ScreenshotShareRequest request)
        {
            Image image = ScreenshotShareService.LoadImage(request.ImagePath);

            if (image == null)
            {
                MessageBox.Show(
                    this,
                    GetCommonText("ScreenshotShareImageUnavailable", "The screenshot could not be opened."),
                    Title,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            var editor = new ImageViewerForm(
                image,
                ScreenshotShareService.GetEditorTitle(request))
            {
                Topmost = true
            };

            editor.SetSendMode(CreateScreenshotSendActions(request));
            WpfWindowService.Show(editor, this);
            editor.Activate();
        }

        /// <summary>
        /// Offers two targets. The chat target first writes the edited image back to the request's
        /// file and shares that path. The AI chat target passes the in-memory image along with the
        /// draft text.
        /// </summary>
        private IReadOnlyList<ImageEditorSendAction> CreateScreenshotSendActions(
            ScreenshotShareRequest request)
        {
            return new[]
            {
                new ImageEditorSendAction(
                    GetCommonText("ScreenshotShareToChat", "To chat…"),
                    image => SendScreenshotToChat(image, request)),
                new ImageEditorSendAction(
                    GetCommonText("ScreenshotShareToAiChat", "To AI chat"),
                    image => SendScreenshotToAiChat(image, request.DraftText))
            };
        }

        /// <summary>
        /// If saving the edited image fails, it returns false without opening the planner. On
        /// success, the share opens asynchronously and true is returned before the planner is
        /// shown.
        /// </summary>
        private bool SendScreenshotToChat(Image image, ScreenshotShareRequest request)
        {
            if (!ScreenshotShareService.SaveEditedImage(image, request.ImagePath))
            {
                return false;
            }

            OpenTaskPlannerShare(new TaskPlannerShareRequest(
                new[] { request.ImagePath },
                request.DraftText));

            return true;
        }

        /// <summary>
        /// Opens the AI chat first, then returns whether the chat form accepted the image as a
        /// draft attachment.
        /// </summary>
        private bool SendScreenshotToAiChat(Image image, string draftText)
        {
            ShowAiChat();

            return GetOrCreateChatForm().AddDraftAttachment(image, draftText);
        }

        /// <summary>
        /// Catches everything because exceptions from an async void method are not seen by the
        /// caller. As in ShowTaskPlannerAsync, the share starts only if the planner actually became
        /// the visible mode.
        /// </summary>
        private async void OpenTaskPlannerShare(
            TaskPlannerShareRequest shareRequest)
        {
            try
            {
                await SwitchWorkspaceModeAsync(WorkspaceMode.TaskPlanner);

                if (IsClosed)
                {
                    return;
                }

                if (GetCurrentWorkspaceMode() != WorkspaceMode.TaskPlanner)
                {
                    Trace.TraceWarning("[SHARERECV-002] The task planner was not opened for the screenshot.");
                    return;
                }

                _taskPlannerMode.StartShare(shareRequest);
            }
            catch (Exception exception)
            {
                Trace.TraceError("[SHARERECV-003] The screenshot was not passed to the task planner: " + exception.Message);
            }
        }

        /// <summary>
        /// Read by RedirectCloseToTray, so a Windows logoff or shutdown closes the window instead
        /// of hiding it to the tray.
        /// </summary>
        private void Application_SessionEnding(
            object sender,
            SessionEndingCancelEventArgs e)
        {
            isSessionEnding = true;
        }

        /// <summary>
        /// Starts the live client first. StopTaskPlannerBackgroundServices stops the services in
        /// the reverse order.
        /// </summary>
        private static void StartTaskPlannerBackgroundServices()
        {
            TaskPlannerLiveClient.Current.Start();
            TaskPlannerNotificationCenter.Current.Start();
            TaskPlannerTimerReminder.Current.Start();
        }

        private static void StopTaskPlannerBackgroundServices()
        {
            TaskPlannerTimerReminder.Current.Stop();
            TaskPlannerNotificationCenter.Current.Stop();
            TaskPlannerLiveClient.Current.Stop();
        }

        /// <summary>
        /// Creates the icon and attaches its four commands. DisposeTrayIcon detaches the same four.
        /// </summary>
        private void CreateTrayIcon()
        {
            trayIcon = new TrayIconService();
            trayIcon.RestoreRequested += TrayIcon_RestoreRequested;
            trayIcon.TaskPlannerRequested += TrayIcon_TaskPlannerRequested;
            trayIcon.ExitRequested += TrayIcon_ExitRequested;
            trayIcon.BalloonClicked += TrayIcon_BalloonClicked;
        }

        /// <summary>
        /// Clears the field after disposing, so UpdateTrayIcon, ShowFirstTrayHint and the balloon
        /// methods see null and do nothing.
        /// </summary>
        private void DisposeTrayIcon()
        {
            if (trayIcon == null)
            {
                return;
            }

            trayIcon.RestoreRequested -= TrayIcon_RestoreRequested;
            trayIcon.TaskPlannerRequested -= TrayIcon_TaskPlannerRequested;
            trayIcon.ExitRequested -= TrayIcon_ExitRequested;
            trayIcon.BalloonClicked -= TrayIcon_BalloonClicked;
            trayIcon.Dispose();
            trayIcon = null;
        }

        /// <summary>
        /// Indicator changes can come from another thread, so the tray update is marshalled to the
        /// UI thread, using the same guards as TaskPlannerStatus_Changed.
        /// </summary>
        private void Indicator_TrayPropertyChanged(
            object sender,
            PropertyChangedEventArgs e)
        {
            if (IsClosed || Dispatcher.HasShutdownStarted)
            {
                return;
            }

            if (Dispatcher.CheckAccess())
            {
                UpdateTrayIcon();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(UpdateTrayIcon));
            }
        }

        /// <summary>
        /// The planner menu command is enabled only while a session is available. TrayClosePolicy
        /// decides whether the icon is visible, for example while the window is hidden to the tray.
        /// The tooltip is refreshed each time the icon is shown.
        /// </summary>
        private void UpdateTrayIcon()
        {
            if (trayIcon == null || IsClosed)
            {
                return;
            }

            bool hasTaskPlannerSession = TaskPlannerIndicator.Current.IsAvailable;
            trayIcon.IsTaskPlannerCommandEnabled = hasTaskPlannerSession;

            if (!TrayClosePolicy.ShouldShowTrayIcon(
                    hasTaskPlannerSession,
                    isHiddenToTray))
            {
                trayIcon.Hide();

                return;
            }

            trayIcon.Show();
            trayIcon.SetToolTip(GetTrayToolTip());
        }

        /// <summary>
        /// Shows the unread badge in the tooltip when there are unread items, otherwise the plain
        /// TrayToolTip.
        /// </summary>
        private static string GetTrayToolTip()
        {
            TaskPlannerIndicator indicator = TaskPlannerIndicator.Current;
            return indicator.HasUnread
                ? TaskPlannerText.Format(
                    "Tray.ToolTipUnreadFormat",
                    "RALROTO — {0} unread",
                    indicator.BadgeText)
                : TrayToolTip;
        }

        /// <summary>
        /// Records only the owned windows that were visible, using a snapshot taken before any of
        /// them is hidden, so only those are shown again later. isHiddenToTray is set before
        /// UpdateTrayIcon, so the policy can keep the icon shown.
        /// </summary>
        private void HideToTray()
        {
            windowsHiddenToTray.Clear();

            foreach (Window ownedWindow in OwnedWindows.Cast<Window>()
                .Where(window => window.IsVisible)
                .ToList())
            {
                windowsHiddenToTray.Add(ownedWindow);
                ownedWindow.Hide();
            }

            isHiddenToTray = true;
            Hide();
            UpdateTrayIcon();
            ShowFirstTrayHint();
        }

        /// <summary>
        /// Shown at most once per user, and only when the icon is really visible, because otherwise
        /// the balloon would have nowhere to appear. The flag is saved at once so it survives the
        /// session.
        /// </summary>
        private void ShowFirstTrayHint()
        {
            if (Properties.Settings.Default.task_planner_tray_hint_shown
                || trayIcon == null
                || !trayIcon.IsShown)
            {
                return;
            }

            trayIcon.ShowBalloon(
                TrayToolTip,
                TaskPlannerText.Get(
                    "Tray.HiddenHintText",
                    "RALROTO keeps running in the tray. Double-click the icon to open it, or right-click it and choose Exit to quit."),
                null);

            Properties.Settings.Default.task_planner_tray_hint_shown = true;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// IsVisibleChanged fires on both show and hide, so hides are ignored. On show, the windows
        /// hidden to the tray come back, the chat's hidden-window state is cleared, and the tray
        /// icon is re-evaluated, which can hide it again if no session exists.
        /// </summary>
        private void MainForm_TrayVisibilityChanged(
            object sender,
            DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
            {
                return;
            }

            ShowWindowsHiddenToTray();
            SyncChatHiddenMainWindowState();

            if (!isHiddenToTray)
            {
                return;
            }

            isHiddenToTray = false;
            UpdateTrayIcon();
        }

        /// <summary>
        /// Copies and clears the list before showing. A window whose handle is zero has been closed
        /// meanwhile, and calling Show on a closed WPF window throws, so such windows are skipped.
        /// </summary>
        private void ShowWindowsHiddenToTray()
        {
            List<Window> hiddenWindows = windowsHiddenToTray.ToList();
            windowsHiddenToTray.Clear();

            foreach (Window hiddenWindow in hiddenWindows
                .Where(window => new WindowInteropHelper(window).Handle != IntPtr.Zero))
            {
                hiddenWindow.Show();
            }
        }

        /// <summary>
        /// Clears the chat's hidden-main-window state only when it was set, so showing the window
        /// normally does not call the layout service.
        /// </summary>
        private void SyncChatHiddenMainWindowState()
        {
            if (!isMainWindowHidden)
            {
                return;
            }

            isMainWindowHidden = false;
            DesktopWindowLayoutService.SetMainWindowHidden(false);
            SetChatMainWindowState();
        }

        /// <summary>
        /// Show raises IsVisibleChanged, which restores the owned windows. Activate then brings
        /// this window to the front even when it was already visible.
        /// </summary>
        private void RestoreFromTray()
        {
            if (IsClosed)
            {
                return;
            }

            if (!IsVisible)
            {
                Show();
            }

            WpfWindowService.Activate(this);
        }

        public bool IsRestartRequested { get; private set; }

        /// <summary>
        /// Queued at ApplicationIdle, so the exit runs after pending UI work. IsRestartRequested
        /// records whether the close went through.
        /// </summary>
        public void RestartApplication()
        {
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    IsRestartRequested = ExitApplication();
                }),
                System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// The window is restored first, so any confirmation dialog raised by Close has a visible
        /// owner. The exit flag stops RedirectCloseToTray from hiding instead of closing. A pending
        /// drawing read also counts as an accepted exit. If the close was cancelled, the flag is
        /// reset so later closes can hide to the tray again.
        /// </summary>
        private bool ExitApplication()
        {
            RestoreFromTray();
            isApplicationExitRequested = true;
            Close();

            if (IsClosed || _waitingForDrawingRead)
            {
                return true;
            }

            isApplicationExitRequested = false;
            return false;
        }

        private void TrayIcon_RestoreRequested(object sender, EventArgs e)
        {
            RestoreFromTray();
        }

        /// <summary>
        /// The tray's planner command always opens the board view.
        /// </summary>
        private void TrayIcon_TaskPlannerRequested(object sender, EventArgs e)
        {
            RestoreFromTray();
            OpenTaskPlannerTarget(TaskPlannerTarget.ForView("board"));
        }

        private void TrayIcon_ExitRequested(object sender, EventArgs e)
        {
            ExitApplication();
        }

        /// <summary>
        /// Only notification balloons carry a target. The hint balloon passes null, so clicking it
        /// just restores the window.
        /// </summary>
        private void TrayIcon_BalloonClicked(object sender, TrayBalloonClickedEventArgs e)
        {
            RestoreFromTray();
            if (e?.Payload is TaskPlannerTarget target)
            {
                OpenTaskPlannerTarget(target);
            }
        }

        /// <summary>
        /// Catches everything except OutOfMemoryException, because this async void method has no
        /// caller to report to.
        /// </summary>
        private async void OpenTaskPlannerTarget(TaskPlannerTarget target)
        {
            try
            {
                await ShowTaskPlannerAsync(target);
            }
            catch (Exception exception) when (!(exception is OutOfMemoryException))
            {
                Trace.TraceWarning("[MAINTRAY-001] Task planner could not be opened from the tray. " + exception.Message);
            }
        }

        /// <summary>
        /// The notification is captured in a local and shown through a queued BeginInvoke. Events
        /// without a notification are ignored.
        /// </summary>
        private void NotificationCenter_NotificationReceived(
            object sender,
            TaskPlannerNotificationEventArgs e)
        {
            TaskPlannerNotification notification = e?.Notification;

            if (notification != null)
            {
                BeginInvoke(new Action(() =>
                {
                    ShowNotificationBalloon(notification);
                }));
            }
        }

        /// <summary>
        /// TrayClosePolicy decides from whether the window is visible or minimized. No balloon is
        /// shown without a tray icon.
        /// </summary>
        private void ShowNotificationBalloon(
            TaskPlannerNotification notification)
        {
            if (trayIcon == null
                || !TrayClosePolicy.ShouldShowBalloon(
                    IsVisible,
                    WindowState == System.Windows.WindowState.Minimized))
            {
                return;
            }

            trayIcon.ShowBalloon(
                TaskPlannerNotificationText.GetBalloonTitle(notification.BusinessName),
                TaskPlannerNotificationText.GetSentence(notification),
                TaskPlannerTarget.FromNotification(notification));
        }

        /// <summary>
        /// Same pattern as notifications: the work log is captured and its reminder balloon is
        /// queued through BeginInvoke. Events without a log are ignored.
        /// </summary>
        private void TimerReminder_ReminderDue(object sender, TaskPlannerWorkLogEventArgs e)
        {
            TaskPlannerWorkLog log = e?.WorkLog;

            if (log != null)
            {
                BeginInvoke(new Action(() =>
                {
                    ShowTimerReminderBalloon(log);
                }));
            }
        }
    }
}
