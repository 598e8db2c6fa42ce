/*
 * Models the planner's working time and converts between local days and UTC instants.
 * TaskPlannerWorkInterval parses and writes "HH:mm" times of day; TaskPlannerWorkWeek keeps those
 * intervals per weekday under fixed day keys; schedule exceptions and server work days are read
 * from dictionaries, with entries that fail to parse dropped. TaskPlannerSchedule converts
 * instants to local wall-clock times and back, builds month ranges and week starts, and decides
 * whether a task is overdue, using the machine's local zone unless a zone is passed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ralroto.Services.Chat;

namespace ralroto.Models.TaskPlanner
{
    internal sealed class TaskPlannerWorkInterval
    {
        public TaskPlannerWorkInterval(TimeSpan start, TimeSpan end)
        {
            Start = start;
            End = end;
        }

        public TimeSpan Start { get; }
        public TimeSpan End { get; }

        /// <summary>
        /// Accepts only exactly two-digit hours and minutes. "9:00" and "09:5" fail, and
        /// NumberStyles.None rejects signs and inner spaces. "24:00" is allowed as the end of a
        /// day, but "24:30" and "12:60" are not.
        /// </summary>
        public static TimeSpan? ParseTime(string text)
        {
            var parts = (text ?? "").Trim().Split(':');
            if (parts.Length != 2 || parts[0].Length != 2 || parts[1].Length != 2)
                return null;
            if (!int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out var hours))
                return null;
            if (!int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var minutes))
                return null;
            if (minutes > 59 || hours > 24 || (hours == 24 && minutes != 0))
                return null;
            return new TimeSpan(hours, minutes, 0);
        }

        /// <summary>
        /// Uses TotalHours because a 24:00 span has Hours equal to 0 (it is one whole day), so it
        /// would otherwise print as "00:00"; TotalHours gives "24:00".
        /// </summary>
        public static string FormatTime(TimeSpan time)
            => ((int)time.TotalHours).ToString("00", CultureInfo.InvariantCulture)
                + ":" + time.Minutes.ToString("00", CultureInfo.InvariantCulture);

        /// <summary>
        /// Both ends must parse, or the result is null and ParseList drops it. The order of start
        /// and end is not checked here.
        /// </summary>
        public static TaskPlannerWorkInterval FromDictionary(Dictionary<string, object> data)
        {
            var start = ParseTime(JsonObjectReader.GetString(data, "start"));
            var end = ParseTime(JsonObjectReader.GetString(data, "end"));
            return start.HasValue && end.HasValue ? new TaskPlannerWorkInterval(start.Value, end.Value) : null;
        }

        public Dictionary<string, object> ToDictionary()
            => new Dictionary<string, object>
            {
                { "start", FormatTime(Start) },
                { "end", FormatTime(End) }
            };

        public static List<TaskPlannerWorkInterval> ParseList(Dictionary<string, object> data, string key)
            => TaskPlannerJson.GetList(data, key, FromDictionary);

        /// <summary>
        /// A null sequence gives an empty list.
        /// </summary>
        public static List<Dictionary<string, object>> ToDictionaryList(
            IEnumerable<TaskPlannerWorkInterval> intervals)
            => (intervals ?? Enumerable.Empty<TaskPlannerWorkInterval>())
                .Select(item => item.ToDictionary()).ToList();
    }

    internal sealed class TaskPlannerWorkWeek
    {
        /// <summary>
        /// Days that were never set have no entry here.
        /// </summary>
        private readonly Dictionary<DayOfWeek, List<TaskPlannerWorkInterval>> days =
            new Dictionary<DayOfWeek, List<TaskPlannerWorkInterval>>();

        /// <summary>
        /// A missing day returns a new empty list that is not stored, so adding to it changes
        /// nothing in the week.
        /// </summary>
        public List<TaskPlannerWorkInterval> Get(DayOfWeek day)
            => days.TryGetValue(day, out var value) ? value : new List<TaskPlannerWorkInterval>();

        /// <summary>
        /// Copies the intervals into a new list without null entries, so later changes to the
        /// caller's collection do not affect the week.
        /// </summary>
        public void Set(DayOfWeek day, IEnumerable<TaskPlannerWorkInterval> intervals)
            => days[day] = (intervals ?? Enumerable.Empty<TaskPlannerWorkInterval>())
                .Where(item => item != null).ToList();

        /// <summary>
        /// Monday to Friday run from 09:00 to 18:00; Saturday and Sunday get empty lists and so are
        /// explicitly non-working.
        /// </summary>
        public static TaskPlannerWorkWeek CreateDefault()
        {
            var week = new TaskPlannerWorkWeek();
            foreach (var day in DayKeys)
            {
                var workingDay = day.Day != DayOfWeek.Saturday && day.Day != DayOfWeek.Sunday;
                week.Set(day.Day, workingDay
                    ? new[] { new TaskPlannerWorkInterval(TimeSpan.FromHours(9), TimeSpan.FromHours(18)) }
                    : new TaskPlannerWorkInterval[0]);
            }

            return week;
        }

        /// <summary>
        /// First throws if no entry matches, which only happens for a value outside the seven
        /// DayOfWeek members.
        /// </summary>
        public static string GetKey(DayOfWeek day) => DayKeys.First(item => item.Day == day).Key;

        public static TaskPlannerWorkWeek FromDictionary(Dictionary<string, object> data)
        {
            // Null or empty data gives null rather than the default week, so callers choose the
            // fallback themselves.
            if (TaskPlannerJson.IsEmpty(data))
                return null;

            var week = new TaskPlannerWorkWeek();
            foreach (var day in DayKeys)
                week.Set(day.Day, TaskPlannerWorkInterval.ParseList(data, day.Key));
            return week;
        }

        /// <summary>
        /// Writes all seven day keys, with days that have no intervals written as empty lists.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            var result = new Dictionary<string, object>(StringComparer.Ordinal);
            foreach (var day in DayKeys)
                result[day.Key] = TaskPlannerWorkInterval.ToDictionaryList(Get(day.Day));
            return result;
        }

        /// <summary>
        /// Monday-first order fixed by this array, independent of the culture's first day of week;
        /// the static field is initialised before any static member uses it.
        /// </summary>
        private static readonly (DayOfWeek Day, string Key)[] DayKeys =
        {
            (DayOfWeek.Monday, "mon"), (DayOfWeek.Tuesday, "tue"), (DayOfWeek.Wednesday, "wed"),
            (DayOfWeek.Thursday, "thu"), (DayOfWeek.Friday, "fri"),
            (DayOfWeek.Saturday, "sat"), (DayOfWeek.Sunday, "sun")
        };
    }

    internal sealed class TaskPlannerScheduleException
    {
        public DateTime Date { get; set; }
        public string Kind { get; set; }
        public List<TaskPlannerWorkInterval> Intervals { get; set; }
        public string Note { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }

        /// <summary>
        /// Only a readable date is required; without one the exception is null.
        /// </summary>
        public static TaskPlannerScheduleException FromDictionary(Dictionary<string, object> data)
        {
            var date = TaskPlannerJson.GetDate(data, "date");
            return date.HasValue ? new TaskPlannerScheduleException
            {
                Date = date.Value,
                Kind = JsonObjectReader.GetString(data, "kind"),
                Intervals = JsonObjectReader.HasValue(data, "intervals")
                    ? TaskPlannerWorkInterval.ParseList(data, "intervals") : null,
                Note = TaskPlannerJson.GetNullableString(data, "note"),
                UpdatedAt = TaskPlannerJson.GetMoment(data, "updated_at")
            } : null;
        }

        public Dictionary<string, object> ToDictionary()
            => new Dictionary<string, object>
            {
                { "date", TaskPlannerJson.FormatDate(Date) },
                { "kind", Kind },
                { "intervals", Intervals == null ? null : TaskPlannerWorkInterval.ToDictionaryList(Intervals) },
                { "note", string.IsNullOrWhiteSpace(Note) ? null : Note.Trim() }
            };
    }

    /// <summary>
    /// One server-computed day, with its intervals as absolute instants rather than times of day.
    /// </summary>
    internal sealed class TaskPlannerWorkDay
    {
        public DateTime Date { get; set; }
        public string Kind { get; set; }
        public bool IsWorkingDay { get; set; }
        public string Note { get; set; }
        public List<(DateTimeOffset Start, DateTimeOffset End)> Intervals { get; set; }

        public static TaskPlannerWorkDay FromDictionary(Dictionary<string, object> data)
        {
            var date = TaskPlannerJson.GetDate(data, "date");
            return date.HasValue ? new TaskPlannerWorkDay
            {
                Date = date.Value,
                Kind = JsonObjectReader.GetString(data, "kind"),
                IsWorkingDay = JsonObjectReader.GetBool(data, "is_working_day"),
                Note = TaskPlannerJson.GetNullableString(data, "note"),
                Intervals = ParseIntervals(data)
            } : null;
        }

        private static List<(DateTimeOffset Start, DateTimeOffset End)> ParseIntervals(Dictionary<string, object> data)
        {
            var result = new List<(DateTimeOffset Start, DateTimeOffset End)>();
            foreach (var item in JsonObjectReader.GetObjectList(data, "intervals"))
            {
                var start = TaskPlannerJson.GetMoment(item, "starts_at");
                var end = TaskPlannerJson.GetMoment(item, "ends_at");
                // Intervals with a missing end or an end not after their start are skipped.
                if (start.HasValue && end.HasValue && end.Value > start.Value)
                    result.Add((start.Value, end.Value));
            }

            return result;
        }
    }

    /// <summary>
    /// Clock conversions of the planner: the server keeps instants, the views show local days and
    /// times.
    /// </summary>
    internal static class TaskPlannerSchedule
    {
        /// <summary>
        /// The returned DateTime is the wall-clock time in the zone, with Unspecified kind.
        /// </summary>
        public static DateTime ToLocal(DateTimeOffset value, TimeZoneInfo zone = null)
            => TimeZoneInfo.ConvertTime(value, zone ?? TimeZoneInfo.Local).DateTime;

        /// <summary>
        /// The instant of a local day and time of day in the zone.
        /// </summary>
        public static DateTimeOffset ToUtc(DateTime date, TimeSpan time, TimeZoneInfo zone = null)
        {
            // A time of 24:00 rolls over to midnight of the next day.
            var local = DateTime.SpecifyKind(date.Date.Add(time), DateTimeKind.Unspecified);
            // The offset is taken for that wall-clock time in the zone, so the instant follows the
            // zone's daylight-saving rules on that date.
            return new DateTimeOffset(local, (zone ?? TimeZoneInfo.Local).GetUtcOffset(local)).ToUniversalTime();
        }

        /// <summary>
        /// From the month's first local midnight up to the next month's, end excluded.
        /// </summary>
        public static (DateTimeOffset, DateTimeOffset) GetMonthRange(DateTime month)
        {
            // Only the year and month of the argument are used; AddMonths moves from December to
            // January of the next year.
            var first = new DateTime(month.Year, month.Month, 1);
            return (ToUtc(first, TimeSpan.Zero), ToUtc(first.AddMonths(1), TimeSpan.Zero));
        }

        public static DateTime GetWeekStart(DateTime date, CultureInfo culture)
        {
            // Without a culture, the current culture decides the first day of the week.
            var firstDay = (culture ?? CultureInfo.CurrentCulture).DateTimeFormat.FirstDayOfWeek;
            // Days back to the week's first day: with Monday first, a Sunday gives (0 - 1 + 7) % 7
            // = 6; with Sunday first, a Wednesday gives 3.
            var offset = ((int)date.DayOfWeek - (int)firstDay + 7) % 7;
            return date.Date.AddDays(-offset);
        }

        /// <summary>
        /// An open task whose last scheduled day lies before today.
        /// </summary>
        public static bool IsOverdue(TaskPlannerTask task, DateTime today)
        {
            if (task == null || task.IsDone)
                return false;
            // A timed task ends at start plus its duration, with null or negative durations
            // counted as 0, converted to a local date. Starting at 23:30 local for 60 minutes, its
            // last day is the following day. Otherwise the end date, then the start date, is used.
            DateTime? lastDay = task.StartsAt.HasValue
                ? ToLocal(task.StartsAt.Value.AddMinutes(Math.Max(0, task.DurationMinutes ?? 0))).Date
                : (task.EndDate ?? task.StartDate)?.Date;
            // A task ending today is not overdue, and a task with no dates is never overdue.
            return lastDay.HasValue && lastDay.Value < today.Date;
        }
    }
}
