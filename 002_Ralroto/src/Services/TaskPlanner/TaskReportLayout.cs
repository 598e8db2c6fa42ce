/*
 * Shapes loaded work-log and monthly report data for display and for the clipboard. Logs are
 * grouped into local calendar days, each in chronological order. Bar widths are scaled to the
 * largest day total. Minutes become decimal hours. A monthly report becomes tab-separated text
 * with a header row, one row per member and a totals row. GetDecimalHoursText is shared by the
 * hours label and the table cells, so both round the same way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using ralroto.Models.TaskPlanner;

namespace ralroto.Services.TaskPlanner
{
    /// <summary>One local report day and its work logs in chronological order.</summary>
    internal sealed class TaskReportDay
    {
        public TaskReportDay(DateTime date, List<TaskPlannerWorkLog> logs)
        {
            Date = date;
            Logs = logs ?? new List<TaskPlannerWorkLog>();
        }

        public DateTime Date { get; }

        public List<TaskPlannerWorkLog> Logs { get; }

        /// <summary>
        /// Recomputed from Logs on every read.
        /// </summary>
        public int CountedMinutes => Logs.Sum(log => log.CountedMinutes);
    }

    /// <summary>Report shaping and tab-separated clipboard table text.</summary>
    internal static class TaskReportLayout
    {
        private const string TabSeparator = "\t";

        public static string FormatDecimalHours(int minutes, CultureInfo culture)
        {
            // The default pattern "{0} h" gives, for 90 minutes in the invariant culture, "1.5 h".
            return string.Format(culture, TaskPlannerText.Get("Time.Hours", "{0} h"), GetDecimalHoursText(minutes, culture));
        }

        public static string GetDecimalHoursText(int minutes, CultureInfo culture)
        {
            // Negative minutes count as zero. Values are rounded to two decimals, and "0.##" then
            // drops trailing zeros: 125 gives 2.0833…, which becomes "2.08", while 120 gives "2".
            double hours = Math.Round(Math.Max(0, minutes) / 60.0, 2, MidpointRounding.AwayFromZero);
            return hours.ToString("0.##", culture ?? CultureInfo.CurrentCulture);
        }

        /// <summary>Proportional lengths of the two-part day bar.</summary>
        public static (double RegularWidth, double OvertimeWidth) GetBarWidths(
            int regularMinutes, int overtimeMinutes, int maxTotalMinutes, double fullWidth)
        {
            int regular = Math.Max(0, regularMinutes);
            int overtime = Math.Max(0, overtimeMinutes);
            // A zero or negative maximum or width would make the scale meaningless, so no bar is
            // drawn.
            if (maxTotalMinutes <= 0 || fullWidth <= 0)
                return (0, 0);
            // With a maximum of 480 and a width of 240, the scale is 0.5, so 480 regular minutes
            // and 60 overtime minutes give 240 and 30. Each part is clamped to fullWidth on its
            // own, so their sum can exceed it.
            double scale = fullWidth / maxTotalMinutes;
            double regularWidth = Math.Min(fullWidth, regular * scale);
            double overtimeWidth = Math.Min(fullWidth, overtime * scale);
            return (regularWidth, overtimeWidth);
        }

        /// <summary>Splits a loaded range by its device-local start date and chronology.</summary>
        public static List<TaskReportDay> GroupLogsByLocalDate(IEnumerable<TaskPlannerWorkLog> logs, TimeZoneInfo zone)
        {
            TimeZoneInfo timeZone = zone ?? TimeZoneInfo.Local;
            // Sorting happens before grouping because GroupBy keeps source order within each
            // group. Each day's logs are therefore chronological, with Id breaking ties on an
            // equal start time. The day key is the local date of StartedAt in the given zone, or
            // the device zone when none is given.
            return (logs ?? Enumerable.Empty<TaskPlannerWorkLog>())
                .Where(log => log != null)
                .OrderBy(log => log.StartedAt)
                .ThenBy(log => log.Id)
                .GroupBy(log => TaskPlannerSchedule.ToLocal(log.StartedAt, timeZone).Date)
                .OrderBy(group => group.Key)
                .Select(group => new TaskReportDay(group.Key, group.ToList()))
                .ToList();
        }

        public static DateTime GetMonthStart(DateTime date)
        {
            // Drops the day and time of day. The result's Kind is Unspecified.
            return new DateTime(date.Year, date.Month, 1);
        }

        /// <summary>The given number of calendar months, newest first, starting with the supplied month.</summary>
        public static List<DateTime> GetRecentMonths(DateTime today, int count)
        {
            DateTime month = GetMonthStart(today);
            // For a March date and a count of 3, this gives March, February and January, each on
            // the 1st. A count of zero or less gives an empty list.
            return Enumerable.Range(0, Math.Max(0, count)).Select(index => month.AddMonths(-index)).ToList();
        }

        /// <summary>
        /// Tab-delimited header row, one row per member and a final totals row.
        /// </summary>
        public static string BuildMonthlyTable(TaskPlannerMonthlyReport report,
            IReadOnlyList<string> headers, string totalLabel, CultureInfo culture)
        {
            var table = new StringBuilder();
            // A missing report yields empty text, not a header-only table.
            if (report == null)
                return "";
            // The number of headers is not checked against the six cells each later row gets.
            AppendRow(table, (headers ?? Array.Empty<string>()).Select(CleanCell));
            foreach (TaskPlannerMemberReport member in report.Members)
                AppendRow(table, CreateTotalsCells(member.Name, member.Totals, culture));
            AppendRow(table, CreateTotalsCells(totalLabel, report.Totals, culture));
            return table.ToString();
        }

        private static IEnumerable<string> CreateTotalsCells(string label,
            TaskPlannerReportTotals totals, CultureInfo culture)
        {
            // A fresh TaskPlannerReportTotals is used when totals are missing, so the row still
            // has all six cells.
            TaskPlannerReportTotals safeTotals = totals ?? new TaskPlannerReportTotals();
            return new[]
            {
                CleanCell(label),
                GetDecimalHoursText(safeTotals.LoggedMinutes, culture),
                GetDecimalHoursText(safeTotals.RegularMinutes, culture),
                GetDecimalHoursText(safeTotals.OvertimeMinutes, culture),
                GetDecimalHoursText(safeTotals.RunningMinutes, culture),
                safeTotals.CompletedTaskCount.ToString(culture ?? CultureInfo.CurrentCulture)
            };
        }

        private static void AppendRow(StringBuilder table, IEnumerable<string> cells)
        {
            // Every row, including the last, ends with CRLF.
            table.Append(string.Join(TabSeparator, cells)).Append("\r\n");
        }

        private static string CleanCell(string text)
        {
            // Tabs and line breaks separate cells and rows, so inside a cell they become spaces to
            // keep the columns aligned.
            return (text ?? "").Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ').Trim();
        }
    }
}
