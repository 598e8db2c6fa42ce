using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.TaskPlanner;

namespace ralroto.Services.TaskPlanner
{
    /// <summary>
    /// A timer that runs now, with its counted spans in local clock time.
    /// </summary>
    internal sealed class CalendarRunningTask
    {
        public TaskPlannerTask Task { get; set; }
        public TaskPlannerActivity Activity { get; set; }
        public List<ValueTuple<DateTime, DateTime>> Spans { get; set; } = new List<ValueTuple<DateTime, DateTime>>();

        // The planned block of the task already shows the timer on the day it runs.
        public bool IsPlannedToday { get; set; }

        public DateTime EndLocal
        {
            get { return Spans.Count == 0 ? DateTime.MinValue : Spans[Spans.Count - 1].Item2; }
        }
    }

    /// <summary>
    /// One finished work period of a task, in local clock time.
    /// </summary>
    internal sealed class CalendarWorkedTask
    {
        public TaskPlannerTask Task { get; set; }
        public int UserId { get; set; }
        public DateTime StartLocal { get; set; }
        public DateTime EndLocal { get; set; }
    }

    /// <summary>
    /// Tasks that start in a month (or year) and the time logged on them.
    /// </summary>
    internal sealed class CalendarTaskSummary
    {
        public int TaskCount { get; set; }
        public int DoneCount { get; set; }
        public int LoggedMinutes { get; set; }
    }

    /// <summary>
    /// Running and worked time of tasks as the calendar and team views draw it.
    /// </summary>
    internal static class CalendarTaskTime
    {
        /// <summary>
        /// The user's running entry of the task; else any member's running entry of it.
        /// </summary>
        public static TaskPlannerActivity FindActivity(IEnumerable<TaskPlannerActivity> activities, int taskId, int userId)
        {
            List<TaskPlannerActivity> onTask = (activities ?? Enumerable.Empty<TaskPlannerActivity>())
                .Where(activity => activity != null && activity.TaskId == taskId)
                .ToList();
            return onTask.FirstOrDefault(activity => activity.UserId == userId) ?? onTask.FirstOrDefault();
        }

        /// <summary>
        /// The task as far as a running entry knows it, for a task that is not loaded.
        /// </summary>
        public static TaskPlannerTask CreateTask(TaskPlannerActivity activity)
        {
            if (activity == null) return null;
            return new TaskPlannerTask
            {
                Id = activity.TaskId,
                BusinessAccountId = activity.BusinessAccountId,
                Type = activity.TaskType,
                Title = activity.TaskTitle,
                ProjectId = activity.ProjectId,
                ProjectTitle = activity.ProjectTitle,
                ProjectColor = activity.ProjectColor,
                RunningUserIds = new List<int> { activity.UserId }
            };
        }

        public static List<CalendarRunningTask> GetRunningTasks(
            IEnumerable<TaskPlannerActivity> activities,
            IEnumerable<TaskPlannerTask> plannedTasks,
            TaskPlannerFilter filter,
            Func<int, TaskPlannerTask> findTask,
            DateTime localNow,
            TimeZoneInfo zone)
        {
            List<TaskPlannerTask> planned = (plannedTasks ?? Enumerable.Empty<TaskPlannerTask>()).ToList();
            var running = new List<CalendarRunningTask>();
            foreach (TaskPlannerActivity activity in (activities ?? Enumerable.Empty<TaskPlannerActivity>())
                .Where(item => item != null && (filter == null || filter.Matches(item))))
            {
                TaskPlannerTask task = (findTask == null ? null : findTask(activity.TaskId)) ?? CreateTask(activity);
                running.Add(new CalendarRunningTask
                {
                    Task = task,
                    Activity = activity,
                    Spans = TimerCountedSpans.GetLocalSpans(activity, localNow, zone),
                    IsPlannedToday = planned.Any(item => item.Id == task.Id && CalendarLayout.IsShownOn(item, localNow.Date, zone))
                });
            }
            return running.OrderBy(item => item.Activity.StartedAt).ThenBy(item => item.Task.Id).ToList();
        }

