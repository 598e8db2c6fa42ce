using System;
using System.Globalization;
using System.Linq;
using ralroto.Models.TaskPlanner;
using ralroto.Services.Localization;

namespace ralroto.Services.TaskPlanner
{
    /// <summary>
    /// The task planner's texts: localized by key, with the English text the caller gives as the
    /// fallback.
    /// </summary>
    internal static class TaskPlannerText
    {
        private static readonly ResourceTextProvider TextProvider =
            new ResourceTextProvider("ralroto.Resources.Localization.TaskPlanner");

        public static string Get(string key, string fallback)
        {
            return TextProvider.GetString(key, fallback);
        }

        public static string Format(string key, string fallback, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, Get(key, fallback), args);
        }

        /// <summary>
        /// A server code's text, e.g. GetEnumText("Role", "manager"); the fallback is the code
        /// itself, capitalized, with underscores as spaces.
        /// </summary>
        public static string GetEnumText(string enumName, string value)
        {
            string code = value ?? "";
            string fallback = code.Length == 0 ? "" : char.ToUpperInvariant(code[0]) + code.Substring(1).Replace('_', ' ');
            return Get(enumName + "." + code, fallback);
        }

        /// <summary>
        /// The text for a planner error code (TaskPlannerCodes.ErrorCodes); other codes keep the
        /// server's message.
        /// </summary>
        public static string GetErrorMessage(string errorCode, string serverMessage)
        {
            string fallback = string.IsNullOrWhiteSpace(serverMessage)
                ? Get("Errors.Generic", "Something went wrong. Try again.")
                : serverMessage;
            return errorCode != null && TaskPlannerCodes.ErrorCodes.Contains(errorCode)
                ? Get("Errors." + errorCode, fallback)
                : fallback;
        }

        /// <summary>
        /// Minutes as hours and minutes: "45 min", "2 h", "1 h 30 min".
        /// </summary>
        public static string FormatDuration(int minutes)
        {
            int total = Math.Max(0, minutes);
            int hours = total / 60;
            int rest = total % 60;
            if (hours == 0)
                return Format("Duration.MinutesFormat", "{0} min", rest);
            if (rest == 0)
                return Format("Duration.HoursFormat", "{0} h", hours);
            return Format("Duration.HoursMinutesFormat", "{0} h {1} min", hours, rest);
        }

        /// <summary>
        /// A running time as the timer shows it: "0:05", "12:40".
        /// </summary>
        public static string FormatElapsed(TimeSpan elapsed)
        {
            TimeSpan value = elapsed < TimeSpan.Zero ? TimeSpan.Zero : elapsed;
            return ((int)value.TotalHours).ToString(CultureInfo.CurrentCulture) + ":" + value.Minutes.ToString("00", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Day and month in the culture's order, and the year when asked for.
        /// </summary>
        public static string FormatShortDate(DateTime date, bool withYear, CultureInfo culture)
        {
            CultureInfo shown = culture ?? CultureInfo.CurrentCulture;
            if (withYear)
                return date.ToString("d", shown);
            string monthDay = shown.DateTimeFormat.MonthDayPattern;
            return date.ToString(monthDay, shown);
        }
    }
}
