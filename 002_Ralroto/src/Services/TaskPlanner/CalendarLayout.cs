/*
 * Lays out planner tasks, running and worked time, and absences for day, week and month calendar
 * views. Timed entries are converted to local time, clipped to one day, sorted, and packed into
 * side-by-side lanes so that overlapping entries do not cover each other. Date-only tasks and
 * absences become all-day bars placed in rows across a list of days. Other helpers build day lists
 * for grids, total the planned minutes per day and map them to load levels, and turn a work
 * calendar's working spans into the non-working gaps of a day. PackLanes and PackRows expect input
 * already sorted, which GetTimedItems and GetAllDayItems provide.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ralroto.Models.TaskPlanner;

namespace ralroto.Services.TaskPlanner
{
    internal static class CalendarLayout
    {
        /// <summary>
        /// Per-assignee limits used by GetLoadLevel: under 2 hours is level 1, under 4 is level 2,
        /// under 6 is level 3, and anything higher is level 4.
        /// </summary>
        private static readonly int[] LoadThresholdMinutes = { 2 * 60, 4 * 60, 6 * 60 };
        private static readonly TimeSpan DayLength = TimeSpan.FromDays(1);

        public const int DefaultDurationMinutes = 60;
        /// <summary>
        /// Each day a date-only task covers adds this many minutes in GetPlannedMinutesByDay,
        /// because such tasks have no duration of their own.
        /// </summary>
        public const int DateOnlyPlannedMinutes = 60;
        /// <summary>
        /// Six weeks of seven days. This is enough for a 31-day month that begins on the last day
        /// of a week (6 + 31 = 37 cells).
        /// </summary>
        public const int MonthGridDays = 42;
        public const int SlotMinutes = 15;

        public static List<DateTime> GetWeekDays(DateTime date, CultureInfo culture)
        {
            return GetDays(TaskPlannerSchedule.GetWeekStart(date, culture), 7);
        }

        public static List<DateTime> GetMonthGrid(DateTime month, CultureInfo culture)
        {
            // The grid starts at the week start that contains the 1st, so its leading and trailing
            // cells belong to the neighbouring months.
            return GetDays(TaskPlannerSchedule.GetWeekStart(new DateTime(month.Year, month.Month, 1), culture), MonthGridDays);
        }

        public static List<DateTime> GetMonthDays(DateTime month)
        {
            return GetDays(new DateTime(month.Year, month.Month, 1), DateTime.DaysInMonth(month.Year, month.Month));
        }

        public static List<DateTime> GetDays(DateTime first, int count)
        {
            // A negative count gives an empty list, and the time of day on first is dropped.
            return Enumerable.Range(0, Math.Max(0, count)).Select(index => first.Date.AddDays(index)).ToList();
        }

        public static bool IsTimed(TaskPlannerTask task)
        {
            return task != null && task.StartsAt.HasValue;
        }

        /// <summary>
        /// A missing, zero or negative duration, or a null task, falls back to 60 minutes.
        /// </summary>
        public static int GetDurationMinutes(TaskPlannerTask task)
        {
            return task != null && task.DurationMinutes.HasValue && task.DurationMinutes.Value > 0
                ? task.DurationMinutes.Value
                : DefaultDurationMinutes;
        }

        public static List<CalendarTimedItem> GetTimedItems(
            IEnumerable<TaskPlannerTask> tasks,
            DateTime localDay,
            TimeZoneInfo zone,
            int minimumMinutes)
        {
            return GetTimedItems(tasks, null, localDay, zone, minimumMinutes);
        }

        public static List<CalendarTimedItem> GetTimedItems(
            IEnumerable<TaskPlannerTask> tasks,
            IEnumerable<CalendarRunningTask> running,
            DateTime localDay,
            TimeZoneInfo zone,
            int minimumMinutes)
        {
            return GetTimedItems(tasks, running, null, localDay, zone, minimumMinutes);
        }

        /// <summary>
        /// Gathers three sources for one local day: planned timed tasks, spans of running tasks
        /// that are not already planned for today, and worked periods. Each entry is clipped to the
        /// day, then sorted by start, with the longer entry first on ties and Id last so the order
        /// is stable. The sorted list is then packed into lanes.
        /// </summary>
        public static List<CalendarTimedItem> GetTimedItems(
            IEnumerable<TaskPlannerTask> tasks,
            IEnumerable<CalendarRunningTask> running,
            IEnumerable<CalendarWorkedTask> worked,
            DateTime localDay,
            TimeZoneInfo zone,
            int minimumMinutes)
        {
            var dayStart = localDay.Date;
            var items = new List<CalendarTimedItem>();

            foreach (var task in (tasks ?? Enumerable.Empty<TaskPlannerTask>()).Where(IsTimed))
            {
                var span = GetLocalSpan(task, zone);
                var start = span.Item1;
                var end = span.Item2;
                AddClipped(items, task, null, start, end, dayStart);
            }

            // Running entries flagged IsPlannedToday are skipped. Each of the other entries' Spans
            // becomes its own item, and the span times are used as given, with no zone conversion.
            foreach (var item in (running ?? Enumerable.Empty<CalendarRunningTask>()).Where(item => !item.IsPlannedToday))
            {
                foreach (var span in item.Spans)
                {
                    var start = span.Item1;
                    var end = span.Item2;
                    AddClipped(items, item.Task, item, start, end, dayStart);
                }
            }

            foreach (var work in worked ?? Enumerable.Empty<CalendarWorkedTask>())
            {
                // Worked times are also used without conversion. Tagging the returned item with
                // Worked makes IsPlanned false; a null result means the period lies outside the
                // day.
                var added = AddClipped(items, work.Task, null, work.StartLocal, work.EndLocal, dayStart);
                if (added != null)
                    added.Worked = work;
            }

            // When two items start together, the longer one comes first and so takes the lower
            // lane.
            var ordered = items
                .OrderBy(item => item.Start)
                .ThenByDescending(item => item.End)
                .ThenBy(item => item.Task.Id)
                .ToList();
            PackLanes(ordered, minimumMinutes);
            return ordered;
        }

        /// <summary>
        /// The day is treated as the half-open range [dayStart, dayStart + 24h). A task from 23:00
        /// to 01:00 becomes 23:00–24:00 on its first day and 00:00–01:00 on the next. An entry
        /// ending exactly at midnight adds nothing to the following day.
        /// </summary>
        private static CalendarTimedItem AddClipped(
            List<CalendarTimedItem> items,
            TaskPlannerTask task,
            CalendarRunningTask running,
            DateTime start,
            DateTime end,
            DateTime dayStart)
        {
            var dayEnd = dayStart.Add(DayLength);
            if (end <= dayStart || start >= dayEnd)
                return null;

            var item = new CalendarTimedItem(task, Max(start, dayStart), Min(end, dayEnd), dayStart)
            {
                Running = running
            };
            items.Add(item);
            return item;
        }

        private static ValueTuple<DateTime, DateTime> GetLocalSpan(TaskPlannerTask task, TimeZoneInfo zone)
        {
            var start = TaskPlannerSchedule.ToLocal(task.StartsAt.Value, zone);
            // The end is found by adding the duration to StartsAt before conversion, not by adding
            // it to the local start.
            var end = TaskPlannerSchedule.ToLocal(task.StartsAt.Value.AddMinutes(GetDurationMinutes(task)), zone);
            return new ValueTuple<DateTime, DateTime>(start, end);
        }

        /// <summary>
        /// Assigns lanes greedily within clusters of chained overlaps. Short items are stretched to
        /// minimumMinutes so they still get room on screen. Example: A 9:00–10:00 takes lane 0 and
        /// B 9:30–10:30 takes lane 1. C 10:00–11:00 reuses lane 0 and stays in the cluster because
        /// 10:00 is before the cluster end of 10:30. All three get LaneCount 2.
        /// </summary>
        public static void PackLanes(IList<CalendarTimedItem> orderedItems, int minimumMinutes)
        {
            var cluster = new List<CalendarTimedItem>();
            var laneEnds = new List<DateTime>();
            var clusterEnd = DateTime.MinValue;

            foreach (var item in orderedItems ?? new List<CalendarTimedItem>())
            {
                var visualEnd = Max(item.End, item.Start.AddMinutes(Math.Max(0, minimumMinutes)));
                // A cluster closes only when an item starts at or after the furthest visual end so
                // far. The count check keeps the first item from closing an empty cluster.
                if (cluster.Count > 0 && item.Start >= clusterEnd)
                    CloseCluster(cluster, laneEnds);

                item.Lane = TakeLane(laneEnds, item.Start, visualEnd);
                cluster.Add(item);
                clusterEnd = Max(clusterEnd, visualEnd);
            }

            // Closes the last cluster; with empty or null input this only clears the empty lists.
            CloseCluster(cluster, laneEnds);
        }

        private static int TakeLane(List<DateTime> laneEnds, DateTime start, DateTime visualEnd)
        {
            // The lowest lane whose last end is at or before this start is reused. Touching ends
            // count as free.
            var lane = laneEnds.FindIndex(end => end <= start);
            if (lane < 0)
            {
                laneEnds.Add(visualEnd);
                return laneEnds.Count - 1;
            }

            laneEnds[lane] = visualEnd;
            return lane;
        }

        private static void CloseCluster(List<CalendarTimedItem> cluster, List<DateTime> laneEnds)
        {
            foreach (var item in cluster)
                item.LaneCount = Math.Max(1, laneEnds.Count);

            cluster.Clear();
            laneEnds.Clear();
        }

        /// <summary>
        /// Clamps to 0–1425 minutes, then floors to a 15-minute slot, so the result is never past
        /// 23:45. For example, 10:07 becomes 10:00, 23:59 becomes 23:45, and negative values become
        /// 0.
        /// </summary>
        public static TimeSpan SnapToSlot(TimeSpan time)
        {
            var minutes = Math.Max(0, Math.Min((DayLength.TotalMinutes) - SlotMinutes, time.TotalMinutes));
            return TimeSpan.FromMinutes(Math.Floor(minutes / SlotMinutes) * SlotMinutes);
        }

        /// <summary>
        /// A date-only task has a StartDate but no StartsAt. Without an EndDate it covers one day,
        /// and both bounds are inclusive.
        /// </summary>
        public static bool IsDateOnlyOn(TaskPlannerTask task, DateTime day)
        {
            if (task == null || task.StartsAt.HasValue || !task.StartDate.HasValue)
                return false;

            var end = (task.EndDate ?? task.StartDate.Value).Date;
            return day.Date >= task.StartDate.Value.Date && day.Date <= end;
        }

        public static bool IsShownOn(TaskPlannerTask task, DateTime localDay, TimeZoneInfo zone)
        {
            if (IsDateOnlyOn(task, localDay))
                return true;

            if (!IsTimed(task))
                return false;

            var span = GetLocalSpan(task, zone);
            // Both ends are half-open, so a timed task ending exactly at midnight is not shown on
            // the next day.
            return span.Item1 < localDay.Date.Add(DayLength)
                && span.Item2 > localDay.Date;
        }

        /// <summary>
        /// Bar positions are day offsets from days[0], so they match positions in days only when
        /// the list holds consecutive dates. Absences are added before tasks, so they claim the
        /// upper rows.
        /// </summary>
        public static List<CalendarSpanItem> GetAllDayItems(
            IEnumerable<TaskPlannerTask> tasks,
            IEnumerable<TaskPlannerVacation> absences,
            IReadOnlyList<DateTime> days)
        {
            var items = new List<CalendarSpanItem>();
            if (days == null || days.Count == 0)
                return items;

            var first = days[0].Date;
            var last = days[days.Count - 1].Date;
            items.AddRange((absences ?? Enumerable.Empty<TaskPlannerVacation>())
                .Where(absence => absence.EndDate.Date >= first && absence.StartDate.Date <= last)
                .OrderBy(absence => absence.StartDate)
                .ThenBy(absence => absence.UserId)
                .Select(absence => CalendarSpanItem.ForAbsence(absence, first, last)));

            items.AddRange((tasks ?? Enumerable.Empty<TaskPlannerTask>())
                .Where(task => !task.StartsAt.HasValue && task.StartDate.HasValue)
                .Select(task => CalendarSpanItem.ForTask(task, first, last))
                .Where(item => item != null)
                .OrderBy(item => item.FirstIndex)
                .ThenByDescending(item => item.LastIndex)
                .ThenBy(item => item.Task.Id));

            PackRows(items);
            return items;
        }

        /// <summary>
        /// Places each bar in the first row whose last used index is strictly before the bar's
        /// first index. Indexes are inclusive days, so bars sharing a day conflict. Example: 0–2
        /// goes to row 0, 2–3 to row 1, and 3–4 back to row 0.
        /// </summary>
        private static void PackRows(List<CalendarSpanItem> items)
        {
            var rowEnds = new List<int>();
            foreach (var item in items)
            {
                var row = rowEnds.FindIndex(end => end < item.FirstIndex);
                if (row < 0)
                {
                    rowEnds.Add(item.LastIndex);
                    row = rowEnds.Count - 1;
                }

                rowEnds[row] = item.LastIndex;
                item.Row = row;
            }
        }

        public static List<TaskPlannerTask> GetDayTasks(IEnumerable<TaskPlannerTask> tasks, DateTime day, TimeZoneInfo zone)
        {
            var list = (tasks ?? Enumerable.Empty<TaskPlannerTask>()).ToList();
            // Date-only tasks are listed first, then timed tasks. A timed task appears only on its
            // local start day, even when it runs past midnight.
            var dateOnly = list.Where(task => IsDateOnlyOn(task, day))
                .OrderBy(task => task.StartDate.Value)
                .ThenByDescending(task => task.EndDate ?? task.StartDate.Value)
                .ThenBy(task => task.Id);
            var timed = list.Where(task => IsTimed(task) && TaskPlannerSchedule.ToLocal(task.StartsAt.Value, zone).Date == day.Date)
                .OrderBy(task => task.StartsAt.Value)
                .ThenBy(task => task.Id);
            return dateOnly.Concat(timed).ToList();
        }

        public static TaskPlannerVacation FindAbsence(IEnumerable<TaskPlannerVacation> vacations, int userId, DateTime date)
        {
            return (vacations ?? Enumerable.Empty<TaskPlannerVacation>())
                .FirstOrDefault(vacation => vacation.UserId == userId && vacation.Contains(date));
        }

        public static List<TaskPlannerVacation> GetAbsences(IEnumerable<TaskPlannerVacation> vacations, DateTime date)
        {
            return (vacations ?? Enumerable.Empty<TaskPlannerVacation>())
                .Where(vacation => vacation.Contains(date))
                .OrderBy(vacation => vacation.UserId)
                .ToList();
        }

        /// <summary>
        /// Projects are skipped. A timed task counts in full on its local start day. A date-only
        /// task adds 60 minutes to each day where its range overlaps from–to, and the loop does not
        /// run when they do not overlap.
        /// </summary>
        public static Dictionary<DateTime, int> GetPlannedMinutesByDay(
            IEnumerable<TaskPlannerTask> tasks,
            DateTime from,
            DateTime to,
            TimeZoneInfo zone)
        {
            var minutes = new Dictionary<DateTime, int>();
            foreach (var task in (tasks ?? Enumerable.Empty<TaskPlannerTask>()).Where(item => !item.IsProject))
            {
                if (IsTimed(task))
                {
                    var day = TaskPlannerSchedule.ToLocal(task.StartsAt.Value, zone).Date;
                    if (day >= from.Date && day <= to.Date)
                        AddMinutes(minutes, day, GetDurationMinutes(task));
                }
                else if (task.StartDate.HasValue)
                {
                    var first = Max(task.StartDate.Value.Date, from.Date);
                    var last = Min((task.EndDate ?? task.StartDate.Value).Date, to.Date);
                    for (var day = first; day <= last; day = day.AddDays(1))
                        AddMinutes(minutes, day, DateOnlyPlannedMinutes);
                }
            }

            return minutes;
        }

        private static void AddMinutes(Dictionary<DateTime, int> minutes, DateTime day, int value)
        {
            int existing;
            // When the day is missing, TryGetValue leaves existing at 0, so the first value simply
            // becomes the entry.
            minutes.TryGetValue(day, out existing);
            minutes[day] = existing + value;
        }

        /// <summary>
        /// Thresholds scale with the number of assignees, and zero or fewer assignees count as one.
        /// Example: 300 minutes with 2 assignees is compared to 240, then 480, giving level 2. Zero
        /// or negative minutes give level 0.
        /// </summary>
        public static int GetLoadLevel(int plannedMinutes, int assigneeCount)
        {
            if (plannedMinutes <= 0)
                return 0;

            var divisor = Math.Max(1, assigneeCount);
            for (var i = 0; i < LoadThresholdMinutes.Length; i++)
            {
                if (plannedMinutes < LoadThresholdMinutes[i] * divisor)
                    return i + 1;
            }

            return LoadThresholdMinutes.Length + 1;
        }

        public static TaskPlannerWorkDay FindWorkDay(TaskPlannerWorkCalendar calendar, DateTime date)
        {
            return calendar == null ? null : calendar.FindDay(date.Date);
        }

        /// <summary>
        /// A day with no calendar entry, or no calendar at all, counts as working.
        /// </summary>
        public static bool IsNonWorkingDay(TaskPlannerWorkCalendar calendar, DateTime date)
        {
            var workDay = FindWorkDay(calendar, date);
            return workDay != null && !workDay.IsWorkingDay;
        }

        /// <summary>
        /// Returns nothing when the calendar has no entry for the day. Otherwise it converts the
        /// local midnight bounds to UTC, asks for the working spans, maps them back to offsets from
        /// local midnight clamped to 0–24h, and collects the gaps between them. Example: one
        /// working span from 09:00 to 17:00 gives 00:00–09:00 and 17:00–24:00, and a day with no
        /// spans gives 00:00–24:00.
        /// </summary>
        public static List<ValueTuple<TimeSpan, TimeSpan>> GetNonWorkingSpans(
            DateTime localDay,
            TaskPlannerWorkCalendar calendar,
            TimeZoneInfo zone)
        {
            var spans = new List<ValueTuple<TimeSpan, TimeSpan>>();
            if (FindWorkDay(calendar, localDay) == null)
                return spans;

            var dayStart = localDay.Date;
            var from = TaskPlannerSchedule.ToUtc(dayStart, TimeSpan.Zero, zone);
            var to = TaskPlannerSchedule.ToUtc(dayStart.AddDays(1), TimeSpan.Zero, zone);
            var cursor = TimeSpan.Zero;
            foreach (var span in calendar.GetWorkingSpans(from, to))
            {
                var start = Clamp(TaskPlannerSchedule.ToLocal(span.Item1, zone) - dayStart);
                var end = Clamp(TaskPlannerSchedule.ToLocal(span.Item2, zone) - dayStart);
                // The cursor only moves forward, so overlapping spans merge. A span that starts
                // before the cursor adds no gap.
                if (start > cursor)
                    spans.Add(new ValueTuple<TimeSpan, TimeSpan>(cursor, start));
                if (end > cursor)
                    cursor = end;
            }

            if (cursor < DayLength)
                spans.Add(new ValueTuple<TimeSpan, TimeSpan>(cursor, DayLength));

            return spans;
        }

        private static TimeSpan Clamp(TimeSpan value)
        {
            if (value < TimeSpan.Zero)
                return TimeSpan.Zero;
            return value > DayLength ? DayLength : value;
        }

        private static DateTime Max(DateTime first, DateTime second)
        {
            return first > second ? first : second;
        }

        private static DateTime Min(DateTime first, DateTime second)
        {
            return first < second ? first : second;
        }
    }

    /// <summary>
    /// One entry clipped to one day. StartMinute and EndMinute are minutes from the day start and
    /// may be fractional. PackLanes sets Lane and LaneCount, and LaneCount starts at 1. IsPlanned
    /// is true when the item has neither a running nor a worked source.
    /// </summary>
    internal sealed class CalendarTimedItem
    {
        public CalendarTimedItem(TaskPlannerTask task, DateTime start, DateTime end, DateTime dayStart)
        {
            Task = task;
            Start = start;
            End = end;
            StartMinute = (start - dayStart).TotalMinutes;
            EndMinute = (end - dayStart).TotalMinutes;
            LaneCount = 1;
        }

        public TaskPlannerTask Task { get; private set; }
        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }
        public double StartMinute { get; private set; }
        public double EndMinute { get; private set; }
        public int Lane { get; set; }
        public int LaneCount { get; set; }
        public CalendarRunningTask Running { get; set; }
        public CalendarWorkedTask Worked { get; set; }
        public bool IsPlanned { get { return Running == null && Worked == null; } }
    }

    /// <summary>
    /// One all-day bar. FirstIndex and LastIndex are inclusive offsets from the first shown day,
    /// StartsBefore and EndsAfter mark clipped ends, and PackRows sets Row. Either Task or Absence
    /// is set.
    /// </summary>
    internal sealed class CalendarSpanItem
    {
        public TaskPlannerTask Task { get; private set; }
        public TaskPlannerVacation Absence { get; private set; }
        public int FirstIndex { get; private set; }
        public int LastIndex { get; private set; }
        public int Row { get; set; }
        public bool StartsBefore { get; private set; }
        public bool EndsAfter { get; private set; }

        public static CalendarSpanItem ForAbsence(TaskPlannerVacation absence, DateTime first, DateTime last)
        {
            var item = Create(absence.StartDate.Date, absence.EndDate.Date, first, last);
            item.Absence = absence;
            return item;
        }

        /// <summary>
        /// Returns null for tasks outside the shown range. ForAbsence has no such check because
        /// GetAllDayItems filters absences before calling it.
        /// </summary>
        public static CalendarSpanItem ForTask(TaskPlannerTask task, DateTime first, DateTime last)
        {
            var start = task.StartDate.Value.Date;
            var end = (task.EndDate ?? task.StartDate.Value).Date;
            if (end < first || start > last)
                return null;
            var item = Create(start, end, first, last);
            item.Task = task;
            return item;
        }

        private static CalendarSpanItem Create(DateTime start, DateTime end, DateTime first, DateTime last)
        {
            // Example: with days running from the 1st to the 7th, a task from the 30th of the
            // previous month to the 3rd gets FirstIndex 0, LastIndex 2 and StartsBefore true.
            return new CalendarSpanItem
            {
                FirstIndex = (int)(((start < first ? first : start) - first).TotalDays),
                LastIndex = (int)(((end > last ? last : end) - first).TotalDays),
                StartsBefore = start < first,
                EndsAfter = end > last
            };
        }
    }
}
