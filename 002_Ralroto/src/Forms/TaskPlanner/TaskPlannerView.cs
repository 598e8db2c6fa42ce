/*
 * Hosts the Task planner tab. From the sign-in state and the planner status it either shows a
 * state panel or opens a business. Opening a business builds one context and workspace that the
 * cached subviews, the filter bar and the ribbon commands all share. Status changes, live events,
 * reconnects and language changes arrive from service singletons, are moved to the UI thread, and
 * then feed UpdateState, the workspace or localization. OpenContext opens a business,
 * LoadWorkspaceAsync loads it and CloseContext tears it down. Notification targets and share
 * requests wait in pending fields until a load finishes, nothing renders before the first
 * Activate, and Dispose unsubscribes and closes the open business.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ralroto.Forms.Common;
using ralroto.Forms.Dialogs;
using ralroto.Forms.Main;
using ralroto.Models.Chat;
using ralroto.Models.TaskPlanner;
using ralroto.Services;
using ralroto.Services.Account;
using ralroto.Services.Chat;
using ralroto.Services.Localization;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    /// <summary>
    /// The whole Task planner first-level tab: the header, the view tabs and everything behind
    /// them. The owning <see cref="MainForm"/> hosts it, activates it when the tab is selected and
    /// disposes it.
    /// </summary>
    public partial class TaskPlannerView : UserControl, ILocalizableWindow, IDisposable
    {
        /// <summary>
        /// Resource strings of the main form. Here they are used only for the ribbon toggle label,
        /// so that the label matches the main window's wording.
        /// </summary>
        private static readonly ResourceTextProvider MainFormTextProvider = new ResourceTextProvider("ralroto.Forms.Main.MainForm");

        /// <summary>How long the connection indicator waits before it appears (PLANSHELL-007).</summary>
        private static readonly TimeSpan OfflineIndicatorDelay = TimeSpan.FromSeconds(5);
        /// <summary>The view that was active last time, so switching the shell back shows it.</summary>
        private static string lastViewName = "board";

        /// <summary>
        /// The single API client handed to every workspace and context this view opens. It outlives
        /// any one business.
        /// </summary>
        private readonly TaskPlannerApiClient api = new TaskPlannerApiClient();
        /// <summary>One instance per opened view; the hidden history view caches loaded pages.</summary>
        private readonly Dictionary<string, ITaskPlannerSubview> subviews =
            new Dictionary<string, ITaskPlannerSubview>(StringComparer.Ordinal);

        /// <summary>
        /// The open business, or null when none is open. Only OpenContext sets it and only
        /// CloseContext clears it, and the commands, views and indicators all test it before doing
        /// anything.
        /// </summary>
        private TaskPlannerContext context;
        /// <summary>
        /// The last share request, kept until a context exists. A second StartShare before then
        /// replaces the first one.
        /// </summary>
        private TaskPlannerShareRequest pendingShare;
        /// <summary>
        /// Null until the constructor's first ShowView. After that it always holds a name from
        /// TaskPlannerCodes.Views, or "board".
        /// </summary>
        private string currentViewName;
        /// <summary>
        /// Set only by Activate and never reset. UpdateState and every OnShown call are skipped
        /// until it is true.
        /// </summary>
        private bool isActivated;
        private bool isDisposed;
        /// <summary>
        /// A notification target waiting for a business to load or for the user to answer the
        /// switch prompt. ApplyPendingTarget consumes it after each load, and "Stay here" drops it.
        /// </summary>
        private TaskPlannerTarget pendingTarget;
        /// <summary>
        /// Keeps RequestStatusRefresh from starting a second status request while one is already
        /// awaiting.
        /// </summary>
        private bool isStatusRequestRunning;
        /// <summary>
        /// True only during the first load of a newly opened business. Status updates that arrive
        /// meanwhile leave the panels alone, and CloseContext resets the flag.
        /// </summary>
        private bool isFirstLoadRunning;
        /// <summary>
        /// Created on demand by UpdateConnectionIndicator and reused for every later offline
        /// period.
        /// </summary>
        private DispatcherTimer offlineIndicatorTimer;

        public TaskPlannerView()
        {
            InitializeComponent();
            // Both header widgets get Navigate as their callback, so their clicks go down the same
            // path as any other notification target.
            this.NotificationsButton.Attach(this.Navigate);
            this.TimerStrip.Attach(this.Navigate);
            // Subscribing here means events can arrive before Activate. UpdateState ignores them
            // until then, while the live-event and connection handlers already run.
            SubscribeToServices();
            ApplyLocalization();
            UpdateCommandStates();
            // Places the remembered view's subview. Because the view is not yet activated and has
            // no context, it is neither shown nor attached. OpenContext attaches it later.
            SelectView(lastViewName);
        }

        #region Events

        /// <summary>The "Sign in…" button of the signed-out state was pressed.</summary>
        public event EventHandler SignInRequested;
        /// <summary>The "Configure connection…" button of a state was pressed.</summary>
        public event EventHandler SettingsRequested;

        #endregion

        #region Public surface

        /// <summary>
        /// Called when the tab is shown: brings the access state up to date and tells the active
        /// view that it is visible.
        /// </summary>
        internal void Activate()
        {
            // Ignored after Dispose, so a host that activates a disposed tab does nothing.
            if (isDisposed)
            {
                return;
            }

            isActivated = true;
            // The first call here renders something. If a status with a working business is
            // already known, it can open the context synchronously.
            UpdateState();
            this.Focus();
            // The null check also covers a view whose subview was never created.
            GetActiveSubview()?.OnShown();
        }

        /// <summary>Applies a notification click: switches the business, the view and opens the item.</summary>
        internal void Navigate(TaskPlannerTarget target)
        {
            if (target == null || isDisposed)
            {
                return;
            }

            // A target that arrives while the tab has never been shown activates it first.
            // Activate may open a context at once, so the null test below sees the result.
            if (!isActivated)
            {
                Activate();
            }

            // No business is open yet, for example because the status is still loading or the
            // working account has no planner. The target is kept and applied by ApplyPendingTarget
            // after the next load.
            if (context == null)
            {
                ShowTargetBusinessPrompt(target);
                return;
            }

            // A target with no business id, or with the open business's id, is applied directly.
            // Example: the open business is 12 and the target names 15, so the target waits and
            // the switch prompt appears.
            if (target.BusinessAccountId.HasValue && target.BusinessAccountId.Value != context.BusinessAccountId)
            {
                pendingTarget = target;
                ShowBusinessSwitchPrompt(target.BusinessAccountId.Value);
                return;
            }

            ApplyTarget(target);
        }

        private void ApplyTarget(TaskPlannerTarget target)
        {
            // The view is switched first so that the conversation or history navigation below
            // reaches the newly selected subview.
            if (!string.IsNullOrEmpty(target.View))
            {
                SelectView(target.View);
            }

            // A task id wins: the editor opens over the current view and the subview navigation is
            // skipped.
            if (target.TaskId.HasValue)
            {
                TaskEditorDialog.ShowEdit(GetOwnerWindow(), context, target.TaskId.Value);
                return;
            }

            if (target.ConversationId.HasValue || !string.IsNullOrEmpty(target.HistoryEntityType))
            {
                GetActiveSubview()?.Navigate(target);
            }
        }

        private Window GetOwnerWindow()
        {
            // Window.GetWindow returns null while the control is not inside a window. In that case
            // the application's main window is used, and the result can still be null if there is
            // none.
            Window owner = Window.GetWindow(this);
            if (owner == null && Application.Current != null)
            {
                owner = Application.Current.MainWindow;
            }

            return owner;
        }

        /// <summary>
        /// Hands "Send to" item(s) to the Messages view of Task planner. Starts now when a business
        /// is already open; otherwise keeps the request until one is.
        /// </summary>
        internal void StartShare(TaskPlannerShareRequest request)
        {
            if (request == null || request.IsEmpty || isDisposed)
            {
                return;
            }

            // Stored before Activate so that a context opened by Activate can already pick it up.
            pendingShare = request;
            if (!isActivated)
            {
                Activate();
            }

            // Applies at once when a business is open. Otherwise it returns and the request stays
            // pending until LoadWorkspaceAsync calls ApplyPendingTarget.
            ApplyPendingShare();
        }

        private void ApplyPendingShare()
        {
            TaskPlannerShareRequest request = pendingShare;
            if (request == null || context == null)
            {
                return;
            }

            // Cleared before it is handed over, so a later load cannot deliver the same request a
            // second time.
            pendingShare = null;
            // Selecting the view creates, caches and shows the messages subview. The lookup below
            // then returns that same instance.
            SelectView("messages");
            (GetOrCreateSubview("messages") as TaskMessagesView)?.StartShare(request);
        }

        #endregion

        #region Views

        private void ViewTab_Checked(object sender, RoutedEventArgs e)
        {
            // Each view tab carries its view name in Tag. The handler runs whenever a tab becomes
            // checked.
            string view = (sender as FrameworkElement)?.Tag as string;
            if (!string.IsNullOrEmpty(view))
            {
                ShowView(view);
            }
        }

        private void SelectView(string view)
        {
            // An unknown or null name falls back to the board tab.
            RadioButton tab = GetTab(view) ?? this.BoardTab;
            // Checking an already checked radio button raises no Checked event, so ShowView is
            // called directly. This re-runs OnShown, which lets the grouping command refresh an
            // already visible board.
            if (tab.IsChecked == true)
            {
                ShowView((string)tab.Tag);
            }
            else
            {
                tab.IsChecked = true;
            }
        }

        private RadioButton GetTab(string view)
        {
            // Matches Tag exactly with ordinal string equality. It returns null when no tab has
            // that name.
            return this.ViewTabs.Children.OfType<RadioButton>()
                .FirstOrDefault(tab => (string)tab.Tag == view);
        }

        private void ShowView(string view)
        {
            // Names outside TaskPlannerCodes.Views are shown as the board, and the static
            // lastViewName follows, so the next instance opens on the same view.
            currentViewName = TaskPlannerCodes.Views.Contains(view) ? view : "board";
            lastViewName = currentViewName;

            // Subviews are cached, so switching back keeps the state a view had already loaded.
            ITaskPlannerSubview subview = GetOrCreateSubview(currentViewName);
            this.ViewHost.Content = subview;
            UpdateFilterBarVisibility();

            // Before activation the view is only placed in the host, and OnShown runs later from
            // Activate.
            if (isActivated)
            {
                subview.OnShown();
            }
        }

        private ITaskPlannerSubview GetActiveSubview()
        {
            return currentViewName != null && subviews.TryGetValue(currentViewName, out ITaskPlannerSubview subview)
                ? subview
                : null;
        }

        private ITaskPlannerSubview GetOrCreateSubview(string view)
        {
            // One instance per name. Callers pass names already checked by ShowView, or the
            // literal "messages".
            if (subviews.TryGetValue(view, out ITaskPlannerSubview subview))
            {
                return subview;
            }

            subview = CreateSubview(view);
            subviews[view] = subview;
            // A view created while a business is open is attached immediately. Views created
            // earlier are attached by OpenContext.
            if (context != null)
            {
                subview.Attach(context);
            }

            return subview;
        }

        private static ITaskPlannerSubview CreateSubview(string view)
        {
            // Any name not listed, "board" included, produces the board view.
            switch (view)
            {
                case "calendar":
                    return new TaskCalendarView();
                case "team":
                    return new TaskTeamView();
                case "reports":
                    return new TaskReportsView();
                case "messages":
                    return new TaskMessagesView();
                case "history":
                    return new TaskHistoryView();
                default:
                    return new TaskBoardView();
            }
        }

        private void UpdateFilterBarVisibility()
        {
            // Only board, calendar and team filter their content. This also decides whether Ctrl+F
            // works, because the key handler checks this visibility.
            bool isFilterableView = currentViewName == "board" || currentViewName == "calendar"
                                    || currentViewName == "team";
            // The filter bar stays hidden without a business and whenever a state panel covers the
            // views.
            bool hasContent = context != null && this.StatePanel.Visibility != Visibility.Visible;
            this.FilterBar.Visibility = isFilterableView && hasContent ? Visibility.Visible : Visibility.Collapsed;
        }

        private void UpdateMessagesPill()
        {
            int unread = context == null ? 0 : context.UnreadMessages;
            // Counts over 99 are capped in the pill. Example: 150 shows "99+", 5 shows "5" and 0
            // hides the pill.
            this.MessagesUnreadText.Text = unread > 99
                ? "99+"
                : unread.ToString(CultureInfo.CurrentCulture);
            this.MessagesUnreadPill.Visibility = unread > 0 ? Visibility.Visible : Visibility.Collapsed;
            // The automation name keeps the full count, for example "Messages, 150 unread".
            // Without unread messages it falls back to the plain tab text.
            AutomationProperties.SetName(
                this.MessagesTab,
                unread > 0
                    ? TaskPlannerText.Format("Shell.UnreadMessagesAutomationName", "Messages, {0} unread", unread)
                    : this.MessagesTabText.Text);
        }

        #endregion

        #region Localization

        /// <summary>
        /// Runs from the constructor and on every language change, through RunOnUiThread.
        /// </summary>
        public void ApplyLocalization()
        {
            this.ModeSelector.ApplyLocalization();
            ApplyHeaderTexts();
            ApplyCommandTexts();
            ApplyTabTexts();
            this.FilterBar.ApplyLocalization();
            // The permission-dependent hints are set in UpdateCommandStates, not in
            // ApplyCommandTexts, so they are rebuilt here in the new language.
            UpdateCommandStates();
            UpdateMessagesPill();

            // State panel texts are built when the panel is shown, so re-running UpdateState
            // redraws them in the new language.
            if (isActivated)
            {
                UpdateState();
            }
        }

        private void ApplyHeaderTexts()
        {
            this.PlannerRibbonToggle.Content = MainFormTextProvider.GetString("showRibbonToggle.Text", "Ribbon");
            // The tooltip repeats the label text.
            this.PlannerRibbonToggle.ToolTip = this.PlannerRibbonToggle.Content;
            this.RetryButton.Content = TaskPlannerText.Get("Shell.RetryButton", "Retry");

            string offlineToolTip = TaskPlannerText.Get("Shell.OfflineToolTip", "No connection to the server. Reconnecting…");
            this.OfflineIndicator.ToolTip = offlineToolTip;
            // The automation name is the same text as the tooltip, so screen readers announce the
            // indicator's meaning.
            AutomationProperties.SetName(this.OfflineIndicator, offlineToolTip);
        }

        private void ApplyTabTexts()
        {
            this.BoardTabText.Text = TaskPlannerText.Get("Shell.ViewBoard", "Board");
            this.CalendarTabText.Text = TaskPlannerText.Get("Shell.ViewCalendar", "Calendar");
            this.TeamTabText.Text = TaskPlannerText.Get("Shell.ViewTeam", "Team");
            this.ReportsTabText.Text = TaskPlannerText.Get("Shell.ViewReports", "Reports");
            this.MessagesTabText.Text = TaskPlannerText.Get("Shell.ViewMessages", "Messages");
            this.HistoryTabText.Text = TaskPlannerText.Get("Shell.ViewHistory", "History");
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            // A second Dispose does nothing.
            if (isDisposed)
            {
                return;
            }

            // Set first so that awaiting continuations in the status, load and switch methods see
            // it and stop touching the UI.
            isDisposed = true;
            // The services are singletons that outlive this view, so their handlers must be
            // removed, or they would keep calling into a disposed view.
            UnsubscribeFromServices();
            // Detaches the subviews and disposes the workspace. The subview instances themselves
            // stay in the cache.
            CloseContext();
        }

        #endregion

        #region Commands

        private void NewTaskOrProjectCommand_Click(object sender, RoutedEventArgs e)
        {
            // Always opens the creator with the type "task", using the active view's defaults.
            ShowTaskCreator("task");
        }

        private void LogWorkCommand_Click(object sender, RoutedEventArgs e)
        {
            // The ribbon disables this command without a business, and the handler still checks in
            // case it is invoked anyway.
            if (context == null)
            {
                return;
            }

            // Pre-fills the signed-in planner user and today's date.
            WorkLogDialog.ShowCreate(
                GetOwnerWindow(),
                context,
                new WorkLogDefaults { UserId = context.CurrentUserId, Date = DateTime.Today });
        }

        private void AddVacationCommand_Click(object sender, RoutedEventArgs e)
        {
            if (context == null)
            {
                return;
            }

            // The dialog starts with the current user and today's date.
            VacationDialog.ShowCreate(GetOwnerWindow(), context, context.CurrentUserId, DateTime.Today);
        }

        private void ManageColumnsCommand_Click(object sender, RoutedEventArgs e)
        {
            if (context == null)
            {
                return;
            }

            ColumnsDialog.ShowFor(GetOwnerWindow(), context);
        }

        private void PlannerSettingsCommand_Click(object sender, RoutedEventArgs e)
        {
            if (context == null)
            {
                return;
            }

            PlannerSettingsDialog.ShowFor(GetOwnerWindow(), context);
        }

        private async void RefreshCommand_Click(object sender, RoutedEventArgs e)
        {
            // An async void event handler. RefreshPlannerAsync catches status failures itself, and
            // workspace failures come back as a result.
            await RefreshPlannerAsync();
        }

        private void GroupByProjectCommand_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the stored preference and reads it back for the check mark, so the ribbon
            // always shows what was saved.
            BoardGroupingPreference.SetGroupedByProject(!BoardGroupingPreference.IsGroupedByProject());
            this.GroupByProjectCommand.Checked = BoardGroupingPreference.IsGroupedByProject();
            // Switches to the board, or re-runs OnShown when the board is already showing, so the
            // new grouping takes effect.
            SelectView("board");
        }

        private void ShowTaskCreator(string type)
        {
            if (context == null)
            {
                return;
            }

            // The active subview may propose defaults, such as a column or a date it is showing.
            // Without one, empty defaults are used, and in both cases the type is overwritten.
            TaskEditorDefaults defaults = GetActiveSubview()?.GetNewTaskDefaults() ?? new TaskEditorDefaults();
            defaults.Type = type;
            TaskEditorDialog.ShowCreate(GetOwnerWindow(), context, defaults);
        }

        /// <summary>
        /// Reloads the planner from the server. The module status is refreshed first, so a disabled
        /// module is noticed (PLANSHELL-003).
        /// </summary>
        private async Task RefreshPlannerAsync()
        {
            try
            {
                await TaskPlannerStatusService.Current.RefreshNowAsync(System.Threading.CancellationToken.None);
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                // A failed status refresh is only logged. The planner goes on with the status it
                // already has.
                Trace.TraceWarning("[PLANSHELL-003] Task planner status could not be refreshed. " + ex.Message);
            }

            // The view may have been disposed while the status request was awaiting.
            if (isDisposed)
            {
                return;
            }

            // With no business open there is nothing to load. UpdateState re-reads the status,
            // which may now open one.
            if (context == null)
            {
                UpdateState();
                return;
            }

            // false keeps the current data and panels visible, with no loading bar. Only the error
            // banner changes, depending on the result.
            await LoadWorkspaceAsync(false);
        }

        /// <summary>
        /// Toggles which creation and column commands are enabled for the current role. The
        /// server still decides on every operation; this only says so in advance.
        /// </summary>
        private void UpdateCommandStates()
        {
            // Without a business, every command except Refresh is disabled.
            bool hasContext = context != null;
            bool canCreateTask = hasContext && TaskPlannerPermissions.CanCreateTask(context.Role, context.AssignmentPolicy);
            bool canManageColumns = hasContext && TaskPlannerPermissions.CanManageColumns(context.Role);
            // A disabled command shows the denied hint only when a business is open and the role
            // check failed. Without a business the neutral hint is kept.
            string deniedHint = TaskPlannerText.Get("Command.CreateDeniedHint", "Only the owner and managers can create tasks in this business.");

            this.NewTaskOrProjectCommand.Enabled = canCreateTask;
            this.NewTaskOrProjectCommand.Hint = canCreateTask || !hasContext
                ? TaskPlannerText.Get("Command.NewTaskOrProjectHint", "Create a task or a project. You choose the type in the window that opens.")
                : deniedHint;

            this.ManageColumnsCommand.Enabled = canManageColumns;
            this.ManageColumnsCommand.Hint = canManageColumns || !hasContext
                ? TaskPlannerText.Get("Command.ManageColumnsHint", "Add, rename, reorder or delete board columns.")
                : TaskPlannerText.Get("Command.ManageColumnsDeniedHint", "Only the owner and managers can manage columns.");

            this.LogWorkCommand.Enabled = hasContext;
            this.AddVacationCommand.Enabled = hasContext;
            this.PlannerSettingsCommand.Enabled = hasContext;
            // Re-synced on every call so the check mark matches the stored preference after any
            // change.
            this.GroupByProjectCommand.Checked = BoardGroupingPreference.IsGroupedByProject();
            // Refresh stays enabled even without a business, because it can bring the status and a
            // business back.
            this.RefreshCommand.Enabled = !isDisposed;
        }

        private void ApplyCommandTexts()
        {
            // The hints of New task / project and Manage columns are absent here because
            // UpdateCommandStates chooses them by permission.
            this.PlannerTab.Text = TaskPlannerText.Get("Command.PlannerTab", "Planner");
            this.CreateGroup.TextLine1 = TaskPlannerText.Get("Command.CreateGroup", "Create");
            this.BoardGroup.TextLine1 = TaskPlannerText.Get("Command.BoardGroup", "Board");
            this.ViewGroup.TextLine1 = TaskPlannerText.Get("Command.ViewGroup", "View");
            this.NewTaskOrProjectCommand.Text = TaskPlannerText.Get("Command.NewTaskOrProject", "New task / project");
            this.LogWorkCommand.Text = TaskPlannerText.Get("Command.LogWork", "Log work");
            this.LogWorkCommand.Hint = TaskPlannerText.Get("Command.LogWorkHint", "Add time you spent on a task.");
            this.AddVacationCommand.Text = TaskPlannerText.Get("Command.AddVacation", "Add vacation");
            this.AddVacationCommand.Hint = TaskPlannerText.Get("Command.AddVacationHint", "Add a vacation, sick leave or day off to the team calendar.");
            this.ManageColumnsCommand.Text = TaskPlannerText.Get("Command.ManageColumns", "Manage columns");
            this.PlannerSettingsCommand.Text = TaskPlannerText.Get("Command.PlannerSettings", "Planner settings");
            this.PlannerSettingsCommand.Hint = TaskPlannerText.Get("Command.PlannerSettingsHint", "Task assignment rules, working time and editing of past entries.");
            this.GroupByProjectCommand.Text = TaskPlannerText.Get("Command.GroupByProject", "Group by project");
            this.GroupByProjectCommand.Hint = TaskPlannerText.Get("Command.GroupByProjectHint", "Show the board in rows: one row per project with its tasks, progress and people.");
            this.RefreshCommand.Text = TaskPlannerText.Get("Command.Refresh", "Refresh");
            this.RefreshCommand.Hint = TaskPlannerText.Get("Command.RefreshHint", "Reload tasks, columns and the team from the server (F5).");
        }

        /// <summary>
        /// Keyboard shortcuts of the planner: F5 refreshes, and Ctrl+F focuses the quick-filter
        /// search field while the filter bar is shown.
        /// </summary>
        private async void OnPlannerPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only a plain F5 counts. Marking the key as handled in this preview handler keeps
            // child controls from also reacting to it.
            if (e.Key == Key.F5 && Keyboard.Modifiers == ModifierKeys.None)
            {
                e.Handled = true;
                await RefreshPlannerAsync();
                return;
            }

            // Ctrl+F does nothing while the filter bar is hidden, so the key reaches the focused
            // control instead.
            if (e.Key == Key.F && Keyboard.Modifiers == ModifierKeys.Control && this.FilterBar.Visibility == Visibility.Visible)
            {
                e.Handled = true;
                this.FilterBar.FocusSearch();
            }
        }

        #endregion

        #region Access state and the working business

        /// <summary>
        /// Shows whatever the status says right now: signed out, module not installed,
        /// connection error, the Task planner business, or the businesses to switch to. This method
        /// never changes the working account (PLANSHELL-002).
        /// </summary>
        private void UpdateState()
        {
            // Before the first Activate, status events are ignored entirely.
            if (isDisposed || !isActivated)
            {
                return;
            }

            // Signing out closes any open business before the signed-out panel is shown.
            if (!AccountSessionService.Current.IsSignedIn())
            {
                CloseContext();
                ShowSignedOutState();
                return;
            }

            TaskPlannerStatus status = TaskPlannerStatusService.Current.Status;
            // While the status is unknown, an open business keeps showing and the loading panel
            // appears only if nothing is open. A status request is then started.
            if (status == null)
            {
                if (context == null)
                {
                    ShowLoadingState();
                }

                RequestStatusRefresh();
                return;
            }

            TaskPlannerBusinessStatus business = status.GetWorkingBusiness();
            // A working business with the planner opens or updates the business view.
            if (business != null)
            {
                ShowBusiness(status, business);
                return;
            }

            // Without a usable working business, any open business is closed. The choice is then
            // between a list of businesses to switch to and the not-installed explanation.
            CloseContext();
            if (status.IsModuleAvailable)
            {
                ShowNeedsWorkingAccountState(status);
            }
            else
            {
                ShowNotInstalledState(status);
            }
        }

        private async void RequestStatusRefresh()
        {
            // Also used as the Retry action, so repeated clicks during a request are dropped.
            if (isStatusRequestRunning)
            {
                return;
            }

            isStatusRequestRunning = true;
            try
            {
                await TaskPlannerStatusService.Current.RefreshNowAsync(System.Threading.CancellationToken.None);
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Trace.TraceWarning("[PLANSHELL-002] Task planner status could not be loaded. " + ex.Message);
            }
            finally
            {
                // Reset in finally so a failed request does not block later retries.
                isStatusRequestRunning = false;
            }

            // If there is still no status after the request while the user is signed in, the
            // result is the connection-error panel. Otherwise this method leaves the panel as it
            // is.
            if (!isDisposed && TaskPlannerStatusService.Current.Status == null && AccountSessionService.Current.IsSignedIn())
            {
                ShowConnectionErrorState();
            }
        }

        private void ShowBusiness(TaskPlannerStatus status, TaskPlannerBusinessStatus business)
        {
            // Same business id: the business data is updated in place and the loaded data and
            // subviews stay. The ready state is not forced while the first load is running.
            if (context != null && context.BusinessAccountId == business.BusinessAccountId)
            {
                context.ApplyBusiness(business);
                UpdateHeader();
                UpdateCommandStates();
                if (!isFirstLoadRunning)
                {
                    ShowReadyState();
                }

                return;
            }

            // A different business is closed first, so its subviews and workspace are released
            // before the new ones are attached.
            CloseContext();
            OpenContext(status, business);
            // The returned task is not awaited. LoadWorkspaceAsync reports its own result and
            // checks whether the context changed in the meantime.
            LoadWorkspaceAsync(true);
        }

        private void OpenContext(TaskPlannerStatus status, TaskPlannerBusinessStatus business)
        {
            // The workspace is bound to one business id and the planner user id from the status.
            TaskPlannerWorkspace workspace = new TaskPlannerWorkspace(api, business.BusinessAccountId, status.UserId);
            workspace.BackgroundFailed += Workspace_BackgroundFailed;

            // Navigate is passed in so that items inside the planner can open targets through the
            // same path as notifications.
            context = new TaskPlannerContext(api, workspace, GetOwnerWindow(), business, status.UserId, Navigate);
            context.AccessChanged += Context_AccessChanged;
            context.UnreadMessagesChanged += Context_UnreadMessagesChanged;
            this.FilterBar.Attach(context);

            // Subviews created before this business was opened are attached now. Views created
            // later are attached in GetOrCreateSubview.
            foreach (ITaskPlannerSubview subview in subviews.Values)
            {
                subview.Attach(context);
            }

            // Messages is attached even when hidden, so the unread pill works without opening the tab.
            GetOrCreateSubview("messages");

            UpdateHeader();
            UpdateCommandStates();
            UpdateMessagesPill();
        }

        private void CloseContext()
        {
            if (context == null)
            {
                return;
            }

            // Subviews are detached before the workspace is disposed, so none of them keeps
            // working with it.
            foreach (ITaskPlannerSubview subview in subviews.Values)
            {
                subview.Detach();
            }

            this.FilterBar.Detach();
            // The handlers are removed before disposal so that late events from the old workspace
            // or context cannot reach this view.
            context.AccessChanged -= Context_AccessChanged;
            context.UnreadMessagesChanged -= Context_UnreadMessagesChanged;
            context.Workspace.BackgroundFailed -= Workspace_BackgroundFailed;
            context.Workspace.Dispose();
            context = null;
            // A first load still running for the old context no longer counts. Its continuation
            // also returns early because the context changed.
            isFirstLoadRunning = false;

            // The header, commands and pill are refreshed to show that no business is open.
            UpdateHeader();
            UpdateCommandStates();
            UpdateMessagesPill();
        }

        /// <summary>
        /// Loads the workspace data of the open business. A failure is shown in the error banner;
        /// afterwards a pending notification target or share request is applied.
        /// </summary>
        private async Task LoadWorkspaceAsync(bool isFirstLoad)
        {
            // The context is captured so the continuation can tell whether a different business
            // was opened or the view was disposed during the load.
            TaskPlannerContext loading = context;
            if (loading == null)
            {
                return;
            }

            // A first load shows the empty view host with the loading bar. A refresh passes false
            // and leaves the UI as it is.
            isFirstLoadRunning = isFirstLoad;
            if (isFirstLoad)
            {
                ShowReadyState();
                this.LoadingBar.Visibility = Visibility.Visible;
            }

            ChatOperationResult<bool> result = await loading.Workspace.LoadAsync(System.Threading.CancellationToken.None);

            if (loading != context || isDisposed)
            {
                // The user switched the business or closed the planner while the load was running.
                return;
            }

            // Failures arrive as a result, not as exceptions, so both outcomes continue to the
            // ready state.
            isFirstLoadRunning = false;
            this.LoadingBar.Visibility = Visibility.Collapsed;
            if (result.IsSuccessful)
            {
                HideErrorBanner();
            }
            else
            {
                ShowErrorBanner(TaskPlannerText.GetErrorMessage(result.ErrorCode, result.ErrorMessage));
            }

            // The views are shown even after a failure, with the error banner above them.
            ShowReadyState();
            ApplyPendingTarget();
        }

        private void ApplyPendingTarget()
        {
            TaskPlannerTarget target = pendingTarget;
            // Cleared before Navigate, because Navigate may store the target again, for instance
            // when it points to yet another business.
            pendingTarget = null;
            if (target != null)
            {
                Navigate(target);
            }

            // The share request is applied after the target.
            ApplyPendingShare();
        }

        private void UpdateHeader()
        {
            // Without a business the name is empty and has no tooltip.
            this.BusinessNameText.Text = context != null ? context.BusinessName ?? "" : "";
            this.BusinessNameText.ToolTip = context == null
                ? null
                : TaskPlannerText.Get("Shell.BusinessToolTip", "Business account");
            // IsOffline depends on the context, so opening or closing a business also re-evaluates
            // the indicator.
            UpdateConnectionIndicator();
        }

        private void Context_AccessChanged(object sender, EventArgs e)
        {
            // A role or policy change only affects which commands are enabled.
            UpdateCommandStates();
        }

        private void Context_UnreadMessagesChanged(object sender, EventArgs e)
        {
            UpdateMessagesPill();
        }

        private void Workspace_BackgroundFailed(object sender, TaskPlannerErrorEventArgs e)
        {
            // A refresh failed after the data was already shown — one banner instead of one modal
            // error per item.
            ShowErrorBanner(TaskPlannerText.Get("Shell.ConnectionLostText", "Can't reach the RALROTO server. Showing the last loaded data."));
        }

        #endregion

        #region States

        private void ShowSignedOutState()
        {
            // The sign-in button only raises SignInRequested. The host performs the actual
            // sign-in.
            ShowStatePanel(
                TaskPlannerText.Get("Shell.SignedOutTitle", "Sign in to use Task planner"),
                TaskPlannerText.Get("Shell.SignedOutText", "Task planner keeps your team's tasks, time and messages in your RALROTO business account."),
                new StateAction(TaskPlannerText.Get("Shell.SignInButton", "Sign in"), () => SignInRequested?.Invoke(this, EventArgs.Empty)));
        }

        private void ShowLoadingState()
        {
            // Passing null binds to the description parameter, so this panel has just a title, no
            // description and an empty action list.
            ShowStatePanel(TaskPlannerText.Get("Shell.LoadingText", "Loading Task planner…"), null);
            this.LoadingBar.Visibility = Visibility.Visible;
        }

        private void ShowConnectionErrorState()
        {
            // Retry runs RequestStatusRefresh, whose running flag drops clicks made while a
            // request is active.
            ShowStatePanel(
                TaskPlannerText.Get("Shell.ConnectionErrorTitle", "Can't reach the RALROTO server"),
                TaskPlannerText.Get("Shell.ConnectionErrorText", "Check the internet connection and try again."),
                new StateAction(TaskPlannerText.Get("Shell.RetryButton", "Retry"), RequestStatusRefresh));
        }

        private void ShowNeedsWorkingAccountState(TaskPlannerStatus status)
        {
            ShowStatePanel(
                TaskPlannerText.Get("Shell.NeedsWorkingAccountTitle", "Task planner works in a business account"),
                TaskPlannerText.Get("Shell.NeedsWorkingAccountText", "Your working account doesn't have Task planner. Switch to a business account where it is installed."),
                status.Businesses.OrderByDescending(business => business.IsModuleEnabled).Select(CreateBusinessAction).ToArray());
        }

        private void ShowNotInstalledState(TaskPlannerStatus status)
        {
            // The configure action is offered only if the user can manage the module in at least
            // one business.
            bool canManageAnyBusiness = status.Businesses.Any(business => business.CanManageModule);
            string text = canManageAnyBusiness
                ? TaskPlannerText.Get("Shell.NotInstalledOwnerText", "Install it in Settings → Add-ins.")
                : TaskPlannerText.Get("Shell.NotInstalledMemberText", "The business owner can install Task planner.");

            // Only users who can manage the module in some business get the configure action;
            // everyone else only gets an explanation.
            StateAction[] actions = canManageAnyBusiness
                ? new[] { CreateConfigureConnectionAction() }
                : new StateAction[0];

            ShowStatePanel(
                TaskPlannerText.Get("Shell.NotInstalledTitle", "Task planner is not installed"),
                text,
                actions);
        }

        private void ShowTargetBusinessPrompt(TaskPlannerTarget target)
        {
            // The target is kept even when no prompt can be shown, so it is applied after a
            // business loads.
            pendingTarget = target;
            // With an unknown status or a target without a business id, nothing visible happens
            // now.
            if (TaskPlannerStatusService.Current.Status == null || !target.BusinessAccountId.HasValue)
            {
                return;
            }

            ShowBusinessSwitchPrompt(target.BusinessAccountId.Value);
        }

        /// <summary>
        /// A notification points to an item in another business account. The planner can switch to
        /// it, but must not do so on its own (PLANSHELL-019).
        /// </summary>
        private void ShowBusinessSwitchPrompt(int businessAccountId)
        {
            TaskPlannerStatus status = TaskPlannerStatusService.Current.Status;
            TaskPlannerBusinessStatus business = status == null ? null : status.FindBusiness(businessAccountId);
            // No prompt appears for a business missing from the status or one without the planner
            // enabled. The caller's pending target stays set.
            if (business == null || !business.IsModuleEnabled)
            {
                return;
            }

            List<StateAction> actions = new List<StateAction> { CreateSwitchAction(business) };
            // "Stay here" is offered only when a business is open to return to.
            if (context != null)
            {
                actions.Add(new StateAction(TaskPlannerText.Get("Shell.StayButton", "Stay here"), StayInCurrentBusiness));
            }

            ShowStatePanel(
                TaskPlannerText.Get("Shell.NeedsWorkingAccountTitle", "Task planner works in a business account"),
                TaskPlannerText.Format("Shell.NeedsBusinessText", "This item belongs to {0}. Switch to that business account to open it.", business.Name),
                actions.ToArray());
        }

        private void StayInCurrentBusiness()
        {
            // Drops the target and shows the open business's views again.
            pendingTarget = null;
            ShowReadyState();
        }

        private StateAction CreateBusinessAction(TaskPlannerBusinessStatus business)
        {
            // Businesses with the planner enabled get a working switch button.
            if (business.IsModuleEnabled)
            {
                return CreateSwitchAction(business);
            }

            // A business without the module gets an entry with no Run, so it stays disabled, plus
            // an explanatory note. A configure button is added beside it only if the user can
            // manage the module there.
            StateAction configure = business.CanManageModule ? CreateConfigureConnectionAction() : null;
            return new StateAction(
                GetSwitchText(business),
                null,
                TaskPlannerText.Get("Shell.ModuleNotInstalledNote", "Task planner is not installed"),
                configure);
        }

        private StateAction CreateSwitchAction(TaskPlannerBusinessStatus business)
        {
            // The id is copied into a local so the lambda captures only the number.
            int businessAccountId = business.BusinessAccountId;
            return new StateAction(GetSwitchText(business), () => SwitchWorkingAccount(businessAccountId));
        }

        private static string GetSwitchText(TaskPlannerBusinessStatus business)
        {
            string roleText = TaskPlannerText.GetEnumText("Role", business.Role);
            // Example: a business named "Studio" with role text "Manager" gives "Switch to Studio
            // (Manager)". An empty role text gives "Switch to Studio".
            string businessText = roleText.Length > 0
                ? TaskPlannerText.Format("Shell.BusinessWithRoleFormat", "{0} ({1})", business.Name, roleText)
                : business.Name;
            return TaskPlannerText.Format("Shell.SwitchToBusinessFormat", "Switch to {0}", businessText);
        }

        private StateAction CreateConfigureConnectionAction()
        {
            // Only raises SettingsRequested, and the host decides which settings to open.
            return new StateAction(
                TaskPlannerText.Get("Shell.ConfigureConnectionButton", "Configure connection"),
                () => SettingsRequested?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Moves the session's working account to the chosen business. The one place the planner
        /// changes the working account — always from an explicit action.
        /// </summary>
        private async void SwitchWorkingAccount(int businessAccountId)
        {
            // Disables the whole action list so a second click cannot start a parallel switch. The
            // finally block re-enables it on every path.
            this.StateActionsList.IsEnabled = false;
            ChatOperationResult<ChatUsageInfo> result;
            try
            {
                // Switches the session's working account to the business account with this id.
                result = await WorkingAccountService.Current.SwitchAsync(
                    "business_account",
                    businessAccountId,
                    System.Threading.CancellationToken.None);
                // The status is refreshed only after a successful switch, so the planner then
                // reads the new working business from it.
                if (result.IsSuccessful)
                {
                    await TaskPlannerStatusService.Current.RefreshNowAsync(System.Threading.CancellationToken.None);
                }
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                // An exception is only logged and shows no dialog. The return still runs the
                // finally block.
                Trace.TraceWarning("Task planner working account could not be switched. " + ex.Message);
                return;
            }
            finally
            {
                this.StateActionsList.IsEnabled = true;
            }

            // A failed result becomes a modal error dialog unless the view was disposed in the
            // meantime.
            if (!result.IsSuccessful && !isDisposed)
            {
                ShowActionError(result.ErrorCode, result.ErrorMessage);
            }
        }

        private void ShowActionError(string errorCode, string message)
        {
            // The error code is shown together with the localized message for it.
            WpfWindowService.ShowDialog(new ErrorDetailsDialog(errorCode, TaskPlannerText.GetErrorMessage(errorCode, message)), GetOwnerWindow());
        }

        private void ShowStatePanel(string title, string description, params StateAction[] actions)
        {
            // Null texts become empty strings, and an empty description collapses its line.
            this.StateTitleText.Text = title ?? "";
            this.StateDescriptionText.Text = description ?? "";
            this.StateDescriptionText.Visibility = string.IsNullOrEmpty(description) ? Visibility.Collapsed : Visibility.Visible;
            // A null action array becomes an empty list.
            this.StateActionsList.ItemsSource = actions ?? new StateAction[0];
            this.StatePanel.Visibility = Visibility.Visible;
            // A state panel replaces the views and hides the loading bar and the error banner. The
            // filter bar is then hidden too, because it checks the panel's visibility.
            this.ViewHost.Visibility = Visibility.Collapsed;
            this.LoadingBar.Visibility = Visibility.Collapsed;
            HideErrorBanner();
            UpdateFilterBarVisibility();
        }

        private void ShowReadyState()
        {
            // Without a business there are no views to show, so any state panel stays visible.
            if (context == null)
            {
                return;
            }

            this.StatePanel.Visibility = Visibility.Collapsed;
            // The old action buttons, and the lambdas they hold, are dropped along with the panel.
            this.StateActionsList.ItemsSource = null;
            this.ViewHost.Visibility = Visibility.Visible;
            UpdateFilterBarVisibility();
        }

        private void ShowErrorBanner(string text)
        {
            // The banner is independent of the state panel. ShowStatePanel and a successful load
            // hide it.
            this.ErrorBannerText.Text = text ?? "";
            this.ErrorBanner.Visibility = Visibility.Visible;
        }

        private void HideErrorBanner()
        {
            this.ErrorBanner.Visibility = Visibility.Collapsed;
        }

        private async void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            // The banner is hidden first and shows again if the reload fails once more.
            HideErrorBanner();
            await RefreshPlannerAsync();
        }

        /// <summary>
        /// The clicked button's Tag holds its StateAction. Disabled entries have a null Run, so the
        /// click does nothing.
        /// </summary>
        private void StateActionButton_Click(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement)?.Tag as StateAction)?.Run?.Invoke();
        }

        #endregion

        #region Live updates and offline indication

        private void SubscribeToServices()
        {
            // Each handler here is removed in UnsubscribeFromServices. Events may come from other
            // threads, so every handler goes through RunOnUiThread.
            TaskPlannerStatusService.Current.StatusChanged += StatusService_StatusChanged;
            TaskPlannerLiveEventHub.Current.EventReceived += LiveEventHub_EventReceived;
            TaskPlannerLiveEventHub.Current.Reconnected += LiveEventHub_Reconnected;
            TaskPlannerLiveClient.Current.ConnectionChanged += LiveClient_ConnectionChanged;
            LocalizationService.Current.LanguageChanged += Localization_LanguageChanged;
        }

        private void UnsubscribeFromServices()
        {
            TaskPlannerStatusService.Current.StatusChanged -= StatusService_StatusChanged;
            TaskPlannerLiveEventHub.Current.EventReceived -= LiveEventHub_EventReceived;
            TaskPlannerLiveEventHub.Current.Reconnected -= LiveEventHub_Reconnected;
            TaskPlannerLiveClient.Current.ConnectionChanged -= LiveClient_ConnectionChanged;
            LocalizationService.Current.LanguageChanged -= Localization_LanguageChanged;
            // Stopped so a pending tick cannot fire after disposal.
            offlineIndicatorTimer?.Stop();
        }

        private void LiveClient_ConnectionChanged(object sender, EventArgs e)
        {
            RunOnUiThread(UpdateConnectionIndicator);
        }

        private void StatusService_StatusChanged(object sender, EventArgs e)
        {
            RunOnUiThread(UpdateState);
        }

        private void LiveEventHub_EventReceived(object sender, TaskPlannerLiveEventArgs e)
        {
            // The event is read on the raising thread, and only the captured object goes to the UI
            // thread.
            TaskPlannerLiveEvent liveEvent = e.Event;
            RunOnUiThread(() => ApplyLiveEvent(liveEvent));
        }

        private void LiveEventHub_Reconnected(object sender, EventArgs e)
        {
            RunOnUiThread(ResyncAfterReconnect);
        }

        private void Localization_LanguageChanged(object sender, EventArgs e)
        {
            RunOnUiThread(ApplyLocalization);
        }

        private void ApplyLiveEvent(TaskPlannerLiveEvent liveEvent)
        {
            if (isDisposed || context == null || liveEvent == null)
            {
                return;
            }

            // Events for another business are ignored. Events without a business id still pass.
            if (liveEvent.BusinessAccountId.HasValue && liveEvent.BusinessAccountId.Value != context.BusinessAccountId)
            {
                return;
            }

            // The workspace is updated before subscribers are told, so handlers of the raised
            // event read data that already includes the change.
            context.Workspace.ApplyLiveEvent(liveEvent);
            context.RaiseLiveEvent(liveEvent);

            // Module or settings changes can alter access, so the status is fetched again in the
            // background.
            if (IsAccessEvent(liveEvent))
            {
                RefreshStatusInBackground("PLANSHELL-004");
            }
        }

        private static bool IsAccessEvent(TaskPlannerLiveEvent liveEvent)
        {
            // Exact ordinal comparisons: only "planner.changed" on the entities "module" or
            // "settings" qualify.
            return liveEvent.Event == "planner.changed"
                   && (liveEvent.Entity == "module" || liveEvent.Entity == "settings");
        }

        /// <summary>After a reconnect the planner resynchronizes its state (PLANSHELL-005).</summary>
        private async void ResyncAfterReconnect()
        {
            if (isDisposed)
            {
                return;
            }

            // Not awaited, so the status refresh runs alongside the workspace resync below.
            RefreshStatusInBackground("PLANSHELL-005");

            // The context is captured before the await, so the business that was open at the
            // reconnect is the one resynced.
            TaskPlannerContext current = context;
            if (current == null)
            {
                return;
            }

            try
            {
                await current.Workspace.ResyncAsync();
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                // A failed resync is only logged, and the data already shown remains.
                Trace.TraceWarning("[PLANSHELL-006] Task planner data could not be synchronized. " + ex.Message);
            }
        }

        /// <summary>
        /// Fire-and-forget helper. Every exception except OutOfMemoryException is caught and logged
        /// with logCode as the prefix.
        /// </summary>
        private static async void RefreshStatusInBackground(string logCode)
        {
            try
            {
                await TaskPlannerStatusService.Current.RefreshNowAsync(System.Threading.CancellationToken.None);
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Trace.TraceWarning("[" + logCode + "] Task planner status could not be refreshed. " + ex.Message);
            }
        }

        private void RunOnUiThread(Action action)
        {
            // After disposal or dispatcher shutdown, the action is dropped.
            if (isDisposed || this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            if (this.Dispatcher.CheckAccess())
            {
                // On the UI thread the action runs synchronously. From other threads it is queued,
                // and isDisposed is checked only when queuing.
                action();
            }
            else
            {
                this.Dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// Shows the connection indicator only after a short delay and only while a business is
        /// open and the user is signed in (PLANSHELL-007).
        /// </summary>
        private void UpdateConnectionIndicator()
        {
            // Back online: any pending delay is cancelled and the indicator disappears at once.
            if (!IsOffline())
            {
                offlineIndicatorTimer?.Stop();
                this.OfflineIndicator.Visibility = Visibility.Collapsed;
                return;
            }

            // An indicator that is already visible stays as it is.
            if (this.OfflineIndicator.Visibility == Visibility.Visible)
            {
                return;
            }

            if (offlineIndicatorTimer == null)
            {
                offlineIndicatorTimer = new DispatcherTimer { Interval = OfflineIndicatorDelay };
                offlineIndicatorTimer.Tick += OfflineIndicatorTimer_Tick;
            }

            // An active timer is not restarted, so the delay counts from the first offline notice.
            // Example: disconnect at 0 s, another change at 3 s, and the indicator appears at 5 s
            // if the client is still offline.
            if (!offlineIndicatorTimer.IsEnabled)
            {
                offlineIndicatorTimer.Start();
            }
        }

        private void OfflineIndicatorTimer_Tick(object sender, EventArgs e)
        {
            // The timer works as a one-shot. The tick re-checks the state, so a reconnect in
            // between leaves the indicator hidden.
            offlineIndicatorTimer.Stop();
            this.OfflineIndicator.Visibility = IsOffline() ? Visibility.Visible : Visibility.Collapsed;
        }

        private bool IsOffline()
        {
            // All four conditions must hold. A disposed view, a view without a business, or a
            // signed-out user never counts as offline.
            return !isDisposed
                   && context != null
                   && AccountSessionService.Current.IsSignedIn()
                   && !TaskPlannerLiveClient.Current.IsConnected;
        }

        #endregion

        #region State actions

        /// <summary>One button of the state panel, optionally with a note and a secondary button.</summary>
        internal sealed class StateAction
        {
            /// <summary>
            /// A plain action with no note and no secondary button.
            /// </summary>
            public StateAction(string text, Action run)
                : this(text, run, null, null)
            {
            }

            public StateAction(string text, Action run, string note, StateAction secondary)
            {
                Text = text;
                Run = run;
                Note = note;
                Secondary = secondary;
            }

            public string Text { get; }

            public Action Run { get; }

            /// <summary>
            /// An action without Run is shown but cannot be pressed, as CreateBusinessAction uses
            /// for businesses without the module.
            /// </summary>
            public bool IsEnabled
            {
                get { return Run != null; }
            }

            public string Note { get; }

            /// <summary>
            /// Bound by the panel so that an empty note takes no space.
            /// </summary>
            public Visibility NoteVisibility
            {
                get { return string.IsNullOrEmpty(Note) ? Visibility.Collapsed : Visibility.Visible; }
            }

            public StateAction Secondary { get; }

            /// <summary>
            /// The secondary button appears only when one was given, such as the configure action
            /// next to a disabled business.
            /// </summary>
            public Visibility SecondaryVisibility
            {
                get { return Secondary != null ? Visibility.Visible : Visibility.Collapsed; }
            }
        }

        #endregion
    }
}
