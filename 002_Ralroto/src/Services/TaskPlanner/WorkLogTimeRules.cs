using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ralroto.Models.TaskPlanner;

namespace ralroto.Services.TaskPlanner
{
    /// <summary>
    /// Clock times, spans and limits of hand-entered work time.
    /// </summary>
    internal static class WorkLogTimeRules
    {
        /// <summary>
        /// The longest single entry, in minutes; the work-log dialog states the same limit.
        /// </summary>
        public const int MaxManualMinutes = 480;

        // Where a duration entry starts on a day with no working hours and no entries.
        private static readonly TimeSpan DefaultDayStart = TimeSpan.FromHours(9);

        public static string FormatClockTime(TimeSpan time)
        {
            return ((int)time.TotalHours % 24).ToString("00", CultureInfo.InvariantCulture)
                + ":" + time.Minutes.ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "9:05", "09:05" or "0905"; hours 0–23, minutes 0–59; null for anything else.
        /// </summary>
        public static TimeSpan? ParseClockTime(string text)
        {
            string value = (text ?? "").Trim();
            string[] parts = value.Contains(':')
                ? value.Split(':')
                : value.Length == 4 ? new[] { value.Substring(0, 2), value.Substring(2) } : new string[0];
            if (parts.Length != 2 || parts[0].Length < 1 || parts[0].Length > 2 || parts[1].Length != 2)
                return null;
            if (!int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out int hours)
                || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out int minutes))
                return null;
            if (hours > 23 || minutes > 59)
                return null;
            return new TimeSpan(hours, minutes, 0);
        }

        public static Tuple<DateTimeOffset, DateTimeOffset> CreateSpan(DateTime date, TimeSpan from, TimeSpan to, TimeZoneInfo zone)
        {
            return Tuple.Create(TaskPlannerSchedule.ToUtc(date, from, zone), TaskPlannerSchedule.ToUtc(date, to, zone));
        }

        public static bool IsManualDurationValid(int? minutes)
        {
            return minutes.HasValue && minutes.Value >= 1 && minutes.Value <= MaxManualMinutes;
        }

        /// <summary>
        /// True when some part of the span lies outside the working spans (ordered, clipped to the
        /// span, as the work calendar gives them).
        /// </summary>
        public static bool IsOutsideWorkingTime(DateTimeOffset start, DateTimeOffset end, IEnumerable<(DateTimeOffset, DateTimeOffset)> workingSpans)
        {
            DateTimeOffset covered = start;
            foreach (var span in (workingSpans ?? Enumerable.Empty<(DateTimeOffset, DateTimeOffset)>()).OrderBy(span => span.Item1))
            {
                if (span.Item1 > covered)
                    return true;
                if (span.Item2 > covered)
                    covered = span.Item2;
                if (covered >= end)
                    return false;
            }
            return covered < end;
        }

        /// <summary>
        /// Where a duration entry starts on a day: after the day's last finished entry, else at
        /// the start of the working day, else at 09:00.
        /// </summary>
        public static DateTimeOffset GetDurationStart(DateTime date, IEnumerable<TaskPlannerWorkLog> logs, TaskPlannerWorkDay workDay, TimeZoneInfo zone)
        {
            List<DateTimeOffset> ends = (logs ?? Enumerable.Empty<TaskPlannerWorkLog>())
                .Where(log => log != null && log.EndedAt.HasValue
                    && TaskPlannerSchedule.ToLocal(log.EndedAt.Value, zone).Date == date.Date)
                .Select(log => log.EndedAt.Value)
                .ToList();
            if (ends.Count > 0)
                return ends.Max();
            if (workDay != null && workDay.IsWorkingDay && workDay.Intervals != null && workDay.Intervals.Count > 0)
                return workDay.Intervals.Min(interval => interval.Start);
            return TaskPlannerSchedule.ToUtc(date, DefaultDayStart, zone);
        }
    }
}
