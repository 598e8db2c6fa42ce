/*
 * Shows the current user's running planner timer and keeps it current. The initial log comes from
 * TaskPlannerStatusService. The API is queried again when the refresh timer fires or a matching
 * live event arrives. Between fetches, counted minutes are projected locally from the snapshot
 * time in valuesAsOf and redrawn every 30 seconds. Handlers on shared singletons are attached on
 * Loaded and removed on Unloaded, and each handler hops to the UI thread before touching controls.
 * Stopping calls the API, dismisses the reminder and after-hours notices, clears the log and asks
 * the status service to refresh.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using ralroto.Forms.Dialogs;
using ralroto.Models.TaskPlanner;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    /// <summary>
    /// Persistent strip showing the user's running planner timer: task,
    /// counted minutes and a Stop button.
    /// </summary>
    /// <remarks>
    /// Counted minutes between server refreshes are projected locally every
    /// 30 seconds.
    /// </remarks>
    public partial class TaskTimerStrip : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Upper bound on the wait between server refetches of a running timer.
        /// </summary>
        private static readonly TimeSpan PeriodicRefreshInterval = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Lower bound on that wait, so a boundary that has already passed (negative delay) still
        /// waits 5 seconds instead of firing at once.
        /// </summary>
        private static readonly TimeSpan MinimumRefreshDelay = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan TextRefreshInterval = TimeSpan.FromSeconds(30);

        private readonly TaskPlannerApiClient api = new TaskPlannerApiClient();
        private readonly DispatcherTimer textTimer;
        private readonly DispatcherTimer refreshTimer;

        /// <summary>
        /// Set by Attach; while it is null, clicking the task title does nothing.
        /// </summary>
        private Action<TaskPlannerTarget> navigate;
        private TaskPlannerWorkLog currentLog;
        /// <summary>
        /// Server time at which currentLog's CountedMinutes was valid; local projection counts
        /// whole minutes from this point.
        /// </summary>
        private DateTimeOffset valuesAsOf;
        /// <summary>
        /// Guards against double subscription; ScheduleRefresh also checks it so no refresh starts
        /// while unloaded.
        /// </summary>
        private bool isSubscribed;
        /// <summary>
        /// Set while a stop request is in flight so a second click from either Stop button is
        /// ignored.
        /// </summary>
        private bool isStopping;

        public TaskTimerStrip()
        {
            InitializeComponent();

            // Bound to this control's dispatcher, so Tick runs on the UI thread and can touch the
            // text blocks directly.
            textTimer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher)
            {
                Interval = TextRefreshInterval
            };
            textTimer.Tick += (sender, e) => RenderCountedTime();

            // No fixed interval: ScheduleRefresh sets it each time, and the Tick handler stops it,
            // so it behaves as a one-shot.
            refreshTimer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher);
            refreshTimer.Tick += RefreshTimer_Tick;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // ApplyLocalization ends in RenderReminder and Render, so the strip's visibility is
            // already set before it is first loaded.
            ApplyLocalization();
        }

        internal void Attach(Action<TaskPlannerTarget> navigate)
        {
            this.navigate = navigate;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Must precede ApplyStatusWorkLog: ScheduleRefresh only starts the refresh timer when
            // isSubscribed is true, so the reverse order would leave no refresh scheduled.
            Subscribe();
            ApplyStatusWorkLog();
            RenderReminder();
            textTimer.Start();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Removes this control's handlers from the shared services so they stop driving it
            // after unload.
            Unsubscribe();
            textTimer.Stop();
            refreshTimer.Stop();
        }

        private void Subscribe()
        {
            if (isSubscribed)
            {
                return;
            }

            isSubscribed = true;
            TaskPlannerStatusService.Current.StatusChanged += StatusService_StatusChanged;
            TaskPlannerLiveEventHub.Current.EventReceived += LiveEventHub_EventReceived;
            TaskPlannerTimerReminder.Current.PendingChanged += Reminder_PendingChanged;
            TaskPlannerAfterHoursNotice.Current.PendingChanged += AfterHoursNotice_PendingChanged;
            ralroto.Services.Localization.LocalizationService.Current.LanguageChanged += Localization_LanguageChanged;
        }

        private void Unsubscribe()
        {
            if (!isSubscribed)
            {
                return;
            }

            isSubscribed = false;
            TaskPlannerStatusService.Current.StatusChanged -= StatusService_StatusChanged;
            TaskPlannerLiveEventHub.Current.EventReceived -= LiveEventHub_EventReceived;
            TaskPlannerTimerReminder.Current.PendingChanged -= Reminder_PendingChanged;
            TaskPlannerAfterHoursNotice.Current.PendingChanged -= AfterHoursNotice_PendingChanged;
            ralroto.Services.Localization.LocalizationService.Current.LanguageChanged -= Localization_LanguageChanged;
        }

        /// <summary>
        /// Drops the action once dispatcher shutdown has begun; otherwise runs it inline on the UI
        /// thread or posts it asynchronously from other threads.
        /// </summary>
        private void RunOnUiThread(Action action)
        {
            if (Dispatcher.HasShutdownStarted)
            {
                return;
            }

            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.BeginInvoke(action);
            }
        }

        private void StatusService_StatusChanged(object sender, EventArgs e)
        {
            RunOnUiThread(ApplyStatusWorkLog);
        }

        private void ApplyStatusWorkLog()
        {
            TaskPlannerStatus status = TaskPlannerStatusService.Current.Status;
            // With no status yet, the snapshot is stamped with the service's current server clock.
            DateTimeOffset asOf = status?.ServerTime ?? TaskPlannerStatusService.Current.GetServerNow();
            SetCurrentLog(status?.CurrentWorkLog, asOf);
        }

        private void LiveEventHub_EventReceived(object sender, TaskPlannerLiveEventArgs e)
        {
            TaskPlannerLiveEvent liveEvent = e?.Event;
            int? userId = TaskPlannerStatusService.Current.Status?.UserId;
            // Without a known user id there is nothing to match events against, so they are
            // ignored.
            if (liveEvent == null || userId == null || !IsMyTimerEvent(liveEvent, userId.Value))
            {
                return;
            }

            RunOnUiThread(RefreshInBackground);
        }

        private bool IsMyTimerEvent(TaskPlannerLiveEvent liveEvent, int userId)
        {
            // Activity events match on the payload's user_id. Other events match only when they
            // are a work_log change whose Ids list the log currently shown.
            if (liveEvent.Event == "planner.activity.changed")
            {
                return Services.Chat.JsonObjectReader.GetNullableInt(liveEvent.Data, "user_id") == userId;
            }

            TaskPlannerWorkLog log = currentLog;
            return liveEvent.Event == "planner.changed"
                && liveEvent.Entity == "work_log"
                && log != null
                && liveEvent.Ids.Contains(log.Id);
        }

        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so only one refresh runs; SetCurrentLog or the failure path calls
            // ScheduleRefresh again afterwards.
            refreshTimer.Stop();
            RefreshInBackground();
        }

        /// <summary>
        /// async void is the entry point from events and ticks, so exceptions are caught here and
        /// turned into a retry.
        /// </summary>
        private async void RefreshInBackground()
        {
            try
            {
                await RefreshCurrentLogAsync();
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                System.Diagnostics.Trace.TraceWarning("[PLANTIMER-002] Current timer could not be refreshed. " + ex.Message);
                ScheduleRefresh();
            }
        }

        private async Task RefreshCurrentLogAsync()
        {
            System.Threading.Tasks.Task<Services.Chat.ChatOperationResult<TaskPlannerWorkLog>> task = api.GetCurrentWorkLogAsync(System.Threading.CancellationToken.None);
            Services.Chat.ChatOperationResult<TaskPlannerWorkLog> outcome = await task;
            if (!outcome.IsSuccessful)
            {
                System.Diagnostics.Trace.TraceWarning("[PLANTIMER-001] Current timer could not be loaded. " + outcome.ErrorCode);
                // Retries on the normal schedule; this only takes effect while a running log is
                // still shown.
                ScheduleRefresh();
                return;
            }

            // The fetched log is stamped with the service's server time at arrival, which becomes
            // the base for local projection.
            SetCurrentLog(outcome.Value, TaskPlannerStatusService.Current.GetServerNow());
        }

        private void SetCurrentLog(TaskPlannerWorkLog log, DateTimeOffset asOf)
        {
            // A log that is not running is treated as no timer, which hides the timer panel and
            // stops scheduled refreshes.
            currentLog = log != null && log.IsRunning ? log : null;
            valuesAsOf = asOf;
            Render();
            ScheduleRefresh();
        }

        private void ScheduleRefresh()
        {
            refreshTimer.Stop();
            // No refetch without a running log or after unload.
            if (currentLog == null || !isSubscribed)
            {
                return;
            }

            refreshTimer.Interval = GetRefreshDelay(currentLog, TaskPlannerStatusService.Current.GetServerNow());
            refreshTimer.Start();
        }

        /// <summary>
        /// Picks the earliest of five minutes, the time until NextCountingAt and the time until
        /// CountingUntil, floored at five seconds. Example: at 10:00:00 with NextCountingAt
        /// 10:02:00, the delay is 2 minutes; with CountingUntil 09:59:00, the delay is -1 minute,
        /// which becomes 5 seconds.
        /// </summary>
        internal static TimeSpan GetRefreshDelay(TaskPlannerWorkLog log, DateTimeOffset serverNow)
        {
            TimeSpan delay = PeriodicRefreshInterval;

            foreach (DateTimeOffset? moment in new[] { log?.NextCountingAt, log?.CountingUntil })
            {
                if (moment != null && moment.Value - serverNow < delay)
                {
                    delay = moment.Value - serverNow;
                }
            }

            return delay < MinimumRefreshDelay ? MinimumRefreshDelay : delay;
        }

        /// <summary>
        /// Null log gives 0. When IsCountingNow is false or null, the server's CountedMinutes is
        /// returned as is. Otherwise it adds whole minutes from valuesAsOf to the earlier of
        /// serverNow and CountingUntil, never negative. Example: 40 minutes as of 10:00:00,
        /// serverNow 10:07:50, CountingUntil 10:05:00 gives 40 + 5 = 45.
        /// </summary>
        internal static int GetCountedMinutes(TaskPlannerWorkLog log, DateTimeOffset valuesAsOf, DateTimeOffset serverNow)
        {
            if (log == null)
            {
                return 0;
            }

            if (log.IsCountingNow != true)
            {
                return log.CountedMinutes;
            }

            DateTimeOffset until = log.CountingUntil != null && log.CountingUntil.Value < serverNow
                ? log.CountingUntil.Value
                : serverNow;
            int elapsedMinutes = (int)Math.Floor((until - valuesAsOf).TotalMinutes);
            return log.CountedMinutes + Math.Max(0, elapsedMinutes);
        }

        private void Render()
        {
            TaskPlannerWorkLog log = currentLog;
            bool hasReminder = TaskPlannerTimerReminder.Current.PendingWorkLog != null;
            // The strip stays visible for a pending reminder even without a running timer; the
            // timer panel needs a log.
            Visibility = log != null || hasReminder ? Visibility.Visible : Visibility.Collapsed;
            TimerPanel.Visibility = log != null ? Visibility.Visible : Visibility.Collapsed;
            // Runs before the early return so the after-hours bar is updated even when no timer is
            // shown.
            RenderAfterHoursNotice(log, hasReminder);
            if (log == null)
            {
                return;
            }

            // Here a null IsCountingNow is displayed as counting; only an explicit false shows the
            // paused glyph.
            bool isCounting = log.IsCountingNow != false;
            CountingDot.Visibility = isCounting ? Visibility.Visible : Visibility.Collapsed;
            PausedGlyph.Visibility = isCounting ? Visibility.Collapsed : Visibility.Visible;
            TaskTitleText.Text = log.TaskTitle ?? "";
            TaskTitleButton.ToolTip = TaskPlannerText.Format("Timer.OpenTaskToolTip", "Open “{0}” ({1})", log.TaskTitle ?? "", log.BusinessName ?? "");
            AutomationProperties.SetName(TaskTitleButton, TaskTitleButton.ToolTip as string);

            StateText.Text = GetStateText(log);
            OvertimePill.Visibility = log.IsOvertime ? Visibility.Visible : Visibility.Collapsed;
            OvertimePill.ToolTip = TaskPlannerText.Get("Timer.OvertimeToolTip", "This timer started outside working hours. Its time is counted as overtime.");

            // Redraws the counted time at once instead of waiting for the next 30-second tick.
            RenderCountedTime();
        }

        private void RenderCountedTime()
        {
            TaskPlannerWorkLog log = currentLog;
            if (log == null)
            {
                return;
            }

            int countedMinutes = GetCountedMinutes(log, valuesAsOf, TaskPlannerStatusService.Current.GetServerNow());
            CountedTimeText.Text = TaskPlannerText.FormatElapsed(TimeSpan.FromMinutes(countedMinutes));
            CountedTimeText.ToolTip = TaskPlannerText.Format("Timer.CountedTimeToolTip", "Counted time: {0}. Started {1}.", TaskPlannerText.FormatDuration(countedMinutes), TaskPlannerSchedule.ToLocal(log.StartedAt).ToString("g", CultureInfo.CurrentCulture));
        }

        private static string GetStateText(TaskPlannerWorkLog log)
        {
            if (log.IsCountingNow != false)
            {
                return TaskPlannerText.Get("Timer.CountingText", "Counting");
            }

            // The resume moment is added only when the server supplied NextCountingAt.
            return log.NextCountingAt == null
                ? TaskPlannerText.Get("Timer.PausedText", "Paused — outside working hours")
                : TaskPlannerText.Format("Timer.PausedResumesFormat", "Paused — outside working hours, resumes {0}", FormatResumeMoment(log.NextCountingAt.Value));
        }

        private static string FormatResumeMoment(DateTimeOffset moment)
        {
            DateTime local = TaskPlannerSchedule.ToLocal(moment);
            string time = local.ToString("t", CultureInfo.CurrentCulture);
            // Today shows only the short time; any other day prefixes the abbreviated weekday in
            // the current culture.
            return local.Date == DateTime.Today
                ? time
                : local.ToString("ddd", CultureInfo.CurrentCulture) + " " + time;
        }

        private void Reminder_PendingChanged(object sender, EventArgs e)
        {
            RunOnUiThread(RenderReminder);
        }

        private void RenderReminder()
        {
            TaskPlannerWorkLog pending = TaskPlannerTimerReminder.Current.PendingWorkLog;
            ReminderBar.Visibility = pending != null ? Visibility.Visible : Visibility.Collapsed;
            ReminderText.Text = TaskPlannerNotificationText.GetTimerReminderText(pending);
            ReminderText.ToolTip = ReminderText.Text;
            // A pending reminder changes the strip's visibility and hides the after-hours bar, so
            // the whole strip is redrawn.
            Render();
        }

        private void ReminderContinueButton_Click(object sender, RoutedEventArgs e)
        {
            TaskPlannerTimerReminder.Current.Dismiss();
        }

        private async void ReminderStopButton_Click(object sender, RoutedEventArgs e)
        {
            await StopTimerAsync();
        }

        private void AfterHoursNotice_PendingChanged(object sender, EventArgs e)
        {
            RunOnUiThread(Render);
        }

        private void RenderAfterHoursNotice(TaskPlannerWorkLog log, bool hasReminder)
        {
            // The after-hours bar is hidden while a reminder is pending, so at most one of the two
            // bars shows.
            bool shouldShow = !hasReminder && TaskPlannerAfterHoursNotice.Current.IsPendingFor(log);
            AfterHoursBar.Visibility = shouldShow ? Visibility.Visible : Visibility.Collapsed;
        }

        private void AfterHoursDismissButton_Click(object sender, RoutedEventArgs e)
        {
            TaskPlannerAfterHoursNotice.Current.Dismiss();
        }

        private void TaskTitleButton_Click(object sender, RoutedEventArgs e)
        {
            TaskPlannerWorkLog log = currentLog;
            if (log == null || navigate == null)
            {
                return;
            }

            navigate(TaskPlannerTarget.ForTask(log.BusinessAccountId, log.TaskId));
        }

        private async void StopButton_Click(object sender, RoutedEventArgs e)
        {
            await StopTimerAsync();
        }

        private async Task StopTimerAsync()
        {
            if (isStopping)
            {
                return;
            }

            SetStopping(true);
            try
            {
                System.Threading.Tasks.Task<Services.Chat.ChatOperationResult<TaskPlannerWorkLog>> task = api.StopTimerAsync(null, System.Threading.CancellationToken.None);
                Services.Chat.ChatOperationResult<TaskPlannerWorkLog> outcome = await task;
                // The server saying no work log is running is handled like success, because the
                // timer is already gone.
                bool alreadyStopped = outcome.ErrorCode == "PLANNER_WORK_LOG_NOT_RUNNING";
                if (!outcome.IsSuccessful && !alreadyStopped)
                {
                    ShowError(outcome.ErrorCode, outcome.ErrorMessage);
                    return;
                }

                // Local state is cleared before the status refresh, so the strip hides at once
                // instead of waiting for the refresh.
                TaskPlannerTimerReminder.Current.Dismiss();
                TaskPlannerAfterHoursNotice.Current.Dismiss();
                SetCurrentLog(null, TaskPlannerStatusService.Current.GetServerNow());
                await TaskPlannerStatusService.Current.RefreshNowAsync(System.Threading.CancellationToken.None);
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                System.Diagnostics.Trace.TraceWarning("[PLANTIMER-003] Timer could not be stopped. " + ex.Message);
                // Thrown exceptions are shown under the NETWORK_ERROR code with the exception
                // text.
                ShowError("NETWORK_ERROR", ex.Message);
            }
            finally
            {
                // Runs on every path, including the early return after an error dialog, so the
                // Stop buttons are enabled again.
                SetStopping(false);
            }
        }

        private void SetStopping(bool value)
        {
            isStopping = value;
            StopButton.IsEnabled = !value;
            ReminderStopButton.IsEnabled = !value;
        }

        private void ShowError(string errorCode, string serverMessage)
        {
            var dialog = new ErrorDetailsDialog(errorCode, TaskPlannerText.GetErrorMessage(errorCode, serverMessage));
            // Falls back to the application's main window when this control is not inside a
            // window.
            Window owner = Window.GetWindow(this) ?? System.Windows.Application.Current?.MainWindow;
            Services.WpfWindowService.ShowDialog(dialog, owner);
        }

        private void Localization_LanguageChanged(object sender, EventArgs e)
        {
            RunOnUiThread(ApplyLocalization);
        }

        private void ApplyLocalization()
        {
            StopButtonText.Text = TaskPlannerText.Get("Timer.StopButton", "Stop");
            StopButton.ToolTip = TaskPlannerText.Get("Timer.StopToolTip", "Stop the timer");
            AutomationProperties.SetName(StopButton, StopButton.ToolTip as string);
            OvertimeText.Text = TaskPlannerText.Get("Timer.OvertimePill", "Overtime");
            ReminderContinueButton.Content = TaskPlannerText.Get("Timer.ContinueButton", "Continue");
            ReminderContinueButton.ToolTip = TaskPlannerText.Get("Timer.ContinueToolTip", "Keep the timer running. You won't be asked again today.");
            ReminderStopButton.Content = TaskPlannerText.Get("Timer.StopButton", "Stop");
            // Copies the main Stop button's localized tooltip, so it must be set first.
            ReminderStopButton.ToolTip = StopButton.ToolTip;
            ApplyAfterHoursLocalization();
            // Redraws the reminder text and, through Render, the timer texts in the new language.
            RenderReminder();
        }

        private void ApplyAfterHoursLocalization()
        {
            AfterHoursText.Text = TaskPlannerText.Get("Timer.AfterHoursText", "You started the timer after working hours. Don't forget to stop it: the time until midnight will be counted.");
            AfterHoursText.ToolTip = AfterHoursText.Text;
            AfterHoursDismissButton.Content = TaskPlannerText.Get("Timer.AfterHoursDismissButton", "Got it");
            AfterHoursDismissButton.ToolTip = TaskPlannerText.Get("Timer.AfterHoursDismissToolTip", "Hide this reminder. The timer keeps running.");
        }
    }
}
