using System;
using System.Collections.Generic;
using System.Diagnostics;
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
    /// Task calendar. Week, month and year modes. A double click creates a task,
    /// a right-click opens a context menu, dragging reschedules a task.
    /// </summary>
    public partial class TaskCalendarView : UserControl, ITaskPlannerSubview
    {
        private const string ModeWeek = "week";
        private const string ModeMonth = "month";
        private const string ModeYear = "year";

        private const string CancelledErrorCode = "REQUEST_CANCELLED";
        private const double TimerButtonSize = 16;

        private const double HourHeight = 48;
        private const double GutterWidth = 56;
        private const double DayMinWidth = 120;
        private const double AllDayRowHeight = 24;
        private const double MinBlockHeight = 20;
        private const int InitialScrollHour = 7;
        private const int MinBlockMinutes = 25;
        private const int MonthItemsPerDay = 3;
        private const int MonthAbsencePills = 4;
        private const double MonthCellMinHeight = 118;
        private const double MonthItemHeight = 19;
        private const double YearCellSize = 20;
        private const double YearCellHitSize = 24;
        private const double DragScrollZone = 32;
        private const double MaxDragScrollStep = 20;
        private const double DraggedSourceOpacity = 0.4;
        private const int MinutesPerDay = 1440;

        private static readonly TimeSpan ReloadDelay = TimeSpan.FromMilliseconds(300);
        private static readonly TimeSpan ClockInterval = TimeSpan.FromSeconds(30);

        private readonly DispatcherTimer reloadTimer;
        private readonly DispatcherTimer clockTimer;

        //The last selected mode is used again when the calendar is opened.
        private static string sessionMode = ModeWeek;

        private TaskPlannerContext context;
        private CalendarRangeLoader loader;
        private CalendarRangeData data;
        private TimeSpan? selectedTime;
        private string mode = ModeWeek;
        private DateTime anchorDate = DateTime.Today;
        private DateTime selectedDate = DateTime.Today;
        private DateTime renderedToday = DateTime.Today;
        private bool isDirty = true;
        private int loadVersion;
        private readonly Dictionary<DateTime, CalendarTimePanel> weekPanels = new Dictionary<DateTime, CalendarTimePanel>();
        private readonly List<(FrameworkElement Block, CalendarTimedItem Item)> runningBlocks =
            new List<(FrameworkElement Block, CalendarTimedItem Item)>();
        private readonly RunningTimeTexts runningTexts = new RunningTimeTexts();
        private bool isWeekScrollPending = true;

        //Tasks whose move is being saved - another drag of the same task is ignored meanwhile.
        private readonly HashSet<int> reschedulingTaskIds = new HashSet<int>();

        //Current drag session, the auto-scroll timer of the week body and the denied hint.
        private CalendarDragSession drag;
        private DispatcherTimer dragScrollTimer;
        private ToolTip dragDeniedToolTip;

        public TaskCalendarView()
        {
            this.InitializeComponent();
            // Background priority lets input and layout run before a reload.
            reloadTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = ReloadDelay };
            reloadTimer.Tick += this.ReloadTimer_Tick;
            clockTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = ClockInterval };
            clockTimer.Tick += this.ClockTimer_Tick;
            this.ApplyLocalization();
            // Checking the button raises ModeButton_Checked, which renders. There is no loader
            // yet, so nothing is loaded.
            this.GetModeButton(sessionMode).IsChecked = true;
        }

        //Attaches business-specific state.
        void ITaskPlannerSubview.Attach(TaskPlannerContext newContext)
        {
            this.DetachContext();
            if (newContext == null) return;
            context = newContext;
            loader = new CalendarRangeLoader(context.Workspace);
            context.Workspace.Changed += this.Workspace_Changed;
            context.Filter.Changed += this.Filter_Changed;
            context.AccessChanged += this.Context_AccessChanged;
            LocalizationService.Current.LanguageChanged += this.Localization_LanguageChanged;
            isDirty = true;
            isWeekScrollPending = true;
            if (this.IsVisible) this.RequestReload();
        }

        //Detaches business-specific state.
        void ITaskPlannerSubview.Detach()
        {
            this.DetachContext();
        }

        //Refreshes visible data when the tab is shown.
        void ITaskPlannerSubview.OnShown()
        {
            clockTimer.Start();
            this.Focus();
            // Clean data is only redrawn, since today or the filter may have changed while the tab
            // was hidden.
            if (isDirty) this.RequestReload(); else this.Render();
        }

        //Returns the create task dialog defaults.
        TaskEditorDefaults ITaskPlannerSubview.GetNewTaskDefaults()
        {
            return this.CreateDefaults(selectedDate, mode == ModeWeek ? selectedTime : null);
        }

        //Navigates to a specific task planner target.
        void ITaskPlannerSubview.Navigate(TaskPlannerTarget target)
        {
        }

        //Releases everything tied to the business workspace (timers, events, loader, rendered data).
        private void DetachContext()
        {
            // The drag is stopped first, so its capture and cursor override don't outlive the
            // context.
            this.StopCalendarDrag();
            reloadTimer.Stop();
            clockTimer.Stop();
            if (context != null)
            {
                context.Workspace.Changed -= this.Workspace_Changed;
                context.Filter.Changed -= this.Filter_Changed;
                context.AccessChanged -= this.Context_AccessChanged;
                LocalizationService.Current.LanguageChanged -= this.Localization_LanguageChanged;
            }
            context = null;
            loader = null;
            data = null;
            // Bumping the version here invalidates any load still in flight, so its result can't
            // bring back data for the old workspace.
            loadVersion++;
            this.HideLoadError();
            // With data cleared, the render shows empty grids of the current period.
            this.Render();
        }

        //Workspace cache changed (own save or another user notification).
        private void Workspace_Changed(object sender, TaskPlannerChangedEventArgs e)
        {
            if (IsCalendarEntity(e.Entity))
            {
                // Cached ranges are dropped, so the next load and the prefetch fetch fresh data.
                loader?.Clear();
                isDirty = true;
                //A burst of changes is merged into one delayed reload.
                if (this.IsVisible) this.RestartReloadTimer();
                return;
            }
            //Avatars may have been updated without a reload.
            if ((e.Entity == "member" || e.Entity == "activity")
                && this.IsVisible && drag == null) this.Render();
        }

        //Reports whether the entity affects the calendar's loaded range.
        private static bool IsCalendarEntity(string entity)
        {
            return entity == "task" || entity == "vacation"
                || entity == "settings" || entity == "schedule"
                || entity == "workspace" || entity == "work_log";
        }

        //Filter changed.
        private void Filter_Changed(object sender, EventArgs e)
        {
            if (this.IsVisible) this.Render();
        }

        //Access to the business changed - task data does not need to be reloaded.
        private void Context_AccessChanged(object sender, EventArgs e)
        {
            if (this.IsVisible) this.Render();
        }

        //Application language changed.
        private void Localization_LanguageChanged(object sender, EventArgs e)
        {
            // LanguageChanged may be raised on another thread. Updates are marshalled to the UI
            // thread unless the dispatcher is shutting down.
            if (this.Dispatcher.CheckAccess()) this.ApplyLocalization();
            else if (!this.Dispatcher.HasShutdownStarted) this.Dispatcher.BeginInvoke((Action)this.ApplyLocalization);
        }

        //Hiding the calendar stops dragging, the clock and the day popup; showing it reloads pending changes.
        private void OnCalendarVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.IsVisible)
            {
                this.StopCalendarDrag();
                clockTimer.Stop();
                DayItemsPopup.IsOpen = false;
                return;
            }
            clockTimer.Start();
            // Changes that arrived while the calendar was hidden are loaded through the debounce
            // timer, so showing and a following change cause one load.
            if (isDirty && context != null) this.RestartReloadTimer();
        }

        //Updates the running clock within the visible calendar.
        private void ClockTimer_Tick(object sender, EventArgs e)
        {
            // A date change since the last render redraws everything. Today's highlight and the
            // now line then move to the new day.
            if (renderedToday != DateTime.Today)
            {
                //The application was left open across midnight.
                this.Render();
                return;
            }
            // The now line exists only in week mode.
            if (mode == ModeWeek) this.UpdateNowLine();
            this.UpdateRunningTime();
        }

        //Loads the visible range.
        private async void RequestReload()
        {
            reloadTimer.Stop();
            try
            {
                await this.LoadVisibleRangeAsync();
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Trace.TraceWarning("[PLANCAL-006] Calendar period could not be shown. " + ex.Message);
            }
        }

        //Delays the reload so that repeated changes cause only one.
        private void RestartReloadTimer()
        {
            reloadTimer.Stop();
            reloadTimer.Start();
        }

        //Start of debounced reload.
        private void ReloadTimer_Tick(object sender, EventArgs e)
        {
            this.RequestReload();
        }

        //Loads the visible range and warms the cache for the next period.
        private async Task LoadVisibleRangeAsync()
        {
            CalendarRangeLoader currentLoader = loader;
            if (currentLoader == null) return;
            (DateTime from, DateTime to) = GetVisibleRange(mode, anchorDate);
            // Each load takes a new version number. A result that comes back after a newer load
            // has started, or after the loader was swapped, is dropped, so an older period never
            // overwrites a newer one.
            int version = ++loadVersion;
            ChatOperationResult<CalendarRangeData> result = await LoadSafelyAsync(currentLoader, from, to, IsWorkShown(mode));
            // The version or loader can change while the await is pending: the user may navigate,
            // or the context may be detached, which also bumps loadVersion.
            if (version != loadVersion || currentLoader != loader) return;
            if (!result.IsSuccessful)
            {
                // A cancelled load is not an error for the user. It happens when a newer request
                // replaces it.
                if (result.ErrorCode != CancelledErrorCode) this.ShowLoadError(result.ErrorCode, result.ErrorMessage);
                return;
            }
            isDirty = false;
            data = result.Value;
            this.HideLoadError();
            this.Render();
            // The prefetch runs only after a successful load and uses the same loader.
            this.PrefetchNextPeriod(currentLoader);
        }

        //Loads the range without exposing an internal loader exception to the user.
        private static async Task<ChatOperationResult<CalendarRangeData>> LoadSafelyAsync(
            CalendarRangeLoader currentLoader, DateTime from, DateTime to, bool includeWorked)
        {
            try
            {
                return await currentLoader.LoadAsync(from, to, includeWorked);
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Trace.TraceWarning("[PLANCAL-004] Calendar period could not be loaded. " + ex.Message);
                // The empty error code is never the cancelled code, so an unexpected exception
                // still shows the banner.
                return ChatOperationResult<CalendarRangeData>.Failure(ex.Message, "");
            }
        }

        //The following period is warmed in the background so that moving on is instant.
        private void PrefetchNextPeriod(CalendarRangeLoader currentLoader)
        {
            (DateTime from, DateTime to) = GetVisibleRange(mode, ShiftAnchor(mode, anchorDate, +1));
            // The year view skips the work-log query here as well.
            currentLoader.Prefetch(from, to, IsWorkShown(mode));
        }

        //The year view doesn't show work totals, so the work-log query is skipped there.
        private static bool IsWorkShown(string viewMode)
        {
            return viewMode != ModeYear;
        }

        //Shows that the period could not be loaded.
        private void ShowLoadError(string code, string message)
        {
            Trace.TraceWarning("[PLANCAL-005] Calendar period could not be loaded. " + code);
            LoadErrorText.Text = TaskPlannerText.Get("Calendar.LoadFailed", "Can't load this period from the RALROTO server.")
                + " " + TaskPlannerText.GetErrorMessage(code, message);
            LoadErrorBanner.Visibility = Visibility.Visible;
        }

        //Hides the connection error.
        private void HideLoadError()
        {
            LoadErrorBanner.Visibility = Visibility.Collapsed;
        }

        //Retry clears the cache and reloads the visible range.
        private void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            loader?.Clear();
            this.RequestReload();
        }

        //The data that is being shown - empty while the range has not been loaded yet.
        private CalendarRangeData GetShownData()
        {
            (DateTime from, DateTime to) = GetVisibleRange(mode, anchorDate);
            // Loaded data is reused only when it fully covers the visible range. For example, data
            // loaded for a week isn't enough for the month grid around it, which would otherwise
            // look half empty.
            if (data != null && data.From <= from && data.To >= to) return data;
            // The empty placeholder keeps every renderer working with no null checks while the
            // real range is loading.
            return new CalendarRangeData(from, to, null, null, null);
        }

        //Visible period with inclusive range.
        private static (DateTime From, DateTime To) GetVisibleRange(string viewMode, DateTime anchor)
        {
            if (viewMode == ModeYear) return (new DateTime(anchor.Year, 1, 1), new DateTime(anchor.Year, 12, 31));
            var days = viewMode == ModeMonth
                ? CalendarLayout.GetMonthGrid(anchor, System.Globalization.CultureInfo.CurrentCulture)
                : CalendarLayout.GetWeekDays(anchor, System.Globalization.CultureInfo.CurrentCulture);
            return (days[0], days[days.Count - 1]);
        }

        //Moves the current date forward or back by one period.
        private static DateTime ShiftAnchor(string viewMode, DateTime anchor, int direction)
        {
            if (viewMode == ModeYear) return anchor.AddYears(direction);
            // AddMonths keeps the day where it can and otherwise takes the month's last day. For
            // example, 31 January plus one month gives the end of February.
            if (viewMode == ModeMonth) return anchor.AddMonths(direction);
            return anchor.AddDays(7 * direction);
        }

        //Moves the current date forward or back by one period.
        private void MovePeriod(int direction)
        {
            anchorDate = ShiftAnchor(mode, anchorDate, direction);
            // The selection follows the anchor, so N and the dialog defaults use a day in the
            // shown period.
            this.SelectDate(anchorDate);
            this.ShowPeriod();
        }

        //Moves to today's period.
        private void GoToToday()
        {
            anchorDate = DateTime.Today;
            this.SelectDate(DateTime.Today);
            isWeekScrollPending = true;
            this.ShowPeriod();
        }

        //Changes the display mode.
        private void SetMode(string newMode, DateTime anchor)
        {
            //Checking another mode button shows the period through ModeButton_Checked.
            anchorDate = anchor.Date;
            // Checking the already checked button raises no Checked event, so the same mode is
            // shown directly.
            if (mode == newMode) this.ShowPeriod();
            else this.GetModeButton(newMode).IsChecked = true;
        }

        //The radio group decides the mode.
        private void ModeButton_Checked(object sender, RoutedEventArgs e)
        {
            // A sender with no mode Tag falls back to the week mode.
            string newMode = (sender as FrameworkElement)?.Tag as string ?? ModeWeek;
            // Coming back to the week view scrolls to 07:00 again, while moving between weeks
            // keeps the offset.
            if (newMode == ModeWeek && mode != ModeWeek) isWeekScrollPending = true;
            mode = newMode;
            // The static field keeps the mode for every calendar opened later in the session.
            sessionMode = newMode;
            this.ShowPeriod();
        }

        //Mode's button.
        private RadioButton GetModeButton(string viewMode)
        {
            if (viewMode == ModeYear) return YearModeButton;
            if (viewMode == ModeMonth) return MonthModeButton;
            return WeekModeButton;
        }

        //Renders the current period and loads its tasks.
        private void ShowPeriod()
        {
            DayItemsPopup.IsOpen = false;
            this.Render();
            if (loader != null) this.RequestReload();
        }

        //Selected day and time (if any) remain the dialog defaults.
        private void SelectDate(DateTime date, TimeSpan? time = null)
        {
            selectedDate = date.Date;
            selectedTime = time;
        }

        //Renders the current view mode.
        private void Render()
        {
            renderedToday = DateTime.Today;
            // Running texts and blocks belong to the elements being replaced, so both lists are
            // emptied before the new ones are built.
            runningTexts.Clear();
            runningBlocks.Clear();
            WeekView.Visibility = mode == ModeWeek ? Visibility.Visible : Visibility.Collapsed;
            MonthView.Visibility = mode == ModeMonth ? Visibility.Visible : Visibility.Collapsed;
            YearView.Visibility = mode == ModeYear ? Visibility.Visible : Visibility.Collapsed;
            this.UpdatePeriodTitle();
            this.UpdateZoneHint();
            CalendarRangeData shown = this.GetShownData();
            if (mode == ModeYear) this.RenderYear(shown); else if (mode == ModeMonth) this.RenderMonth(shown); else this.RenderWeek(shown);
        }

        //Shows the current period in the navigation area.
        private void UpdatePeriodTitle()
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            (DateTime from, DateTime to) = GetVisibleRange(mode, anchorDate);
            if (mode == ModeYear) PeriodTitleText.Text = anchorDate.Year.ToString(culture);
            else if (mode == ModeMonth) PeriodTitleText.Text = CalendarVisuals.Capitalize(anchorDate.ToString("Y", culture));
            else PeriodTitleText.Text = CalendarVisuals.FormatDateRange(from, to);
        }

        //Shows the business zone only when it is not the local zone.
        private void UpdateZoneHint()
        {
            string zoneName = GetBusinessZoneName(context?.Workspace.Settings);
            ZoneHintText.Text = zoneName == null ? ""
                : TaskPlannerText.Format("Calendar.WorkingTimeZoneFormat", "Working time in {0}", zoneName);
            ZoneHintText.Visibility = zoneName == null ? Visibility.Collapsed : Visibility.Visible;
        }

        //Name of the business zone, or null when it is the local zone.
        private static string GetBusinessZoneName(TaskPlannerSettings settings)
        {
            if (settings == null) return null;
            if (string.IsNullOrEmpty(settings.TimeZoneWindowsId))
                return string.IsNullOrEmpty(settings.TimeZone) ? null : settings.TimeZone;
            // A business zone that equals the local zone needs no hint.
            if (settings.TimeZoneWindowsId == TimeZoneInfo.Local.Id) return null;
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(settings.TimeZoneWindowsId).DisplayName;
            }
            catch (Exception ex) when (ex is TimeZoneNotFoundException || ex is InvalidTimeZoneException)
            {
                // An id unknown to this machine falls back to the stored name, then to the raw id.
                return settings.TimeZone ?? settings.TimeZoneWindowsId;
            }
        }

        //Shared task planner filter or null when the context is missing.
        private TaskPlannerFilter Filter { get { return context?.Filter; } }

        //Member for the userId or null when they're missing from the business.
        private TaskPlannerMember FindMember(int? userId)
        {
            return context != null && userId.HasValue ? context.Workspace.FindMember(userId.Value) : null;
        }

        //"Assigned to {0}" entry of the item's ToolTip and automation.
        private string GetAssigneeText(TaskPlannerTask task)
        {
            if (!task.AssigneeUserId.HasValue) return TaskPlannerText.Get("Filter.Unassigned", "Unassigned");
            TaskPlannerMember assignee = this.FindMember(task.AssigneeUserId);
            string name = assignee == null ? TaskPlannerText.Get("Calendar.FormerMember", "Former member") : assignee.DisplayName;
            return TaskPlannerText.Format("Calendar.AssignedToFormat", "Assigned to {0}", name);
        }

        //ToolTip for any planned task block, adding the drag hint only where the session can reschedule it.
        private string GetTaskToolTip(TaskPlannerTask task)
        {
            TaskPlannerActivity activity = this.FindActivity(task);
            TaskPlannerMember activityMember = activity == null ? null : this.FindMember(activity.UserId);
            string toolTip = CalendarVisuals.AppendLines(
                CalendarVisuals.GetTaskToolTip(task, this.GetAssigneeText(task), TimeZoneInfo.Local),
                CalendarVisuals.GetTimeToolTipLines(task.LoggedMinutes, activity, activityMember));
            // The drag hint appears only for tasks the session can edit, matching the check in
            // OnCalendarPreviewMouseMove.
            return !TaskPlannerPermissions.CanEditTask(task)
                ? toolTip
                : toolTip + Environment.NewLine + TaskPlannerText.Get("Calendar.DragToRescheduleHint", "Drag to reschedule");
        }

        //Single line automation name for any planned task block: title, when and assignee.
        private string GetTaskAutomationName(TaskPlannerTask task)
        {
            // Empty parts are left out, so the automation name never has empty commas.
            return string.Join(", ", new[]
            {
                task.Title ?? "",
                CalendarVisuals.GetTaskWhenText(task, TimeZoneInfo.Local),
                this.GetAssigneeText(task)
            }.Where(part => part.Length > 0));
        }

        //ToolTip and automation name for absence block without any visual markup.
        private string GetAbsenceText(TaskPlannerVacation absence)
        {
            TaskPlannerMember member = this.FindMember(absence.UserId);
            string memberName = member == null ? TaskPlannerText.Get("Calendar.FormerMember", "Former member") : member.DisplayName;
            return CalendarVisuals.GetAbsenceText(absence, memberName);
        }

        //The current session may create tasks for its business.
        private bool CanCreateTask()
        {
            return context != null
                && TaskPlannerPermissions.CanCreateTask(context.Role, context.AssignmentPolicy);
        }

        //The member of the current Filter or null for everyone's (or when a service task / unassigned is selected).
        private int? GetFilteredMemberId()
        {
            int? memberId = this.Filter?.AssigneeUserId;
            // Only positive ids are members. Null and zero or negative filter values all mean "no
            // member".
            return memberId > 0 ? memberId : null;
        }

        //Defaults of the new task dialog - a date and time slot if the day panel was clicked.
        private TaskEditorDefaults CreateDefaults(DateTime date, TimeSpan? time)
        {
            TaskEditorDefaults defaults = new TaskEditorDefaults
            {
                StartDate = date.Date,
                EndDate = date.Date,
                AssigneeUserId = this.GetFilteredMemberId()
            };
            if (time.HasValue)
            {
                defaults.StartsAt = TaskPlannerSchedule.ToUtc(date.Date, time.Value);
                // A clicked slot creates a one-hour task starting there. It is converted to UTC
                // through TaskPlannerSchedule.
                defaults.DurationMinutes = 60;
            }
            return defaults;
        }

        //Creates a new task on the given day.
        private void CreateTask(DateTime date, TimeSpan? time)
        {
            this.SelectDate(date, time);
            // The date is selected first, so even without create permission the click still moves
            // the selection.
            if (!this.CanCreateTask()) return;
            TaskEditorDialog.ShowCreate(this.GetOwnerWindow(), context, this.CreateDefaults(date, time));
        }

        //Opens the clicked task.
        private void OpenTask(TaskPlannerTask task)
        {
            DayItemsPopup.IsOpen = false;
            if (context != null && task != null) context.OpenTask(task.Id);
        }

        //Opens the clicked absence through its editor.
        private void OpenAbsence(TaskPlannerVacation absence)
        {
            DayItemsPopup.IsOpen = false;
            if (context != null && absence != null) VacationDialog.ShowEdit(this.GetOwnerWindow(), context, absence);
        }

        //Creates a new absence starting on the given day.
        private void AddVacation(DateTime date)
        {
            if (context == null) return;
            // The filtered member gets the absence when the session may edit that member's
            // absences. Otherwise it falls back to the current user.
            int userId = this.GetFilteredMemberId() ?? context.CurrentUserId;
            if (!TaskPlannerPermissions.CanEditVacation(userId, context.CurrentUserId, context.Role)) userId = context.CurrentUserId;
            VacationDialog.ShowCreate(this.GetOwnerWindow(), context, userId, date.Date);
        }

        //Modal owner: the hosting window, the business window or the application's main window.
        private Window GetOwnerWindow()
        {
            // Owner lookup falls back from the hosting window to the context owner to the main
            // window, for a control not yet in a window.
            return Window.GetWindow(this) ?? context?.Owner ?? System.Windows.Application.Current?.MainWindow;
        }

        //Tasks with a time entry running right now.
        private List<CalendarRunningTask> GetRunningTasks(CalendarRangeData shown)
        {
            return shown.GetRunningTasks(context?.Workspace, this.Filter, DateTime.Now, TimeZoneInfo.Local);
        }

        //Session's running time entry of the task or null.
        private TaskPlannerActivity FindActivity(TaskPlannerTask task)
        {
            return context == null || task == null ? null
                : CalendarTaskTime.FindActivity(context.Workspace.Activities, task.Id, context.CurrentUserId);
        }

        //Play and pause button shared by every planned task block in the calendar; a click also closes the day popup.
        private Button CreateTimerButton(TaskPlannerTask task)
        {
            Button button = TaskTimerButton.CreateFor(this, context, task, TimerButtonSize, typeof(Button));
            if (button == null) return null;
            button.VerticalAlignment = VerticalAlignment.Top;
            // The handler is added for handled events too, so the popup closes even though the
            // timer button marks its clicks handled.
            button.AddHandler(ButtonBase.ClickEvent, (RoutedEventHandler) ((sender, e) => DayItemsPopup.IsOpen = false), true);
            return button;
        }

        //Running or stored time of a task block, or null when it has none.
        private FrameworkElement CreateTimeBadge(TaskPlannerTask task, double fontSize)
        {
            return CalendarVisuals.CreateTimeBadge(task.LoggedMinutes, this.CreateRunningText(this.FindActivity(task), fontSize), fontSize);
        }

        //Live duration of the activity, or null when missing.
        private TextBlock CreateRunningText(TaskPlannerActivity activity, double fontSize)
        {
            return activity == null || context == null ? null
                : runningTexts.Create(activity, fontSize, context.Workspace.ActivitiesServerTime, GetServerNow());
        }

        //Running time entry's block strip, opening the task from any click.
        private Button CreateRunningButton(CalendarRunningTask entry, UIElement content)
        {
            Button button = CalendarVisuals.CreateRunningButton(entry, this.FindMember(entry.Activity.UserId), content);
            button.Click += (sender, e) => this.OpenTask(entry.Task);
            return button;
        }

        //Running blocks keep their original start; only their end is extended to the current time.
        private void UpdateRunningTime()
        {
            if (context == null) return;
            // All running texts are advanced from the server clock, so they agree with the time
            // the server recorded.
            runningTexts.Update(context.Workspace.ActivitiesServerTime, GetServerNow());
            DateTime now = DateTime.Now;
            foreach ((FrameworkElement block, CalendarTimedItem item) in runningBlocks)
            {
                double? liveEnd = TimerCountedSpans.GetLiveEndMinute(item, now, TimeZoneInfo.Local);
                double shownEnd = (double) block.GetValue(CalendarTimePanel.EndMinuteProperty);
                // The end only ever grows. A live end earlier than the shown one, or none at all,
                // leaves the block as it is.
                if (liveEnd.HasValue && shownEnd < liveEnd.Value) block.SetValue(CalendarTimePanel.EndMinuteProperty, liveEnd.Value);
            }
        }

        //Current server clock for the running time texts.
        private static DateTimeOffset GetServerNow()
        {
            return TaskPlannerStatusService.Current.GetServerNow();
        }

        //Opens the task dates background context menu.
        private void ShowDayMenu(UIElement target, DateTime day, TimeSpan? time)
        {
            this.SelectDate(day, time);
            ContextMenu menu = new ContextMenu { PlacementTarget = target, Placement = PlacementMode.MousePoint };
            string dayText = CalendarVisuals.FormatDayMonth(day);
            if (time.HasValue)
            {
                string timeText = CalendarVisuals.FormatTime(day.Add(time.Value));
                menu.Items.Add(CreateMenuItem(TaskPlannerText.Format("Calendar.NewTaskAtFormat", "New task at {0}", timeText), this.CanCreateTask(), () => this.CreateTask(day, time)));
            }
            menu.Items.Add(CreateMenuItem(TaskPlannerText.Format("Calendar.NewTaskOnFormat", "New task on {0}", dayText), this.CanCreateTask(), () => this.CreateTask(day, null)));
            menu.Items.Add(CreateMenuItem(TaskPlannerText.Get("Calendar.AddVacationMenu", "Add vacation…"), context != null, () => this.AddVacation(day)));
            menu.IsOpen = true;
        }

        //Context menu item that uses the business create permission.
        private static MenuItem CreateMenuItem(string text, bool isEnabled, Action action)
        {
            return CalendarVisuals.CreateMenuItem(text, isEnabled, TaskPlannerText.Get("Command.CreateDeniedHint", "Only the owner and managers can create tasks in this business."), action);
        }

        //Goes to today.
        private void TodayButton_Click(object sender, RoutedEventArgs e)
        {
            this.GoToToday();
        }

        //Previous period.
        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            this.MovePeriod(-1);
        }

        //Next period.
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            this.MovePeriod(1);
        }

        //Keyboard navigation. Text editing and modified keys are excluded.
        private void OnCalendarPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // An active drag takes all keys before any shortcut is checked.
            if (this.HandleDragKey(e)) return;
            // Shortcuts are single keys only, and typing in a text box never triggers them.
            if (Keyboard.Modifiers != ModifierKeys.None || e.OriginalSource is TextBoxBase) return;
            switch (e.Key)
            {
                case Key.Left: this.MovePeriod(-1); break;
                case Key.Right: this.MovePeriod(1); break;
                case Key.T: this.GoToToday(); break;
                case Key.W: this.SetMode(ModeWeek, selectedDate); break;
                case Key.M: this.SetMode(ModeMonth, selectedDate); break;
                case Key.Y: this.SetMode(ModeYear, selectedDate); break;
                case Key.N: this.CreateTask(selectedDate, mode == ModeWeek ? selectedTime : null); break;
                default: return;
            }
            e.Handled = true;
        }

        //Active toolbar, state and automation texts in the current language.
        private void ApplyLocalization()
        {
            TodayButton.Content = TaskPlannerText.Get("Calendar.TodayButton", "Today");
            TodayButton.ToolTip = TaskPlannerText.Get("Calendar.TodayToolTip", "Go to today (T)");
            PreviousButton.ToolTip = TaskPlannerText.Get("Calendar.PreviousToolTip", "Previous period (←)");
            NextButton.ToolTip = TaskPlannerText.Get("Calendar.NextToolTip", "Next period (→)");
            AutomationProperties.SetName(PreviousButton, (string)PreviousButton.ToolTip);
            AutomationProperties.SetName(NextButton, (string)NextButton.ToolTip);
            WeekModeButton.Content = TaskPlannerText.Get("Calendar.WeekMode", "Week");
            WeekModeButton.ToolTip = TaskPlannerText.Get("Calendar.WeekModeToolTip", "Show one week by hours (W)");
            MonthModeButton.Content = TaskPlannerText.Get("Calendar.MonthMode", "Month");
            MonthModeButton.ToolTip = TaskPlannerText.Get("Calendar.MonthModeToolTip", "Show the whole month (M)");
            YearModeButton.Content = TaskPlannerText.Get("Calendar.YearMode", "Year");
            YearModeButton.ToolTip = TaskPlannerText.Get("Calendar.YearModeToolTip", "Show the year with the load of each day (Y)");
            RetryButton.Content = TaskPlannerText.Get("Shell.RetryButton", "Retry");
            LegendHost.Content = CalendarVisuals.CreateAbsenceLegend();
            // Rendering waits until there is a context or the control is loaded. Calls from the
            // constructor only set texts.
            if (context != null || this.IsLoaded) this.Render();
        }

        //Renders the week by hours.
        private void RenderWeek(CalendarRangeData shown)
        {
            List<DateTime> days = CalendarLayout.GetWeekDays(anchorDate, System.Globalization.CultureInfo.CurrentCulture);
            List<TaskPlannerTask> filteredTasks = shown.GetFilteredTasks(this.Filter);
            List<TaskPlannerVacation> filteredVacations = shown.GetFilteredVacations(this.Filter);
            this.BuildWeekHeader(days, shown.WorkCalendar);
            this.BuildWeekAllDay(days, filteredTasks, filteredVacations, shown.WorkCalendar);
            this.BuildWeekBody(days, new WeekBodyTasks(filteredTasks, this.GetRunningTasks(shown), shown.GetWorkedTasks(this.Filter, TimeZoneInfo.Local)), shown.WorkCalendar);
            this.ScrollWeekToInitialHour();
        }

        //Hour gutter, seven day columns and optionally a column for the body's scroll bar.
        private static void ResetWeekGrid(Grid grid, bool reserveScrollBar)
        {
            grid.Children.Clear();
            grid.ColumnDefinitions.Clear();
            grid.RowDefinitions.Clear();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(GutterWidth) });
            for (int i = 0; i < 7; i++)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = DayMinWidth });
            //The body's scroll bar occupies this column, so the day backgrounds stay the same width as the header's.
            if (reserveScrollBar) grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(SystemParameters.VerticalScrollBarWidth) });
        }

        //Builds the week's name and date header.
        private void BuildWeekHeader(List<DateTime> days, TaskPlannerWorkCalendar calendar)
        {
            ResetWeekGrid(WeekHeaderGrid, true);
            for (int i = 0; i < days.Count; i++)
            {
                FrameworkElement header = this.CreateWeekDayHeader(days[i], calendar);
                Grid.SetColumn(header, i + 1);
                WeekHeaderGrid.Children.Add(header);
            }
        }

        //Date header with a delicate non-working background.
        private FrameworkElement CreateWeekDayHeader(DateTime day, TaskPlannerWorkCalendar calendar)
        {
            TaskPlannerWorkDay workDay = CalendarLayout.FindWorkDay(calendar, day);
            bool isNonWorking = workDay != null && !workDay.IsWorkingDay;
            bool isToday = day == DateTime.Today;
            StackPanel content = new StackPanel { Orientation = Orientation.Horizontal };
            content.Children.Add(CalendarVisuals.CreateText(day.ToString("ddd", System.Globalization.CultureInfo.CurrentCulture), 12, isToday ? CalendarVisuals.AccentDarkBrush : CalendarVisuals.SecondaryTextBrush, FontWeights.Normal));
            FrameworkElement number = CalendarVisuals.CreateDayNumber(day.Day.ToString(System.Globalization.CultureInfo.CurrentCulture), isToday, isNonWorking ? CalendarVisuals.NonWorkingTextBrush : CalendarVisuals.TitleTextBrush, TimerButtonSize);
            number.Margin = new Thickness(6, 0, 0, 0);
            content.Children.Add(number);
            StackPanel wrap = new StackPanel { Margin = new Thickness(8, 4, 4, 4) };
            wrap.Children.Add(content);
            if (workDay != null && workDay.Kind == "day_off")
            {
                Border dayOffLabel = CalendarVisuals.CreateDayOffLabel(workDay);
                dayOffLabel.Margin = new Thickness(0, 3, 0, 0);
                wrap.Children.Add(dayOffLabel);
            }
            return this.CreateDayArea(day, wrap, GetDayBackground(day, isNonWorking), new Thickness(1, 0, 0, 0));
        }

        //Tasks and absences that span at least one whole day.
        private void BuildWeekAllDay(List<DateTime> days, List<TaskPlannerTask> tasks, List<TaskPlannerVacation> absences, TaskPlannerWorkCalendar calendar)
        {
            ResetWeekGrid(WeekAllDayGrid, true);
            List<CalendarSpanItem> items = CalendarLayout.GetAllDayItems(tasks, absences, days);
            // At least one row is kept, so an empty week still has a clickable all-day strip.
            int rows = items.Count == 0 ? 1 : items.Max(item => item.Row) + 1;
            for (int i = 0; i < rows; i++) WeekAllDayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(AllDayRowHeight) });
            TextBlock allDayLabel = CalendarVisuals.CreateText(TaskPlannerText.Get("Calendar.AllDay", "All day"), 11, CalendarVisuals.SecondaryTextBrush, FontWeights.Normal);
            allDayLabel.Margin = new Thickness(6, 4, 4, 0);
            allDayLabel.VerticalAlignment = VerticalAlignment.Top;
            allDayLabel.TextWrapping = TextWrapping.Wrap;
            allDayLabel.TextTrimming = TextTrimming.None;
            Grid.SetRowSpan(allDayLabel, rows);
            WeekAllDayGrid.Children.Add(allDayLabel);
            //A background area under every day keeps the empty part of a row clickable.
            for (int i = 0; i < days.Count; i++)
            {
                Border background = this.CreateDayArea(days[i], null, GetDayBackground(days[i], CalendarLayout.IsNonWorkingDay(calendar, days[i])), new Thickness(1, 0, 0, 0));
                Grid.SetColumn(background, i + 1);
                Grid.SetRowSpan(background, rows);
                WeekAllDayGrid.Children.Add(background);
            }
            foreach (CalendarSpanItem item in items) this.AddAllDayItem(item);
            this.UpdateAllDayScrollBarColumn();
        }

        //The reserved column is only needed while the all-day rows have no scroll bar of their own.
        private void UpdateAllDayScrollBarColumn()
        {
            // Nine columns are the gutter, seven days and the reserved scroll bar column at index
            // 8. Fewer columns means the grid has not been built by ResetWeekGrid yet.
            if (WeekAllDayGrid.ColumnDefinitions.Count < 9) return;
            bool hasScrollBar = WeekAllDayScroll.ComputedVerticalScrollBarVisibility == Visibility.Visible;
            // When the all-day rows show their own scroll bar, it already takes the width, so the
            // reserved column shrinks to 0. This keeps the day columns aligned with the header and
            // the body.
            WeekAllDayGrid.ColumnDefinitions[8].Width = new GridLength(hasScrollBar ? 0 : SystemParameters.VerticalScrollBarWidth);
        }

        //A scroll bar is added or removed as the week content changes.
        private void WeekAllDayScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.ExtentHeightChange != 0 || e.ViewportHeightChange != 0 || e.ViewportWidthChange != 0)
                this.UpdateAllDayScrollBarColumn();
        }

        //Adds one all-day item across its visible days.
        private void AddAllDayItem(CalendarSpanItem item)
        {
            FrameworkElement content = item.Absence != null ? this.CreateAbsenceItem(item.Absence, true) : this.CreateTaskBar(item.Task, 12);
            content.Margin = new Thickness(3, 2, 3, 1);
            Grid.SetRow(content, item.Row);
            Grid.SetColumn(content, item.FirstIndex + 1);
            Grid.SetColumnSpan(content, item.LastIndex - item.FirstIndex + 1);
            WeekAllDayGrid.Children.Add(content);
        }

        //Renders one week column per date in hours.
        private void BuildWeekBody(List<DateTime> days, WeekBodyTasks tasks, TaskPlannerWorkCalendar calendar)
        {
            ResetWeekGrid(WeekBodyGrid, false);
            // 24 rows of 48 px give 1152 px, the same scale that the minute positions and
            // GetSlotTime use.
            WeekBodyGrid.Height = HourHeight * 24;
            weekPanels.Clear();
            nowLine = null;
            slotMarker = null;
            WeekBodyGrid.Children.Add(CreateHourGutter());
            for (int i = 0; i < days.Count; i++)
            {
                CalendarTimePanel panel = this.CreateDayPanel(days[i], tasks, calendar);
                Border column = new Border { BorderBrush = CalendarVisuals.GridLineBrush, BorderThickness = new Thickness(1, 0, 0, 0), Child = panel };
                Grid.SetColumn(column, i + 1);
                WeekBodyGrid.Children.Add(column);
                weekPanels[days[i]] = panel;
            }
            this.UpdateSlotMarker();
            this.UpdateNowLine();
        }

        //Hour labels in the left column; labels are moved up so that they align with the lines.
        private static Canvas CreateHourGutter()
        {
            Canvas canvas = new Canvas { Background = CalendarVisuals.WhiteBrush };
            for (int hour = 1; hour < 24; hour++)
            {
                TextBlock label = CalendarVisuals.CreateText(CalendarVisuals.FormatTime(DateTime.Today.AddHours(hour)), 11, CalendarVisuals.SecondaryTextBrush, FontWeights.Normal);
                // The width reuses HourHeight as a fixed label width, which is narrower than the
                // 56 px gutter.
                label.Width = HourHeight;
                label.TextAlignment = TextAlignment.Right;
                // The label is lifted 8 px so that its text is centred on the hour line instead of
                // sitting below it. Hour 0 has no label because it would be clipped at the top.
                Canvas.SetTop(label, hour * HourHeight - 8);
                canvas.Children.Add(label);
            }
            return canvas;
        }

        //Day column with a ruler and the tasks for that date.
        private CalendarTimePanel CreateDayPanel(DateTime day, WeekBodyTasks tasks, TaskPlannerWorkCalendar calendar)
        {
            CalendarTimePanel panel = new CalendarTimePanel
            {
                Background = Brushes.Transparent,
                Tag = day,
                MinItemLength = MinBlockHeight,
                EndPadding = 10,
                ClipToBounds = true
            };
            //Non-working time and hour lines must not intercept clicks or drags of blocks above them.
            foreach ((TimeSpan start, TimeSpan end) in CalendarLayout.GetNonWorkingSpans(day, calendar, TimeZoneInfo.Local))
            {
                // These backgrounds ignore hit tests, so presses fall through to the panel, which
                // then selects a slot.
                Rectangle background = new Rectangle { Fill = CalendarVisuals.NonWorkingBrush, IsHitTestVisible = false };
                CalendarTimePanel.SetFullWidth(background, start.TotalMinutes, end.TotalMinutes);
                panel.Children.Add(background);
            }
            Grid lines = CreateHourLines();
            CalendarTimePanel.SetFullWidth(lines, 0, MinutesPerDay);
            panel.Children.Add(lines);
            List<CalendarWorkedTask> workedOnDay = CalendarTaskTime.GetWorkedOn(tasks.Worked, tasks.Planned, day, TimeZoneInfo.Local);
            foreach (CalendarTimedItem item in CalendarLayout.GetTimedItems(tasks.Planned, tasks.Running, workedOnDay, day, TimeZoneInfo.Local, MinBlockMinutes))
                panel.Children.Add(this.CreateDayBlock(item));
            //Clicks on empty space select a slot or create a task; a right-click opens the day menu.
            panel.MouseLeftButtonDown += this.DayPanel_MouseLeftButtonDown;
            panel.MouseRightButtonUp += this.DayPanel_MouseRightButtonUp;
            return panel;
        }

        //Running entries, worked time and planned tasks each get their own kind of block.
        private Button CreateDayBlock(CalendarTimedItem item)
        {
            if (item.Running != null) return this.CreateRunningBlock(item);
            if (item.Worked != null) return this.CreateWorkedBlock(item);
            return this.CreateTimedBlock(item);
        }

        //Background lines in 24 rows following the ruler display.
        private static Grid CreateHourLines()
        {
            Grid grid = new Grid { IsHitTestVisible = false };
            for (int i = 0; i < 24; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition());
                Border line = new Border { BorderBrush = CalendarVisuals.GridLineBrush, BorderThickness = new Thickness(0, 0, 0, 1) };
                Grid.SetRow(line, i);
                grid.Children.Add(line);
            }
            return grid;
        }

        //Task block in the day's ruler; overlapping tasks are split into equal columns.
        private Button CreateTimedBlock(CalendarTimedItem item)
        {
            TaskPlannerTask task = item.Task;
            // Below 45 minutes, a block has no room for a second text row.
            bool isShort = item.EndMinute - item.StartMinute < 45;
            DockPanel content = new DockPanel();
            AddBlockAvatar(content, this.FindMember(task.AssigneeUserId), item.LaneCount);
            AddDocked(content, this.CreateTimerButton(task), new Thickness(4, 0, 0, 0));
            // Short blocks have no time badge, so a running timer is shown by a dot instead.
            if (isShort && this.FindActivity(task) != null) AddDocked(content, CalendarVisuals.CreateRunningDot(), new Thickness(4, 0, 0, 0));
            content.Children.Add(CreateTimedBlockTexts(item, isShort, isShort ? null : this.CreateTimeBadge(task, 11)));
            Button button = this.CreateTaskButton(task, CreateBlockBorder(task, CalendarVisuals.CreateTaskAccent(task), content));
            // Overlapping items get a lane each, and the panel splits the column width evenly by
            // lane count.
            CalendarTimePanel.SetPlacement(button, item.StartMinute, item.EndMinute, item.Lane, item.LaneCount);
            // Blocks use Z-index 3, which puts them above the slot marker (2) and below the now
            // line (4) and the drag ghosts (5).
            Panel.SetZIndex(button, 3);
            return button;
        }

        //Running timed task is drawn as one ruler block from its start to the current time.
        private Button CreateRunningBlock(CalendarTimedItem item)
        {
            CalendarRunningTask entry = item.Running;
            DockPanel content = new DockPanel();
            AddBlockAvatar(content, this.FindMember(entry.Activity.UserId), item.LaneCount);
            AddDocked(content, this.CreateTimerButton(entry.Task), new Thickness(4, 0, 0, 0));
            StackPanel texts = new StackPanel();
            texts.Children.Add(CalendarVisuals.CreateText(entry.Task.Title, 12, CalendarVisuals.TitleTextBrush, FontWeights.SemiBold));
            FrameworkElement timeBadge = CalendarVisuals.CreateTimeBadge(entry.Task.LoggedMinutes, this.CreateRunningText(entry.Activity, 11), 11);
            if (timeBadge != null) texts.Children.Add(timeBadge);
            content.Children.Add(texts);
            Button button = this.CreateRunningButton(entry, CreateBlockBorder(entry.Task, CalendarVisuals.NowLineBrush, content));
            CalendarTimePanel.SetPlacement(button, item.StartMinute, item.EndMinute, item.Lane, item.LaneCount);
            Panel.SetZIndex(button, 3);
            // Running blocks are tracked so the clock tick can stretch their end without a full
            // render. Render clears this list before it builds new blocks.
            runningBlocks.Add((button, item));
            return button;
        }

        //Worked task is drawn as one ruler block from the first entry to the last, opening the task on any click.
        private Button CreateWorkedBlock(CalendarTimedItem item)
        {
            CalendarWorkedTask entry = item.Worked;
            TaskPlannerTask task = entry.Task;
            bool isShort = item.EndMinute - item.StartMinute < 45;
            DockPanel content = new DockPanel();
            AddBlockAvatar(content, this.FindMember(entry.UserId), item.LaneCount);
            AddDocked(content, this.CreateTimerButton(task), new Thickness(4, 0, 0, 0));
            content.Children.Add(CreateTimedBlockTexts(item, isShort, isShort ? null : this.CreateTimeBadge(task, 11)));
            Button button = this.CreateWorkedButton(entry, CreateBlockBorder(task, CalendarVisuals.CreateTaskAccent(task), content));
            CalendarTimePanel.SetPlacement(button, item.StartMinute, item.EndMinute, item.Lane, item.LaneCount);
            Panel.SetZIndex(button, 3);
            return button;
        }

        //Opens the task for a time entry; the ToolTip adds the worked line before the time lines.
        private Button CreateWorkedButton(CalendarWorkedTask entry, UIElement content)
        {
            TaskPlannerTask task = entry.Task;
            TaskPlannerActivity activity = this.FindActivity(task);
            List<string> timeLines = new List<string> { CalendarVisuals.GetWorkedLine(entry, this.FindMember(entry.UserId)) };
            timeLines.AddRange(CalendarVisuals.GetTimeToolTipLines(task.LoggedMinutes, activity, this.FindMember(activity?.UserId)));
            string toolTip = CalendarVisuals.AppendLines(
                CalendarVisuals.GetTaskToolTip(task, this.GetAssigneeText(task), TimeZoneInfo.Local), timeLines);
            Button button = CalendarVisuals.CreateItemButton(content, this.GetTaskAutomationName(task), toolTip);
            button.Click += (sender, e) => this.OpenTask(task);
            return button;
        }

        //Avatar only fits the wider columns; a narrow column's title would be clipped behind it.
        private static void AddBlockAvatar(DockPanel content, TaskPlannerMember member, int laneCount)
        {
            // With three or more lanes the column is too narrow for an avatar, so it is left out
            // to keep the title readable.
            if (member == null || laneCount > 2) return;
            FrameworkElement avatar = CalendarVisuals.CreateAvatar(member, TimerButtonSize);
            avatar.VerticalAlignment = VerticalAlignment.Top;
            avatar.Margin = new Thickness(4, 1, 0, 0);
            DockPanel.SetDock(avatar, Dock.Right);
            content.Children.Add(avatar);
        }

        //Right-docked element after the most recently added one; margin leaves the element's own left gap.
        private static void AddDocked(DockPanel panel, FrameworkElement element, Thickness margin)
        {
            if (element == null) return;
            element.Margin = margin;
            DockPanel.SetDock(element, Dock.Right);
            panel.Children.Add(element);
        }

        //Colored border around a task block's content.
        private static Border CreateBlockBorder(TaskPlannerTask task, Brush accent, UIElement content)
        {
            return new Border
            {
                Background = CalendarVisuals.CreateTaskFill(task),
                BorderBrush = accent,
                BorderThickness = new Thickness(3, 0, 0, 0),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(5, 2, 4, 2),
                ClipToBounds = true,
                Opacity = task.IsDone ? 0.6 : 1,
                Child = content
            };
        }

        //A block this short has no room for a second row - the start time joins the title on one line instead.
        private static StackPanel CreateTimedBlockTexts(CalendarTimedItem item, bool isShort, FrameworkElement timeBadge)
        {
            string start = CalendarVisuals.FormatTime(item.Start);
            StackPanel texts = new StackPanel();
            TextBlock title = CalendarVisuals.CreateText(
                isShort ? item.Task.Title + " · " + start : item.Task.Title,
                12, CalendarVisuals.TitleTextBrush, FontWeights.SemiBold);
            title.TextWrapping = isShort ? TextWrapping.NoWrap : TextWrapping.WrapWithOverflow;
            texts.Children.Add(title);
            if (isShort) return texts;
            texts.Children.Add(CalendarVisuals.CreateText(start + "–" + CalendarVisuals.FormatTime(item.End),
                11, CalendarVisuals.SecondaryTextBrush, FontWeights.Normal));
            if (timeBadge != null)
            {
                timeBadge.HorizontalAlignment = HorizontalAlignment.Left;
                texts.Children.Add(timeBadge);
            }
            return texts;
        }

        //Click on empty day area, including gridlines and working time's background, selects a slot and double-click creates a task.
        private void DayPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CalendarTimePanel panel = (CalendarTimePanel) sender;
            DateTime day = (DateTime) panel.Tag;
            TimeSpan time = GetSlotTime(panel, e);
            this.Focus();
            // Handling the press stops it from bubbling to the scroll viewer or the control.
            e.Handled = true;
            if (e.ClickCount >= 2)
            {
                this.CreateTask(day, time);
                return;
            }
            this.SelectDate(day, time);
            this.UpdateSlotMarker();
        }

        //Right click on empty day area opens a menu for the clicked date and time.
        private void DayPanel_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            CalendarTimePanel panel = (CalendarTimePanel) sender;
            // Right-clicks on a task block are left to the block.
            if (IsInsideItem(e.OriginalSource as DependencyObject, panel)) return;
            e.Handled = true;
            this.ShowDayMenu(panel, (DateTime) panel.Tag, GetSlotTime(panel, e));
            this.UpdateSlotMarker();
        }

        //Time slot that corresponds to the clicked position in the day's ruler.
        private static TimeSpan GetSlotTime(FrameworkElement panel, MouseEventArgs e)
        {
            // The pointer's Y is converted at 48 px per hour. For example, Y = 372 gives 465
            // minutes, or 07:45, before it is snapped to a slot.
            double minutes = e.GetPosition(panel).Y / HourHeight * 60;
            return CalendarLayout.SnapToSlot(TimeSpan.FromMinutes(minutes));
        }

        //The selected slot is marked as an hour block in the ruler.
        private Border slotMarker;
        private void UpdateSlotMarker()
        {
            (slotMarker?.Parent as Panel)?.Children.Remove(slotMarker);
            CalendarTimePanel panel;
            // Only the week view has slots. If the selected day is outside the shown week, no
            // marker is drawn.
            if (mode != ModeWeek || !selectedTime.HasValue || !weekPanels.TryGetValue(selectedDate, out panel)) return;
            slotMarker = new Border
            {
                Background = CalendarVisuals.SelectionBrush,
                BorderBrush = CalendarVisuals.AccentBrush,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                IsHitTestVisible = false
            };
            double start = selectedTime.Value.TotalMinutes;
            // The marker covers one hour and is clipped at midnight. A slot at 23:30 is marked
            // only to 24:00.
            CalendarTimePanel.SetFullWidth(slotMarker, start, Math.Min(MinutesPerDay, start + 60));
            // The marker sits under the blocks, so a selected slot never hides a task.
            Panel.SetZIndex(slotMarker, 2);
            panel.Children.Add(slotMarker);
        }

        //Thin red line with a closing dot for the current time.
        private FrameworkElement nowLine;
        private void UpdateNowLine()
        {
            (nowLine?.Parent as Panel)?.Children.Remove(nowLine);
            nowLine = null;
            CalendarTimePanel panel;
            // The now line appears only when today is in the shown week.
            if (!weekPanels.TryGetValue(DateTime.Today, out panel)) return;
            Grid line = new Grid { IsHitTestVisible = false };
            line.Children.Add(new Rectangle { Height = 2, Fill = CalendarVisuals.NowLineBrush, VerticalAlignment = VerticalAlignment.Center });
            line.Children.Add(new Ellipse { Width = 8, Height = 8, Fill = CalendarVisuals.NowLineBrush, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center });
            double y = DateTime.Now.TimeOfDay.TotalMinutes;
            // Offsets are in minutes, and 48 px per hour is 0.8 px per minute. A half height of
            // 6.25 minutes gives a 12.5 minute band of 10 px, which centres the 2 px line and the
            // 8 px dot on the current time.
            double halfThickness = 6.25;
            CalendarTimePanel.SetFullWidth(line, y - halfThickness, y + halfThickness);
            // The now line stays visible above overlapping blocks. It ignores hit tests, so clicks
            // still reach them.
            Panel.SetZIndex(line, 4);
            panel.Children.Add(line);
            nowLine = line;
        }

        //The week starts at 07:00 so that the first work hours are visible when a week is first shown.
        private void ScrollWeekToInitialHour()
        {
            // The offset can only be set once the body has an extent. Until then the scroll stays
            // pending and WeekBodyScroll_ScrollChanged tries again.
            if (!isWeekScrollPending || WeekBodyScroll.ExtentHeight <= 0) return;
            isWeekScrollPending = false;
            // 7 × 48 = 336 px, the top of the 07:00 row.
            WeekBodyScroll.ScrollToVerticalOffset(InitialScrollHour * HourHeight);
        }

        //The extent may only become known after the body has been laid out.
        private void WeekBodyScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.ExtentHeightChange != 0) this.ScrollWeekToInitialHour();
        }

        //The week layout fills the view but keeps its minimum width.
        private void WeekView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            WeekLayout.Width = Math.Max(WeekLayout.MinWidth, WeekView.ActualWidth);
        }

        //Clickable day background - an empty grid has no background otherwise.
        private Border CreateDayArea(DateTime day, UIElement content, Brush background, Thickness borderThickness)
        {
            Border area = new Border
            {
                Background = background,
                BorderBrush = CalendarVisuals.GridLineBrush,
                BorderThickness = borderThickness,
                Child = content,
                Tag = day
            };
            area.MouseLeftButtonDown += this.DayArea_MouseLeftButtonDown;
            area.MouseRightButtonUp += this.DayArea_MouseRightButtonUp;
            return area;
        }

        //The colors are shared so that the month and year views never disagree about a day's background.
        private static Brush GetDayBackground(DateTime day, bool isNonWorking)
        {
            return CalendarVisuals.GetDayBackground(day, isNonWorking);
        }

        //Double-click on a day area creates a new task on that date.
        private void DayArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DateTime day = (DateTime) ((FrameworkElement) sender).Tag;
            this.Focus();
            e.Handled = true;
            if (e.ClickCount >= 2)
            {
                this.CreateTask(day, null);
                return;
            }
            this.SelectDate(day);
            this.ShowSelection();
        }

        //Right-click on a day's background opens a context menu.
        private void DayArea_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement area = (FrameworkElement) sender;
            // The same check keeps item clicks out of the day menu in month cells and all-day
            // rows.
            if (IsInsideItem(e.OriginalSource as DependencyObject, area)) return;
            e.Handled = true;
            this.ShowDayMenu(area, (DateTime) area.Tag, null);
            this.ShowSelection();
        }

        //Updated to the stored selected date and selected slot.
        private void ShowSelection()
        {
            // In the month and year views the selection frame is drawn while rendering, so a full
            // render is needed there.
            if (mode == ModeWeek) this.UpdateSlotMarker(); else this.Render();
        }

        //Reports whether the click landed inside a button within the container.
        private static bool IsInsideItem(DependencyObject source, DependencyObject container)
        {
            return CalendarVisuals.IsInsideButton(source, container);
        }

        //A single-row task bar with a title and time badge.
        private Button CreateTaskBar(TaskPlannerTask task, double fontSize)
        {
            DockPanel content = new DockPanel();
            AddDocked(content, this.CreateTimerButton(task), new Thickness(4, 0, 0, 0));
            AddDocked(content, this.CreateTimeBadge(task, fontSize - 1), new Thickness(6, 0, 0, 0));
            content.Children.Add(CalendarVisuals.CreateText(task.Title, fontSize, CalendarVisuals.TitleTextBrush, FontWeights.SemiBold));
            Border border = new Border
            {
                Background = CalendarVisuals.CreateTaskFill(task),
                BorderBrush = CalendarVisuals.CreateTaskAccent(task),
                BorderThickness = new Thickness(3, 0, 0, 0),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(5, 1, 4, 1),
                Opacity = task.IsDone ? 0.6 : 1,
                Child = content
            };
            return this.CreateTaskButton(task, border);
        }

        //Button for the task under any calendar layout.
        private Button CreateTaskButton(TaskPlannerTask task, UIElement content)
        {
            Button button = CalendarVisuals.CreateItemButton(content, this.GetTaskAutomationName(task), this.GetTaskToolTip(task));
            button.Click += (sender, e) => this.OpenTask(task);
            //A press may start dragging the task; presses on the inner timer button are ignored.
            button.PreviewMouseLeftButtonDown += (sender, e) => this.PressCalendarItem(button, task, e);
            return button;
        }

        //Absence item that opens its editor on click.
        private Button CreateAbsenceItem(TaskPlannerVacation absence, bool showKind)
        {
            TaskPlannerMember member = this.FindMember(absence.UserId);
            // "?" stands for members who are missing or have no initials.
            string initials = member == null || string.IsNullOrEmpty(member.Initials) ? "?" : member.Initials;
            string text = showKind ? initials + " · " + TaskPlannerText.GetEnumText("AbsenceKind", absence.Kind) : initials;
            string toolTip = this.GetAbsenceText(absence);
            Button button = CalendarVisuals.CreateItemButton(CalendarVisuals.CreateAbsenceBand(absence, text), toolTip, toolTip);
            button.Click += (sender, e) => this.OpenAbsence(absence);
            return button;
        }

        //Renders a month grid with its load inside each day cell.
        private void RenderMonth(CalendarRangeData shown)
        {
            List<DateTime> days = CalendarLayout.GetMonthGrid(anchorDate, System.Globalization.CultureInfo.CurrentCulture);
            List<TaskPlannerTask> filteredTasks = shown.GetFilteredTasks(this.Filter);
            List<TaskPlannerVacation> filteredVacations = shown.GetFilteredVacations(this.Filter);
            List<CalendarRunningTask> allRunning = this.GetRunningTasks(shown);
            //Running tasks that are planned for today are already listed among that day's tasks.
            List<CalendarRunningTask> runningToday = allRunning.Where(entry => !entry.IsPlannedToday).ToList();
            List<CalendarWorkedTask> workedTasks = shown.GetWorkedTasks(this.Filter, TimeZoneInfo.Local);
            this.ResetMonthGrid();
            for (int i = 0; i < 7; i++) this.AddMonthHeader(days[i], i);
            for (int i = 0; i < days.Count; i++)
            {
                DateTime day = days[i];
                // Running entries are shown only on today's cell.
                List<CalendarRunningTask> runningDay = day == DateTime.Today ? runningToday : new List<CalendarRunningTask>();
                MonthDayItems items = new MonthDayItems(day, CalendarLayout.GetDayTasks(filteredTasks, day, TimeZoneInfo.Local), CalendarLayout.GetAbsences(filteredVacations, day), runningDay, GetWorkedDayItems(workedTasks, filteredTasks, runningDay, day));
                FrameworkElement cell = this.CreateMonthCell(day, i % 7 == 0, items, shown.WorkCalendar);
                // Row 0 holds the weekday names, so cell i goes to row i / 7 + 1.
                Grid.SetRow(cell, i / 7 + 1);
                Grid.SetColumn(cell, i % 7);
                MonthGrid.Children.Add(cell);
            }
        }

        //Worked items for a month cell: one per task, without tasks already shown as running that day.
        private static List<CalendarWorkedTask> GetWorkedDayItems(List<CalendarWorkedTask> worked, List<TaskPlannerTask> planned, List<CalendarRunningTask> dayRunning, DateTime day)
        {
            HashSet<int> runningIds = new HashSet<int>(dayRunning.Select(entry => entry.Task.Id));
            // Worked time becomes one item per task, skipping tasks already shown as running that
            // day.
            return CalendarTaskTime.GetWorkedOn(worked, planned, day, TimeZoneInfo.Local).Where(entry => !runningIds.Contains(entry.Task.Id))
                .GroupBy(entry => entry.Task.Id).Select(group => group.First()).ToList();
        }

        //Seven empty columns and a non-scrolling weekday header.
        private void ResetMonthGrid()
        {
            MonthGrid.Children.Clear();
            MonthGrid.ColumnDefinitions.Clear();
            MonthGrid.RowDefinitions.Clear();
            for (int i = 0; i < 7; i++) MonthGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 100 });
            MonthGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            for (int i = 0; i < 6; i++) MonthGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star), MinHeight = MonthCellMinHeight });
        }

        //Weekday name in the fixed header row above the calendar views.
        private void AddMonthHeader(DateTime day, int column)
        {
            string name = CalendarVisuals.Capitalize(day.ToString("dddd", System.Globalization.CultureInfo.CurrentCulture));
            TextBlock text = CalendarVisuals.CreateText(name, 12, CalendarVisuals.SecondaryTextBrush, FontWeights.SemiBold);
            Border border = new Border { Background = CalendarVisuals.WhiteBrush, BorderBrush = CalendarVisuals.PanelBorderBrush, BorderThickness = new Thickness(0, 0, 0, 1), Padding = new Thickness(8, 6, 4, 6), Child = text };
            Grid.SetColumn(border, column);
            MonthGrid.Children.Add(border);
        }

        //Equal-height day cell; items beyond the limit are summarized behind a "more" button.
        private FrameworkElement CreateMonthCell(DateTime day, bool isFirstColumn, MonthDayItems items, TaskPlannerWorkCalendar calendar)
        {
            TaskPlannerWorkDay workDay = CalendarLayout.FindWorkDay(calendar, day);
            bool isNonWorking = workDay != null && !workDay.IsWorkingDay;
            StackPanel content = new StackPanel { Margin = new Thickness(4, 3, 4, 3) };
            content.Children.Add(CreateMonthCellHeader(day, workDay, isNonWorking));
            if (items.Absences.Count > 0) content.Children.Add(CreateAbsencePills(items.Absences));
            // At most three items show in a cell, with running entries first. Absences are
            // separate pills and don't use this limit.
            foreach (Button item in this.CreateMonthItems(items).Take(MonthItemsPerDay))
            {
                item.Height = MonthItemHeight;
                item.Margin = new Thickness(0, 0, 0, 2);
                content.Children.Add(item);
            }
            // MonthDayItems.Count leaves out absences. The more button appears only when running
            // entries, tasks and worked items together pass three, and its number counts those
            // hidden items.
            if (items.Count > MonthItemsPerDay) content.Children.Add(CreateMoreButton(day, items));
            Border cell = CreateDayArea(day, content, GetDayBackground(day, isNonWorking), new Thickness(isFirstColumn ? 0 : 1, 0, 0, 1));
            cell.ClipToBounds = true;
            // The frame is an overlay that ignores hit tests, so the cell and its items still take
            // clicks.
            return day == selectedDate ? WrapWithSelectionFrame(cell) : cell;
        }

        //Month item for the day starting with any running items and then tasks and worked-time continuations.
        private IEnumerable<Button> CreateMonthItems(MonthDayItems items)
        {
            foreach (CalendarRunningTask runningEntry in items.Running) yield return this.CreateRunningMonthItem(runningEntry);
            foreach (TaskPlannerTask task in items.Tasks) yield return this.CreateMonthItem(task);
            foreach (CalendarWorkedTask entry in items.Worked) yield return this.CreateWorkedMonthItem(entry, items.Day);
        }

        //Draws a selection frame over the element.
        private static FrameworkElement WrapWithSelectionFrame(FrameworkElement element)
        {
            return new Grid
            {
                Children =
                {
                    element,
                    new Border { BorderBrush = CalendarVisuals.AccentBrush, BorderThickness = new Thickness(2), IsHitTestVisible = false }
                }
            };
        }

        //Day number plus a day-off badge.
        private FrameworkElement CreateMonthCellHeader(DateTime day, TaskPlannerWorkDay workDay, bool isNonWorking)
        {
            // Days from the neighbouring months are greyed whatever their working state.
            Brush numberBrush = day.Month != anchorDate.Month ? CalendarVisuals.OtherMonthTextBrush
                : isNonWorking ? CalendarVisuals.NonWorkingTextBrush : CalendarVisuals.TitleTextBrush;
            // The first of a month shows the month name too. This marks where the grid crosses
            // into the next month.
            string numberText = day.Day == 1 ? CalendarVisuals.FormatDayMonth(day) : day.Day.ToString(System.Globalization.CultureInfo.CurrentCulture);
            DockPanel header = new DockPanel { Margin = new Thickness(0, 0, 0, 3) };
            FrameworkElement number = CalendarVisuals.CreateDayNumber(numberText, day == DateTime.Today, numberBrush, 13);
            DockPanel.SetDock(number, Dock.Left);
            header.Children.Add(number);
            if (workDay != null && workDay.Kind == "day_off")
            {
                Border badge = CalendarVisuals.CreateDayOffLabel(workDay);
                badge.Margin = new Thickness(6, 0, 0, 0);
                header.Children.Add(badge);
            }
            return header;
        }

        //Text-only absence markers at the start of the day.
        private FrameworkElement CreateAbsencePills(List<TaskPlannerVacation> absences)
        {
            var pills = new WrapPanel { Margin = new Thickness(0, 0, 0, 2) };
            foreach (TaskPlannerVacation absence in absences.Take(MonthAbsencePills))
            {
                // The absence kind is written only when there is one absence, because several
                // pills share the width.
                Button pill = this.CreateAbsenceItem(absence, absences.Count == 1);
                pill.Height = 18;
                pill.Margin = new Thickness(0, 0, 3, 2);
                pills.Children.Add(pill);
            }
            // After four pills the rest is shown as a count, with names only in the tooltip.
            if (absences.Count > MonthAbsencePills)
            {
                TextBlock extra = CalendarVisuals.CreateText("+" + (absences.Count - MonthAbsencePills).ToString(System.Globalization.CultureInfo.CurrentCulture),
                    11, CalendarVisuals.SecondaryTextBrush, FontWeights.SemiBold);
                extra.ToolTip = string.Join(Environment.NewLine, absences.Skip(MonthAbsencePills).Select(this.GetAbsenceText));
                pills.Children.Add(extra);
            }
            return pills;
        }

        //A bar for a span and a small timed chip for a task inside a single day.
        private Button CreateMonthItem(TaskPlannerTask task)
        {
            return CalendarLayout.IsTimed(task) ? this.CreateTimedChip(task) : this.CreateTaskBar(task, 11.5);
        }

        //Timed month cells start with time of day and a stable task color.
        private Button CreateTimedChip(TaskPlannerTask task)
        {
            DateTime start = TaskPlannerSchedule.ToLocal(task.StartsAt.Value, TimeZoneInfo.Local);
            return this.CreateTaskButton(task, this.CreateChipContent(task, start));
        }

        //Timed chip for a slice of a time entry that crosses into this day, starting at midnight or the entry's own start.
        private Button CreateWorkedMonthItem(CalendarWorkedTask entry, DateTime day)
        {
            // A time entry that started on an earlier day shows this day's slice from midnight.
            DateTime start = entry.StartLocal < day.Date ? day.Date : entry.StartLocal;
            return this.CreateWorkedButton(entry, this.CreateChipContent(entry.Task, start));
        }

        //Shared detail of a timed month chip.
        private DockPanel CreateChipContent(TaskPlannerTask task, DateTime start)
        {
            DockPanel content = new DockPanel { Opacity = task.IsDone ? 0.6 : 1 };
            Ellipse color = new Ellipse { Width = 7, Height = 7, Fill = CalendarVisuals.CreateTaskAccent(task), Margin = new Thickness(3, 0, 5, 0), VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(color, Dock.Left);
            content.Children.Add(color);
            AddDocked(content, this.CreateTimerButton(task), new Thickness(4, 0, 0, 0));
            AddDocked(content, this.CreateTimeBadge(task, 10.5), new Thickness(6, 0, 0, 0));
            TextBlock text = CalendarVisuals.CreateText("", 11.5, CalendarVisuals.MainTextBrush, FontWeights.Normal);
            text.Inlines.Add(new System.Windows.Documents.Run(CalendarVisuals.FormatTime(start) + " ") { FontWeight = FontWeights.SemiBold });
            text.Inlines.Add(new System.Windows.Documents.Run(task.Title ?? ""));
            content.Children.Add(text);
            return content;
        }

        //Month item for a running time entry - a running dot, its live clock and the title.
        private Button CreateRunningMonthItem(CalendarRunningTask entry)
        {
            DockPanel content = new DockPanel();
            FrameworkElement clock = CalendarVisuals.CreateRunningDot();
            clock.Margin = new Thickness(3, 0, 5, 0);
            DockPanel.SetDock(clock, Dock.Left);
            content.Children.Add(clock);
            AddDocked(content, this.CreateTimerButton(entry.Task), new Thickness(4, 0, 0, 0));
            AddDocked(content, this.CreateRunningText(entry.Activity, 10.5), new Thickness(6, 0, 0, 0));
            content.Children.Add(CalendarVisuals.CreateText(entry.Task.Title, 11.5, CalendarVisuals.MainTextBrush, FontWeights.SemiBold));
            return this.CreateRunningButton(entry, content);
        }

        //Month cell "+remaining" button opening a popup of all the day's items.
        private Button CreateMoreButton(DateTime day, MonthDayItems items)
        {
            Button more = new Button
            {
                Content = TaskPlannerText.Format("Calendar.MoreFormat", "+{0} more", items.Count - MonthItemsPerDay),
                HorizontalAlignment = HorizontalAlignment.Left,
                ToolTip = TaskPlannerText.Get("Calendar.MoreToolTip", "Show all tasks of this day")
            };
            more.SetResourceReference(StyleProperty, "CalendarLinkButtonStyle");
            // The popup is filled from the items captured at render, not reloaded.
            more.Click += (sender, e) => this.ShowDayItems(more, day, items);
            return more;
        }

        //Shows all the day's items; the anchor button is also its PlacementTarget.
        private void ShowDayItems(UIElement target, DateTime day, MonthDayItems items)
        {
            DayItemsTitle.Text = CalendarVisuals.Capitalize(day.ToString("D", System.Globalization.CultureInfo.CurrentCulture));
            DayItemsList.Children.Clear();
            foreach (TaskPlannerVacation absence in items.Absences)
            {
                Button absenceButton = this.CreateAbsenceItem(absence, true);
                absenceButton.Height = 20;
                absenceButton.Margin = new Thickness(0, 0, 0, 3);
                DayItemsList.Children.Add(absenceButton);
            }
            foreach (Button item in this.CreateMonthItems(items))
            {
                item.Height = 21;
                item.Margin = new Thickness(0, 0, 0, 2);
                DayItemsList.Children.Add(item);
            }
            // The popup stays open only until the next click outside, since StaysOpen is false.
            DayItemsPopup.PlacementTarget = target;
            DayItemsPopup.IsOpen = true;
        }

        //Twelve mini months with the planned load per day.
        private void RenderYear(CalendarRangeData shown)
        {
            YearMonthsPanel.Children.Clear();
            YearDayData dayData = this.CreateYearDayData(shown);
            List<CalendarTaskSummary> monthSummaries = CalendarTaskTime.GetMonthSummaries(shown.GetFilteredTasks(this.Filter), anchorDate.Year, TimeZoneInfo.Local);
            for (int month = 1; month <= 12; month++)
                YearMonthsPanel.Children.Add(this.CreateMiniMonth(new DateTime(anchorDate.Year, month, 1), dayData, monthSummaries[month - 1]));
            YearSummaryHost.Content = CreateTaskSummary(CalendarTaskTime.GetTotal(monthSummaries), 13, false,
                TaskPlannerText.Get("Calendar.YearSummaryToolTip", "Tasks that start in this year and the time logged on them"));
            YearLegendHost.Content = CreateYearLegend(dayData.MemberId.HasValue);
        }

        //Year data for the current view mode.
        private YearDayData CreateYearDayData(CalendarRangeData shown)
        {
            int? memberId = this.GetFilteredMemberId();
            // A filter value of −1 also counts as a one-person view, even though
            // GetFilteredMemberId returns null for it.
            bool isOneMember = memberId.HasValue || this.Filter?.AssigneeUserId == -1;
            // People is at least 1, so a business with no active members never divides by zero in
            // GetLoadLevel.
            int people = context?.Workspace.Members.Count(member => member.IsActive) ?? 1;
            return new YearDayData
            {
                PlannedMinutes = CalendarLayout.GetPlannedMinutesByDay(shown.GetFilteredTasks(this.Filter), shown.From, shown.To, TimeZoneInfo.Local),
                People = isOneMember ? 1 : Math.Max(1, people),
                Absences = shown.GetFilteredVacations(this.Filter),
                MemberId = memberId,
                WorkCalendar = shown.WorkCalendar
            };
        }

        //Month with a title button and a day-number grid.
        private FrameworkElement CreateMiniMonth(DateTime month, YearDayData dayData, CalendarTaskSummary summary)
        {
            StackPanel content = new StackPanel();
            content.Children.Add(this.CreateMiniMonthTitle(month));
            FrameworkElement summaryPanel = CreateTaskSummary(summary, 11, true, TaskPlannerText.Get("Calendar.MonthSummaryToolTip", "Tasks that start in this month and the time logged on them"));
            summaryPanel.Margin = new Thickness(0, 0, 0, 6);
            content.Children.Add(summaryPanel);
            content.Children.Add(CreateWeekdayInitials());
            UniformGrid days = new UniformGrid { Columns = 7, Rows = 6 };
            foreach (DateTime day in CalendarLayout.GetMonthGrid(month, System.Globalization.CultureInfo.CurrentCulture))
                days.Children.Add(day.Month == month.Month ? (UIElement) this.CreateYearDayCell(day, dayData) : new Border { Width = 24, Height = 24 });
            content.Children.Add(days);
            return new Border { Background = CalendarVisuals.WhiteBrush, BorderBrush = CalendarVisuals.PanelBorderBrush, BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6), Padding = new Thickness(10, 6, 10, 10), Margin = new Thickness(6), Child = content };
        }

        //Title jumps into the month view.
        private Button CreateMiniMonthTitle(DateTime month)
        {
            Button title = new Button { Content = CalendarVisuals.Capitalize(month.ToString("MMMM", System.Globalization.CultureInfo.CurrentCulture)), HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(-4, 0, 0, 4), ToolTip = TaskPlannerText.Get("Calendar.OpenMonthToolTip", "Open this month") };
            title.SetResourceReference(StyleProperty, "CalendarLinkButtonStyle");
            title.FontSize = 13;
            title.MinHeight = 24;
            title.Click += (sender, e) => this.SetMode(ModeMonth, month);
            return title;
        }

        //Count and total worked time of the tasks of a month or a year.
        private static FrameworkElement CreateTaskSummary(CalendarTaskSummary summary, double fontSize, bool isTwoLines, string toolTip)
        {
            StackPanel panel = new StackPanel
            {
                Orientation = isTwoLines ? Orientation.Vertical : Orientation.Horizontal,
                HorizontalAlignment = isTwoLines ? HorizontalAlignment.Left : HorizontalAlignment.Center,
                Background = Brushes.Transparent,
                ToolTip = toolTip
            };
            string countText = summary.TaskCount == 0 ? TaskPlannerText.Get("Calendar.NoTasksText", "No tasks")
                : TaskPlannerText.Format("Calendar.TaskSummaryFormat", "Tasks: {0} · done: {1}", summary.TaskCount, summary.DoneCount);
            panel.Children.Add(CalendarVisuals.CreateText(countText, fontSize, CalendarVisuals.SecondaryTextBrush, FontWeights.Normal));
            // A zero total has no badge, and the empty Border keeps the two-line layout at the
            // same height.
            FrameworkElement timeBadge = CalendarVisuals.CreateTimeBadge(summary.LoggedMinutes, null, fontSize) ?? new Border();
            timeBadge.HorizontalAlignment = HorizontalAlignment.Left;
            //Two lines keep a fixed badge height; one line separates the badge from the count.
            if (isTwoLines) timeBadge.Height = TimerButtonSize;
            else timeBadge.Margin = new Thickness(12, 0, 0, 0);
            panel.Children.Add(timeBadge);
            return panel;
        }

        //Shortest weekday names above the day numbers.
        private static UniformGrid CreateWeekdayInitials()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            var names = culture.DateTimeFormat;
            UniformGrid row = new UniformGrid { Columns = 7, Margin = new Thickness(0, 0, 0, 2) };
            for (int i = 0; i < 7; i++)
            {
                // ShortestDayNames always starts at Sunday, so the culture's first weekday shifts
                // the index. With Monday (1) first, i = 6 gives 7 % 7 = 0, which is Sunday.
                int index = (((int) names.FirstDayOfWeek) + i) % 7;
                TextBlock initial = CalendarVisuals.CreateText(names.ShortestDayNames[index], 10, CalendarVisuals.SecondaryTextBrush, FontWeights.Normal);
                initial.HorizontalAlignment = HorizontalAlignment.Center;
                row.Children.Add(initial);
            }
            return row;
        }

        //Year cell: day number, load color and absence marks.
        private FrameworkElement CreateYearDayCell(DateTime day, YearDayData dayData)
        {
            // A day with no planned minutes is not in the dictionary, and TryGetValue leaves
            // planned at 0.
            dayData.PlannedMinutes.TryGetValue(day, out int planned);
            int level = CalendarLayout.GetLoadLevel(planned, dayData.People);
            var workDay = CalendarLayout.FindWorkDay(dayData.WorkCalendar, day);
            var absences = CalendarLayout.GetAbsences(dayData.Absences, day);
            // Only in a one-member view does that member's first absence colour the cell.
            // Otherwise a dot marks it below.
            var memberAbsence = dayData.MemberId.HasValue ? absences.FirstOrDefault() : null;
            Grid inner = new Grid();
            TextBlock number = CalendarVisuals.CreateText(day.Day.ToString(System.Globalization.CultureInfo.CurrentCulture), 10, GetYearNumberBrush(level, workDay),
                day == DateTime.Today ? FontWeights.Bold : FontWeights.Normal);
            number.HorizontalAlignment = HorizontalAlignment.Center;
            number.TextTrimming = TextTrimming.None;
            inner.Children.Add(number);
            if (!dayData.MemberId.HasValue && absences.Count > 0)
                inner.Children.Add(CreateAbsenceDot(absences[0].Kind));
            Border cell = new Border
            {
                Width = YearCellSize,
                Height = YearCellSize,
                CornerRadius = new CornerRadius(3),
                Background = GetYearCellBackground(level, workDay, memberAbsence),
                Child = inner
            };
            this.ApplyYearCellFrame(cell, day, memberAbsence);
            Border clickArea = new Border
            {
                Width = YearCellHitSize,
                Height = YearCellHitSize,
                Background = Brushes.Transparent,
                Child = cell,
                Tag = day,
                ToolTip = GetYearDayToolTip(day, planned, workDay, absences)
            };
            clickArea.MouseLeftButtonDown += this.YearDay_MouseLeftButtonDown;
            //The outer border is the cell's hit area; a right-click opens the shared day menu.
            clickArea.MouseRightButtonUp += this.DayArea_MouseRightButtonUp;
            return clickArea;
        }

        //Small dot in the absence kind's color.
        private static Ellipse CreateAbsenceDot(string kind)
        {
            return new Ellipse
            {
                Width = 5, Height = 5,
                Fill = CalendarVisuals.GetAbsenceStroke(kind),
                HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(0, 0, 1, 1)
            };
        }

        //The member's own absence takes its hatch, otherwise the load level's brush; non-working days come next.
        private static Brush GetYearCellBackground(int level, TaskPlannerWorkDay workDay, TaskPlannerVacation memberAbsence)
        {
            if (memberAbsence != null) return CalendarVisuals.GetAbsenceHatch(memberAbsence.Kind);
            // The member's absence comes before load, load comes before the non-working shade, and
            // plain days stay transparent.
            return level > 0 ? CalendarVisuals.LoadLevelBrushes[level] : workDay != null && !workDay.IsWorkingDay ? CalendarVisuals.NonWorkingBrush : (Brush) Brushes.Transparent;
        }

        //A dark swatch needs light digits; days off and non-working days have their own colors.
        private static Brush GetYearNumberBrush(int level, TaskPlannerWorkDay workDay)
        {
            // Levels 4 and up use the darkest swatch, so the digits turn white.
            if (level >= 4) return CalendarVisuals.WhiteBrush;
            if (workDay != null && workDay.Kind == "day_off") return CalendarVisuals.DayOffNumberBrush;
            if (workDay == null || workDay.IsWorkingDay) return CalendarVisuals.MainTextBrush;
            return CalendarVisuals.NonWorkingTextBrush;
        }

        //Selected day, today and member absence each add their own frame.
        private void ApplyYearCellFrame(Border cell, DateTime day, TaskPlannerVacation memberAbsence)
        {
            // Only one frame is used: the selected day first, then today, then the member's
            // absence.
            if (day == selectedDate)
            {
                cell.BorderBrush = CalendarVisuals.AccentDarkBrush;
                cell.BorderThickness = new Thickness(2);
            }
            else if (day == DateTime.Today)
            {
                cell.BorderBrush = CalendarVisuals.AccentBrush;
                cell.BorderThickness = new Thickness(1.5);
            }
            else if (memberAbsence != null)
            {
                cell.BorderBrush = CalendarVisuals.GetAbsenceStroke(memberAbsence.Kind);
                cell.BorderThickness = new Thickness(1);
            }
        }

        //The hover text of one year cell names the date, its load and eventual absence.
        private string GetYearDayToolTip(DateTime day, int planned, TaskPlannerWorkDay workDay, List<TaskPlannerVacation> absences)
        {
            List<string> lines = new List<string> { CalendarVisuals.Capitalize(day.ToString("D", System.Globalization.CultureInfo.CurrentCulture)) };
            if (planned > 0) lines.Add(TaskPlannerText.Format("Calendar.PlannedFormat", "Planned: {0}", TaskPlannerText.FormatDuration(planned)));
            if (workDay != null && workDay.Kind == "day_off") lines.Add(CalendarVisuals.GetDayOffText(workDay));
            lines.AddRange(absences.Select(this.GetAbsenceText));
            lines.Add(TaskPlannerText.Get("Calendar.YearDayHint", "Double-click to open this week"));
            return string.Join(Environment.NewLine, lines);
        }

        //A year's day opens that week; only double-click changes the current mode.
        private void YearDay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DateTime day = (DateTime) ((FrameworkElement) sender).Tag;
            this.Focus();
            e.Handled = true;
            this.SelectDate(day);
            // A single click only moves the selection. A double click opens that day's week.
            if (e.ClickCount >= 2) this.SetMode(ModeWeek, day);
            else this.Render();
        }

        //Legend of the load levels and the absence dot.
        private static FrameworkElement CreateYearLegend(bool isOneMember)
        {
            StackPanel legend = new StackPanel { Orientation = Orientation.Horizontal };
            TextBlock title = CalendarVisuals.CreateText(TaskPlannerText.Get("Calendar.LoadLegendTitle", "Planned time per person:"), 12, CalendarVisuals.SecondaryTextBrush, FontWeights.Normal);
            title.ToolTip = TaskPlannerText.Get("Calendar.LoadLegendToolTip", "Tasks with a time count their duration. Tasks on dates count 1 hour for each day.");
            legend.Children.Add(title);
            string[] texts = {
                "< " + TaskPlannerText.FormatDuration(120),
                "< " + TaskPlannerText.FormatDuration(240),
                "< " + TaskPlannerText.FormatDuration(360),
                "≥ " + TaskPlannerText.FormatDuration(360)
            };
            // The legend texts follow the load levels 1 to 4. The highest level has no upper
            // bound.
            for (int level = 1; level <= 4; level++)
                AddLegendItem(legend, CreateLoadSwatch(level), texts[level - 1]);
            //A one person view marks that person's absences on the cell itself, not with a dot.
            if (!isOneMember) AddLegendItem(legend, CreateAbsenceDot("vacation"), TaskPlannerText.Get("Calendar.AbsenceDotLegend", "someone is absent"));
            return legend;
        }

        //Swatch in a load level's color.
        private static Border CreateLoadSwatch(int level)
        {
            return new Border { Width = 14, Height = 14, CornerRadius = new CornerRadius(3), Background = CalendarVisuals.LoadLevelBrushes[level] };
        }

        //Colored swatch and text.
        private static void AddLegendItem(StackPanel legend, FrameworkElement swatch, string text)
        {
            swatch.Margin = new Thickness(12, 0, 4, 0);
            swatch.VerticalAlignment = VerticalAlignment.Center;
            legend.Children.Add(swatch);
            legend.Children.Add(CalendarVisuals.CreateText(text, 12, CalendarVisuals.SecondaryTextBrush, FontWeights.Normal));
        }

        //Remembers a press on a task that may turn into a drag.
        private void PressCalendarItem(Button source, TaskPlannerTask task, MouseButtonEventArgs e)
        {
            // A new press always ends any leftover session first. A release outside the window may
            // never have reached OnCalendarPreviewMouseUp.
            this.StopCalendarDrag();
            // Presses on the inner timer button belong to that button and never start a drag.
            if (IsInsideItem(e.OriginalSource as DependencyObject, source)) return;
            Grid area = this.GetDragArea(source);
            // A double-click is never a drag. A press with no context, or outside a draggable
            // grid, is ignored.
            if (e.ClickCount > 1 || context == null || task == null || area == null) return;
            CalendarDragKind kind = area == WeekBodyGrid ? CalendarDragKind.WeekTime
                : area == WeekAllDayGrid ? CalendarDragKind.WeekAllDay : CalendarDragKind.MonthDay;
            Point pressPoint = e.GetPosition(area);
            drag = new CalendarDragSession(task, source, area, kind, pressPoint, this.GetDragDays(kind));
            drag.StartIndex = GetDayIndexAt(drag, pressPoint);
            if (kind == CalendarDragKind.WeekTime)
                drag.GrabOffsetMinutes = GetPointerMinute(pressPoint) - (double) source.GetValue(CalendarTimePanel.StartMinuteProperty);
        }

        //Starts the drag once the pointer has moved far enough, then follows it.
        private void OnCalendarPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (drag == null || drag.IsDenied) return;
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                this.StopCalendarDrag();
                return;
            }
            Point point = e.GetPosition(drag.Area);
            if (drag.IsStarted)
            {
                this.UpdateCalendarDrag(point);
                // Once started, every move only updates the ghost. The distance threshold and
                // permission checks below run only before the drag begins.
                return;
            }
            Vector moved = point - drag.PressPoint;
            // A press becomes a drag only after the system drag distance. Until then, releasing
            // the button is an ordinary click on the item.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            // A task whose move is still being saved can't be dragged again. The session is
            // dropped quietly, and the click still reaches the item.
            if (reschedulingTaskIds.Contains(drag.Task.Id))
            {
                drag = null;
                return;
            }
            // A task the session can't edit enters the denied state. It shows the reason and
            // captures the mouse until release, but never moves.
            if (!TaskPlannerPermissions.CanEditTask(drag.Task))
            {
                this.ShowCalendarDragDenied();
                return;
            }
            this.StartCalendarDrag(point);
        }

        //Dropping saves the new dates; a plain click is left to the item button.
        private void OnCalendarPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            CalendarDragSession session = drag;
            if (session == null) return;
            // The session is kept in a local because stopping clears the field and removes the
            // ghosts before the save begins.
            this.StopCalendarDrag();
            // For a plain click the event is left unhandled, so the Button's Click still opens the
            // task.
            if (!session.IsStarted && !session.IsDenied) return;
            // After a drag or a denied press, the release is handled so the item under the pointer
            // doesn't also get a click.
            e.Handled = true;
            if (session.IsStarted) this.RunReschedule(session.Task, CreateDropChanges(session));
        }

        //Losing the capture of the drag area ends the drag.
        private void OnCalendarLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (drag == null || !drag.IsStarted && !drag.IsDenied) return;
            // Only a loss of capture by the drag area itself ends the drag. Capture changes among
            // its children also raise this routed event and are ignored.
            if (e.OriginalSource == drag.Area) this.StopCalendarDrag();
        }

        //While dragging, Escape cancels and other keys are swallowed.
        private bool HandleDragKey(KeyEventArgs e)
        {
            // While a drag or denied hint is active, every key is swallowed, so navigation keys
            // can't re-render the grid under the ghosts. Escape also cancels.
            if (drag == null || !drag.IsStarted && !drag.IsDenied) return false;
            if (e.Key == Key.Escape) this.StopCalendarDrag();
            e.Handled = true;
            return true;
        }

        //Dims the source, shows the first ghost and captures the mouse.
        private void StartCalendarDrag(Point point)
        {
            drag.IsStarted = true;
            drag.Source.Opacity = DraggedSourceOpacity;
            Mouse.OverrideCursor = Cursors.SizeAll;
            this.UpdateCalendarDrag(point);
            if (drag.Kind == CalendarDragKind.WeekTime) this.StartDragScroll();
            this.CaptureDragMouse();
        }

        //A drag that can't capture the mouse is cancelled.
        private void CaptureDragMouse()
        {
            // Without capture, a release outside the area would never arrive, so such a drag is
            // cancelled at once.
            if (drag != null && !drag.Area.CaptureMouse()) this.StopCalendarDrag();
        }

        //Shows why the task can't be moved until the button is released.
        private void ShowCalendarDragDenied()
        {
            drag.IsDenied = true;
            dragDeniedToolTip = new ToolTip
            {
                Content = TaskBoardView.GetDeniedHint(drag.Task, context?.PastEdit, true),
                PlacementTarget = drag.Source,
                Placement = PlacementMode.Mouse
            };
            dragDeniedToolTip.IsOpen = true;
            Mouse.OverrideCursor = Cursors.No;
            this.CaptureDragMouse();
        }

        //Ends any drag session and restores the source, cursor and mouse capture.
        private void StopCalendarDrag()
        {
            CalendarDragSession session = drag;
            if (session == null) return;
            // The field is cleared first, so handlers triggered by the cleanup below see no
            // session.
            drag = null;
            dragScrollTimer?.Stop();
            ClearDragGhosts(session);
            session.Source.Opacity = 1;
            if (dragDeniedToolTip != null)
            {
                dragDeniedToolTip.IsOpen = false;
                dragDeniedToolTip = null;
            }
            // The cursor override is cleared only when this session set it.
            if (session.IsStarted || session.IsDenied) Mouse.OverrideCursor = null;
            // Capture is released last, because releasing it raises LostMouseCapture. The session
            // is already cleared at that point, so the handler does nothing.
            if (session.Area.IsMouseCaptured) session.Area.ReleaseMouseCapture();
        }

        //Moves the ghost to the day and time under the pointer.
        private void UpdateCalendarDrag(Point point)
        {
            int index = GetDayIndexAt(drag, point);
            // Only week-time drags carry a minute. Day drags keep 0, so only a change of day moves
            // their ghost.
            int minute = drag.Kind == CalendarDragKind.WeekTime ? CalendarReschedule.GetDropStartMinute(GetPointerMinute(point), drag.GrabOffsetMinutes) : 0;
            // Ghosts are rebuilt only when the target day or minute changes, not on every pixel of
            // movement.
            if (index == drag.TargetIndex && minute == drag.TargetMinute) return;
            drag.TargetIndex = index;
            drag.TargetMinute = minute;
            ClearDragGhosts(drag);
            if (drag.Kind == CalendarDragKind.WeekTime) this.AddTimedGhost();
            else if (drag.Kind == CalendarDragKind.WeekAllDay) this.AddAllDayGhost();
            else this.AddMonthGhosts();
        }

        //Ghost block in the target day's ruler with the new time range.
        private void AddTimedGhost()
        {
            CalendarTimePanel panel;
            DateTime day = drag.Days[drag.TargetIndex];
            if (!weekPanels.TryGetValue(day, out panel)) return;
            // The ghost shows the task's own duration at the new start.
            int duration = CalendarLayout.GetDurationMinutes(drag.Task);
            DateTime start = day.AddMinutes(drag.TargetMinute);
            Grid ghost = CalendarVisuals.CreateDragGhost(CalendarVisuals.FormatTime(start) + "–" + CalendarVisuals.FormatTime(start.AddMinutes(duration)), drag.Task.Title, VerticalAlignment.Top);
            // The ghost is clipped at midnight. A 90 minute task dropped at 23:30 shows until
            // 24:00, while its text still shows the full range.
            CalendarTimePanel.SetPlacement(ghost, drag.TargetMinute, Math.Min(MinutesPerDay, drag.TargetMinute + duration), 0, 1);
            this.AddDragGhost(panel, ghost);
        }

        //Ghost bar across the shifted days of the all-day row.
        private void AddAllDayGhost()
        {
            (DateTime Start, DateTime End)? dates = this.GetDraggedDates();
            if (!dates.HasValue) return;
            // Days before the visible week clamp to the first column, and days after it clamp to
            // the last. If the shifted dates fall wholly outside the week, last < first and no
            // ghost is drawn.
            int first = Math.Max(0, (int) (dates.Value.Start - drag.Days[0]).TotalDays);
            int last = Math.Min(drag.Days.Count - 1, (int) (dates.Value.End - drag.Days[0]).TotalDays);
            if (last < first) return;
            Grid ghost = CalendarVisuals.CreateDragGhost(this.GetDraggedDatesText(dates.Value), drag.Task.Title, VerticalAlignment.Center);
            ghost.Margin = new Thickness(3, 2, 3, 1);
            Grid.SetRow(ghost, Grid.GetRow(drag.Source));
            Grid.SetColumn(ghost, first + 1);
            Grid.SetColumnSpan(ghost, last - first + 1);
            this.AddDragGhost(WeekAllDayGrid, ghost);
        }

        //Ghost in every month cell of the shifted dates; the first one carries the dates text.
        private void AddMonthGhosts()
        {
            (DateTime Start, DateTime End)? dates = this.GetDraggedDates();
            if (!dates.HasValue) return;
            bool isFirst = true;
            for (int i = 0; i < drag.Days.Count; i++)
            {
                // Only cells inside the shifted range get a ghost, and only the first of them
                // carries the dates text.
                if (drag.Days[i] < dates.Value.Start || drag.Days[i] > dates.Value.End) continue;
                Grid ghost = CalendarVisuals.CreateDragGhost(isFirst ? this.GetDraggedDatesText(dates.Value) : null, drag.Task.Title, VerticalAlignment.Bottom);
                ghost.Margin = new Thickness(2);
                Grid.SetRow(ghost, i / 7 + 1);
                Grid.SetColumn(ghost, i % 7);
                this.AddDragGhost(MonthGrid, ghost);
                isFirst = false;
            }
        }

        //Adds a ghost above the items and remembers it for removal.
        private void AddDragGhost(Panel parent, FrameworkElement ghost)
        {
            // Ghosts use Z-index 5, above every block and the now line.
            Panel.SetZIndex(ghost, 5);
            parent.Children.Add(ghost);
            drag.Ghosts.Add(ghost);
        }

        //Removes the session's ghosts from their panels.
        private static void ClearDragGhosts(CalendarDragSession session)
        {
            foreach (FrameworkElement ghost in session.Ghosts)
                (ghost.Parent as Panel)?.Children.Remove(ghost);
            session.Ghosts.Clear();
        }

        //Task dates shifted by the days between the press and the target.
        private (DateTime, DateTime)? GetDraggedDates()
        {
            return CalendarReschedule.GetShiftedDates(drag.Task, drag.TargetIndex - drag.StartIndex, TimeZoneInfo.Local);
        }

        //Text of the shifted dates, with the start time for a single-day timed task.
        private string GetDraggedDatesText((DateTime, DateTime) dates)
        {
            string startText = CalendarVisuals.FormatDayMonth(dates.Item1);
            // A range of several days shows both dates, and a single-day timed task also shows its
            // kept start time.
            if (dates.Item2 > dates.Item1) return startText + " – " + CalendarVisuals.FormatDayMonth(dates.Item2);
            if (!CalendarLayout.IsTimed(drag.Task)) return startText;
            DateTime start = TaskPlannerSchedule.ToLocal(drag.Task.StartsAt.Value, TimeZoneInfo.Local);
            return startText + ", " + CalendarVisuals.FormatTime(start);
        }

        //Changes for the drop target, or null when there is none.
        private static TaskPlannerTaskInput CreateDropChanges(CalendarDragSession session)
        {
            // No target yet means nothing to save.
            if (session.TargetIndex < 0) return null;
            if (session.Kind == CalendarDragKind.WeekTime)
                return CalendarReschedule.CreateTimedChanges(session.Task, session.Days[session.TargetIndex], TimeSpan.FromMinutes(session.TargetMinute), TimeZoneInfo.Local);
            // Day drags move the task by whole days between the pressed day and the target,
            // keeping its length and any time of day.
            return CalendarReschedule.CreateDayShiftChanges(session.Task, session.TargetIndex - session.StartIndex, TimeZoneInfo.Local);
        }

        //Saves the moved task; a rejected move is reported through the business context.
        private async void RunReschedule(TaskPlannerTask task, TaskPlannerTaskInput changes)
        {
            TaskPlannerContext current = context;
            // Add returns false while this task is already being saved, so one task never has two
            // moves saving at once.
            if (current == null || changes == null || !reschedulingTaskIds.Add(task.Id)) return;
            ChatOperationResult<TaskPlannerTask> result;
            try
            {
                // Render is handed to the service as a callback, so it can redraw while the move
                // is saved.
                result = await new CalendarRescheduleService(current.Workspace).RescheduleAsync(task, changes, this.Render);
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Trace.TraceWarning("[PLANCAL-007] Calendar task could not be moved. " + ex.Message);
                result = ChatOperationResult<TaskPlannerTask>.Failure(ex.Message, "");
            }
            finally
            {
                // The id is released even when the save throws, so the task can be dragged again.
                reschedulingTaskIds.Remove(task.Id);
            }
            // Errors are reported only through the context that started the move. After a detach
            // or a new attach, the old failure is not shown.
            if (result.IsSuccessful || current != context) return;
            Trace.TraceWarning("[PLANCAL-008] Calendar task move was rejected by the server. " + result.ErrorCode);
            current.ShowError(result.ErrorCode, result.ErrorMessage);
        }

        //Scrolls the week body while the pointer is near its top or bottom edge.
        private void StartDragScroll()
        {
            if (dragScrollTimer == null)
            {
                // Input priority keeps the scroll steps in step with the pointer. At 30 ms per
                // tick, the full 20 px step is about 670 px per second.
                dragScrollTimer = new DispatcherTimer(DispatcherPriority.Input) { Interval = TimeSpan.FromMilliseconds(30) };
                dragScrollTimer.Tick += this.DragScrollTimer_Tick;
            }
            dragScrollTimer.Start();
        }

        //One auto-scroll step, then the ghost follows the pointer.
        private void DragScrollTimer_Tick(object sender, EventArgs e)
        {
            if (drag == null || !drag.IsStarted)
            {
                dragScrollTimer.Stop();
                return;
            }
            double step = GetDragScrollStep(Mouse.GetPosition(WeekBodyScroll).Y, WeekBodyScroll.ViewportHeight);
            if (step == 0) return;
            WeekBodyScroll.ScrollToVerticalOffset(WeekBodyScroll.VerticalOffset + step);
            // The layout is updated first so that the pointer position taken next reflects the new
            // offset, and the ghost lands on the minute now under the pointer.
            WeekBodyScroll.UpdateLayout();
            this.UpdateCalendarDrag(Mouse.GetPosition(drag.Area));
        }

        //Scroll step that grows as the pointer gets closer to an edge.
        private static double GetDragScrollStep(double pointer, double length)
        {
            // Below 64 px, the two 32 px edge zones would overlap, so there is no auto-scroll.
            if (length < 64) return 0;
            // The step grows linearly inside the zone. A pointer 8 px from the top gives (32 − 8)
            // / 32 = 0.75, so it scrolls −15 px per tick. A pointer above the view is capped at
            // the full 20 px.
            if (pointer < DragScrollZone) return -MaxDragScrollStep * Math.Min(1, (DragScrollZone - pointer) / DragScrollZone);
            if (pointer > length - DragScrollZone) return MaxDragScrollStep * Math.Min(1, (pointer - (length - DragScrollZone)) / DragScrollZone);
            return 0;
        }

        //Grid that holds the pressed item, or null when it can't be dragged.
        private Grid GetDragArea(Button source)
        {
            if (source == null) return null;
            if (WeekBodyGrid.IsAncestorOf(source)) return WeekBodyGrid;
            if (WeekAllDayGrid.IsAncestorOf(source)) return WeekAllDayGrid;
            return MonthGrid.IsAncestorOf(source) ? MonthGrid : null;
        }

        //Days of the grid the drag happens in.
        private List<DateTime> GetDragDays(CalendarDragKind kind)
        {
            // Drags use the same day list as the rendered grid, so indexes from GetDayIndexAt
            // match the cells.
            return kind == CalendarDragKind.MonthDay
                ? CalendarLayout.GetMonthGrid(anchorDate, System.Globalization.CultureInfo.CurrentCulture)
                : CalendarLayout.GetWeekDays(anchorDate, System.Globalization.CultureInfo.CurrentCulture);
        }

        //Index of the day under the point.
        private static int GetDayIndexAt(CalendarDragSession session, Point point)
        {
            // In week grids, column 0 is the hour or "All day" gutter, so day columns are counted
            // from 1.
            if (session.Kind != CalendarDragKind.MonthDay) return FindColumn(session.Area, point.X, 1, 7);
            // Month cells start at grid row 1 because row 0 is the weekday header. The index is
            // row × 7 + column, so row 2 column 3 is day 17 of the 42-day grid.
            return FindRow(session.Area, point.Y, 1, 6) * 7 + FindColumn(session.Area, point.X, 0, 7);
        }

        //Column under x, counted from first; the last one when beyond.
        private static int FindColumn(Grid grid, double x, int first, int count)
        {
            // Column and row offsets come from the last layout pass, so these lookups are valid
            // only for an area that has been laid out.
            for (int i = 0; i < count && first + i < grid.ColumnDefinitions.Count; i++)
            {
                ColumnDefinition column = grid.ColumnDefinitions[first + i];
                if (x < column.Offset + column.ActualWidth) return i;
            }
            // A point past the last column, or in the reserved scroll bar column, falls back to
            // the last day. A drag never leaves the grid's days.
            return count - 1;
        }

        //Row under y, counted from first; the last one when beyond.
        private static int FindRow(Grid grid, double y, int first, int count)
        {
            for (int i = 0; i < count && first + i < grid.RowDefinitions.Count; i++)
            {
                RowDefinition row = grid.RowDefinitions[first + i];
                if (y < row.Offset + row.ActualHeight) return i;
            }
            return count - 1;
        }

        //Minute of the day under the point, kept within the day.
        private static double GetPointerMinute(Point point)
        {
            // The minute is clamped to 0–1440, so dragging above or below the body still lands
            // within the day.
            return Math.Max(0, Math.Min(MinutesPerDay, point.Y / HourHeight * 60));
        }

        //Calendar drag session that contains the original WPF element and its current target.
        private sealed class CalendarDragSession
        {
            public CalendarDragSession(TaskPlannerTask task, Button source, Grid area, CalendarDragKind kind, Point pressPoint, List<DateTime> days)
            {
                Task = task;
                Source = source;
                Area = area;
                Kind = kind;
                PressPoint = pressPoint;
                Days = days;
            }

            public TaskPlannerTask Task { get; }
            public Button Source { get; }
            public Grid Area { get; }
            public CalendarDragKind Kind { get; }
            public Point PressPoint { get; }
            public List<DateTime> Days { get; }
            public int StartIndex { get; set; }
            public double GrabOffsetMinutes { get; set; }
            /// <summary>
            /// Target index and minute start at −1, so the first update always draws a ghost. A
            /// drop before any target leaves TargetIndex −1, and CreateDropChanges then returns
            /// null.
            /// </summary>
            public int TargetIndex { get; set; } = -1;
            public int TargetMinute { get; set; } = -1;
            public List<FrameworkElement> Ghosts { get; } = new List<FrameworkElement>();
            public bool IsStarted { get; set; }
            public bool IsDenied { get; set; }
        }

        //Planned tasks, running entries and worked time shown in the week body.
        private sealed class WeekBodyTasks
        {
            public WeekBodyTasks(List<TaskPlannerTask> planned, List<CalendarRunningTask> running, List<CalendarWorkedTask> worked)
            {
                Planned = planned;
                Running = running;
                Worked = worked;
            }

            public List<TaskPlannerTask> Planned { get; }
            public List<CalendarRunningTask> Running { get; }
            public List<CalendarWorkedTask> Worked { get; }
        }

        //Grid type that was dragged; it keeps date math in one branch.
        private enum CalendarDragKind
        {
            WeekTime,
            WeekAllDay,
            MonthDay
        }

        //Day cell items, first running entries, then tasks and then worked-time continuations.
        private sealed class MonthDayItems
        {
            public MonthDayItems(DateTime day, List<TaskPlannerTask> tasks, List<TaskPlannerVacation> absences, List<CalendarRunningTask> running, List<CalendarWorkedTask> worked)
            {
                Day = day;
                Tasks = tasks;
                Absences = absences;
                Running = running;
                Worked = worked;
            }

            public DateTime Day { get; }
            public List<TaskPlannerTask> Tasks { get; }
            public List<TaskPlannerVacation> Absences { get; }
            public List<CalendarRunningTask> Running { get; }
            public List<CalendarWorkedTask> Worked { get; }
            /// <summary>
            /// Absences are not counted, so this matches the number of buttons CreateMonthItems
            /// yields.
            /// </summary>
            public int Count { get { return Running.Count + Tasks.Count + Worked.Count; } }
        }

        //Year view's day colors, workload and absences.
        private sealed class YearDayData
        {
            public Dictionary<DateTime, int> PlannedMinutes { get; set; }
            public int People { get; set; }
            public List<TaskPlannerVacation> Absences { get; set; }
            public int? MemberId { get; set; }
            public TaskPlannerWorkCalendar WorkCalendar { get; set; }
        }
    }
}
