/*
 * Shows a team calendar grid of member rows against the days of a week, a month or a custom range,
 * plus a strip of the timers running now. Attach stores a context, creates a range loader and
 * subscribes to workspace, filter, access and language events. Those events mark the loaded range
 * stale or re-render it. Loads go through LoadVisibleRangeAsync, which accepts only its own latest
 * result. RenderGrid then rebuilds the header and rows from that data, keeps a map of cell hosts
 * so the selection frame can find its cell again, and registers running-time texts. A 30-second
 * clock, started only while the view is visible, advances those texts, refreshes activities when
 * due and redraws after midnight.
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
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using ralroto.Models.TaskPlanner;
using ralroto.Services.Chat;
using ralroto.Services.Localization;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    /// <summary>
    /// A team calendar: members on rows and the days of a week, a month or a chosen range on
    /// columns. Each cell shows the member's tasks and absence that day, with a band for tasks
    /// that have a time, a chip for date-only tasks and the running timer; above the grid is a
    /// strip of the members tracking time now.
    /// </summary>
    public partial class TaskTeamView : UserControl, ITaskPlannerSubview
    {
        /// <summary>
        /// ModeButton_Checked reads the mode from the checked button's Tag, so the buttons' Tag
        /// values must match these strings. A missing Tag falls back to week, and GetVisibleDays
        /// and ShiftAnchor treat any unknown value as week too.
        /// </summary>
        private const string ModeWeek = "week";
        private const string ModeMonth = "month";
        private const string ModeDays = "days";
        /// <summary>
        /// A failed load carrying this code is dropped silently, with no error banner.
        /// </summary>
        private const string CancelledErrorCode = "REQUEST_CANCELLED";

        // One member row: an avatar, a name and a role, then a band per day beside a chip.
        private const double NameColumnWidth = 200;
        /// <summary>
        /// Every member row gets this fixed height in BuildTeamRows, whatever its cell content.
        /// </summary>
        private const double RowHeight = 56;
        /// <summary>
        /// The minimum column width for periods of up to seven days. A week therefore needs at
        /// least 200 + 7 × 110 = 970 pixels plus the vertical scroll bar.
        /// </summary>
        private const double WideDayMinWidth = 110;

        // Periods longer than a week use narrow columns with compact headers and cells.
        private const double CompactDayMinWidth = 40;
        /// <summary>
        /// RenderGrid switches to the compact layout when days.Count is greater than this. A 31-day
        /// month then needs at least 200 + 31 × 40 = 1440 pixels plus the scroll bar.
        /// </summary>
        private const int WideLayoutMaxDays = 7;

        // Bars on the busy band are at least this share of the band wide; the band is scaled
        // to 0..BandScale for placement.
        private const double BandMinimumWidth = 0.06;
        /// <summary>
        /// GetBandSpan returns fractions of the band; multiplying by this places them on the
        /// panel's 0..1000 range. A span of (0.25, 0.40) becomes 250..400.
        /// </summary>
        private const double BandScale = 1000;
        /// <summary>
        /// Debounces loads. RestartReloadTimer restarts it on each change, so a load starts only
        /// after 300 ms pass without another restart. RequestReload stops it so a pending tick
        /// cannot start a second load.
        /// </summary>
        private readonly DispatcherTimer reloadTimer;
        /// <summary>
        /// Runs only while the view is visible: OnShown and the visibility handler start it, hiding
        /// or detaching stops it.
        /// </summary>
        private readonly DispatcherTimer clockTimer;
        private static readonly TimeSpan ReloadDelay = TimeSpan.FromMilliseconds(300);
        private static readonly TimeSpan ClockInterval = TimeSpan.FromSeconds(30);

        // A missing field only turns its own box red; the view stays interactive.
        private static readonly Brush InvalidBorderBrush = TaskPlannerBrushes.CreateFrozenBrush("#DC2626");
        private static readonly Brush InvalidBackgroundBrush = TaskPlannerBrushes.CreateFrozenBrush("#FEF2F2");

        /// <summary>
        /// Null while detached. Most handlers check it, and rendering with a null context produces
        /// an empty grid and strip.
        /// </summary>
        private TaskPlannerContext context;
        /// <summary>
        /// Created per context. LoadVisibleRangeAsync compares it by reference, so a result from a
        /// loader that has since been replaced is ignored.
        /// </summary>
        private CalendarRangeLoader loader;
        /// <summary>
        /// The last successfully loaded range. It may cover different days from those now shown;
        /// GetShownData decides whether it can be used.
        /// </summary>
        private CalendarRangeData data;
        /// <summary>
        /// Raised by each load and by DetachContext. A load that finishes after the value has moved
        /// on discards its result. For example, two quick Next presses start loads 5 and 6; when
        /// load 5 returns, 5 ≠ 6, so it is dropped.
        /// </summary>
        private int loadVersion;
        /// <summary>
        /// The constructor checks the button for sessionMode; this field takes the value only when
        /// ModeButton_Checked runs.
        /// </summary>
        private string mode = ModeWeek;
        /// <summary>The period mode of the session, kept across new instances of the view.</summary>
        private static string sessionMode = ModeWeek;
        /// <summary>
        /// Any day inside the shown period. The period is derived from it by GetVisibleDays and
        /// moved by ShiftAnchor.
        /// </summary>
        private DateTime anchorDate = DateTime.Today;

        /// <summary>Today, as the grid was last laid out, for midnight detection.</summary>
        private DateTime renderedToday = DateTime.Today;
        /// <summary>
        /// Starts true so the first show loads. Only a successful load clears it; a failed or
        /// discarded load leaves it set, so a later show tries again.
        /// </summary>
        private bool isDirty = true;

        // The saved custom day range of the Days mode.
        private int customDayCount = TeamDayRange.GetSavedDayCount();
        private int customDaysInPast = TeamDayRange.GetSavedDaysInPast();
        /// <summary>
        /// Maps GetCellKey(member, date) to the grid holding that cell. BuildTeamRows refills it on
        /// every render, and UpdateSelectionFrame uses it to find the selected cell again.
        /// </summary>
        private readonly Dictionary<string, Grid> cellHosts = new Dictionary<string, Grid>(StringComparer.Ordinal);
        private Border selectionFrame;
        /// <summary>
        /// When this is true and selectedMemberId is null, the selection is on the unassigned row.
        /// </summary>
        private bool hasSelection;
        private int? selectedMemberId;
        private DateTime selectedDate = DateTime.Today;

        // The time texts of the now-working chips, updated on each clock tick.
        private readonly List<Tuple<TextBlock, TaskPlannerActivity>> activityTimeTexts =
            new List<Tuple<TextBlock, TaskPlannerActivity>>();
        /// <summary>
        /// Cleared at the start of each RenderGrid, so only the running times of the current grid
        /// are advanced by the clock.
        /// </summary>
        private readonly RunningTimeTexts gridRunningTexts = new RunningTimeTexts();
        /// <summary>
        /// A server-clock moment; null means no refresh is planned and RefreshActivitiesWhenDue
        /// does nothing.
        /// </summary>
        private DateTimeOffset? nextActivityRefresh;
        /// <summary>
        /// Keeps clock ticks that arrive during an awaited refresh from starting another one.
        /// </summary>
        private bool isActivityRefreshRunning;

        public TaskTeamView()
        {
            // The timers are created after InitializeComponent and before the mode button is
            // checked, because the Checked handler reaches ShowPeriod and RenderGrid.
            this.InitializeComponent();
            this.reloadTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = ReloadDelay };
            this.reloadTimer.Tick += this.ReloadTimer_Tick;

            // While the view is shown, the clock updates the running times and catches the
            // change of date.
            this.clockTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = ClockInterval };
            this.clockTimer.Tick += this.ClockTimer_Tick;
            // The day range boxes show the saved values, so the Days mode starts from the last
            // range typed in any earlier instance.
            this.DayCountBox.Text = this.customDayCount.ToString(CultureInfo.InvariantCulture);
            this.DaysInPastBox.Text = this.customDaysInPast.ToString(CultureInfo.InvariantCulture);
            // At this point there is no context and the control is not loaded, so
            // ApplyLocalization sets texts but skips rendering.
            this.ApplyLocalization();
            this.GetModeButton(sessionMode).IsChecked = true;
        }
        #region subview

        void ITaskPlannerSubview.Attach(TaskPlannerContext newContext)
        {
            // Detaching first removes the handlers of any previous context and invalidates its
            // pending loads. A null context therefore leaves the view empty and unsubscribed.
            this.DetachContext();
            if (newContext == null)
            {
                return;
            }

            this.context = newContext;
            this.loader = new CalendarRangeLoader(this.context.Workspace);
            // Each subscription here has a matching removal in DetachContext, including the
            // language event, which is added only when a context exists.
            this.context.Workspace.Changed += this.Workspace_Changed;
            this.context.Filter.Changed += this.Filter_Changed;
            this.context.AccessChanged += this.Context_AccessChanged;
            LocalizationService.Current.LanguageChanged += this.Localization_LanguageChanged;
            // Forces a load for the new context even when the previous one had loaded the same
            // range.
            this.isDirty = true;
            this.RenderNowWorking();
            // A hidden view only marks itself dirty; OnShown or the visibility handler starts the
            // load when it appears.
            if (this.IsVisible)
            {
                this.RequestReload();
            }
        }

        void ITaskPlannerSubview.Detach()
        {
            this.DetachContext();
        }

        void ITaskPlannerSubview.OnShown()
        {
            // The clock is started on every show, so running times resume even when no reload is
            // needed.
            this.clockTimer.Start();
            this.Focus();
            this.RenderNowWorking();
            // A dirty view skips the immediate render here; the load renders the grid once it
            // succeeds.
            if (this.isDirty)
            {
                // The data changed while the view was hidden.
                this.RequestReload();
                return;
            }

            this.RenderGrid();
        }

        TaskEditorDefaults ITaskPlannerSubview.GetNewTaskDefaults()
        {
            // The selected cell supplies both the date and the assignee. Without a selection,
            // today and the filtered member are used. A selection on the unassigned row gives a
            // null assignee.
            DateTime date = this.hasSelection ? this.selectedDate : DateTime.Today;
            return new TaskEditorDefaults
            {
                StartDate = date,
                EndDate = date,
                AssigneeUserId = this.hasSelection ? this.selectedMemberId : this.GetFilteredMemberId(),
            };
        }

        void ITaskPlannerSubview.Navigate(TaskPlannerTarget target)
        {
            // The team view has no single task to jump to.
        }

        private void DetachContext()
        {
            // Both timers stop so no load or tick runs against the context being removed.
            this.reloadTimer.Stop();
            this.clockTimer.Stop();
            if (this.context != null)
            {
                this.context.Workspace.Changed -= this.Workspace_Changed;
                this.context.Filter.Changed -= this.Filter_Changed;
                this.context.AccessChanged -= this.Context_AccessChanged;
                LocalizationService.Current.LanguageChanged -= this.Localization_LanguageChanged;
            }

            this.context = null;
            this.loader = null;
            this.data = null;
            this.hasSelection = false;
            // Any load still in flight now returns with a stale version and is discarded instead
            // of filling the grid with the old context's data.
            this.loadVersion++;
            this.LoadErrorBanner.Visibility = Visibility.Collapsed;
            // With the context cleared, these calls draw an empty strip and a grid with no rows.
            this.RenderNowWorking();
            this.RenderGrid();
        }

        private void Workspace_Changed(object sender, TaskPlannerChangedEventArgs e)
        {
            // Activities and members live in the workspace itself, not in the loaded range, so a
            // re-render from current data is enough. The grid redraws only while visible.
            if (e.Entity == "activity" || e.Entity == "member")
            {
                this.RenderNowWorking();
                if (this.IsVisible)
                {
                    this.RenderGrid();
                }

                return;
            }

            if (!IsTeamEntity(e.Entity))
            {
                return;
            }

            // The loader's stored ranges are cleared so the next load does not reuse data this
            // change has made stale.
            this.loader?.Clear();
            this.isDirty = true;

            // The now-working strip depends on the workspace's own data, so it is redrawn at once
            // even while the grid waits for the debounced reload.
            if (e.Entity == "workspace")
            {
                this.RenderNowWorking();
            }

            // While hidden, the dirty flag defers the load to OnShown or OnTeamVisibleChanged.
            if (this.IsVisible)
            {
                this.RestartReloadTimer();
            }
        }
        #endregion

        #region events

        /// <summary>
        /// Changes to other entities, such as activity and member, are handled separately in
        /// Workspace_Changed or not at all.
        /// </summary>
        private static bool IsTeamEntity(string entity)
        {
            // The entities whose changes make the loaded range stale.
            return entity == "task"
                || entity == "vacation"
                || entity == "settings"
                || entity == "schedule"
                || entity == "workspace"
                || entity == "work_log";
        }

        private void Filter_Changed(object sender, EventArgs e)
        {
            // The filter is applied while rendering (GetFilteredTasks and BuildRows), so no reload
            // is needed. A hidden view is redrawn on OnShown.
            if (this.IsVisible)
            {
                this.RenderGrid();
            }
        }

        private void Context_AccessChanged(object sender, EventArgs e)
        {
            // Access affects the create and vacation permissions and the manager-only warning
            // colours of the strip, so both parts are rebuilt.
            this.RenderNowWorking();
            if (this.IsVisible)
            {
                this.RenderGrid();
            }
        }

        private void Localization_LanguageChanged(object sender, EventArgs e)
        {
            // The language event may be raised off the UI thread. It is marshalled to the
            // Dispatcher, and dropped once the Dispatcher is shutting down.
            if (this.Dispatcher.CheckAccess())
            {
                this.ApplyLocalization();
            }
            else if (!this.Dispatcher.HasShutdownStarted)
            {
                this.Dispatcher.BeginInvoke((Action)this.ApplyLocalization);
            }
        }
        private void OnTeamVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding stops only the clock. A pending reload timer can still tick, and its load
            // still renders into the hidden grid.
            if (!this.IsVisible)
            {
                this.clockTimer.Stop();
                return;
            }

            this.clockTimer.Start();

            // Data that went stale while the view was hidden is reloaded once it is shown.
            if (this.isDirty && this.context != null)
            {
                this.RestartReloadTimer();
            }
        }
        #endregion

        #region periodic refresh

        private void ClockTimer_Tick(object sender, EventArgs e)
        {
            // Running times advance first, and a due activity refresh starts after them. The
            // refresh is not awaited, so the midnight check below runs at once.
            this.UpdateActivityTimes();
            this.RefreshActivitiesWhenDue();

            // The day colouring depends on today, so the grid redraws when the date rolls over.
            if (this.renderedToday != DateTime.Today)
            {
                this.RenderGrid();
            }
        }
        private async void RequestReload()
        {
            // Stopping the timer first means a debounced reload that is still pending does not
            // start a second, identical load.
            this.reloadTimer.Stop();
            try
            {
                await this.LoadVisibleRangeAsync();
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                // The team grid shows a banner for server failures; this guard keeps any other
                // failure this fire-and-forget path throws from the Dispatcher.
                Trace.TraceWarning("[PLANTEAM-001] Team period could not be shown. " + ex.Message);
            }
        }

        private void RestartReloadTimer()
        {
            // Stopping before starting resets the interval, so each call pushes the load another
            // 300 ms away.
            this.reloadTimer.Stop();
            this.reloadTimer.Start();
        }

        private void ReloadTimer_Tick(object sender, EventArgs e)
        {
            this.RequestReload();
        }

        private async Task LoadVisibleRangeAsync()
        {
            // The loader is captured so that a detach or re-attach during the await can be
            // detected afterwards by reference.
            CalendarRangeLoader currentLoader = this.loader;
            if (currentLoader == null)
            {
                return;
            }

            // The range is computed from the mode and anchor as they are now. A later period
            // change starts its own load with a higher version.
            List<DateTime> days = this.GetVisibleDays(this.mode, this.anchorDate);
            int version = ++this.loadVersion;
            ChatOperationResult<CalendarRangeData> result =
                await currentLoader.LoadAsync(days[0], days[days.Count - 1], true);
            // Both checks are needed: a newer load of the same loader changes the version, and a
            // new context replaces the loader.
            if (version != this.loadVersion || currentLoader != this.loader)
            {
                return;
            }

            // On failure the previous data stays, and isDirty stays true, so a later show or Retry
            // loads again.
            if (!result.IsSuccessful)
            {
                if (result.ErrorCode != CancelledErrorCode)
                {
                    this.ShowLoadError(result.ErrorCode, result.ErrorMessage);
                }

                return;
            }

            this.isDirty = false;
            this.data = result.Value;
            this.LoadErrorBanner.Visibility = Visibility.Collapsed;
            this.RenderGrid();

            // Only after a successful load, the next period in the same mode is prefetched. For a
            // week anchored on a given day, that is the week starting seven days later.
            List<DateTime> nextDays = this.GetVisibleDays(this.mode, this.ShiftAnchor(this.mode, this.anchorDate, 1));
            currentLoader.Prefetch(nextDays[0], nextDays[nextDays.Count - 1], true);
        }

        private void ShowLoadError(string code, string message)
        {
            Trace.TraceWarning("[PLANTEAM-002] Team period could not be loaded. " + code);
            // The banner text joins a fixed localized sentence with the message TaskPlannerText
            // builds for the error code and server message.
            this.LoadErrorText.Text = TaskPlannerText.Get("Calendar.LoadFailed", "Can't load this period from the RALROTO server.")
                + " " + TaskPlannerText.GetErrorMessage(code, message);
            this.LoadErrorBanner.Visibility = Visibility.Visible;
        }

        private void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            // The loader is cleared, as after a team entity change, before the range is requested
            // again.
            this.loader?.Clear();
            this.RequestReload();
        }
        #endregion

        #region layout

        // The loaded data while it covers the visible days; otherwise an empty range, so the
        // grid is drawn without items until the load arrives.
        private CalendarRangeData GetShownData(List<DateTime> days)
        {
            // The loaded data is reused only if it spans the whole visible range. For example,
            // data for one month does not cover a week that crosses into the next month, so that
            // week is drawn empty until its own load arrives.
            DateTime from = days[0];
            DateTime to = days[days.Count - 1];
            if (this.data != null && this.data.From <= from && this.data.To >= to)
            {
                return this.data;
            }

            return new CalendarRangeData(from, to, null, null, null);
        }

        /// <summary>The days one unit of the period is made of — a week, a month, or the days on.</summary>
        private List<DateTime> GetVisibleDays(string viewMode, DateTime anchor)
        {
            // Week mode takes its days from the current culture, so the first column follows the
            // culture's first day of the week.
            if (viewMode == ModeDays)
            {
                // The custom range around the anchor.
                return TeamDayRange.GetDays(anchor, this.customDayCount, this.customDaysInPast);
            }

            return viewMode == ModeMonth
                ? CalendarLayout.GetMonthDays(anchor)
                : CalendarLayout.GetWeekDays(anchor, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The anchor moved by one period in the given direction.
        /// </summary>
        private DateTime ShiftAnchor(string viewMode, DateTime anchor, int direction)
        {
            // Days mode moves by the full custom length; with 14 days, Next moves the anchor 14
            // days forward. Month mode uses AddMonths, which clamps to the month's last day, so a
            // 31st moves to the 28th, 29th or 30th as needed.
            if (viewMode == ModeDays)
            {
                return anchor.AddDays(this.customDayCount * direction);
            }

            return viewMode == ModeMonth ? anchor.AddMonths(direction) : anchor.AddDays(7 * direction);
        }

        private void MovePeriod(int direction)
        {
            // ShowPeriod renders the new period at once from whatever data covers it, then loads.
            this.anchorDate = this.ShiftAnchor(this.mode, this.anchorDate, direction);
            this.ShowPeriod();
        }

        private void GoToToday()
        {
            this.anchorDate = DateTime.Today;
            this.ShowPeriod();
        }

        private void ModeButton_Checked(object sender, RoutedEventArgs e)
        {
            // The handler also runs when a button is checked from code, which happens in the
            // constructor and in the W, M and D keys.
            this.mode = (sender as FrameworkElement)?.Tag as string ?? ModeWeek;
            // Stored statically, so a new instance of the view opens in the last mode used.
            sessionMode = this.mode;
            // The day range inputs are shown only in Days mode; their values stay in effect for
            // when Days mode is chosen again.
            this.DayRangePanel.Visibility = this.mode == ModeDays ? Visibility.Visible : Visibility.Collapsed;
            this.ShowPeriod();
        }

        private RadioButton GetModeButton(string viewMode)
        {
            if (viewMode == ModeDays)
            {
                return this.DaysModeButton;
            }

            return viewMode == ModeMonth ? this.MonthModeButton : this.WeekModeButton;
        }

        private void ShowPeriod()
        {
            this.RenderGrid();
            // Without a loader (no context) only the empty grid is drawn.
            if (this.loader != null)
            {
                this.RequestReload();
            }
        }

        private void UpdatePeriodTitle(List<DateTime> days)
        {
            // Month mode titles use the anchor's year-month pattern in the current culture. The
            // other modes show the range from the first to the last visible day.
            this.PeriodTitleText.Text = this.mode == ModeMonth
                ? CalendarVisuals.Capitalize(this.anchorDate.ToString("Y", CultureInfo.CurrentCulture))
                : CalendarVisuals.FormatDateRange(days[0], days[days.Count - 1]);
        }
        #endregion

        #region day range

        private void DayRangeBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.ApplyDayRangeInput();
        }

        /// <summary>
        /// Saves a valid pair of day range values and shows them. Half-typed values are left
        /// alone: the grid keeps its last valid range until the box holds a number in range,
        /// and that range takes effect and is saved the moment it exists.
        /// </summary>
        private void ApplyDayRangeInput()
        {
            // Both boxes are validated on each change to either one, so each box turns red on its
            // own while the other may stay normal.
            bool countOk = TeamDayRange.TryParseDayCount(this.DayCountBox.Text, out int dayCount);
            bool pastOk = TeamDayRange.TryParseDaysInPast(this.DaysInPastBox.Text, out int daysInPast);
            SetInvalid(this.DayCountBox, !countOk);
            SetInvalid(this.DaysInPastBox, !pastOk);
            if (!countOk || !pastOk)
            {
                return;
            }

            // Unchanged values return early, so this avoids saving and rendering again when the
            // text changes but the parsed numbers stay the same.
            if (dayCount == this.customDayCount && daysInPast == this.customDaysInPast)
            {
                return;
            }

            this.customDayCount = dayCount;
            this.customDaysInPast = daysInPast;
            // Saved before rendering, so the next instance reads the new pair from TeamDayRange.
            TeamDayRange.SetSaved(dayCount, daysInPast);
            // In other modes the new range is only stored; it is applied when Days mode is chosen.
            if (this.mode == ModeDays)
            {
                this.ShowPeriodAfterTyping();
            }
        }

        /// <summary>
        /// Like ShowPeriod, but the load from the server waits on the reload timer, so typing
        /// does not start a load for every change.
        /// </summary>
        private void ShowPeriodAfterTyping()
        {
            // The grid redraws at once with the new number of columns, using loaded data only if
            // it already covers the new days.
            this.RenderGrid();
            if (this.loader != null)
            {
                this.RestartReloadTimer();
            }
        }

        private static void SetInvalid(Control box, bool isInvalid)
        {
            if (isInvalid)
            {
                box.BorderBrush = InvalidBorderBrush;
                box.Background = InvalidBackgroundBrush;
            }
            else
            {
                // ClearValue drops the local values, so the box goes back to the brushes its style
                // or theme gives it.
                box.ClearValue(Control.BorderBrushProperty);
                box.ClearValue(Control.BackgroundProperty);
            }
        }
        #endregion

        #region actions

        private int? GetFilteredMemberId()
        {
            // A filter value of zero or below counts as no member, so new tasks then get no
            // default assignee from the filter.
            int? memberFilter = this.context?.Filter.AssigneeUserId;
            return memberFilter.HasValue && memberFilter.Value > 0 ? memberFilter : null;
        }

        private bool CanCreateTaskFor(TaskPlannerMember member)
        {
            // Creating is checked first; only then does the assignee question arise.
            if (this.context == null
                || !TaskPlannerPermissions.CanCreateTask(this.context.Role, this.context.AssignmentPolicy))
            {
                return false;
            }

            // A null member is the unassigned row and needs permission to leave tasks unassigned.
            // A real member must be among those this user may assign, matched by UserId.
            return member == null
                ? TaskPlannerPermissions.CanLeaveUnassigned(this.context.Role, this.context.AssignmentPolicy)
                : TaskPlannerPermissions.GetAssignableMembers(
                        this.context.Workspace.Members,
                        this.context.CurrentUserId,
                        this.context.Role,
                        this.context.AssignmentPolicy)
                    .Any(item => item.UserId == member.UserId);
        }

        private bool CanAddVacationFor(TaskPlannerMember member)
        {
            // A null member (the unassigned row) can never get a vacation.
            return this.context != null
                && member != null
                && TaskPlannerPermissions.CanEditVacation(member.UserId, this.context.CurrentUserId, this.context.Role);
        }

        private void CreateTaskFor(TaskPlannerMember member, DateTime date)
        {
            // The cell is selected even when creation is refused, so a double click or the N key
            // still moves the selection frame.
            this.SelectCell(member, date);
            if (!this.CanCreateTaskFor(member))
            {
                return;
            }

            // The defaults use the date part only, and a null member leaves the task unassigned.
            var defaults = new TaskEditorDefaults
            {
                StartDate = date.Date,
                EndDate = date.Date,
                AssigneeUserId = member?.UserId,
            };
            TaskEditorDialog.ShowCreate(this.GetOwnerWindow(), this.context, defaults);
        }

        private void AddVacationFor(TaskPlannerMember member, DateTime date)
        {
            if (!this.CanAddVacationFor(member))
            {
                return;
            }

            // CanAddVacationFor has ensured member is not null here.
            VacationDialog.ShowCreate(this.GetOwnerWindow(), this.context, member.UserId, date.Date);
        }

        private void OpenAbsence(TaskPlannerVacation absence)
        {
            if (this.context != null && absence != null)
            {
                VacationDialog.ShowEdit(this.GetOwnerWindow(), this.context, absence);
            }
        }

        private void OpenTask(int taskId)
        {
            this.context?.OpenTask(taskId);
        }

        private Window GetOwnerWindow()
        {
            // The owner is the window hosting the view, then the context's owner, then the
            // application's main window. The first one that is not null is used.
            return Window.GetWindow(this)
                ?? this.context?.Owner
                ?? Application.Current?.MainWindow;
        }
        #endregion

        #region toolbar

        private void TodayButton_Click(object sender, RoutedEventArgs e)
        {
            this.GoToToday();
        }

        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            this.MovePeriod(-1);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            this.MovePeriod(1);
        }
        #endregion

        #region keyboard

        private void OnTeamPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys with modifiers and keys typed into text boxes, such as the day range boxes, are
            // left alone. Otherwise typing a D or a digit there would switch modes.
            if (Keyboard.Modifiers != ModifierKeys.None
                || e.OriginalSource is TextBoxBase)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Left:
                    this.MovePeriod(-1);
                    break;
                case Key.Right:
                    this.MovePeriod(1);
                    break;
                case Key.T:
                    this.GoToToday();
                    break;
                case Key.W:
                    // Setting IsChecked on a mode button goes through ModeButton_Checked, which
                    // stores the mode and shows the period.
                    this.WeekModeButton.IsChecked = true;
                    break;
                case Key.M:
                    this.MonthModeButton.IsChecked = true;
                    break;
                case Key.D:
                    this.DaysModeButton.IsChecked = true;
                    break;
                case Key.N:
                    // Without a selection the new task goes to the signed-in user's member row for
                    // today, as GetSelectedMember returns that member.
                    this.CreateTaskFor(
                        this.GetSelectedMember(),
                        this.hasSelection ? this.selectedDate : DateTime.Today);
                    break;
                default:
                    // Other keys return without setting Handled, so they keep flowing to the rest
                    // of the window.
                    return;
            }

            // Handled stops the keys used here from also reaching the focused element.
            e.Handled = true;
        }
        #endregion

        private void ApplyLocalization()
        {
            this.NowWorkingTitle.Text = TaskPlannerText.Get("Team.NowWorkingTitle", "Now working");
            this.NowWorkingEmptyText.Text = TaskPlannerText.Get("Team.NobodyWorking", "Nobody is tracking time right now");

            this.TodayButton.Content = TaskPlannerText.Get("Calendar.TodayButton", "Today");
            this.TodayButton.ToolTip = TaskPlannerText.Get("Calendar.TodayToolTip", "Go to today (T)");
            this.PreviousButton.ToolTip = TaskPlannerText.Get("Calendar.PreviousToolTip", "Previous period (←)");
            this.NextButton.ToolTip = TaskPlannerText.Get("Calendar.NextToolTip", "Next period (→)");
            // The automation names are copied from the tooltips just set, which makes them
            // strings.
            AutomationProperties.SetName(this.PreviousButton, (string)this.PreviousButton.ToolTip);
            AutomationProperties.SetName(this.NextButton, (string)this.NextButton.ToolTip);
            this.WeekModeButton.Content = TaskPlannerText.Get("Calendar.WeekMode", "Week");
            this.WeekModeButton.ToolTip = TaskPlannerText.Get("Team.WeekModeToolTip", "Show the team by days of the week (W)");
            this.MonthModeButton.Content = TaskPlannerText.Get("Calendar.MonthMode", "Month");
            this.MonthModeButton.ToolTip = TaskPlannerText.Get("Team.MonthModeToolTip", "Show the team by days of the month (M)");
            this.ApplyDayRangeLocalization();
            this.RetryButton.Content = TaskPlannerText.Get("Shell.RetryButton", "Retry");
            this.EmptyRowsText.Text = TaskPlannerText.Get("Team.NoRows", "No team members match the filters");
            // The legend is rebuilt so its texts follow the new language.
            this.LegendHost.Content = CalendarVisuals.CreateAbsenceLegend();
            // Rendering is skipped in the constructor, where neither holds. After that, the
            // localized texts inside the strip and the grid are rebuilt.
            if (this.context != null || this.IsLoaded)
            {
                this.RenderNowWorking();
                this.RenderGrid();
            }
        }

        private void ApplyDayRangeLocalization()
        {
            this.DaysModeButton.Content = TaskPlannerText.Get("Team.DaysMode", "Days");
            this.DaysModeButton.ToolTip = TaskPlannerText.Get("Team.DaysModeToolTip", "Show the team for your own number of days (D)");
            this.DayCountLabel.Text = TaskPlannerText.Get("Team.DayCountLabel", "Days:");
            // The numbers in these tooltips are the ranges stated to the user for the two boxes.
            this.DayCountBox.ToolTip = TaskPlannerText.Format(
                "Team.DayCountToolTip", "How many days to show, from {0} to {1}",
                1, 366);
            this.DaysInPastLabel.Text = TaskPlannerText.Get("Team.DaysInPastLabel", "In the past:");
            this.DaysInPastBox.ToolTip = TaskPlannerText.Format(
                "Team.DaysInPastToolTip", "How many of the shown days come before today, from {0} to {1}",
                0, 365);
            AutomationProperties.SetName(this.DayCountBox, (string)this.DayCountBox.ToolTip);
            AutomationProperties.SetName(this.DaysInPastBox, (string)this.DaysInPastBox.ToolTip);
        }

        // One row per member and one column per period day. Cells hold a member's tasks that
        // day, their absence and a day colour: a band for tasks with a time, a chip with the
        // number of date-only tasks, the absence band, and the day background.
        private void RenderGrid()
        {
            // Recorded before layout so ClockTimer_Tick can compare it with today and redraw after
            // midnight.
            this.renderedToday = DateTime.Today;
            // Clearing drops the running texts of the grid about to be replaced; CreateCellRunning
            // registers the new ones.
            this.gridRunningTexts.Clear();
            List<DateTime> days = this.GetVisibleDays(this.mode, this.anchorDate);
            this.UpdatePeriodTitle(days);

            CalendarRangeData shown = this.GetShownData(days);
            // The filter is applied both to the task list and through the assignee filter id, and
            // running and worked tasks are computed against the current time and local zone.
            // Without a context there are no rows.
            List<TeamRow> rows = this.context == null
                ? new List<TeamRow>()
                : TeamLayout.BuildRows(
                    this.context.Workspace.Members,
                    shown.GetFilteredTasks(this.context.Filter),
                    shown.Vacations,
                    days,
                    this.context.Filter.AssigneeUserId,
                    TimeZoneInfo.Local,
                    shown.GetRunningTasks(this.context.Workspace, this.context.Filter, DateTime.Now, TimeZoneInfo.Local),
                    shown.GetWorkedTasks(this.context.Filter, TimeZoneInfo.Local));

            // Up to a week the columns are wide; longer periods use narrow, compact columns.
            bool isCompact = days.Count > WideLayoutMaxDays;
            double dayMinWidth = isCompact ? CompactDayMinWidth : WideDayMinWidth;

            // The panel is at least as wide as the columns need, plus the width of the rows'
            // vertical scroll bar, which the header reserves in its own column.
            this.TeamLayoutPanel.MinWidth = NameColumnWidth + days.Count * dayMinWidth
                + SystemParameters.VerticalScrollBarWidth;
            this.UpdateTeamLayoutWidth();
            this.BuildTeamHeader(days, shown.WorkCalendar, dayMinWidth, isCompact);
            this.BuildTeamRows(rows, days.Count, shown.WorkCalendar, dayMinWidth, isCompact);

            // The hint shows only when there are members but the filters hide all of them.
            bool anyMembers = this.context != null && this.context.Workspace.Members.Count > 0;
            this.EmptyRowsText.Visibility = anyMembers && rows.Count == 0
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        // The grids' width is the panel's: as wide as the scroll area below the fit size the
        // columns need, and as wide as them above it, so the vertical bar is always past the last
        // column (the headers' own track reserves the same width).
        private void UpdateTeamLayoutWidth()
        {
            // With a scroll area 1200 pixels wide and a minimum of 970, the panel is 1200 and the
            // star columns share the extra width. At 800, the panel stays at 970 and scrolls
            // sideways.
            this.TeamLayoutPanel.Width = Math.Max(this.TeamLayoutPanel.MinWidth, this.TeamScroll.ActualWidth);
        }

        private void TeamScroll_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the panel's width tracking the scroll area whenever it resizes, not only on
            // render.
            this.UpdateTeamLayoutWidth();
        }

        private static void ResetTeamGrid(Grid grid, int dayCount, double dayWidth, bool reserveScrollBar)
        {
            // The children and both definition lists are cleared, so each render builds the grid
            // from nothing.
            grid.Children.Clear();
            grid.ColumnDefinitions.Clear();
            grid.RowDefinitions.Clear();
            // Column 0 is the name column, so day i goes into column i + 1 in both the header and
            // the rows.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(NameColumnWidth) });

            // Equal-share columns with minimums: the period fits the pane when it is wide enough,
            // and the minimums keep the columns legible — scrolling sideways — when it is not.
            for (int i = 0; i < dayCount; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star),
                    MinWidth = dayWidth,
                });
            }

            if (reserveScrollBar)
            {
                // Track for the rows' vertical scroll bar, so the header columns line up with
                // the rows' columns.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(SystemParameters.VerticalScrollBarWidth) });
            }
        }

        private void BuildTeamHeader(List<DateTime> days, TaskPlannerWorkCalendar calendar, double dayWidth, bool isCompact)
        {
            // The header reserves the extra scroll bar column; the rows grid, built with false,
            // does not. This keeps day columns aligned above the rows' vertical scroll bar.
            ResetTeamGrid(this.TeamHeaderGrid, days.Count, dayWidth, true);

            var memberHeader = CalendarVisuals.CreateText(
                TaskPlannerText.Get("Team.MemberColumn", "Member"), 12, CalendarVisuals.SecondaryTextBrush, FontWeights.SemiBold);
            memberHeader.Margin = new Thickness(12, 0, 0, 0);
            this.TeamHeaderGrid.Children.Add(new Border
            {
                BorderBrush = CalendarVisuals.PanelBorderBrush,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Child = memberHeader,
                MinHeight = CompactDayMinWidth,
            });

            // When a compact period spans a month border, the columns get a month label line.
            bool withMonths = isCompact && IsSpanningMonths(days);
            for (int i = 0; i < days.Count; i++)
            {
                string monthLabel = withMonths ? GetMonthLabel(days, i) : null;
                FrameworkElement dayHeader = CreateTeamDayHeader(days[i], calendar, isCompact, monthLabel);
                Grid.SetColumn(dayHeader, i + 1);
                this.TeamHeaderGrid.Children.Add(dayHeader);
            }
        }

        /// <summary>
        /// The year is compared too, so a range from one month to the same month a year later
        /// counts as spanning months.
        /// </summary>
        private static bool IsSpanningMonths(List<DateTime> days)
        {
            DateTime first = days[0];
            DateTime last = days[days.Count - 1];
            return first.Month != last.Month || first.Year != last.Year;
        }

        /// <summary>
        /// The abbreviated month, on the first column of the view and each one that starts a
        /// month after it; empty in between.
        /// </summary>
        private static string GetMonthLabel(List<DateTime> days, int index)
        {
            // Returning an empty string rather than null still adds a label line in
            // CreateTeamDayHeader, so every column of a spanning period has the same header
            // height.
            DateTime day = days[index];
            return index > 0 && day.Day != 1
                ? string.Empty
                : CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(day.Month);
        }

        private static FrameworkElement CreateTeamDayHeader(
            DateTime day, TaskPlannerWorkCalendar calendar, bool isCompact, string monthLabel)
        {
            TaskPlannerWorkDay workDay = CalendarLayout.FindWorkDay(calendar, day);
            // A day with no entry in the work calendar counts as working here.
            bool isNonWorking = workDay != null && !workDay.IsWorkingDay;
            var dayOffKind = workDay != null && workDay.Kind == "day_off";
            var stack = new StackPanel
            {
                HorizontalAlignment = isCompact ? HorizontalAlignment.Center : HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = isCompact ? new Thickness(0, 3, 0, 3) : new Thickness(8, 4, 4, 4)
            };

            // The month abbreviation sits above the weekday and day number.
            if (monthLabel != null)
            {
                stack.Children.Add(CreateMonthLabel(monthLabel));
            }

            stack.Children.Add(CreateTeamDateLine(day, isNonWorking, isCompact));
            // The day-off chip appears only in wide columns; the tooltip below names the day off
            // in both layouts.
            if (dayOffKind && !isCompact)
            {
                Border chip = CalendarVisuals.CreateDayOffLabel(workDay);
                chip.Margin = new Thickness(0, 3, 0, 0);
                stack.Children.Add(chip);
            }

            return new Border
            {
                Background = CalendarVisuals.GetDayBackground(day, isNonWorking),
                BorderBrush = CalendarVisuals.PanelBorderBrush,
                BorderThickness = new Thickness(1, 0, 0, 1),
                MinHeight = CompactDayMinWidth,
                Child = stack,
                ToolTip = dayOffKind ? CalendarVisuals.GetDayOffText(workDay) : null
            };
        }

        private static TextBlock CreateMonthLabel(string text)
        {
            TextBlock label = CalendarVisuals.CreateText(text, 10, CalendarVisuals.AccentDarkBrush, FontWeights.SemiBold);
            label.HorizontalAlignment = HorizontalAlignment.Center;
            return label;
        }

        // The weekday and the day number; the narrow columns take the shortest weekday name
        // and stack it above the number.
        private static StackPanel CreateTeamDateLine(DateTime day, bool isNonWorking, bool isCompact)
        {
            // The current culture supplies the weekday names and the day number digits.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The day must be a date without a time of day to match DateTime.Today.
            bool isToday = day == DateTime.Today;
            var line = new StackPanel { Orientation = isCompact ? Orientation.Vertical : Orientation.Horizontal };
            // Compact columns use the shortest weekday name, stacked vertically above the number;
            // wide columns use the "ddd" abbreviation on one line.
            TextBlock weekday = CalendarVisuals.CreateText(isCompact
                    ? culture.DateTimeFormat.GetShortestDayName(day.DayOfWeek)
                    : day.ToString("ddd", culture),
                11, isToday ? CalendarVisuals.AccentDarkBrush : CalendarVisuals.SecondaryTextBrush, FontWeights.Normal);
            weekday.HorizontalAlignment = HorizontalAlignment.Center;
            line.Children.Add(weekday);

            FrameworkElement dayNumber = CalendarVisuals.CreateDayNumber(day.Day.ToString(culture), isToday,
                isNonWorking ? CalendarVisuals.NonWorkingTextBrush : CalendarVisuals.TitleTextBrush, isCompact ? 12 : 14);
            dayNumber.Margin = isCompact ? new Thickness(0) : new Thickness(6, 0, 0, 0);
            dayNumber.HorizontalAlignment = HorizontalAlignment.Center;
            line.Children.Add(dayNumber);
            return line;
        }

        private void BuildTeamRows(
            List<TeamRow> rows, int dayCount, TaskPlannerWorkCalendar calendar, double dayWidth, bool isCompact)
        {
            // Unlike the header, the rows get no scroll bar column, since their own vertical
            // scroll bar takes that width.
            ResetTeamGrid(this.TeamRowsGrid, dayCount, dayWidth, false);
            // The old hosts are discarded with the old grid, so the map and the frame reference
            // are reset before any new cell is added.
            this.cellHosts.Clear();
            this.selectionFrame = null;

            for (int rowIndex = 0; rowIndex < rows.Count; rowIndex++)
            {
                this.TeamRowsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(RowHeight) });
                this.AddRowHeader(rows[rowIndex], rowIndex);

                for (int dayIndex = 0; dayIndex < rows[rowIndex].Cells.Count; dayIndex++)
                {
                    this.AddCell(rows[rowIndex], rows[rowIndex].Cells[dayIndex], rowIndex, dayIndex, calendar, isCompact);
                }
            }

            // Called after all cells exist, so a selection whose key is still shown gets its frame
            // back in the new host after any re-render or period change.
            this.UpdateSelectionFrame();
        }

        private void AddRowHeader(TeamRow row, int rowIndex)
        {
            // A null member is the unassigned row; the name and avatar helpers receive it as is,
            // and the role line shows the unassigned hint instead.
            TaskPlannerMember member = row.Member;
            var content = new DockPanel { Margin = new Thickness(12, 0, 8, 0) };

            FrameworkElement avatar = CalendarVisuals.CreateAvatar(member, 30);
            avatar.Margin = new Thickness(0, 0, 10, 0);
            DockPanel.SetDock(avatar, Dock.Left);
            content.Children.Add(avatar);

            var label = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            label.Children.Add(CalendarVisuals.CreateText(CalendarVisuals.GetMemberName(member), 13,
                CalendarVisuals.TitleTextBrush, FontWeights.SemiBold));
            string roleText = member == null
                ? TaskPlannerText.Get("Team.UnassignedRowHint", "Tasks without an assignee")
                : TaskPlannerText.GetEnumText("Role", member.Role);
            label.Children.Add(CalendarVisuals.CreateText(roleText, 11, CalendarVisuals.SecondaryTextBrush, FontWeights.Normal));
            content.Children.Add(label);

            Button header = CalendarVisuals.CreateItemButton(content, CalendarVisuals.GetMemberName(member),
                TaskPlannerText.Get("Team.MemberMenuToolTip", "Add a task or a vacation for this member"));
            // Clicking the header opens the menu for this member, using the selected date or
            // today.
            header.Click += (sender, e) => this.ShowMemberMenu(header, member);

            // The header is not a cell, so it opens the same menu on a right click itself.
            header.MouseRightButtonUp += (sender, e) =>
            {
                // Marking the right click handled keeps it from bubbling on after the menu opens.
                e.Handled = true;
                this.ShowMemberMenu(header, member);
            };

            Border background = new Border
            {
                Background = CalendarVisuals.WhiteBrush,
                BorderBrush = CalendarVisuals.GridLineBrush,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Child = header,
            };
            Grid.SetRow(background, rowIndex);
            this.TeamRowsGrid.Children.Add(background);
        }

        private void AddCell(TeamRow row, TeamCell cell, int rowIndex, int dayIndex, TaskPlannerWorkCalendar calendar, bool isCompact)
        {
            // The cell's background uses the work calendar for non-working days, independently of
            // the header's lookup.
            bool isNonWorking = CalendarLayout.IsNonWorkingDay(calendar, cell.Date);
            var content = new Grid();
            // Children of a Grid stack in the order added: the absence band is at the bottom, the
            // busy band above it, and the summary line on top.
            if (cell.Absence != null)
            {
                content.Children.Add(CreateCellAbsence(cell.Absence, row.Member, isCompact));
            }

            if (cell.TimedItems.Count > 0)
            {
                content.Children.Add(this.CreateBusyTrack(cell));
            }

            if (HasCellSummary(cell, isCompact))
            {
                content.Children.Add(this.CreateCellSummary(cell, isCompact));
            }

            var background = new Border
            {
                Background = CalendarVisuals.GetDayBackground(cell.Date, isNonWorking),
                BorderBrush = CalendarVisuals.GridLineBrush,
                BorderThickness = new Thickness(1, 0, 0, 1),
                Child = content,
                Tag = new TeamCellTag(row.Member, cell),
            };
            background.MouseLeftButtonDown += this.TeamCell_MouseLeftButtonDown;
            background.MouseRightButtonUp += this.TeamCell_MouseRightButtonUp;

            var host = new Grid();
            host.Children.Add(background);
            Grid.SetRow(host, rowIndex);
            Grid.SetColumn(host, dayIndex + 1);
            this.TeamRowsGrid.Children.Add(host);
            // The host grid holds the background and later the selection frame, which
            // UpdateSelectionFrame adds on top of it.
            this.cellHosts[GetCellKey(row.Member?.UserId, cell.Date)] = host;
        }

        // The member's absence that day as a band in the kind's colour, with the kind named in
        // the wide layout.
        private static FrameworkElement CreateCellAbsence(TaskPlannerVacation absence, TaskPlannerMember member, bool isCompact)
        {
            // Compact cells show the band in the kind's colour without its name; the tooltip names
            // the absence and the member in both layouts.
            Border band = CalendarVisuals.CreateAbsenceBand(
                absence, isCompact ? null : TaskPlannerText.GetEnumText("AbsenceKind", absence.Kind));
            band.Margin = new Thickness(3);
            band.ToolTip = CalendarVisuals.GetAbsenceText(absence, CalendarVisuals.GetMemberName(member));
            return band;
        }

        private static bool HasCellSummary(TeamCell cell, bool isCompact)
        {
            // This must agree with the conditions in CreateCellSummary so a summary is never added
            // empty. In the compact layout only the tasks chip and the running timer count.
            bool hasWorkedTime = !isCompact && (cell.HasPlannedTimedItems || cell.WorkedMinutes > 0);
            return cell.DateOnlyTasks.Count > 0 || cell.Running != null || hasWorkedTime;
        }

        private FrameworkElement CreateBusyTrack(TeamCell cell)
        {
            // The band from TeamLayout.BandStart to BandEnd, scaled to 0..BandScale.
            var track = new CalendarTimePanel
            {
                Orientation = Orientation.Horizontal,
                RangeStartMinute = 0,
                RangeEndMinute = BandScale,
                LaneGap = 1,
                Height = 10,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(5, 8, 5, 0),
                Background = CalendarVisuals.TrackBrush,
                ToolTip = TaskPlannerText.Format("Team.BusyTrackToolTip", "Busy time between {0} and {1}",
                    CalendarVisuals.FormatTime(DateTime.Today.Add(TeamLayout.BandStart)),
                    CalendarVisuals.FormatTime(DateTime.Today.Add(TeamLayout.BandEnd))),
            };
            // Each timed item gets its fractional span from GetBandSpan, with at least 6% of the
            // band's width. Overlapping items are split into the lanes the item carries.
            foreach (CalendarTimedItem item in cell.TimedItems)
            {
                (double, double) span = TeamLayout.GetBandSpan(item.StartMinute, item.EndMinute, BandMinimumWidth);
                Button bar = this.CreateBusyBar(item);
                CalendarTimePanel.SetPlacement(bar, span.Item1 * BandScale, span.Item2 * BandScale, item.Lane, item.LaneCount);
                track.Children.Add(bar);
            }

            return track;
        }

        private Button CreateBusyBar(CalendarTimedItem item)
        {
            // A running item is never dimmed; other items of done tasks are drawn at half opacity.
            bool isRunning = item.Running != null;
            var fill = new Border
            {
                Background = isRunning ? CalendarVisuals.NowLineBrush : CalendarVisuals.CreateTaskAccent(item.Task),
                CornerRadius = new CornerRadius(2),
                Opacity = !isRunning && item.Task.IsDone ? 0.5 : 1,
            };

            // The kind of button follows a fixed precedence: running timer, then worked entry,
            // then plain task.
            if (isRunning)
            {
                return this.CreateRunningButton(item.Running, fill);
            }

            if (item.Worked != null)
            {
                return this.CreateWorkedButton(item.Worked, fill);
            }

            return this.CreateTaskButton(item.Task, fill);
        }

        // A worked time entry: the task's button with the worked line added to its tooltip.
        private Button CreateWorkedButton(CalendarWorkedTask entry, UIElement content)
        {
            // The member of the worked entry is looked up by its UserId, and their worked line is
            // appended to the task's tooltip.
            Button button = this.CreateTaskButton(entry.Task, content);
            TaskPlannerMember member = this.context?.Workspace.FindMember(entry.UserId);
            button.ToolTip = CalendarVisuals.AppendLines(
                (string)button.ToolTip, new[] { CalendarVisuals.GetWorkedLine(entry, member) });
            return button;
        }

        // The bottom line of a cell: a chip with the date-only tasks, the planned and worked
        // time of the day in the wide layout, and the member's running timer.
        private FrameworkElement CreateCellSummary(TeamCell cell, bool isCompact)
        {
            // The left margin narrows in compact cells to leave room for the short chip.
            var summary = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(isCompact ? 2 : 5, 0, 2, 6),
            };

            // The chip, the planned time, the worked time and the running timer are added in this
            // fixed order, each only when it applies.
            if (cell.DateOnlyTasks.Count > 0)
            {
                summary.Children.Add(this.CreateTasksChip(cell, isCompact));
            }

            // The planned time of the day's tasks with a time.
            if (!isCompact && cell.HasPlannedTimedItems)
            {
                TextBlock busy = CalendarVisuals.CreateText(TaskPlannerText.FormatDuration(cell.BusyMinutes), 11,
                    CalendarVisuals.SecondaryTextBrush, FontWeights.Normal);
                busy.ToolTip = TaskPlannerText.Get("Team.BusyTimeToolTip", "Planned time of tasks with a time");
                summary.Children.Add(busy);
            }

            // The time the day's time entries add up to.
            if (!isCompact && cell.WorkedMinutes > 0)
            {
                summary.Children.Add(CreateWorkedTimeText(cell.WorkedMinutes));
            }

            if (cell.Running != null)
            {
                summary.Children.Add(this.CreateCellRunning(cell.Running, isCompact));
            }

            // Spacing between the adjacent parts.
            for (int i = 1; i < summary.Children.Count; i++)
            {
                ((FrameworkElement)summary.Children[i]).Margin =
                    new Thickness(isCompact ? 3 : 6, 0, 0, 0);
            }

            return summary;
        }

        private static TextBlock CreateWorkedTimeText(int minutes)
        {
            TextBlock text = CalendarVisuals.CreateText(
                "✓ " + TaskPlannerText.FormatDuration(minutes), 11,
                CalendarVisuals.MainTextBrush, FontWeights.SemiBold);
            text.ToolTip = TaskPlannerText.Get("Team.WorkedTimeToolTip", "Time worked this day by time entries");
            return text;
        }

        // The member working now, on the cell's day; opens the task like the banner does.
        private Button CreateCellRunning(CalendarRunningTask entry, bool isCompact)
        {
            var content = new StackPanel { Orientation = Orientation.Horizontal, Height = 20 };
            content.Children.Add(CalendarVisuals.CreateRunningDot());
            // The compact layout shows only the dot, with no counted time.
            if (!isCompact)
            {
                // The counted time; the compact layout has no room for it.
                TextBlock time = this.gridRunningTexts.Create(
                    entry.Activity, 11, this.context?.Workspace.ActivitiesServerTime, GetServerNow());
                time.Margin = new Thickness(4, 0, 0, 0);
                content.Children.Add(time);
            }

            // The signed-in planner's own timer as the narrower 18 px stop button beside the time;
            // another member's activity keeps the card untouched.
            this.AddMyTimerStopButton(content, entry.Activity, entry.Task, 18, new Thickness(4, 0, 0, 0));
            return this.CreateRunningButton(entry, content);
        }

        private Button CreateRunningButton(CalendarRunningTask entry, UIElement content)
        {
            // The member is the activity's user, who may differ from the row's member if the two
            // lists disagree.
            TaskPlannerMember member = this.context?.Workspace.FindMember(entry.Activity.UserId);
            Button button = CalendarVisuals.CreateRunningButton(entry, member, content);
            // Clicking opens the task that is being timed.
            button.Click += (sender, e) => this.OpenTask(entry.Task.Id);
            return button;
        }

        private Button CreateTasksChip(TeamCell cell, bool isCompact)
        {
            int count = cell.DateOnlyTasks.Count;
            // Compact chips show only the number; wide chips show "1 task" or the counted form.
            string countText = isCompact
                ? count.ToString(CultureInfo.CurrentCulture)
                : count == 1
                    ? TaskPlannerText.Get("Calendar.OneTaskText", "1 task")
                    : TaskPlannerText.Format("Calendar.TaskCountFormat", "{0} tasks", count);
            var chip = new Border
            {
                Background = CalendarVisuals.WhiteBrush,
                BorderBrush = CalendarVisuals.PanelBorderBrush,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(9),
                Padding = new Thickness(6, 0, 6, 0),
                MinWidth = 20,
                Height = 20,
                Child = CreateTasksChipContent(cell, countText, isCompact),
            };

            // The tooltip lists the tasks, one per line.
            string allTasks = string.Join(Environment.NewLine, cell.DateOnlyTasks.Select(GetTaskListLine));
            Button button = CalendarVisuals.CreateItemButton(chip, countText, allTasks);
            // The click goes through OpenDateOnlyTasks, which opens a single task directly and
            // shows a menu for two or more.
            button.Click += (sender, e) => this.OpenDateOnlyTasks(button, cell.DateOnlyTasks);
            return button;
        }

        private UIElement CreateTasksChipContent(TeamCell cell, string text, bool isCompact)
        {
            var count = CalendarVisuals.CreateText(text, 11, CalendarVisuals.MainTextBrush, FontWeights.SemiBold);
            // A timer appears only in a wide cell with exactly one date-only task.
            // CreateTimerButton may still return null, in which case the count is shown alone.
            Button timer = cell.DateOnlyTasks.Count == 1 && !isCompact
                ? this.CreateTimerButton(cell.DateOnlyTasks[0], 16)
                : null;
            if (timer == null)
            {
                return count;
            }

            // The negative right margin pulls the timer into the chip's right padding.
            timer.Margin = new Thickness(4, 0, -4, 0);
            return new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = { count, timer }
            };
        }

        private static string GetTaskListLine(TaskPlannerTask task)
        {
            const string bulletMark = "• ";
            // A line reads "• " and the title, followed by " — " and the formatted duration only
            // when LoggedMinutes is above zero.
            string separatedLine = bulletMark + task.Title;
            bool addLoggedMinutes = task.LoggedMinutes > 0;
            if (addLoggedMinutes)
            {
                separatedLine += " — " + TaskPlannerText.FormatDuration(task.LoggedMinutes);
            }

            return separatedLine;
        }

        /// <summary>
        /// Opens a single date-only task at once, or offers the day's tasks as a menu with each
        /// one's own timer button; picking a row outside the timer opens the task.
        /// </summary>
        private void OpenDateOnlyTasks(UIElement target, List<TaskPlannerTask> tasks)
        {
            // A single task opens directly without a menu.
            if (tasks.Count == 1)
            {
                this.OpenTask(tasks[0].Id);
                return;
            }

            // The menu opens below the chip, with one item per task in list order.
            var menu = new ContextMenu { PlacementTarget = target, Placement = PlacementMode.Bottom };
            foreach (TaskPlannerTask task in tasks)
            {
                menu.Items.Add(this.CreateTaskMenuItem(menu, task));
            }

            menu.IsOpen = true;
        }

        // The task header with the member's own timer button ahead of the title; the button's
        // click closes the menu itself while the row beside it opens the task.
        private MenuItem CreateTaskMenuItem(ContextMenu menu, TaskPlannerTask task)
        {
            // Picking the row itself opens the task.
            MenuItem item = CalendarVisuals.CreateMenuItem(task.Title, true, null, () => this.OpenTask(task.Id));
            Button timer = TaskTimerButton.CreateFor(this, this.context, task, 18, typeof(MenuItem));
            if (timer == null)
            {
                return item;
            }

            // Registered with handledEventsToo set to true, so the menu closes even when the timer
            // button marks its own click handled.
            timer.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((sender, e) => menu.IsOpen = false), true);
            item.Icon = timer;
            return item;
        }

        private Button CreateTaskButton(TaskPlannerTask task, UIElement content)
        {
            TaskPlannerActivity activity = this.context == null
                ? null
                : CalendarTaskTime.FindActivity(this.context.Workspace.Activities, task.Id, this.context.CurrentUserId);
            TaskPlannerMember member = activity == null
                ? null
                : this.context.Workspace.FindMember(activity.UserId);
            const string dayHint = "";

            // The tooltip adds the task's logged time and its running timer.
            string toolTip = CalendarVisuals.AppendLines(
                CalendarVisuals.GetTaskToolTip(task, dayHint, TimeZoneInfo.Local),
                CalendarVisuals.GetTimeToolTipLines(task.LoggedMinutes, activity, member));
            Button button = CalendarVisuals.CreateItemButton(content, task.Title, toolTip);
            button.Click += (sender, e) => this.OpenTask(task.Id);
            return button;
        }

        private void TeamCell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The tag was set in AddCell, so the cast holds for every cell background.
            TeamCellTag tag = (TeamCellTag)((FrameworkElement)sender).Tag;
            // Focusing the view lets its key handler receive shortcuts after a click in the grid.
            this.Focus();
            e.Handled = true;
            // The second press of a double click creates a task. The first press has already
            // selected the cell, and CreateTaskFor selects it again.
            if (e.ClickCount >= 2)
            {
                // A double click creates a task for the cell's member and day.
                this.CreateTaskFor(tag.Member, tag.Cell.Date);
                return;
            }

            this.SelectCell(tag.Member, tag.Cell.Date);
        }

        // The cell's menu: what can be done with this member and this day. A chip or bar
        // underneath keeps its own right-click handling.
        private void TeamCell_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The menu is not shown for clicks on an inner button, such as a chip or bar, so that
            // button keeps its own handling.
            var background = (FrameworkElement)sender;
            if (CalendarVisuals.IsInsideButton(e.OriginalSource as DependencyObject, background))
            {
                return; // The button inside handles the click from here.
            }

            TeamCellTag tag = (TeamCellTag)background.Tag;
            e.Handled = true;
            // The clicked cell becomes the selection before the menu opens.
            this.SelectCell(tag.Member, tag.Cell.Date);

            var menu = new ContextMenu { PlacementTarget = background, Placement = PlacementMode.MousePoint };
            this.AddTaskAndVacationItems(menu, tag.Member, tag.Cell.Date, tag.Cell.Absence);
            menu.IsOpen = true;
        }

        private void ShowMemberMenu(UIElement target, TaskPlannerMember member)
        {
            // The member header has no day of its own, so the selected date is used, or today
            // without a selection.
            DateTime date = this.hasSelection ? this.selectedDate : DateTime.Today;
            var menu = new ContextMenu { PlacementTarget = target, Placement = PlacementMode.Bottom };
            // No absence is passed, so this menu never offers to open one.
            this.AddTaskAndVacationItems(menu, member, date, null);
            menu.IsOpen = true;
        }

        private void AddTaskAndVacationItems(
            ContextMenu menu, TaskPlannerMember member, DateTime date, TaskPlannerVacation absence)
        {
            // The day and month in the current culture's format.
            string dateText = CalendarVisuals.FormatDayMonth(date);
            // The create item is built with the permission result and a hint explaining a refusal,
            // so it appears on the menu either way.
            menu.Items.Add(CalendarVisuals.CreateMenuItem(
                TaskPlannerText.Format("Team.NewTaskForFormat", "New task for {0} on {1}", CalendarVisuals.GetMemberName(member), dateText),
                this.CanCreateTaskFor(member),
                TaskPlannerText.Get("Team.AssignDeniedHint", "You can't create tasks for this member in this business."),
                () => this.CreateTaskFor(member, date)));
            // The vacation item is left out for the unassigned row.
            if (member != null)
            {
                menu.Items.Add(CalendarVisuals.CreateMenuItem(
                    TaskPlannerText.Get("Calendar.AddVacationMenu", "Add vacation…"),
                    this.CanAddVacationFor(member),
                    TaskPlannerText.Get("Team.VacationDeniedHint", "Only the owner and managers can add absences for other members."),
                    () => this.AddVacationFor(member, date)));
            }

            // Only the cell menu passes an absence, and only for a day that has one.
            if (absence != null)
            {
                menu.Items.Add(CalendarVisuals.CreateMenuItem(
                    TaskPlannerText.Get("Team.OpenAbsenceMenu", "Open absence…"),
                    true,
                    null,
                    () => this.OpenAbsence(absence)));
            }
        }

        private void SelectCell(TaskPlannerMember member, DateTime date)
        {
            this.hasSelection = true;
            this.selectedMemberId = member?.UserId;
            // The time of day is dropped so the key matches the cell keys, which use the date
            // alone.
            this.selectedDate = date.Date;
            this.UpdateSelectionFrame();
        }

        private TaskPlannerMember GetSelectedMember()
        {
            if (this.context == null)
            {
                return null;
            }

            if (!this.hasSelection)
            {
                // Without a selection the signed-in user's member is used, which FindMember may
                // not find.
                return this.context.Workspace.FindMember(this.context.CurrentUserId);
            }

            // A selection without a member id is the unassigned row, so null is returned on
            // purpose here.
            return this.selectedMemberId.HasValue
                ? this.context.Workspace.FindMember(this.selectedMemberId.Value)
                : null;
        }

        private void UpdateSelectionFrame()
        {
            // The old frame is removed from whichever host it sits in; hosts from an earlier
            // render are simply left behind.
            if (this.selectionFrame?.Parent is Panel oldHost)
            {
                oldHost.Children.Remove(this.selectionFrame);
            }

            // When the selected cell is not shown, for example after moving to another period or
            // when the filter hides its row, no frame is drawn but the selection is kept.
            if (!this.hasSelection || !this.cellHosts.TryGetValue(GetCellKey(this.selectedMemberId, this.selectedDate), out Grid host))
            {
                return;
            }

            this.selectionFrame = new Border
            {
                BorderBrush = CalendarVisuals.AccentBrush,
                BorderThickness = new Thickness(2),
                IsHitTestVisible = false,
            };
            host.Children.Add(this.selectionFrame);
        }

        private static string GetCellKey(int? memberId, DateTime date)
        {
            // Member 42 gives "42|yyyy-MM-dd" and the unassigned row gives "none|yyyy-MM-dd". The
            // invariant culture keeps the keys the same in every culture.
            return (memberId?.ToString(CultureInfo.InvariantCulture) ?? "none") + "|"
                + date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
        #region now working

        private void RenderNowWorking()
        {
            this.NowWorkingPanel.Children.Clear();
            // The time texts are cleared with the chips they belong to, so clock ticks only update
            // chips that are shown.
            this.activityTimeTexts.Clear();
            IReadOnlyList<TaskPlannerActivity> activities = this.context?.Workspace.Activities
                ?? new TaskPlannerActivity[0];
            foreach (TaskPlannerActivity activity in activities)
            {
                this.NowWorkingPanel.Children.Add(this.CreateActivityChip(activity));
            }

            // The "nobody is working" text needs an attached context; a detached view shows
            // neither chips nor that text.
            this.NowWorkingEmptyText.Visibility = this.context != null && activities.Count == 0
                ? Visibility.Visible
                : Visibility.Collapsed;
            // The next refresh is planned from the activities and the server time they were
            // fetched at, falling back to the server's current time. A detached view plans none.
            this.nextActivityRefresh = this.context == null
                ? null
                : (DateTimeOffset?)TeamLayout.GetNextActivityRefresh(
                    activities, this.context.Workspace.ActivitiesServerTime ?? GetServerNow());
        }

        private Button CreateActivityChip(TaskPlannerActivity activity)
        {
            TaskPlannerMember member = this.context.Workspace.FindMember(activity.UserId);
            ChipColors colors = GetChipColors(activity);

            const string withoutName = "";

            var content = new StackPanel { Orientation = Orientation.Horizontal };
            content.Children.Add(CalendarVisuals.CreateAvatar(member, 24));
            content.Children.Add(CreateChipText(CalendarVisuals.GetMemberName(member), colors.Text, FontWeights.SemiBold, 150));
            content.Children.Add(CreateChipText(activity.TaskTitle, colors.Text, FontWeights.Normal, 240));
            // The glyph is drawn in the chip's text colour.
            content.Children.Add(CreateCountingGlyph(activity.IsCountingNow, colors.Text));
            // The time text starts empty and is filled by UpdateActivityTime just below, then
            // again on every clock tick.
            TextBlock timeText = CreateChipText(withoutName, colors.Time, FontWeights.SemiBold, 160);
            timeText.Margin = new Thickness(4, 0, 0, 0);
            content.Children.Add(timeText);
            this.activityTimeTexts.Add(new Tuple<TextBlock, TaskPlannerActivity>(timeText, activity));
            this.UpdateActivityTime(timeText, activity);
            if (activity.IsOvertime)
            {
                content.Children.Add(CreateOvertimePill());
            }

            // The signed-in planner's own timer gets a stop button; another member's chip only
            // opens the task.
            this.AddMyTimerStopButton(content, activity, CalendarTaskTime.CreateTask(activity), 20, new Thickness(8, 0, -6, 0));

            Button button = CalendarVisuals.CreateItemButton(new Border
            {
                Background = colors.Background,
                BorderBrush = colors.Border,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(16),
                Padding = new Thickness(4, 3, 10, 3),
                Child = content,
            }, GetActivityAutomationName(activity, member), GetActivityToolTip(activity, member));
            button.Margin = new Thickness(0, 2, 8, 2);
            button.Click += (sender, e) => this.OpenTask(activity.TaskId);
            return button;
        }

        /// <summary>
        /// Long-running timers show in warning colours to managers; counting timers are white
        /// and paused ones grey.
        /// </summary>
        private ChipColors GetChipColors(TaskPlannerActivity activity)
        {
            // The warning colours need both a long-running timer and a manager viewer; other
            // viewers see the normal counting or paused colours.
            if (activity.IsLongRunning && this.context.IsManager)
            {
                return new ChipColors(
                    CalendarVisuals.WarningBackgroundBrush, CalendarVisuals.WarningBorderBrush,
                    CalendarVisuals.WarningTextBrush, CalendarVisuals.WarningTextBrush);
            }

            return activity.IsCountingNow
                ? new ChipColors(
                    CalendarVisuals.WhiteBrush, CalendarVisuals.PanelBorderBrush,
                    CalendarVisuals.MainTextBrush, CalendarVisuals.AccentDarkBrush)
                : new ChipColors(
                    CalendarVisuals.PausedBackgroundBrush, CalendarVisuals.PanelBorderBrush,
                    CalendarVisuals.PausedTextBrush, CalendarVisuals.PausedTextBrush);
        }

        private static TextBlock CreateChipText(string text, Brush brush, FontWeight weight, double maxWidth)
        {
            TextBlock textBlock = CalendarVisuals.CreateText(text, 12, brush, weight);
            // MaxWidth caps long names and titles; for example, a task title takes at most 240
            // pixels of the chip.
            textBlock.MaxWidth = maxWidth;
            textBlock.Margin = new Thickness(6, 0, 0, 0);
            return textBlock;
        }

        // A dot for a timer that is counting; two bars for a paused one.
        private static FrameworkElement CreateCountingGlyph(bool isCounting, Brush pausedBrush)
        {
            // The counting dot uses the now-line brush; the paused bars use the passed brush.
            return isCounting
                ? (FrameworkElement)new Ellipse
                {
                    Width = 8, Height = 8, Fill = CalendarVisuals.NowLineBrush,
                    Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center
                }
                : new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Children =
                    {
                        new Rectangle { Width = 3, Height = 10, Fill = pausedBrush, Margin = new Thickness(0, 0, 2, 0) },
                        new Rectangle { Width = 3, Height = 10, Fill = pausedBrush },
                    },
                };
        }

        /// <summary>
        /// The signed-in planner's own timer button at the end of a running row. Another
        /// member's running activity keeps the row untouched.
        /// </summary>
        private void AddMyTimerStopButton(
            Panel content, TaskPlannerActivity activity, TaskPlannerTask task, double size, Thickness margin)
        {
            // Only the signed-in user's own activity gets a stop button; others return with the
            // row unchanged.
            if (this.context == null || activity.UserId != this.context.CurrentUserId)
            {
                return;
            }

            // CreateTimerButton may return null, in which case nothing is added.
            Button timer = this.CreateTimerButton(task, size);
            if (timer == null)
            {
                return;
            }

            timer.Margin = margin;
            content.Children.Add(timer);
        }

        private Button CreateTimerButton(TaskPlannerTask task, double size)
        {
            // The grid and the strip pass typeof(Button) here, while the task menu passes
            // typeof(MenuItem) for its items.
            return TaskTimerButton.CreateFor(this, this.context, task, size, typeof(Button));
        }

        private static Border CreateOvertimePill()
        {
            return new Border
            {
                Background = CalendarVisuals.OvertimeBackgroundBrush,
                BorderBrush = CalendarVisuals.OvertimeBrush,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(6, 0, 6, 0),
                Margin = new Thickness(8, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = CalendarVisuals.CreateText(TaskPlannerText.Get("Team.OvertimePill", "Overtime"), 11,
                    CalendarVisuals.OvertimeTextBrush, FontWeights.SemiBold),
            };
        }

        /// <summary>Updates the shown running times.</summary>
        private void UpdateActivityTimes()
        {
            // Every chip of the strip is recomputed from its activity, so paused chips update
            // their text too.
            foreach (Tuple<TextBlock, TaskPlannerActivity> pair in this.activityTimeTexts)
            {
                TextBlock textBlock = pair.Item1;
                TaskPlannerActivity activity = pair.Item2;
                this.UpdateActivityTime(textBlock, activity);
            }

            // The running times in the team grid keep pace the same way.
            this.gridRunningTexts.Update(this.context?.Workspace.ActivitiesServerTime, GetServerNow());
        }

        private void UpdateActivityTime(TextBlock text, TaskPlannerActivity activity)
        {
            DateTimeOffset? serverTime = this.context?.Workspace.ActivitiesServerTime;
            // The counted minutes come from the activity, the server time the activities were
            // fetched at, and the server's current time. A paused timer shows the same duration
            // inside the paused format.
            string timeText = TaskPlannerText.FormatDuration(
                TeamLayout.GetCountedMinutes(activity, serverTime, GetServerNow()));
            text.Text = activity.IsCountingNow
                ? timeText
                : TaskPlannerText.Format("Team.PausedFormat", "Paused · {0}", timeText);
        }

        /// <summary>
        /// Refreshes the activities once the planned refresh time has passed. Only one refresh
        /// runs at a time.
        /// </summary>
        private async void RefreshActivitiesWhenDue()
        {
            // The context is captured so the fallback below applies only if the view still has the
            // same context after the await.
            TaskPlannerContext currentContext = this.context;
            if (currentContext == null || this.isActivityRefreshRunning || !this.nextActivityRefresh.HasValue)
            {
                return;
            }

            // The comparison uses the server clock, the same clock the refresh time was planned
            // with.
            if (GetServerNow() < this.nextActivityRefresh.Value)
            {
                return;
            }

            this.isActivityRefreshRunning = true;
            // Cleared before awaiting, so each later tick returns early until something plans a
            // new time.
            this.nextActivityRefresh = null;
            try
            {
                await currentContext.Workspace.RefreshActivitiesAsync();
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Trace.TraceWarning("[PLANTEAM-003] Team activities could not be refreshed. " + ex.Message);
            }
            finally
            {
                // The flag is reset in finally, so a failed refresh does not block later ones.
                this.isActivityRefreshRunning = false;
            }

            // When the refresh planned no next one, the next attempt is in five minutes.
            if (currentContext == this.context && !this.nextActivityRefresh.HasValue)
            {
                this.nextActivityRefresh = GetServerNow().AddMinutes(5);
            }
        }

        private static DateTimeOffset GetServerNow()
        {
            // Every running time and refresh time in this view is measured on this server clock
            // rather than the local one.
            return TaskPlannerStatusService.Current.GetServerNow();
        }

        private string GetActivityAutomationName(TaskPlannerActivity activity, TaskPlannerMember member)
        {
            // Used both as the chip's automation name and as the first tooltip line.
            return TaskPlannerText.Format("Team.WorkingOnFormat", "{0} is working on {1}",
                CalendarVisuals.GetMemberName(member), activity.TaskTitle);
        }

        private string GetActivityToolTip(TaskPlannerActivity activity, TaskPlannerMember member)
        {
            var lines = new List<string>();
            lines.Add(this.GetActivityAutomationName(activity, member));
            if (!string.IsNullOrEmpty(activity.ProjectTitle))
            {
                lines.Add(TaskPlannerText.Format("Calendar.ProjectFormat", "Project: {0}", activity.ProjectTitle));
            }

            // A manager sees "Running since" for a long-running timer; everyone else sees
            // "Started".
            bool isLongRunning = activity.IsLongRunning && this.context.IsManager;
            lines.Add(isLongRunning
                ? TaskPlannerText.Format("Team.RunningSinceFormat", "Running since {0}", FormatMoment(activity.StartedAt))
                : TaskPlannerText.Format("Team.StartedFormat", "Started: {0}", FormatMoment(activity.StartedAt)));
            if (!activity.IsCountingNow)
            {
                lines.Add(TaskPlannerText.Get("Team.PausedToolTip", "Paused (outside working hours)"));
            }

            if (!activity.IsCountingNow)
            {
                if (activity.NextCountingAt.HasValue)
                {
                    lines.Add(TaskPlannerText.Format("Team.ResumesFormat", "Resumes: {0}", FormatMoment(activity.NextCountingAt.Value)));
                }
            }

            // The overtime line is added independently of the paused lines.
            if (activity.IsOvertime)
            {
                lines.Add(TaskPlannerText.Get("Team.OvertimeToolTip", "Started outside working hours, so it counts as overtime"));
            }

            lines.Add(TaskPlannerText.Get("Team.OpenTaskHint", "Click to open the task"));
            return string.Join(Environment.NewLine, lines);
        }

        private static string FormatMoment(DateTimeOffset moment)
        {
            // The moment is converted to local time by TaskPlannerSchedule and shown with the
            // culture's short date and time pattern.
            return TaskPlannerSchedule.ToLocal(moment).ToString("g", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Four brushes for one chip: the fill, the outline, the name and title text, and the
        /// running time text.
        /// </summary>
        private sealed class ChipColors
        {
            public ChipColors(Brush background, Brush border, Brush text, Brush time)
            {
                this.Background = background;
                this.Border = border;
                this.Text = text;
                this.Time = time;
            }

            public Brush Background { get; }

            public Brush Border { get; }

            public Brush Text { get; }

            public Brush Time { get; }
        }

        /// <summary>
        /// Stored on each cell background's Tag. Member is null on the unassigned row.
        /// </summary>
        private sealed class TeamCellTag
        {
            public TeamCellTag(TaskPlannerMember member, TeamCell cell)
            {
                this.Member = member;
                this.Cell = cell;
            }

            public TaskPlannerMember Member { get; }

            public TeamCell Cell { get; }
        }
        #endregion
    }
}
