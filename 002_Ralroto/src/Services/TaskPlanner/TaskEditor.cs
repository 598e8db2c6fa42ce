using System;
using System.Text.RegularExpressions;
using ralroto.Models.TaskPlanner;

namespace ralroto.Services.TaskPlanner
{
    // What "When" names in the task editor.
    internal enum TaskScheduleMode
    {
        None,
        Dates,
        Timed
    }

    // The editor's "When" group as raw controls' values. Kept apart from the
    // editor's window and its controls so the rules can be tested on values
    // alone: time text in "hh:mm", a duration in minutes, the date range's bounds.
    internal sealed class TaskScheduleValues
    {
        public TaskScheduleMode Mode { get; set; } = TaskScheduleMode.None;

        // Dates: the range's ends, either absent. Timed: the task's one day.
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        // Timed only; blank means auto.
        public string StartTimeText { get; set; }

        public int? DurationMinutes { get; set; }
    }

    // Per-field results: true where validation is not applicable - None mode
    // has no fields, auto time (blank text) is not checked.
    internal sealed class TaskScheduleValidation
    {
        public bool IsStartDateValid { get; set; } = true;
        public bool IsEndDateValid { get; set; } = true;
        public bool IsTimeValid { get; set; } = true;
        public bool IsDurationValid { get; set; } = true;

        public bool IsValid => IsStartDateValid && IsEndDateValid && IsTimeValid && IsDurationValid;
    }

    // The rules behind the task editor's window, kept apart from the window
    // and its controls so they can be tested without a window or a business.
    internal static class TaskEditorInput
    {
        public const int MaxTitleLength = 200;
        public const int MaxDescriptionLength = 10000;
        public const int MinDurationMinutes = 5;
        public const int MaxDurationMinutes = 480;
        public const int DefaultDurationMinutes = 60;

        // The only accepted times of day ("hh:mm", h or hh); TryParseTime gives
        // the hour and minute apart. Anchored, invariant - "3:7" style text
        // does not pass.
        private static readonly Regex TimePattern =
            new Regex(@"^([01]?\d|2[0-3]):([0-5]\d)$", RegexOptions.CultureInvariant);

        // A task's title is one to two hundred characters, trimmed.
        public static bool IsTitleValid(string title)
        {
            string trimmed = (title ?? "").Trim();
            return trimmed.Length > 0 && trimmed.Length <= MaxTitleLength;
        }

        // Zero to ten thousand characters, not trimmed.
        public static bool IsDescriptionValid(string description)
        {
            return (description ?? "").Length <= MaxDescriptionLength;
        }

        // The editor's start-time text: h or hh hours, a colon, hh minutes, with
        // hour 0-23 and minute 0-59.
        public static bool TryParseTime(string text, out TimeSpan time)
        {
            time = TimeSpan.Zero;

            // Surrounding spaces are trimmed before matching, so " 9:30 " is accepted.
            Match match = TimePattern.Match((text ?? "").Trim());
            if (!match.Success)
            {
                return false;
            }

            // The pattern already limits both groups to digits within range, so these parses
            // cannot fail.
            int hour = int.Parse(match.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
            int minute = int.Parse(match.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
            time = new TimeSpan(hour, minute, 0);
            return true;
        }

        // Minutes in 5-480.
        public static bool IsDurationValid(int? minutes)
        {
            return minutes.HasValue
                && minutes.Value >= MinDurationMinutes
                && minutes.Value <= MaxDurationMinutes;
        }

        public static bool IsTimeAuto(TaskScheduleValues values)
        {
            return values != null
                && values.Mode == TaskScheduleMode.Timed
                && string.IsNullOrWhiteSpace(values.StartTimeText);
        }

        // "hh:mm" with two digits each, invariant.
        public static string FormatTime(TimeSpan time)
        {
            return time.Hours.ToString("00", System.Globalization.CultureInfo.InvariantCulture)
                   + ":" + time.Minutes.ToString("00", System.Globalization.CultureInfo.InvariantCulture);
        }

        // The "When" state the task's own rows define: Timed when starts_at
        // is set, else Dates when a start date is set, else None - the
        // editor's When block's initial selection.
        public static TaskScheduleMode GetMode(TaskPlannerTask task)
        {
            if (task == null)
            {
                return TaskScheduleMode.None;
            }

            if (task.StartsAt.HasValue)
            {
                return TaskScheduleMode.Timed;
            }

            return task.StartDate.HasValue ? TaskScheduleMode.Dates : TaskScheduleMode.None;
        }

        // Field-by-field outcome of the editor's "When" block for Save's
        // enabled state and for marking the bad field. Checks the box values,
        // not what ApplySchedule would write.
        public static TaskScheduleValidation Validate(TaskScheduleValues values)
        {
            var validation = new TaskScheduleValidation();
            // No values, or None mode, leaves every field valid.
            if (values == null || values.Mode == TaskScheduleMode.None)
            {
                return validation;
            }

            // Both Dates and Timed need a start date.
            validation.IsStartDateValid = values.StartDate.HasValue;

            if (values.Mode == TaskScheduleMode.Dates)
            {
                // Only the calendar days are compared, and a missing end or start is not an error
                // here. Timed mode never checks EndDate.
                validation.IsEndDateValid =
                    !values.EndDate.HasValue
                    || !values.StartDate.HasValue
                    || values.EndDate.Value.Date >= values.StartDate.Value.Date;
                return validation;
            }

            // Blank text means auto and passes. Any other text must parse.
            validation.IsTimeValid = IsTimeAuto(values) || TryParseTime(values.StartTimeText, out _);
            validation.IsDurationValid = IsDurationValid(values.DurationMinutes);
            return validation;
        }

        // Fills input's schedule fields from the panel: nothing for None or a
        // missing start date; the date range for Dates; for Timed, the day as
        // start_date == end_date, plus starts_at (converted from the student's
        // time zone) and the duration when a start time is given.
        public static void ApplySchedule(TaskPlannerTaskInput input, TaskScheduleValues values, TimeZoneInfo zone)
        {
            if (input == null || values == null)
            {
                return;
            }

            // A missing start date clears the whole schedule even in Dates or Timed mode, so a
            // stale range is not kept.
            if (values.Mode == TaskScheduleMode.None || !values.StartDate.HasValue)
            {
                SetSchedule(input, null, null, null, null);
                return;
            }

            DateTime startDay = values.StartDate.Value.Date;

            if (values.Mode == TaskScheduleMode.Dates)
            {
                // A missing end collapses the range to the start day.
                SetSchedule(input, startDay, (values.EndDate ?? startDay).Date, null, null);
                return;
            }

            // Blank or unparsable text both end up here. Validate is what keeps bad text from
            // being saved.
            if (!TryParseTime(values.StartTimeText, out TimeSpan hhmm))
            {
                // No usable time: the day alone, no starts_at.
                SetSchedule(input, startDay, startDay, null, null);
                return;
            }

            // The duration is written as given. Its 5-480 range is checked only by Validate.
            SetSchedule(
                input,
                startDay,
                startDay,
                TaskPlannerSchedule.ToUtc(startDay, hhmm, zone),
                values.DurationMinutes);
        }

        /// <summary>
        /// All four fields are always written together, so no mix of old and new schedule values is
        /// left on input.
        /// </summary>
        private static void SetSchedule(
            TaskPlannerTaskInput input,
            DateTime? start,
            DateTime? end,
            DateTimeOffset? startsAt,
            int? duration)
        {
            input.StartDate = start;
            input.EndDate = end;
            input.StartsAt = startsAt;
            input.DurationMinutes = duration;
        }
    }
}
