/*
 * Computes the schedule changes for moving tasks on the calendar. It snaps a drop position to a
 * 15-minute slot, shifts date-only or timed tasks by whole days, and builds a change set holding
 * only the fields that differ from the task. When nothing differs, the change set is null.
 * CaptureSchedule copies a task's four schedule fields into an input, and ApplySchedule writes
 * back whichever of those four fields the input lists in Fields.
 */
using System;
using ralroto.Models.TaskPlanner;

namespace ralroto.Services.TaskPlanner
{
    internal static class CalendarReschedule
    {
        private const int MinutesPerDay = 1440;

        public static int GetDropStartMinute(double pointerMinute, double grabOffsetMinutes)
        {
            // Snaps the top edge of the dragged item to the nearest quarter hour. With a pointer
            // at 610 and a grab offset of 20, the edge is at 590; 590 / 15 = 39.33, which rounds
            // to 39, giving 585. An edge at 592.5 is a midpoint (39.5) and rounds up to 600.
            int snapped = (int)Math.Round((pointerMinute - grabOffsetMinutes) / 15.0, MidpointRounding.AwayFromZero) * 15;
            // Clamps the result to 0..1425, so a 15-minute slot always fits before midnight.
            return Math.Max(0, Math.Min(MinutesPerDay - 15, snapped));
        }

        /// <summary>
        /// Returns null for a null task or one with no start date. A timed task gives its local
        /// start day, shifted, as both Start and End. For a date-only task with start on the 3rd,
        /// end on the 5th and an offset of 2, the result is the 5th to the 7th. A missing end, or
        /// an end before the start, counts as the start date.
        /// </summary>
        public static (DateTime Start, DateTime End)? GetShiftedDates(TaskPlannerTask task, int dayOffset, TimeZoneInfo zone)
        {
            if (task == null) return null;
            if (task.StartsAt != null)
            {
                DateTime day = TaskPlannerSchedule.ToLocal(task.StartsAt.Value, zone).Date.AddDays(dayOffset);
                return (day, day);
            }
            if (task.StartDate == null) return null;
            DateTime start = task.StartDate.Value.Date;
            DateTime end = (task.EndDate ?? task.StartDate).Value.Date;
            return (
                start.AddDays(dayOffset),
                (end < start ? start : end).AddDays(dayOffset));
        }

        public static TaskPlannerTaskInput CreateTimedChanges(
            TaskPlannerTask task,
            DateTime localDay,
            TimeSpan startTime,
            TimeZoneInfo zone)
        {
            // Applies only to timed tasks; the start and end dates are set to the target day, and
            // StartsAt is that day's local startTime converted to UTC in the given zone.
            if (task == null || task.StartsAt == null) return null;
            DateTime day = localDay.Date;
            TaskPlannerTaskInput edited = new TaskPlannerTaskInput();
            edited.StartDate = day;
            edited.EndDate = day;
            edited.StartsAt = TaskPlannerSchedule.ToUtc(day, startTime, zone);
            return GetChanges(task, edited);
        }

        public static TaskPlannerTaskInput CreateDayShiftChanges(
            TaskPlannerTask task,
            int dayOffset,
            TimeZoneInfo zone)
        {
            // A zero offset never changes anything, so it returns null without comparing fields.
            if (task == null || dayOffset == 0)
            {
                return null;
            }

            if (task.StartsAt != null)
            {
                // Keeps the local time of day and moves only the date, both measured in the given
                // zone.
                DateTime current = TaskPlannerSchedule.ToLocal(task.StartsAt.Value, zone);
                return CreateTimedChanges(
                    task,
                    current.Date.AddDays(dayOffset),
                    current.TimeOfDay,
                    zone);
            }

            (DateTime Start, DateTime End)? dates = GetShiftedDates(task, dayOffset, zone);
            if (dates == null)
            {
                return null;
            }

            TaskPlannerTaskInput edited = new TaskPlannerTaskInput();
            edited.StartDate = dates.Value.Start;
            edited.EndDate = dates.Value.End;
            return GetChanges(task, edited);
        }

        private static TaskPlannerTaskInput GetChanges(TaskPlannerTask task, TaskPlannerTaskInput edited)
        {
            TaskPlannerTaskInput changes = TaskPlannerTaskInput.CreateChanges(task, edited);
            // Null means no field differs from the task, so there is nothing to save.
            return changes.Fields.Count == 0 ? null : changes;
        }

        public static TaskPlannerTaskInput CaptureSchedule(TaskPlannerTask task)
        {
            if (task == null) throw new ArgumentNullException("task");
            TaskPlannerTaskInput schedule = new TaskPlannerTaskInput();
            schedule.StartDate = task.StartDate;
            schedule.EndDate = task.EndDate;
            schedule.StartsAt = task.StartsAt;
            schedule.DurationMinutes = task.DurationMinutes;
            return schedule;
        }

        public static void ApplySchedule(TaskPlannerTask task, TaskPlannerTaskInput schedule)
        {
            if (task == null || schedule == null) return;
            if (schedule.Fields.Contains("start_date")) task.StartDate = schedule.StartDate;
            if (schedule.Fields.Contains("end_date")) task.EndDate = schedule.EndDate;
            if (schedule.Fields.Contains("starts_at")) task.StartsAt = schedule.StartsAt;
            if (schedule.Fields.Contains("duration_minutes")) task.DurationMinutes = schedule.DurationMinutes;
        }
    }
}
