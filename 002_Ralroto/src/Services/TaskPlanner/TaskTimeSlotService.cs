/*
 * Finds the earliest start time on a day where a task of a given length fits between one member's
 * timed tasks. FindFreeStartAsync loads that day's scheduled tasks and work calendar, turns the
 * matching tasks into local busy spans, and passes them to FindFreeStart along with the start of
 * the working day. A failed task load is returned as a failure; a failed calendar load falls back
 * to 09:00.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ralroto.Models.TaskPlanner;
using ralroto.Services.Chat;

namespace ralroto.Services.TaskPlanner
{
    /// <summary>
    /// Finds where a timed task of a given length fits in a member's day.
    /// </summary>
    internal sealed class TaskTimeSlotService
    {
        // Where the search starts on a day without working hours.
        private static readonly TimeSpan DefaultDayStart = TimeSpan.FromHours(9);

        private readonly TaskPlannerWorkspace workspace;

        public TaskTimeSlotService(TaskPlannerWorkspace workspace)
        {
            this.workspace = workspace ?? throw new ArgumentNullException(nameof(workspace));
        }

        /// <summary>
        /// The first start, from the beginning of the working day, where the member has no timed
        /// task for the given minutes before midnight; null when none fits.
        /// </summary>
        public async Task<ChatOperationResult<TimeSpan?>> FindFreeStartAsync(DateTime day, int? assigneeUserId, int minutes, int? excludedTaskId)
        {
            var tasks = await workspace.LoadScheduledTasksAsync(day, day, false);
            if (!tasks.IsSuccessful)
                return ChatOperationResult<TimeSpan?>.Failure(tasks.ErrorMessage, tasks.ErrorCode);
            var calendar = await workspace.LoadWorkCalendarAsync(day, day);
            // A failed or empty calendar gives a null work day, which GetDayStart turns into
            // DefaultDayStart.
            TaskPlannerWorkDay workDay = calendar.IsSuccessful && calendar.Value != null ? calendar.Value.FindDay(day) : null;

            TimeZoneInfo zone = TimeZoneInfo.Local;
            // Keeps timed tasks of the same assignee only (null matches null, so unassigned tasks
            // block unassigned ones), leaving out excludedTaskId.
            List<ValueTuple<DateTime, DateTime>> busy = tasks.Value
                .Where(task => CalendarLayout.IsTimed(task) && task.AssigneeUserId == assigneeUserId && task.Id != excludedTaskId)
                .Select(task => new ValueTuple<DateTime, DateTime>(
                    TaskPlannerSchedule.ToLocal(task.StartsAt.Value, zone),
                    TaskPlannerSchedule.ToLocal(task.StartsAt.Value.AddMinutes(CalendarLayout.GetDurationMinutes(task)), zone)))
                .ToList();
            return ChatOperationResult<TimeSpan?>.Success(FindFreeStart(day, GetDayStart(workDay, zone), busy, minutes));
        }

        /// <summary>
        /// Moves start past every busy span that overlaps the wanted slot, taken in order of start.
        /// For example, with start 09:00, 60 minutes, and busy 09:30–10:00 and 10:30–11:00: 09:30
        /// is before 10:00, so start becomes 10:00; 10:30 is before 11:00, so start becomes 11:00;
        /// the next gap fits, giving 11:00.
        /// </summary>
        internal static TimeSpan? FindFreeStart(DateTime day, TimeSpan dayStart, IEnumerable<ValueTuple<DateTime, DateTime>> busy, int minutes)
        {
            DateTime start = day.Date.Add(dayStart);
            DateTime midnight = day.Date.AddDays(1);
            // Spans that end by the day start or begin at or after midnight cannot block, so they
            // are skipped.
            foreach (var span in busy.Where(span => span.Item2 > start && span.Item1 < midnight).OrderBy(span => span.Item1))
            {
                if (span.Item1 >= start.AddMinutes(minutes))
                    break;
                if (span.Item2 > start)
                    start = span.Item2;
            }
            // Returns a time of day. The result is null when the task would run past midnight.
            return start.AddMinutes(minutes) <= midnight ? start - day.Date : (TimeSpan?)null;
        }

        private static TimeSpan GetDayStart(TaskPlannerWorkDay workDay, TimeZoneInfo zone)
        {
            if (workDay == null || !workDay.IsWorkingDay || workDay.Intervals == null || workDay.Intervals.Count == 0)
                return DefaultDayStart;
            // The earliest interval start, converted to local time of day.
            return TaskPlannerSchedule.ToLocal(workDay.Intervals.Min(interval => interval.Start), zone).TimeOfDay;
        }
    }
}
