/*
 * Shows time reports for a task-planner workspace in three tabs: a monthly summary per member, a
 * report for one project, and an editable time log for one month. A context handed in through
 * Attach supplies the API, the workspace, the role and the current user. Workspace events and
 * picker changes trigger reloads; workspace changes are delayed briefly so a burst of them becomes
 * one reload. Each load reads context and loadVersion before awaiting, then drops its result if
 * either has changed by the time it returns. Pickers are rebuilt under guard flags so that
 * refilling them does not start a reload.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ralroto.Models.TaskPlanner;
using ralroto.Services.Chat;
using ralroto.Services.Localization;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    /// <summary>
    /// Отчёты по часам: помесячно по всем, по проекту, общий журнал.
    /// </summary>
    public partial class TaskReportsView : UserControl, ITaskPlannerSubview
    {
        /// <summary>
        /// Tab identifiers, compared with the Tag of the clicked tab in ReportTab_Checked and
        /// passed to SelectTab.
        /// </summary>
        private const string TabMonthly = "monthly";
        private const string TabProject = "project";
        private const string TabTimeLog = "timelog";

        /// <summary>
        /// Static, so it is shared by every instance. A view created later opens on the tab that
        /// was last chosen in any instance.
        /// </summary>
        private static string lastTab = TabMonthly;

        /// <summary>Width of a member's bar: regular work and overtime.</summary>
        private const double MemberBarWidth = 360;

        /// <summary>Months offered in the project period picker.</summary>
        private const int ProjectPeriodMonths = 12;

        /// <summary>
        /// Delays reloads after workspace changes. Each change restarts the 500 ms wait, so several
        /// changes in a row lead to one reload.
        /// </summary>
        private readonly DispatcherTimer refreshTimer;
        private TaskPlannerContext context;
        private string currentTab;
        /// <summary>
        /// Load generation counter. Each load increments it before its request and keeps its own
        /// copy. A result whose copy no longer matches is discarded. For example, a monthly load
        /// holding 5 is dropped if a month switch started load 6 while it waited.
        /// </summary>
        private int loadVersion;
        /// <summary>
        /// Set when data changed or a context was attached while the view could not reload.
        /// OnViewLoaded checks it, and RefreshCurrentTab clears it.
        /// </summary>
        private bool isRefreshPending;
        private TaskPlannerMonthlyReport monthlyReport;
        private DateTime selectedMonth = TaskReportLayout.GetMonthStart(DateTime.Today);
        /// <summary>
        /// Guard that stops the project and period pickers' SelectionChanged handlers from
        /// reloading while the code itself refills them.
        /// </summary>
        private bool isUpdatingProjectChoices;
        /// <summary>
        /// Upper bound on entries asked for in one time-log request.
        /// </summary>
        private const int TimeLogLimit = 2000;
        /// <summary>
        /// Same guard role as isUpdatingProjectChoices, for the time-log member picker.
        /// </summary>
        private bool isUpdatingMemberChoices;

        /// <summary>
        /// Localization runs before any context exists, so context-dependent parts such as the
        /// period picker are skipped here and built later in Attach.
        /// </summary>
        public TaskReportsView()
        {
            InitializeComponent();
            refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            refreshTimer.Tick += RefreshTimer_Tick;
            ApplyLocalization();
            // Checks the tab remembered in lastTab. currentTab and the panel visibility are set by
            // ReportTab_Checked, not here.
            SelectTab(lastTab);
        }

        /// <summary>
        /// Unhooks any previous context first, so handlers are never registered twice. Data is not
        /// fetched here: isRefreshPending defers the load until OnShown or OnViewLoaded.
        /// </summary>
        void ITaskPlannerSubview.Attach(TaskPlannerContext newContext)
        {
            DetachContext();
            context = newContext;
            if (context == null)
            {
                return;
            }

            context.Workspace.Changed += Workspace_Changed;
            context.AccessChanged += Context_AccessChanged;
            RebuildChoices();
            isRefreshPending = true;
        }

        void ITaskPlannerSubview.Detach()
        {
            DetachContext();
        }

        /// <summary>
        /// Reloads the active tab every time the view is shown, whether or not anything was
        /// pending.
        /// </summary>
        void ITaskPlannerSubview.OnShown()
        {
            RefreshCurrentTab();
        }

        /// <summary>
        /// The reports view supplies no defaults for new tasks.
        /// </summary>
        TaskEditorDefaults ITaskPlannerSubview.GetNewTaskDefaults()
        {
            return null;
        }

        void ITaskPlannerSubview.Navigate(TaskPlannerTarget target)
        {
        }

        /// <summary>
        /// Unhooks from the context and drops everything tied to it. A null context makes this a
        /// no-op.
        /// </summary>
        private void DetachContext()
        {
            if (context == null)
            {
                return;
            }

            context.Workspace.Changed -= Workspace_Changed;
            context.AccessChanged -= Context_AccessChanged;
            context = null;
            // Bumps the generation so any load still in flight ignores its result when it returns.
            loadVersion++;
            refreshTimer.Stop();
            ClearReports();
        }

        /// <summary>
        /// Empties all three tabs' data and the monthly report used for copying, and disables Copy
        /// until a report arrives.
        /// </summary>
        private void ClearReports()
        {
            MonthlyGrid.ItemsSource = null;
            monthlyReport = null;
            CopyMonthlyButton.IsEnabled = false;
            ProjectMemberBars.ItemsSource = null;
            ProjectSubtasksGrid.ItemsSource = null;
            ProjectLogList.ItemsSource = null;
            TimeLogGrid.ItemsSource = null;
            HideReportError();
        }

        /// <summary>
        /// Changes to workspace, member or task rebuild the pickers. Only work_log and workspace
        /// changes reload report data.
        /// </summary>
        private void Workspace_Changed(object sender, TaskPlannerChangedEventArgs e)
        {
            if (e.Entity == "workspace" || e.Entity == "member" || e.Entity == "task")
            {
                // A new member, project or deleted task changes the pickers as well.
                RebuildChoices();
            }

            // Other entities, such as a task edit alone, leave the loaded reports as they are.
            if (e.Entity != "work_log" && e.Entity != "workspace")
            {
                return;
            }

            // Visible: Stop then Start restarts the 500 ms wait. Hidden: the reload is only
            // flagged for OnViewLoaded.
            if (IsVisible)
            {
                refreshTimer.Stop();
                refreshTimer.Start();
            }
            else
            {
                isRefreshPending = true;
            }
        }

        /// <summary>
        /// A role change can hide or show the member filter and change what is loaded, so the
        /// pickers and the data are both refreshed at once, without the timer.
        /// </summary>
        private void Context_AccessChanged(object sender, EventArgs e)
        {
            RebuildChoices();
            if (IsVisible)
            {
                RefreshCurrentTab();
            }
        }

        /// <summary>
        /// One-shot: the timer is stopped on each tick, so it fires only again after another change
        /// restarts it.
        /// </summary>
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            refreshTimer.Stop();
            RefreshCurrentTab();
        }

        /// <summary>
        /// Dispatches to the loader for the active tab. The default branch handles the monthly tab
        /// and also a null currentTab. The loaders are started without waiting for them to finish;
        /// each guards its own result with loadVersion.
        /// </summary>
        private void RefreshCurrentTab()
        {
            isRefreshPending = false;
            if (context == null)
            {
                return;
            }

            switch (currentTab)
            {
                case TabProject: LoadProjectAsync(); break;
                case TabTimeLog: LoadTimeLogAsync(); break;
                default: LoadMonthlyAsync(); break;
            }
        }

        /// <summary>
        /// The language subscription lives only while the view is loaded, and is removed in
        /// OnViewUnloaded.
        /// </summary>
        private void OnViewLoaded(object sender, RoutedEventArgs e)
        {
            LocalizationService.Current.LanguageChanged += Localization_LanguageChanged;
            if (isRefreshPending)
            {
                RefreshCurrentTab();
            }
        }

        /// <summary>
        /// Stopping the timer drops any debounced reload. Later changes while unloaded are flagged
        /// through isRefreshPending.
        /// </summary>
        private void OnViewUnloaded(object sender, RoutedEventArgs e)
        {
            LocalizationService.Current.LanguageChanged -= Localization_LanguageChanged;
            refreshTimer.Stop();
        }

        /// <summary>
        /// Both rebuilds read context.Workspace, so nothing is rebuilt without a context.
        /// </summary>
        private void RebuildChoices()
        {
            if (context == null)
            {
                return;
            }

            RebuildProjectChoices();
            RebuildTimeLogMembers();
        }

        /// <summary>
        /// Handles a tab check. Re-checking the active tab is ignored, so no second load starts.
        /// </summary>
        private void ReportTab_Checked(object sender, RoutedEventArgs e)
        {
            var tab = (sender as FrameworkElement)?.Tag as string;
            if (tab == null || tab == currentTab)
            {
                return;
            }

            currentTab = tab;
            // Remembered for the next view instance, through the static field.
            lastTab = tab;
            MonthlyPanel.Visibility = tab == TabMonthly ? Visibility.Visible : Visibility.Collapsed;
            ProjectPanel.Visibility = tab == TabProject ? Visibility.Visible : Visibility.Collapsed;
            TimeLogPanel.Visibility = tab == TabTimeLog ? Visibility.Visible : Visibility.Collapsed;
            // A project has its own period picker, so the month switcher is hidden there.
            MonthNavigator.Visibility = tab == TabProject ? Visibility.Collapsed : Visibility.Visible;
            HideReportError();
            // Loads only once both a context and a loaded view exist. Before that, Attach and
            // OnViewLoaded start the first load.
            if (context != null && IsLoaded)
            {
                RefreshCurrentTab();
            }
        }

        /// <summary>
        /// Any value other than the project or time-log identifiers falls back to the monthly tab.
        /// </summary>
        private void SelectTab(string tab)
        {
            (tab == TabProject ? ProjectTab : tab == TabTimeLog ? TimeLogTab : MonthlyTab).IsChecked = true;
        }

        private void PreviousMonthButton_Click(object sender, RoutedEventArgs e)
        {
            ChangeMonth(-1);
        }

        private void NextMonthButton_Click(object sender, RoutedEventArgs e)
        {
            ChangeMonth(1);
        }

        /// <summary>
        /// The month is shared by the monthly and time-log tabs. The project tab has its own period
        /// picker and hides these buttons.
        /// </summary>
        private void ChangeMonth(int offset)
        {
            selectedMonth = selectedMonth.AddMonths(offset);
            UpdateMonthTitle();
            RefreshCurrentTab();
        }

        private void UpdateMonthTitle()
        {
            // "Y" is the culture's year-month pattern.
            MonthTitleText.Text = selectedMonth.ToString("Y", CultureInfo.CurrentCulture);
            // Next is enabled only for months earlier than the current one. For example, with the
            // current month selected the comparison is false and the button is disabled.
            NextMonthButton.IsEnabled = selectedMonth < TaskReportLayout.GetMonthStart(DateTime.Today);
        }

        /// <summary>
        /// A single banner serves all tabs. The message text comes from the error code, with the
        /// server message passed along.
        /// </summary>
        private void ShowReportError(string errorCode, string serverMessage)
        {
            ReportErrorText.Text = TaskPlannerText.GetErrorMessage(errorCode, serverMessage);
            ReportErrorBanner.Visibility = Visibility.Visible;
        }

        private void HideReportError()
        {
            ReportErrorBanner.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Retries whichever tab is active now, which may differ from the tab that failed.
        /// </summary>
        private void ReportRetryButton_Click(object sender, RoutedEventArgs e)
        {
            RefreshCurrentTab();
        }

        /// <summary>
        /// Dialog owner: the hosting window first, then the context's owner, then the application's
        /// main window.
        /// </summary>
        private Window GetOwnerWindow()
        {
            return Window.GetWindow(this) ?? context?.Owner ?? Application.Current?.MainWindow;
        }

        /// <summary>
        /// Called off the UI thread, it only queues ApplyLocalization. On the UI thread it also
        /// rebuilds the pickers and reloads, because picker labels and formatted report text depend
        /// on the language.
        /// </summary>
        private void Localization_LanguageChanged(object sender, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(ApplyLocalization));
                return;
            }

            ApplyLocalization();
            RebuildChoices();
            RefreshCurrentTab();
        }

        /// <summary>
        /// Resets every text on all three tabs, not only the visible one.
        /// </summary>
        private void ApplyLocalization()
        {
            MonthlyTabText.Text = TaskPlannerText.Get("Reports.MonthlyTab", "Monthly");
            ProjectTabText.Text = TaskPlannerText.Get("Reports.ProjectTab", "Project");
            TimeLogTabText.Text = TaskPlannerText.Get("Reports.TimeLogTab", "Time log");
            PreviousMonthButton.ToolTip = TaskPlannerText.Get("Reports.PreviousMonth", "Previous month");
            NextMonthButton.ToolTip = TaskPlannerText.Get("Reports.NextMonth", "Next month");
            // Screen readers get the same localized names as the tooltips.
            System.Windows.Automation.AutomationProperties.SetName(PreviousMonthButton, (string)PreviousMonthButton.ToolTip);
            System.Windows.Automation.AutomationProperties.SetName(NextMonthButton, (string)NextMonthButton.ToolTip);
            ReportRetryButton.Content = TaskPlannerText.Get("Shell.RetryButton", "Retry");
            UpdateMonthTitle();
            ApplyMonthlyTexts();
            ApplyProjectTexts();
            ApplyTimeLogTexts();
        }

        // ------------------------------------------------------------------
        // Monthly report
        // ------------------------------------------------------------------

        private async Task LoadMonthlyAsync()
        {
            // Captured before the await, so the check below can tell whether the context was
            // replaced while the request ran.
            var current = context;
            if (current == null)
            {
                return;
            }

            int version = ++loadVersion;
            // The month range comes from selectedMonth at request time. A later month change
            // starts a newer load, and this one is then dropped.
            var range = TaskPlannerSchedule.GetMonthRange(selectedMonth);
            ChatOperationResult<TaskPlannerMonthlyReport> result = await current.Api
                .GetMonthlyReportAsync(current.BusinessAccountId, range.Item1, range.Item2);
            // Stale result: a newer load or a context change happened during the await. The UI is
            // left alone.
            if (version != loadVersion || current != context)
            {
                return;
            }

            // A success without a value is handled like a failure.
            if (!result.IsSuccessful || result.Value == null)
            {
                System.Diagnostics.Trace.TraceWarning(
                    "[PLANREPORT-001] Monthly report could not be loaded. " + result.ErrorCode);
                ShowReportError(result.ErrorCode, result.ErrorMessage);
                return;
            }

            HideReportError();
            ShowMonthlyReport(result.Value);
        }

        private void ShowMonthlyReport(TaskPlannerMonthlyReport report)
        {
            // Kept so the Copy button can build its table from the report shown.
            monthlyReport = report;
            ApplyMonthlyTexts();
            // One row per member, in the order the server returned them.
            MonthlyGrid.ItemsSource = report.Members.Select(CreateMonthlyRow).ToList();
            MonthlyEmptyText.Visibility = report.Members.Count == 0
                ? Visibility.Visible
                : Visibility.Collapsed;

            // Missing totals are shown as an empty totals object, not as an exception.
            var totals = report.Totals ?? new TaskPlannerReportTotals();
            MonthlyTotalsText.Text = TaskPlannerText.Format(
                "Reports.MonthlyTotals", "Total {0} · regular {1} · overtime {2} · completed tasks: {3}",
                TaskPlannerText.FormatDuration(totals.LoggedMinutes),
                TaskPlannerText.FormatDuration(totals.RegularMinutes),
                TaskPlannerText.FormatDuration(totals.OvertimeMinutes),
                totals.CompletedTaskCount);
            // The tooltip shows the same total as decimal hours.
            MonthlyTotalsText.ToolTip = TaskReportLayout.FormatDecimalHours(
                totals.LoggedMinutes, CultureInfo.CurrentCulture);
            MonthlyRunningText.Text = TaskPlannerText.Format(
                "Reports.IncludesRunning", "Includes running timers ({0} so far).",
                TaskPlannerText.FormatDuration(totals.RunningMinutes));
            // The running-timer note appears only when at least one minute comes from timers that
            // are still running.
            MonthlyRunningText.Visibility = totals.RunningMinutes > 0
                ? Visibility.Visible
                : Visibility.Collapsed;
            // Hides any earlier copy status, which belonged to the previous report.
            MonthlyStatusText.Visibility = Visibility.Collapsed;
            CopyMonthlyButton.IsEnabled = report.Members.Count > 0;
        }

        /// <summary>
        /// Builds a grid row with durations plus decimal-hour tooltips. Each detail list that is
        /// empty becomes a single dash line, so the detail area never shows blank.
        /// </summary>
        private static MonthlyMemberRow CreateMonthlyRow(TaskPlannerMemberReport member)
        {
            var totals = member.Totals ?? new TaskPlannerReportTotals();
            var culture = CultureInfo.CurrentCulture;
            string nothing = GetNothingText();
            return new MonthlyMemberRow
            {
                Name = member.Name,
                TotalText = TaskPlannerText.FormatDuration(totals.LoggedMinutes),
                TotalToolTip = TaskReportLayout.FormatDecimalHours(totals.LoggedMinutes, culture),
                RegularText = TaskPlannerText.FormatDuration(totals.RegularMinutes),
                RegularToolTip = TaskReportLayout.FormatDecimalHours(totals.RegularMinutes, culture),
                OvertimeText = TaskPlannerText.FormatDuration(totals.OvertimeMinutes),
                OvertimeToolTip = TaskReportLayout.FormatDecimalHours(totals.OvertimeMinutes, culture),
                CompletedText = totals.CompletedTaskCount.ToString(culture),
                ProjectsHeader = TaskPlannerText.Get("Reports.HoursByProject", "Hours by project"),
                CompletedHeader = TaskPlannerText.Get("Reports.CompletedTasks", "Completed tasks"),
                WorkedHeader = TaskPlannerText.Get("Reports.WorkedTasks", "Tasks worked on"),
                ProjectLines = member.Projects
                    .Select(FormatProjectLine).DefaultIfEmpty(nothing).ToList(),
                CompletedLines = member.CompletedTasks
                    .Select(FormatCompletedLine).DefaultIfEmpty(nothing).ToList(),
                WorkedLines = member.WorkedTasks
                    .Select(FormatWorkedLine).DefaultIfEmpty(nothing).ToList()
            };
        }

        private static string FormatWorkedLine(TaskPlannerWorkedTaskRow task)
        {
            // A blank title is shown as a deleted task. Done tasks get a check mark prefix.
            string title = string.IsNullOrWhiteSpace(task.Title)
                ? TaskPlannerText.Get("Reports.DeletedTask", "Deleted task")
                : task.Title;
            string line = title + " — " + TaskPlannerText.FormatDuration(task.LoggedMinutes);
            return task.IsDone ? "✓ " + line : line;
        }

        private static string FormatProjectLine(TaskPlannerProjectHoursRow project)
        {
            // The project title is used only when there is both a project id and a non-blank
            // title. Otherwise the hours are labelled as work without a project.
            string title = project.ProjectId.HasValue && !string.IsNullOrWhiteSpace(project.Title)
                ? project.Title
                : TaskPlannerText.Get("Reports.WithoutProject", "Without a project");
            return title + " — " + TaskPlannerText.FormatDuration(project.LoggedMinutes);
        }

        private static string FormatCompletedLine(TaskPlannerCompletedTaskRow task)
        {
            // Without a completion time only the title is shown. Otherwise the local short date
            // follows a middle dot.
            if (!task.CompletedAt.HasValue)
            {
                return task.Title;
            }

            DateTime completed = TaskPlannerSchedule.ToLocal(task.CompletedAt.Value);
            return task.Title + " · " +
                TaskPlannerText.FormatShortDate(completed, false, CultureInfo.CurrentCulture);
        }

        private static string GetNothingText()
        {
            return "—";
        }

        /// <summary>
        /// Copies the current monthly report as a table for spreadsheets and reports the outcome in
        /// the status line.
        /// </summary>
        private void CopyMonthlyButton_Click(object sender, RoutedEventArgs e)
        {
            if (monthlyReport == null)
            {
                return;
            }

            // Six column headers: member, total, regular, overtime, running and completed.
            // BuildMonthlyTable receives them together with a label for the totals row.
            string[] headers =
            {
                TaskPlannerText.Get("Reports.MemberColumn", "Member"),
                TaskPlannerText.Get("Reports.TotalHoursColumn", "Total, h"),
                TaskPlannerText.Get("Reports.RegularHoursColumn", "Regular, h"),
                TaskPlannerText.Get("Reports.OvertimeHoursColumn", "Overtime, h"),
                TaskPlannerText.Get("Reports.RunningHoursColumn", "Running timers, h"),
                TaskPlannerText.Get("Reports.CompletedColumn", "Completed tasks")
            };
            string table = TaskReportLayout.BuildMonthlyTable(
                monthlyReport, headers, TaskPlannerText.Get("Reports.TotalRow", "Total"),
                CultureInfo.CurrentCulture);
            // The status message shows success or failure, so a busy clipboard does not end in an
            // exception.
            MonthlyStatusText.Text = TryCopyToClipboard(table)
                ? TaskPlannerText.Get("Reports.CopiedStatus", "The table is copied. Paste it into Excel or another spreadsheet.")
                : TaskPlannerText.Get("Reports.CopyFailedStatus", "The clipboard is busy. Try copying again.");
            MonthlyStatusText.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Clipboard.SetText throws ExternalException when the clipboard is held by another
        /// process. That case is logged and reported as false.
        /// </summary>
        private static bool TryCopyToClipboard(string text)
        {
            try
            {
                Clipboard.SetText(text);
                return true;
            }
            catch (System.Runtime.InteropServices.ExternalException ex)
            {
                System.Diagnostics.Trace.TraceWarning(
                    "[PLANREPORT-002] Report table could not be copied to the clipboard. " + ex.Message);
                return false;
            }
        }

        private void ApplyMonthlyTexts()
        {
            MonthlyMemberColumn.Header = TaskPlannerText.Get("Reports.MemberColumn", "Member");
            MonthlyTotalColumn.Header = TaskPlannerText.Get("Reports.TotalColumn", "Total");
            MonthlyRegularColumn.Header = TaskPlannerText.Get("Reports.RegularColumn", "Regular");
            MonthlyOvertimeColumn.Header = TaskPlannerText.Get("Reports.OvertimeColumn", "Overtime");
            MonthlyCompletedColumn.Header = TaskPlannerText.Get("Reports.CompletedColumn", "Completed tasks");
            CopyMonthlyButton.Content = TaskPlannerText.Get("Reports.CopyTableButton", "Copy table");
            CopyMonthlyButton.ToolTip = TaskPlannerText.Get(
                "Reports.CopyTableToolTip", "Copy the table to paste it into Excel");
            MonthlyEmptyText.Text = TaskPlannerText.Get(
                "Reports.MonthlyEmpty", "No time was logged in this month.");
            // With no context yet, the general hint is shown. Once a context exists, the role
            // decides between the general hint and the own-data hint.
            bool canSeeAll = context == null || TaskPlannerPermissions.CanSeeAllReports(context.Role);
            MonthlyScopeText.Text = canSeeAll
                ? TaskPlannerText.Get(
                    "Reports.MonthlyHint", "Select a row to see tasks worked on, hours by project and completed tasks.")
                : TaskPlannerText.Get("Reports.OwnDataHint", "You see only your own time and tasks.");
        }

        // ------------------------------------------------------------------
        // Project report
        // ------------------------------------------------------------------

        private void RebuildProjectChoices()
        {
            // Keeps the previously selected project if it still exists after the rebuild,
            // otherwise the first project alphabetically. Deleted projects are left out.
            var selectedId = (ProjectPicker.SelectedItem as ReportChoice)?.Id;
            var choices = context.Workspace.Tasks
                .Where(task => task.IsProject && !task.IsDeleted)
                .OrderBy(task => task.Title, StringComparer.CurrentCultureIgnoreCase)
                .Select(task => new ReportChoice(task.Title, task.Id, null))
                .ToList();

            // The guard keeps the ItemsSource and SelectedItem changes below from triggering a
            // project reload.
            isUpdatingProjectChoices = true;
            ProjectPicker.ItemsSource = choices;
            ProjectPicker.SelectedItem = choices.FirstOrDefault(choice => choice.Id == selectedId)
                ?? choices.FirstOrDefault();

            // The period list is filled here only on first use. Later it is rebuilt in
            // ApplyProjectTexts when the language changes.
            if (ProjectPeriodPicker.ItemsSource == null)
            {
                RebuildPeriodChoices();
            }

            isUpdatingProjectChoices = false;
        }

        private void RebuildPeriodChoices()
        {
            // The local variable shadows the selectedMonth field. It holds the period picker's
            // current month, so that choice survives the rebuild.
            var selectedMonth = (ProjectPeriodPicker.SelectedItem as ReportChoice)?.Month;
            // The first entry has no month, which means all time. It is also the fallback
            // selection.
            var choices = new List<ReportChoice>
            {
                new ReportChoice(
                    TaskPlannerText.Get("Reports.AllTime", "All time"), null, null)
            };
            // Adds the twelve most recent months from GetRecentMonths, each labelled with the
            // year-month pattern.
            choices.AddRange(TaskReportLayout.GetRecentMonths(DateTime.Today, ProjectPeriodMonths)
                .Select(month => new ReportChoice(
                    month.ToString("Y", CultureInfo.CurrentCulture), null, month)));
            ProjectPeriodPicker.ItemsSource = choices;
            ProjectPeriodPicker.SelectedItem = choices.FirstOrDefault(choice => choice.Month == selectedMonth)
                ?? choices[0];
        }

        /// <summary>
        /// Both project pickers reload only while the project tab is active and the code is not
        /// refilling them.
        /// </summary>
        private void ProjectPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isUpdatingProjectChoices && currentTab == TabProject)
            {
                RefreshCurrentTab();
            }
        }

        private void ProjectPeriodPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isUpdatingProjectChoices && currentTab == TabProject)
            {
                RefreshCurrentTab();
            }
        }

        /// <summary>
        /// Loads the project report for the selected project and period.
        /// </summary>
        private async Task LoadProjectAsync()
        {
            var current = context;
            var projectId = (ProjectPicker.SelectedItem as ReportChoice)?.Id;
            if (current == null)
            {
                return;
            }

            // The generation is bumped before the no-project check, so an older project load still
            // in flight is also discarded when there is nothing to show.
            int version = ++loadVersion;
            if (!projectId.HasValue)
            {
                ShowProjectEmpty();
                return;
            }

            // A month gives bounds from GetMonthRange. All time passes null for both bounds.
            DateTime? month = (ProjectPeriodPicker.SelectedItem as ReportChoice)?.Month;
            DateTimeOffset? from = month.HasValue
                ? (DateTimeOffset?)TaskPlannerSchedule.GetMonthRange(month.Value).Item1
                : null;
            DateTimeOffset? to = month.HasValue
                ? (DateTimeOffset?)TaskPlannerSchedule.GetMonthRange(month.Value).Item2
                : null;
            // Without a chosen month there are no bounds, and the report covers the project's whole history.
            var result = await current.Api.GetProjectReportAsync(current.BusinessAccountId, projectId.Value, from, to);
            // Same stale-result check as the monthly load.
            if (version != loadVersion || current != context)
            {
                return;
            }

            if (!result.IsSuccessful || result.Value == null)
            {
                System.Diagnostics.Trace.TraceWarning(
                    "[PLANREPORT-003] Project report could not be loaded. " + result.ErrorCode);
                ShowReportError(result.ErrorCode, result.ErrorMessage);
                return;
            }

            HideReportError();
            ShowProjectReport(result.Value);
        }

        /// <summary>
        /// Shown when the picker has no project selected. The report area is hidden rather than
        /// cleared.
        /// </summary>
        private void ShowProjectEmpty()
        {
            ProjectScroller.Visibility = Visibility.Collapsed;
            ProjectEmptyText.Visibility = Visibility.Visible;
        }

        private void ShowProjectReport(TaskPlannerProjectReport report)
        {
            ProjectScroller.Visibility = Visibility.Visible;
            ProjectEmptyText.Visibility = Visibility.Collapsed;

            // The people count is the number of member rows in this report.
            ShowProjectTotals(report.Totals ?? new TaskPlannerReportTotals(), report.Members.Count);

            ProjectMemberBars.ItemsSource = CreateMemberBars(report.Members);

            var subtasks = report.Subtasks
                .Select(CreateSubtaskRow).ToList();
            ProjectSubtasksGrid.ItemsSource = subtasks;
            // The subtask grid and the no-subtasks text are alternatives: exactly one of them is
            // visible.
            ProjectSubtasksGrid.Visibility = subtasks.Count > 0
                ? Visibility.Visible
                : Visibility.Collapsed;
            ProjectNoSubtasksText.Visibility = subtasks.Count > 0
                ? Visibility.Collapsed
                : Visibility.Visible;

            // Day headers and entry rows are interleaved in one flat list.
            var logRows = CreateProjectLogItems(report.Logs);
            ProjectLogList.ItemsSource = logRows;
            ProjectNoLogsText.Visibility = logRows.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ShowProjectTotals(TaskPlannerReportTotals totals, int memberCount)
        {
            ProjectTotalsText.Text = TaskPlannerText.Format(
                "Reports.ProjectTotal", "{0} spent",
                TaskPlannerText.FormatDuration(totals.LoggedMinutes));
            ProjectTotalsText.ToolTip = TaskReportLayout.FormatDecimalHours(
                totals.LoggedMinutes, CultureInfo.CurrentCulture);
            ProjectSplitText.Text = TaskPlannerText.Format(
                "Reports.ProjectSplit", "Regular {0} · overtime {1} · people: {2}",
                TaskPlannerText.FormatDuration(totals.RegularMinutes),
                TaskPlannerText.FormatDuration(totals.OvertimeMinutes), memberCount);
            ProjectRunningText.Text = TaskPlannerText.Format(
                "Reports.IncludesRunning", "Includes running timers ({0} so far).",
                TaskPlannerText.FormatDuration(totals.RunningMinutes));
            ProjectRunningText.Visibility = totals.RunningMinutes > 0
                ? Visibility.Visible
                : Visibility.Collapsed;

            // Reads context.Role directly, so this runs only after a successful load with a
            // context. Users who cannot see all reports get the own-data hint.
            bool canSeeAll = TaskPlannerPermissions.CanSeeAllReports(context.Role);
            ProjectScopeText.Text = TaskPlannerText.Get("Reports.OwnDataHint", "You see only your own time and tasks.");
            ProjectScopeText.Visibility = canSeeAll ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Hours bars are relative to the member with the most hours on the project.
        /// </summary>
        private static List<ProjectMemberBarRow> CreateMemberBars(List<TaskPlannerProjectMemberRow> members)
        {
            // The scale is the largest regular plus overtime sum among members. With no members it
            // is 0, and no Max call happens on an empty list.
            int maxTotal = members.Count == 0
                ? 0
                : members.Max(member => member.RegularMinutes + member.OvertimeMinutes);
            // Rows are sorted by LoggedMinutes, while widths use regular and overtime. Each
            // member's two widths are computed against the shared maximum.
            return members
                .OrderByDescending(member => member.LoggedMinutes)
                .Select(member =>
                {
                    var widths = TaskReportLayout.GetBarWidths(
                        member.RegularMinutes, member.OvertimeMinutes, maxTotal, MemberBarWidth);
                    return new ProjectMemberBarRow
                    {
                        Name = member.Name,
                        RegularWidth = widths.Item1,
                        OvertimeWidth = widths.Item2,
                        TotalText = TaskPlannerText.FormatDuration(member.LoggedMinutes),
                        ToolTip = TaskPlannerText.Format(
                            "Reports.MemberBarToolTip", "Regular {0}, overtime {1} ({2})",
                            TaskPlannerText.FormatDuration(member.RegularMinutes),
                            TaskPlannerText.FormatDuration(member.OvertimeMinutes),
                            TaskReportLayout.FormatDecimalHours(member.LoggedMinutes, CultureInfo.CurrentCulture))
                    };
                })
                .ToList();
        }

        /// <summary>
        /// Status is Done for finished subtasks, otherwise the name of the board column the subtask
        /// is in, or "Not done" when the column is unknown. The assignee is looked up in the
        /// workspace.
        /// </summary>
        private ProjectSubtaskRow CreateSubtaskRow(TaskPlannerSubtaskRow subtask)
        {
            var column = subtask.ColumnId.HasValue ? context.Workspace.FindColumn(subtask.ColumnId.Value) : null;
            var assignee = subtask.AssigneeUserId.HasValue
                ? context.Workspace.FindMember(subtask.AssigneeUserId.Value)
                : null;
            return new ProjectSubtaskRow
            {
                Title = subtask.Title,
                StatusText = subtask.IsDone
                    ? TaskPlannerText.Get("Reports.DoneStatus", "Done")
                    : (column?.Name ?? TaskPlannerText.Get("Reports.OpenStatus", "Not done")),
                AssigneeText = assignee?.DisplayName ?? TaskPlannerText.Get("Filter.Unassigned", "Unassigned"),
                LoggedText = TaskPlannerText.FormatDuration(subtask.LoggedMinutes),
                LoggedToolTip = TaskReportLayout.FormatDecimalHours(subtask.LoggedMinutes, CultureInfo.CurrentCulture)
            };
        }

        private List<ProjectLogItem> CreateProjectLogItems(List<TaskPlannerWorkLog> logs)
        {
            var rows = new List<ProjectLogItem>();
            // Groups entries by date in the local time zone. Each group adds a header row with the
            // day and its counted minutes, followed by that day's entries.
            foreach (TaskReportDay day in TaskReportLayout.GroupLogsByLocalDate(logs, TimeZoneInfo.Local))
            {
                // Day header rows have no Log; the item template shows the day header for them
                // and the log row for rows with a Log.
                rows.Add(new ProjectLogItem
                {
                    DayText = day.Date.ToString("D", CultureInfo.CurrentCulture),
                    TotalText = TaskPlannerText.FormatDuration(day.CountedMinutes)
                });
                rows.AddRange(day.Logs.Select(CreateProjectLogRow));
            }

            return rows;
        }

        /// <summary>
        /// Builds one entry row. An author no longer in the workspace is shown as a former member.
        /// </summary>
        private ProjectLogItem CreateProjectLogRow(TaskPlannerWorkLog log)
        {
            var member = context.Workspace.FindMember(log.UserId);
            return new ProjectLogItem
            {
                Log = log,
                TimeText = FormatTimeRange(log),
                MemberName = member?.DisplayName
                    ?? TaskPlannerText.Get("Messages.UnknownAuthor", "Former member"),
                TaskTitle = log.TaskTitle,
                NoteText = log.Note ?? "",
                CountedText = TaskPlannerText.FormatDuration(log.CountedMinutes),
                CountedToolTip = TaskPlannerText.Format(
                    "Reports.CountedToolTip", "Counted {0}, overtime {1}",
                    TaskPlannerText.FormatDuration(log.CountedMinutes),
                    TaskPlannerText.FormatDuration(log.OvertimeMinutes)),
                EditText = TaskPlannerText.Get("Reports.EditButton", "Edit"),
                CanEdit = TaskPlannerPermissions.CanEditWorkLog(log),
                EditToolTip = TaskPlannerPermissions.CanEditWorkLog(log) ? null : GetLogLockedHint()
            };
        }

        /// <summary>
        /// Start and end as local short times. A running entry without an end shows a localized
        /// "now" instead.
        /// </summary>
        private static string FormatTimeRange(TaskPlannerWorkLog log)
        {
            string started = TaskPlannerSchedule.ToLocal(log.StartedAt)
                .ToString("t", CultureInfo.CurrentCulture);
            string ended = log.EndedAt.HasValue
                ? TaskPlannerSchedule.ToLocal(log.EndedAt.Value).ToString("t", CultureInfo.CurrentCulture)
                : TaskPlannerText.Get("Reports.NowTime", "now");
            return started + "–" + ended;
        }

        /// <summary>
        /// Prefers the edit-window hint from the context's past-edit setting. An empty hint falls
        /// back to the own-entries message.
        /// </summary>
        private string GetLogLockedHint()
        {
            string hint = TaskPlannerPermissions.GetEditWindowHint(context?.PastEdit);
            return hint.Length > 0
                ? hint
                : TaskPlannerText.Get(
                    "Reports.LogLockedHint", "You can change only your own time entries.");
        }

        /// <summary>
        /// The edit button inside a project log row finds its entry through the row's data context.
        /// Header rows have no Log, so they do nothing.
        /// </summary>
        private void ProjectLogEditButton_Click(object sender, RoutedEventArgs e)
        {
            var log = (sender as FrameworkElement)?.DataContext is ProjectLogItem item ? item.Log : null;
            if (log == null || context == null)
            {
                return;
            }

            // The report is reloaded only when the dialog reports a change.
            if (WorkLogDialog.ShowEditForResult(GetOwnerWindow(), context, log))
            {
                RefreshCurrentTab();
            }
        }

        /// <summary>
        /// Sets all project-tab labels. The period picker is rebuilt so its month names follow the
        /// new language.
        /// </summary>
        private void ApplyProjectTexts()
        {
            ProjectLabel.Text = TaskPlannerText.Get("Reports.ProjectLabel", "Project");
            ProjectPeriodLabel.Text = TaskPlannerText.Get("Reports.PeriodLabel", "Period");
            ProjectMembersTitle.Text = TaskPlannerText.Get(
                "Reports.WhoWorkedTitle", "Man-hours by member");
            RegularLegendText.Text = TaskPlannerText.Get("Reports.RegularColumn", "Regular");
            OvertimeLegendText.Text = TaskPlannerText.Get("Reports.OvertimeColumn", "Overtime");
            ProjectSubtasksTitle.Text = TaskPlannerText.Get("Reports.SubtasksTitle", "Subtasks");
            SubtaskTitleColumn.Header = TaskPlannerText.Get("Reports.SubtaskColumn", "Subtask");
            SubtaskStatusColumn.Header = TaskPlannerText.Get("Reports.StatusColumn", "Status");
            SubtaskAssigneeColumn.Header = TaskPlannerText.Get("Reports.AssigneeColumn", "Assignee");
            SubtaskLoggedColumn.Header = TaskPlannerText.Get("Reports.SpentColumn", "Time spent");
            ProjectNoSubtasksText.Text = TaskPlannerText.Get(
                "Reports.NoSubtasks", "This project has no subtasks.");
            ProjectLogTitle.Text = TaskPlannerText.Get("Reports.WhoDidWhatTitle", "Who did what and when");
            ProjectNoLogsText.Text = TaskPlannerText.Get(
                "Reports.NoProjectLogs", "No time was logged for this project in the selected period.");
            ProjectEmptyText.Text = TaskPlannerText.Get(
                "Reports.NoProjects", "There are no projects yet. Create a project to see its report.");
            // Without a context the rebuild is skipped. Either way the guard stops the rebuild
            // from triggering a project reload.
            if (context != null)
            {
                isUpdatingProjectChoices = true;
                RebuildPeriodChoices();
                isUpdatingProjectChoices = false;
            }
        }

        // ------------------------------------------------------------------
        // Time log
        // ------------------------------------------------------------------

        private void RebuildTimeLogMembers()
        {
            // Users who cannot see all reports get neither the member filter nor the member
            // column. Their time log is always their own, as GetTimeLogUserId shows.
            bool canSeeAll = TaskPlannerPermissions.CanSeeAllReports(context.Role);
            TimeLogMemberFilter.Visibility = canSeeAll
                ? Visibility.Visible
                : Visibility.Collapsed;
            LogMemberColumn.Visibility = canSeeAll
                ? Visibility.Visible
                : Visibility.Collapsed;

            // Keeps the previously selected member if still present, otherwise selects "All",
            // whose Id is null.
            var selectedId = (TimeLogMemberPicker.SelectedItem as ReportChoice)?.Id;
            var choices = new List<ReportChoice>
            {
                new ReportChoice(TaskPlannerText.Get("Filter.All", "All"), null, null)
            };
            choices.AddRange(context.Workspace.Members
                .OrderBy(member => member.DisplayName, StringComparer.CurrentCultureIgnoreCase)
                .Select(member => new ReportChoice(member.DisplayName, member.UserId, null)));

            isUpdatingMemberChoices = true;
            TimeLogMemberPicker.ItemsSource = choices;
            TimeLogMemberPicker.SelectedItem = choices.FirstOrDefault(choice => choice.Id == selectedId)
                ?? choices[0];
            isUpdatingMemberChoices = false;
        }

        private void TimeLogMemberPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isUpdatingMemberChoices && currentTab == TabTimeLog)
            {
                RefreshCurrentTab();
            }
        }

        /// <summary>
        /// Returns the user whose entries to load. Restricted roles always get the current user.
        /// Otherwise it returns the picked member's id, or null for all members.
        /// </summary>
        private int? GetTimeLogUserId()
        {
            if (!TaskPlannerPermissions.CanSeeAllReports(context.Role))
            {
                return context.CurrentUserId;
            }

            return (TimeLogMemberPicker.SelectedItem as ReportChoice)?.Id;
        }

        private async Task LoadTimeLogAsync()
        {
            var current = context;
            if (current == null)
            {
                return;
            }

            // The time log follows the same month as the monthly tab.
            int version = ++loadVersion;
            var range = TaskPlannerSchedule.GetMonthRange(selectedMonth);
            var query = new TaskPlannerWorkLogQuery
            {
                From = range.Item1,
                To = range.Item2,
                UserId = GetTimeLogUserId(),
                Limit = TimeLogLimit
            };
            ChatOperationResult<List<TaskPlannerWorkLog>> result = await current.Api.GetWorkLogsAsync(current.BusinessAccountId, query);
            if (version != loadVersion || current != context)
            {
                return;
            }

            // Only the success flag is checked here. A null list on success is shown as an empty
            // log.
            if (!result.IsSuccessful)
            {
                System.Diagnostics.Trace.TraceWarning(
                    "[PLANREPORT-004] Time log could not be loaded. " + result.ErrorCode);
                ShowReportError(result.ErrorCode, result.ErrorMessage);
                return;
            }

            HideReportError();
            ShowTimeLog(result.Value ?? new List<TaskPlannerWorkLog>());
        }

        /// <summary>
        /// Fills the grid and the edit-window hint. The edit and delete buttons are refreshed
        /// because the grid rows were replaced.
        /// </summary>
        private void ShowTimeLog(List<TaskPlannerWorkLog> logs)
        {
            // Newest entries first.
            var rows = logs.OrderByDescending(log => log.StartedAt)
                .Select(CreateTimeLogRow)
                .ToList();
            TimeLogGrid.ItemsSource = rows;
            TimeLogEmptyText.Visibility = rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            string hint = TaskPlannerPermissions.GetEditWindowHint(context.PastEdit);
            TimeLogHintText.Text = hint;
            TimeLogHintText.Visibility = hint.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            UpdateTimeLogButtons();
        }

        /// <summary>
        /// Dates and times are shown in local time. Missing end time, duration or zero overtime
        /// each appear as a dash.
        /// </summary>
        private TimeLogRow CreateTimeLogRow(TaskPlannerWorkLog log)
        {
            DateTime startedLocal = TaskPlannerSchedule.ToLocal(log.StartedAt);
            var member = context.Workspace.FindMember(log.UserId);
            return new TimeLogRow
            {
                Log = log,
                DateText = startedLocal.ToString("d", CultureInfo.CurrentCulture),
                MemberName = member?.DisplayName
                    ?? TaskPlannerText.Get("Messages.UnknownAuthor", "Former member"),
                TaskTitle = log.TaskTitle,
                StartText = startedLocal.ToString("t", CultureInfo.CurrentCulture),
                EndText = log.EndedAt.HasValue
                    ? TaskPlannerSchedule.ToLocal(log.EndedAt.Value).ToString("t", CultureInfo.CurrentCulture)
                    : "—",
                DurationText = log.DurationMinutes.HasValue
                    ? TaskPlannerText.FormatDuration(log.DurationMinutes.Value)
                    : "—",
                CountedText = TaskPlannerText.FormatDuration(log.CountedMinutes),
                OvertimeText = log.OvertimeMinutes > 0
                    ? TaskPlannerText.FormatDuration(log.OvertimeMinutes)
                    : "—",
                OvertimeStartText = TaskPlannerText.Get("Reports.OvertimeStartTag", "Overtime start"),
                StateText = GetStateText(log),
                IsPaused = log.IsRunning && log.IsCountingNow == false
            };
        }

        /// <summary>
        /// Finished entries have no state text. Running entries show Paused or Running.
        /// </summary>
        private static string GetStateText(TaskPlannerWorkLog log)
        {
            if (!log.IsRunning)
            {
                return "";
            }

            return log.IsCountingNow == false
                ? TaskPlannerText.Get("Reports.PausedTag", "Paused")
                : TaskPlannerText.Get("Reports.RunningTag", "Running");
        }

        /// <summary>
        /// Returns null when nothing is selected or the selection is not a time-log row.
        /// </summary>
        private TaskPlannerWorkLog GetSelectedLog()
        {
            return TimeLogGrid.SelectedItem is TimeLogRow row ? row.Log : null;
        }

        private void TimeLogGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateTimeLogButtons();
        }

        /// <summary>
        /// Edit and Delete share the CanEditWorkLog check. With no selection the tooltip asks the
        /// user to pick an entry; otherwise it explains why editing is locked.
        /// </summary>
        private void UpdateTimeLogButtons()
        {
            var log = GetSelectedLog();
            bool canEdit = TaskPlannerPermissions.CanEditWorkLog(log);
            EditLogButton.IsEnabled = canEdit;
            DeleteLogButton.IsEnabled = canEdit;
            string lockedHint = log == null
                ? TaskPlannerText.Get("Reports.SelectLogHint", "Select a time entry first.")
                : GetLogLockedHint();
            EditLogButton.ToolTip = canEdit
                ? TaskPlannerText.Get("Reports.EditLogToolTip", "Change the selected time entry")
                : lockedHint;
            DeleteLogButton.ToolTip = canEdit
                ? TaskPlannerText.Get("Reports.DeleteLogToolTip", "Delete the selected time entry")
                : lockedHint;
        }

        /// <summary>
        /// Opens the create dialog with defaults: the filtered member or the current user, and a
        /// date inside the viewed month.
        /// </summary>
        private void AddLogButton_Click(object sender, RoutedEventArgs e)
        {
            if (context == null)
            {
                return;
            }

            // Today in the current month, otherwise the first day of the month being watched.
            DateTime date = selectedMonth == TaskReportLayout.GetMonthStart(DateTime.Today)
                ? DateTime.Today
                : selectedMonth;
            // With "All" selected the filter gives null, so the new entry defaults to the current
            // user.
            var defaults = new WorkLogDefaults
            {
                UserId = GetTimeLogUserId() ?? context.CurrentUserId,
                Date = date
            };
            if (WorkLogDialog.ShowCreateForResult(GetOwnerWindow(), context, defaults))
            {
                RefreshCurrentTab();
            }
        }

        private void EditLogButton_Click(object sender, RoutedEventArgs e)
        {
            EditSelectedLog();
        }

        /// <summary>
        /// Only double-clicks whose original source sits inside a time-log row open the editor, so
        /// headers and empty grid space are ignored.
        /// </summary>
        private void TimeLogGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if ((e.OriginalSource as FrameworkElement)?.DataContext is TimeLogRow)
            {
                EditSelectedLog();
            }
        }

        private void EditSelectedLog()
        {
            var log = GetSelectedLog();
            if (log == null || context == null)
            {
                return;
            }

            if (WorkLogDialog.ShowEditForResult(GetOwnerWindow(), context, log))
            {
                RefreshCurrentTab();
            }
        }

        /// <summary>
        /// Permission is checked again here because the selection may have changed since the button
        /// state was last set.
        /// </summary>
        private async void DeleteLogButton_Click(object sender, RoutedEventArgs e)
        {
            var log = GetSelectedLog();
            if (log == null || context == null || !TaskPlannerPermissions.CanEditWorkLog(log))
            {
                return;
            }

            if (!WorkLogDialog.ConfirmDelete(GetOwnerWindow(), log))
            {
                return;
            }

            // Failures are reported through the context's error display, not the report banner.
            var current = context;
            var result = await current.Api.DeleteWorkLogAsync(current.BusinessAccountId, log.Id);
            if (!result.IsSuccessful)
            {
                System.Diagnostics.Trace.TraceWarning(
                    "[PLANREPORT-005] Time entry could not be deleted. " + result.ErrorCode);
                current.ShowError(result.ErrorCode, result.ErrorMessage);
                return;
            }

            // Reloads the active tab after a successful delete.
            RefreshCurrentTab();
        }

        private void ApplyTimeLogTexts()
        {
            TimeLogMemberLabel.Text = TaskPlannerText.Get("Reports.MemberColumn", "Member");
            AddLogButton.Content = TaskPlannerText.Get("Command.LogWork", "Log work");
            AddLogButton.ToolTip = TaskPlannerText.Get("Command.LogWorkHint", "Add time you spent on a task.");
            EditLogButton.Content = TaskPlannerText.Get("Reports.EditButton", "Edit");
            DeleteLogButton.Content = TaskPlannerText.Get("Reports.DeleteButton", "Delete");
            LogDateColumn.Header = TaskPlannerText.Get("Reports.DateColumn", "Date");
            LogMemberColumn.Header = TaskPlannerText.Get("Reports.MemberColumn", "Member");
            LogTaskColumn.Header = TaskPlannerText.Get("Reports.TaskColumn", "Task");
            LogStartColumn.Header = TaskPlannerText.Get("Reports.StartColumn", "Start");
            LogEndColumn.Header = TaskPlannerText.Get("Reports.EndColumn", "End");
            LogDurationColumn.Header = TaskPlannerText.Get("Reports.DurationColumn", "Duration");
            LogCountedColumn.Header = TaskPlannerText.Get("Reports.CountedColumn", "Counted");
            LogOvertimeColumn.Header = TaskPlannerText.Get("Reports.OvertimeColumn", "Overtime");
            LogStateColumn.Header = TaskPlannerText.Get("Reports.StateColumn", "State");
            TimeLogEmptyText.Text = TaskPlannerText.Get(
                "Reports.TimeLogEmpty", "No time entries in this month.");
            // Button tooltips are localized too, so they are reset for the current selection.
            UpdateTimeLogButtons();
        }
    }
}
