/*
 * Provides the timer-side task planner helpers: a reminder that watches the running work log, an
 * after-hours notice flag, span and boundary arithmetic for running timers, work interval parsing
 * and validation, and the past-edit window preview. TaskPlannerTimerReminder checks once a minute
 * and on every status change. It compares the running log's reminder instant with server time and
 * stores a key made of log id and local day before raising its events. Both notice classes keep
 * one pending item under a lock and raise PendingChanged after the lock is released. The remaining
 * static classes compute only from their arguments and time zone conversion.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Threading;
using ralroto.Models.TaskPlanner;
using ralroto.Properties;

namespace ralroto.Services.TaskPlanner
{
  /// <summary>
  /// The Current singleton is wired to the status service, the server clock, the local clock and
  /// the stored settings key. The internal constructor takes the same five delegates, so the
  /// decision logic can run against other sources.
  /// </summary>
  internal sealed class TaskPlannerTimerReminder
  {
    private static readonly TimeSpan CheckInterval = TimeSpan.FromMinutes(1);
    private static readonly TaskPlannerTimerReminder InstanceValue = new TaskPlannerTimerReminder(
      () => TaskPlannerStatusService.Current.Status == null ? null : TaskPlannerStatusService.Current.Status.CurrentWorkLog,
      () => TaskPlannerStatusService.Current.GetServerNow(),
      () => DateTime.Now,
      () => Settings.Default.task_planner_timer_reminder_key,
      SaveReminderKey);

    private readonly Func<TaskPlannerWorkLog> getCurrentWorkLog;
    private readonly Func<DateTimeOffset> getServerNow;
    private readonly Func<DateTime> getLocalNow;
    private readonly Func<string> readReminderKey;
    private readonly Action<string> writeReminderKey;
    private readonly object syncRoot = new object();
    private Timer checkTimer;
    private TaskPlannerWorkLog pendingWorkLog;

    internal TaskPlannerTimerReminder(
      Func<TaskPlannerWorkLog> getCurrentWorkLog,
      Func<DateTimeOffset> getServerNow,
      Func<DateTime> getLocalNow,
      Func<string> readReminderKey,
      Action<string> writeReminderKey)
    {
      this.getCurrentWorkLog = getCurrentWorkLog ?? throw new ArgumentNullException(nameof(getCurrentWorkLog));
      this.getServerNow = getServerNow ?? throw new ArgumentNullException(nameof(getServerNow));
      this.getLocalNow = getLocalNow ?? throw new ArgumentNullException(nameof(getLocalNow));
      this.readReminderKey = readReminderKey ?? throw new ArgumentNullException(nameof(readReminderKey));
      this.writeReminderKey = writeReminderKey ?? throw new ArgumentNullException(nameof(writeReminderKey));
    }

    public static TaskPlannerTimerReminder Current
    {
      get { return InstanceValue; }
    }

    public event EventHandler<TaskPlannerWorkLogEventArgs> ReminderDue;
    public event EventHandler PendingChanged;

    public TaskPlannerWorkLog PendingWorkLog
    {
      get { lock (syncRoot) { return pendingWorkLog; } }
    }

    public void Start()
    {
      lock (syncRoot)
      {
        // A second Start returns here, which also keeps the StatusChanged handler from being added
        // twice. The zero due time runs the first Check at once.
        if (checkTimer != null) { return; }
        checkTimer = new Timer(state => Check(), null, TimeSpan.Zero, CheckInterval);
      }
      TaskPlannerStatusService.Current.StatusChanged += StatusService_StatusChanged;
    }

    public void Stop()
    {
      TaskPlannerStatusService.Current.StatusChanged -= StatusService_StatusChanged;
      lock (syncRoot) { if (checkTimer != null) { checkTimer.Dispose(); checkTimer = null; } }
    }

    private void StatusService_StatusChanged(object sender, EventArgs e)
    {
      Check();
    }

    public void Check()
    {
      // Check runs on the timer thread and on whatever thread raises StatusChanged, so two calls
      // can overlap. Stale pending state is dropped first, so a stopped or replaced log stops
      // being pending even when nothing new is due.
      TaskPlannerWorkLog currentLog = getCurrentWorkLog();
      bool pendingCleared = ClearPendingIfStale(currentLog);
      TaskPlannerWorkLog due = null;
      lock (syncRoot)
      {
        // Testing the stored key and writing the new one inside one lock stops two overlapping
        // checks from both firing for one key. The second call reads the key the first just wrote,
        // so IsDue returns false.
        if (IsDue(currentLog, getServerNow(), getLocalNow().Date, readReminderKey(), out string key))
        {
          writeReminderKey(key);
          pendingWorkLog = currentLog;
          due = currentLog;
        }
      }
      // Events are raised after syncRoot is released. PendingChanged fires when a pending log was
      // cleared or set; ReminderDue fires only for a newly due log.
      if (pendingCleared || due != null) { if (PendingChanged != null) { PendingChanged(this, EventArgs.Empty); } }
      if (due != null) { if (ReminderDue != null) { ReminderDue(this, new TaskPlannerWorkLogEventArgs(due)); } }
    }

    public void Dismiss()
    {
      // Dismissing with nothing pending raises no event. The stored key is left unchanged, so the
      // same log is not reminded again while that key stays stored.
      lock (syncRoot) { if (pendingWorkLog == null) { return; } pendingWorkLog = null; }
      if (PendingChanged != null) { PendingChanged(this, EventArgs.Empty); }
    }

    private bool ClearPendingIfStale(TaskPlannerWorkLog currentLog)
    {
      lock (syncRoot)
      {
        if (pendingWorkLog == null) { return false; }
        // A pending log stays pending only while the current log is running and has the same Id. A
        // null log, a stopped timer or a different log clears it.
        if (currentLog != null && currentLog.IsRunning && currentLog.Id == pendingWorkLog.Id) { return false; }
        pendingWorkLog = null;
        return true;
      }
    }

    internal static bool IsDue(TaskPlannerWorkLog log, DateTimeOffset serverNow, DateTime localToday, string storedKey, out string key)
    {
      key = "";
      // A log is due when it is running, has a ReminderAt, server time is at or past that instant,
      // and its key differs from the stored one (null counts as empty). For example, log 42 gives
      // key '42:' plus the local yyyy-MM-dd. Once that key is stored, later checks that day return
      // false, and the next local day yields a new key.
      if (log == null || !log.IsRunning || !log.ReminderAt.HasValue) { return false; }
      if (serverNow < log.ReminderAt.Value) { return false; }
      key = CreateKey(log.Id, localToday);
      return !string.Equals(key, storedKey ?? "", StringComparison.Ordinal);
    }

    internal static string CreateKey(int workLogId, DateTime localDate)
    {
      // Invariant culture keeps the key text the same whatever the user's culture, so a stored key
      // still matches later.
      return workLogId.ToString(CultureInfo.InvariantCulture) + ":" + localDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    private static void SaveReminderKey(string key)
    {
      // The in-memory setting is set before Save. If saving fails with a configuration, IO or
      // access error, only a warning is traced, and the key read back in this session is still the
      // new one.
      Settings.Default.task_planner_timer_reminder_key = key ?? "";
      try { Settings.Default.Save(); }
      catch (Exception ex) when (ex is ConfigurationException || ex is System.IO.IOException || ex is UnauthorizedAccessException)
      {
        Trace.TraceWarning("[PLANTIMER-101] Timer reminder state could not be saved. " + ex.Message);
      }
    }
  }

  internal sealed class TaskPlannerWorkLogEventArgs : EventArgs
  {
    public TaskPlannerWorkLogEventArgs(TaskPlannerWorkLog workLog) { WorkLog = workLog; }
    public TaskPlannerWorkLog WorkLog { get; private set; }
  }

  /// <summary>
  /// Holds at most one work log id whose timer started after hours. SetPending raises
  /// PendingChanged only when the id actually changes.
  /// </summary>
  internal sealed class TaskPlannerAfterHoursNotice
  {
    private static readonly TaskPlannerAfterHoursNotice InstanceValue = new TaskPlannerAfterHoursNotice();
    private readonly object syncRoot = new object();
    private int? pendingWorkLogId;

    public static TaskPlannerAfterHoursNotice Current
    {
      get { return InstanceValue; }
    }

    public event EventHandler PendingChanged;

    public void ApplyTimerStart(TaskPlannerTimerResult result)
    {
      // Any result that is not due, null included, clears the pending id, so starting a normal
      // timer removes an earlier after-hours notice.
      SetPending(IsDue(result) ? result.WorkLog.Id : (int?)null);
    }

    public void Dismiss()
    {
      SetPending(null);
    }

    public bool IsPendingFor(TaskPlannerWorkLog log)
    {
      // A stopped log is never reported as pending, even when its id is still the stored one.
      if (log == null || !log.IsRunning) { return false; }
      lock (syncRoot) { return pendingWorkLogId == log.Id; }
    }

    internal static bool IsDue(TaskPlannerTimerResult result)
    {
      return result != null && result.StartedAfterHours && result.WorkLog != null && result.WorkLog.IsRunning;
    }

    private void SetPending(int? workLogId)
    {
      lock (syncRoot)
      {
        if (pendingWorkLogId == workLogId) { return; }
        pendingWorkLogId = workLogId;
      }
      if (PendingChanged != null) { PendingChanged(this, EventArgs.Empty); }
    }
  }

  internal static class TimerCountedSpans
  {
    private static readonly TimeSpan BoundaryMargin = TimeSpan.FromSeconds(2);
    private static readonly TimeSpan BoundaryRetryDelay = TimeSpan.FromMinutes(5);
    private static readonly TimeSpan MaxBoundaryDelay = TimeSpan.FromHours(1);

    /// <summary>
    /// Local-clock Counted spans of a timer, in start order. Without persisted
    /// spans we fall back to one span from the start up to now. With spans, the
    /// last one is extended up to the live end (GetLiveEnd).
    /// </summary>
    public static List<ValueTuple<DateTime, DateTime>> GetLocalSpans(TaskPlannerActivity activity, DateTime localNow, TimeZoneInfo zone)
    {
      List<ValueTuple<DateTime, DateTime>> spans = new List<ValueTuple<DateTime, DateTime>>();
      if (activity == null) { return spans; }
      DateTime timerStart = TaskPlannerSchedule.ToLocal(activity.StartedAt, zone);
      if (activity.CountedSpans == null)
      {
        // Without persisted spans, the single span runs from the timer start to now. It is clamped
        // so it never ends before it starts when the local clock is behind the start.
        spans.Add(new ValueTuple<DateTime, DateTime>(timerStart, localNow < timerStart ? timerStart : localNow));
        return spans;
      }
      // Null spans are skipped and the rest are sorted by start, so the last entry is the one
      // ExtendLastSpan may lengthen.
      spans.AddRange(activity.CountedSpans
        .Where(span => span != null)
        .OrderBy(span => span.StartedAt)
        .Select(span => new ValueTuple<DateTime, DateTime>(TaskPlannerSchedule.ToLocal(span.StartedAt, zone), TaskPlannerSchedule.ToLocal(span.EndedAt, zone))));
      ExtendLastSpan(spans, timerStart, GetLiveEnd(activity, localNow, zone));
      return spans;
    }

    /// <summary>
    /// Local-clock end of a timer whose logical end instant is still running:
    /// the CountingUntil heartbeat clamped to localNow, so the bar never extends
    /// into the future. Timers without spans end at localNow; null when there is
    /// no activity or it is not counting now.
    /// </summary>
    public static DateTime? GetLiveEnd(TaskPlannerActivity activity, DateTime localNow, TimeZoneInfo zone)
    {
      // The checks run in order. No activity gives null; a timer without span data ends now; one
      // not counting now gets no live end; a counting one without CountingUntil also ends now.
      if (activity == null) { return null; }
      if (activity.CountedSpans == null) { return localNow; }
      if (!activity.IsCountingNow) { return null; }
      if (!activity.CountingUntil.HasValue) { return localNow; }
      DateTime until = TaskPlannerSchedule.ToLocal(activity.CountingUntil.Value, zone);
      // Example: CountingUntil at 14:05 local and localNow 14:02 gives 14:02; CountingUntil 13:50
      // gives 13:50.
      return until < localNow ? until : localNow;
    }

    /// <summary>
    /// Minute-of-day of the counted end, or null for items without a running
    /// segment, items that do not end at the timer's last span, or missing work.
    /// </summary>
    public static double? GetLiveEndMinute(CalendarTimedItem item, DateTime localNow, TimeZoneInfo zone)
    {
      CalendarRunningTask running = item?.Running;
      if (running == null || running.Spans.Count == 0) { return null; }
      DateTime dayStart = item.Start.Date;
      DateTime dayEnd = dayStart.Add(TimeSpan.FromDays(1));
      DateTime lastSegmentEnd = running.Spans[running.Spans.Count - 1].Item2;
      // The live extension applies to the segment that owns the timer's logical
      // end — the last one in running.Spans — clamped to the item's day end.
      DateTime segmentEnd = lastSegmentEnd < dayEnd ? lastSegmentEnd : dayEnd;
      // Items for earlier segments or earlier days end elsewhere and get null, so only the item
      // holding the final segment carries the live end.
      if (item.End != segmentEnd) { return null; }
      DateTime? liveEnd = GetLiveEnd(running.Activity, localNow, zone);
      if (!liveEnd.HasValue) { return null; }
      // Minutes are counted from the item's day start and capped at 1440. A live end of 13:30
      // gives 810; one past midnight gives 1440.
      return Math.Min((liveEnd.Value - dayStart).TotalMinutes, TimeSpan.FromDays(1).TotalMinutes);
    }

    private static readonly TimeSpan DayLength = TimeSpan.FromDays(1);

    private static void ExtendLastSpan(List<ValueTuple<DateTime, DateTime>> spans, DateTime timerStart, DateTime? liveEnd)
    {
      // With no spans but a live end after the start, one span from the start is added. Otherwise
      // only the last span's end moves, and only forward, so an earlier live end never shortens
      // it.
      if (!liveEnd.HasValue) { return; }
      if (spans.Count == 0)
      {
        if (liveEnd.Value > timerStart) { spans.Add(new ValueTuple<DateTime, DateTime>(timerStart, liveEnd.Value)); }
        return;
      }
      ValueTuple<DateTime, DateTime> last = spans[spans.Count - 1];
      if (liveEnd.Value > last.Item2) { spans[spans.Count - 1] = new ValueTuple<DateTime, DateTime>(last.Item1, liveEnd.Value); }
    }

    /// <summary>
    /// Earliest CountingUntil or NextCountingAt boundary among the given
    /// activities; null when there is none.
    /// </summary>
    public static DateTimeOffset? GetNextBoundary(IEnumerable<TaskPlannerActivity> activities)
    {
      DateTimeOffset? boundary = null;
      // Null activities are skipped, and a missing value never wins over a present one in
      // GetEarlier.
      foreach (TaskPlannerActivity activity in (activities ?? Enumerable.Empty<TaskPlannerActivity>()).Where(item => item != null))
      {
        boundary = GetEarlier(boundary, activity.CountingUntil);
        boundary = GetEarlier(boundary, activity.NextCountingAt);
      }
      return boundary;
    }

    /// <summary>
    /// Delay until the next boundary plus a small margin (clock-comparison noise).
    /// A boundary that already passed becomes a short retry instead of looping;
    /// the far delay is capped.
    /// </summary>
    public static TimeSpan? GetBoundaryRefreshDelay(IEnumerable<TaskPlannerActivity> activities, DateTimeOffset serverNow)
    {
      DateTimeOffset? boundary = GetNextBoundary(activities);
      if (!boundary.HasValue) { return null; }
      TimeSpan delay = boundary.Value - serverNow;
      // Example: a boundary 10 minutes ahead gives 10 min 2 s; one 3 hours ahead gives the 1-hour
      // cap; one already reached, now included, gives the 5-minute retry.
      if (delay <= TimeSpan.Zero) { return BoundaryRetryDelay; }
      delay += BoundaryMargin;
      return delay > MaxBoundaryDelay ? MaxBoundaryDelay : delay;
    }

    /// <summary>Whether some visible timer reaches its time-based boundary at or before serverNow.</summary>
    public static bool IsBoundaryReached(IEnumerable<TaskPlannerActivity> activities, DateTimeOffset serverNow)
    {
      DateTimeOffset? boundary = GetNextBoundary(activities);
      return boundary.HasValue && boundary.Value <= serverNow;
    }

    private static DateTimeOffset? GetEarlier(DateTimeOffset? first, DateTimeOffset? second)
    {
      if (!first.HasValue) { return second; }
      if (!second.HasValue) { return first; }
      return second.Value < first.Value ? second : first;
    }
  }

  internal static class WorkIntervalParser
  {
    public const int MaximumIntervalsPerDay = 4;
    private static readonly TimeSpan EndOfDay = TimeSpan.FromHours(24);

    /// <summary>
    /// One HH:mm field; 24:00 is accepted for the end field only.
    /// </summary>
    public static TimeSpan? ParseTime(string text, bool isEnd)
    {
      string raw = (text ?? "").Trim();
      int colon = raw.IndexOf(':');
      // Requires one or two hour digits, a colon and exactly two minute digits: '9:05' and '09:05'
      // pass, while '09:5' and '9:005' fail. NumberStyles.None also rejects signs and spaces.
      if (colon < 1 || colon > 2 || raw.Length != colon + 3) { return null; }
      if (!int.TryParse(raw.Substring(0, colon), NumberStyles.None, CultureInfo.InvariantCulture, out int hours)) { return null; }
      if (!int.TryParse(raw.Substring(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out int minutes)) { return null; }
      if (minutes > 59) { return null; }
      TimeSpan time = new TimeSpan(hours, minutes, 0);
      // Times past 24 hours, such as '25:00' or '24:30', fail. '24:00' passes only when isEnd is
      // true.
      if (time > EndOfDay || (time == EndOfDay && !isEnd)) { return null; }
      return time;
    }

    public static string FormatTime(TimeSpan time)
    {
      return TaskPlannerWorkInterval.FormatTime(time);
    }

    /// <summary>
    /// Validates the day's intervals: field-local errors first, then intervals
    /// must not overlap. Overlap is computed against interval objects that
    /// already passed the field-local checks, so an invalid (start >= end) line
    /// can never poison its neighbour.
    /// </summary>
    public static WorkDayValidation ValidateDay(IReadOnlyList<ValueTuple<string, string>> intervals)
    {
      WorkDayValidation day = new WorkDayValidation();
      IReadOnlyList<ValueTuple<string, string>> lines = intervals ?? new ValueTuple<string, string>[0];
      // Both count checks run, and TooManyIntervals wins over nothing. Every line is still
      // validated, so Errors holds exactly one entry per input line.
      if (lines.Count == 0) { day.DayError = WorkDayError.NoIntervals; }
      if (lines.Count > MaximumIntervalsPerDay) { day.DayError = WorkDayError.TooManyIntervals; }
      TaskPlannerWorkInterval previous = null;
      foreach (ValueTuple<string, string> line in lines)
      {
        string startText = line.Item1;
        string endText = line.Item2;
        TaskPlannerWorkInterval parsed;
        WorkIntervalError error = ValidateInterval(startText, endText, previous, out parsed);
        day.Errors.Add(error);
        // previous is the last line that formed an interval, even one flagged as overlapping, so
        // each line is compared only with it. Lines must therefore ascend: 13:00–14:00 followed by
        // 08:00–09:00 reports OverlapsPrevious.
        if (parsed != null) { previous = parsed; }
        if (error == WorkIntervalError.None) { day.Intervals.Add(parsed); }
      }
      // Intervals is returned only for a fully valid day, so callers never get a partial list.
      if (!day.IsValid) { day.Intervals.Clear(); }
      return day;
    }

    private static WorkIntervalError ValidateInterval(string startText, string endText, TaskPlannerWorkInterval previous, out TaskPlannerWorkInterval interval)
    {
      interval = null;
      TimeSpan? start = ParseTime(startText, false);
      TimeSpan? end = ParseTime(endText, true);
      // Two unparsable fields give a single InvalidTimes. An end equal to the start is rejected
      // like one before it.
      if (start == null && end == null) { return WorkIntervalError.InvalidTimes; }
      if (start == null) { return WorkIntervalError.InvalidStart; }
      if (end == null) { return WorkIntervalError.InvalidEnd; }
      if (start.Value >= end.Value) { return WorkIntervalError.StartNotBeforeEnd; }
      interval = new TaskPlannerWorkInterval(start.Value, end.Value);
      // Touching intervals are allowed: 08:00–12:00 then 12:00–13:00 passes, while a second start
      // of 11:59 overlaps.
      if (previous != null && interval.Start < previous.End) { return WorkIntervalError.OverlapsPrevious; }
      return WorkIntervalError.None;
    }
  }

  internal sealed class WorkDayValidation
  {
    public WorkDayError DayError { get; set; }
    public List<WorkIntervalError> Errors { get; private set; }
    public List<TaskPlannerWorkInterval> Intervals { get; private set; }

    public WorkDayValidation()
    {
      Errors = new List<WorkIntervalError>();
      Intervals = new List<TaskPlannerWorkInterval>();
    }

    public bool IsValid
    {
      get { return DayError == WorkDayError.None && Errors.All(error => error == WorkIntervalError.None); }
    }

    /// <summary>True when the start field is marked invalid (every error except an invalid end).</summary>
    public static bool IsStartInvalid(WorkIntervalError error)
    {
      return error != WorkIntervalError.None && error != WorkIntervalError.InvalidEnd;
    }

    /// <summary>True when the end field is marked invalid (every error except an invalid start).</summary>
    public static bool IsEndInvalid(WorkIntervalError error)
    {
      return error != WorkIntervalError.None && error != WorkIntervalError.InvalidStart;
    }
  }

  /// <summary>
  /// Preview of the earliest date from which past work may still be edited.
  /// </summary>
  internal static class PastEditWindowPreview
  {
    public const int MinimumDays = 1;
    public const int MaximumDays = 365;

    public static bool TryParseDays(string text, out int days)
    {
      // days keeps the parsed number even when the range check returns false.
      if (!int.TryParse((text ?? "").Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out days)) { return false; }
      return days >= MinimumDays && days <= MaximumDays;
    }

    public static DateTime? GetAllowedFrom(string policy, int days, DateTime businessToday)
    {
      DateTime today = businessToday.Date;
      switch (policy)
      {
        case "last_days":
          // Days are clamped to 1–365 again here after the time of day is dropped. For example, 0
          // gives yesterday and 30 gives the date 30 days before businessToday.
          return today.AddDays(-Math.Max(MinimumDays, Math.Min(MaximumDays, days)));
        case "current_month":
          return new DateTime(today.Year, today.Month, 1);
        default: // unlimited
          return null;
      }
    }
  }
}