        /// <summary>
        /// Every finished work period that passes the filter for the member who worked it.
        /// </summary>
        public static List<CalendarWorkedTask> GetWorkedTasks(IEnumerable<TaskPlannerTask> tasks, TaskPlannerFilter filter, TimeZoneInfo zone)
        {
            return (tasks ?? Enumerable.Empty<TaskPlannerTask>())
                .Where(task => task != null)
                .SelectMany(task => (task.WorkPeriods ?? new List<TaskPlannerWorkPeriod>())
                    .Where(period => period != null && period.EndedAt > period.StartedAt
                        && (filter == null || filter.Matches(task, period.UserId)))
                    .Select(period => new CalendarWorkedTask
                    {
                        Task = task,
                        UserId = period.UserId,
                        StartLocal = TaskPlannerSchedule.ToLocal(period.StartedAt, zone),
                        EndLocal = TaskPlannerSchedule.ToLocal(period.EndedAt, zone)
                    }))
                .OrderBy(item => item.StartLocal)
                .ThenBy(item => item.Task.Id)
                .ToList();
        }

        /// <summary>
        /// Worked time on a day, one block per task and member from the first period to the last.
        /// Tasks already drawn as planned on that day are left out.
        /// </summary>
        public static List<CalendarWorkedTask> GetWorkedOn(IEnumerable<CalendarWorkedTask> worked, IEnumerable<TaskPlannerTask> planned, DateTime day, TimeZoneInfo zone)
        {
            DateTime dayStart = day.Date;
            DateTime dayEnd = dayStart.AddDays(1);
            HashSet<int> plannedIds = new HashSet<int>((planned ?? Enumerable.Empty<TaskPlannerTask>())
                .Where(task => CalendarLayout.IsShownOn(task, dayStart, zone))
                .Select(task => task.Id));
            return (worked ?? Enumerable.Empty<CalendarWorkedTask>())
                .Where(item => item.StartLocal < dayEnd && item.EndLocal > dayStart && !plannedIds.Contains(item.Task.Id))
                .GroupBy(item => new { item.Task.Id, item.UserId })
                .Select(group => new CalendarWorkedTask
                {
                    Task = group.First().Task,
                    UserId = group.Key.UserId,
                    StartLocal = group.Min(item => item.StartLocal),
                    EndLocal = group.Max(item => item.EndLocal)
                })
                .OrderBy(item => item.StartLocal)
                .ThenBy(item => item.Task.Id)
                .ToList();
        }

        /// <summary>
        /// Twelve summaries, January first, of the tasks whose local start lies in the year.
        /// </summary>
        public static List<CalendarTaskSummary> GetMonthSummaries(IEnumerable<TaskPlannerTask> tasks, int year, TimeZoneInfo zone)
        {
            List<CalendarTaskSummary> months = Enumerable.Range(0, 12).Select(index => new CalendarTaskSummary()).ToList();
            foreach (TaskPlannerTask task in tasks ?? Enumerable.Empty<TaskPlannerTask>())
            {
                DateTime? start = GetStartDay(task, zone);
                if (!start.HasValue || start.Value.Year != year) continue;
                CalendarTaskSummary month = months[start.Value.Month - 1];
                month.TaskCount++;
                if (task.IsDone) month.DoneCount++;
                month.LoggedMinutes += task.LoggedMinutes;
            }
            return months;
        }

        public static CalendarTaskSummary GetTotal(IEnumerable<CalendarTaskSummary> summaries)
        {
            List<CalendarTaskSummary> list = (summaries ?? Enumerable.Empty<CalendarTaskSummary>()).ToList();
            return new CalendarTaskSummary
            {
                TaskCount = list.Sum(item => item.TaskCount),
                DoneCount = list.Sum(item => item.DoneCount),
                LoggedMinutes = list.Sum(item => item.LoggedMinutes)
            };
        }

        private static DateTime? GetStartDay(TaskPlannerTask task, TimeZoneInfo zone)
        {
            if (task == null) return null;
            if (task.StartsAt.HasValue) return TaskPlannerSchedule.ToLocal(task.StartsAt.Value, zone).Date;
            return task.StartDate.HasValue ? task.StartDate.Value.Date : (DateTime?)null;
        }
    }
}
