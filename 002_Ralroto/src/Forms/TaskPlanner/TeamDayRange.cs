/*
 * Stores and validates the team view's day range in the application settings. Values are clamped
 * on both read and write, so out-of-range saved values never reach callers. GetDays starts
 * daysInPast days before the anchor's date and asks CalendarLayout for dayCount days from there.
 * The TryParse methods accept only plain digits within the same limits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    /// <summary>
    /// The team view's own day range: how many days it shows and how many of them lie before the
    /// anchor day, kept in the settings.
    /// </summary>
    internal static class TeamDayRange
    {
        public const int MinDayCount = 1;
        public const int MaxDayCount = 366;
        public const int MaxDaysInPast = 365;

        public static int GetSavedDayCount()
        {
            return Clamp(Properties.Settings.Default.task_planner_team_day_count, MinDayCount, MaxDayCount);
        }

        public static int GetSavedDaysInPast()
        {
            return Clamp(Properties.Settings.Default.task_planner_team_days_in_past, 0, MaxDaysInPast);
        }

        public static void SetSaved(int dayCount, int daysInPast)
        {
            Properties.Settings.Default.task_planner_team_day_count = Clamp(dayCount, MinDayCount, MaxDayCount);
            Properties.Settings.Default.task_planner_team_days_in_past = Clamp(daysInPast, 0, MaxDaysInPast);
            Properties.Settings.Default.Save();
        }

        public static List<DateTime> GetDays(DateTime anchor, int dayCount, int daysInPast)
        {
            // Example: daysInPast 3 and dayCount 7 give seven days beginning at midnight three
            // days before the anchor's day; the time of the anchor is dropped and neither count is
            // clamped here.
            return CalendarLayout.GetDays(anchor.Date.AddDays(-daysInPast), dayCount);
        }

        public static bool TryParseDayCount(string text, out int dayCount)
        {
            return TryParse(text, MinDayCount, MaxDayCount, out dayCount);
        }

        public static bool TryParseDaysInPast(string text, out int daysInPast)
        {
            return TryParse(text, 0, MaxDaysInPast, out daysInPast);
        }

        private static bool TryParse(string text, int minimum, int maximum, out int value)
        {
            // Trim removes outer whitespace, and null becomes empty and fails. NumberStyles.None
            // then rejects signs, separators and decimals, so " 12 " gives 12 while "-1" and "1,5"
            // fail.
            return int.TryParse((text ?? "").Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out value)
                && value >= minimum && value <= maximum;
        }

        private static int Clamp(int value, int minimum, int maximum)
        {
            // Example: Clamp(400, 1, 366) is 366 and Clamp(0, 1, 366) is 1.
            return Math.Max(minimum, Math.Min(maximum, value));
        }
    }
}
