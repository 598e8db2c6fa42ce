/*
 * Loads the scheduled tasks, vacations and work calendar for a date range and keeps the results in
 * a small in-memory cache. LoadAsync starts all three workspace requests at once and waits for all
 * of them. It fails only when the tasks or vacations request fails; a failed work calendar becomes
 * null. Results go into a cache of at most six ranges, and the oldest stored range is evicted
 * first. Clear bumps a generation counter so that loads already in flight do not refill the
 * emptied cache. Prefetch runs the same load without being awaited, and CalendarRangeData filters
 * the loaded data for display.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using ralroto.Models.TaskPlanner;
using ralroto.Services.Chat;

namespace ralroto.Services.TaskPlanner
{
    /// <summary>Loads one arbitrary calendar range from the existing tasks/vacations APIs and keeps recent pages in memory.</summary>
    internal sealed class CalendarRangeLoader
    {
        private readonly TaskPlannerWorkspace workspace;
        /// <summary>
        /// Maps GetKey strings to loaded ranges, compared ordinally; it always holds the same keys
        /// as cacheOrder.
        /// </summary>
        private readonly Dictionary<string, CalendarRangeData> cache = new Dictionary<string, CalendarRangeData>(StringComparer.Ordinal);
        /// <summary>
        /// Keys in the order they were stored, oldest at index 0, which Remember evicts first; a
        /// cache hit in LoadAsync does not move its key.
        /// </summary>
        private readonly List<string> cacheOrder = new List<string>();
        private const int MaxCachedRanges = 6;
        /// <summary>
        /// Changed only by Clear; a load compares the value it saw at its start with the current
        /// one to detect a Clear that happened while it was awaiting.
        /// </summary>
        private int generation;

        public CalendarRangeLoader(TaskPlannerWorkspace workspace)
        {
            this.workspace = workspace ?? throw new ArgumentNullException("workspace");
        }

        public async Task<ChatOperationResult<CalendarRangeData>> LoadAsync(DateTime from, DateTime to, bool includeWorked = true)
        {
            // The worked flag is part of the key, so the same range with and without worked tasks
            // is cached as two entries.
            string key = GetKey(from, to, includeWorked);
            CalendarRangeData cached;
            if (cache.TryGetValue(key, out cached))
            {
                return ChatOperationResult<CalendarRangeData>.Success(cached);
            }

            // Captured before the first await, because Clear can run while the requests are
            // pending.
            int startedGeneration = generation;
            // All three requests are started before awaiting so they run concurrently; if any of
            // them faults, the await below throws, and LoadAsync does not catch it.
            Task<ChatOperationResult<List<TaskPlannerTask>>> tasksRequest = workspace.LoadScheduledTasksAsync(from.Date, to.Date, includeWorked);
            Task<ChatOperationResult<List<TaskPlannerVacation>>> vacationsRequest = workspace.LoadVacationsAsync(from.Date, to.Date);
            Task<ChatOperationResult<TaskPlannerWorkCalendar>> calendarRequest = workspace.LoadWorkCalendarAsync(from.Date, to.Date);
            await Task.WhenAll(tasksRequest, vacationsRequest, calendarRequest);
            // Only tasks and vacations are required; tasks are checked first, so their error is
            // the one reported when both fail.
            ChatOperationResult<CalendarRangeData> failure = GetFailure(tasksRequest.Result, vacationsRequest.Result);
            if (failure != null)
            {
                return failure;
            }

            // A failed calendar request does not fail the load; the range is returned with a null
            // WorkCalendar.
            TaskPlannerWorkCalendar workCalendar = GetWorkCalendar(calendarRequest.Result);
            CalendarRangeData data = new CalendarRangeData(
                from.Date,
                to.Date,
                tasksRequest.Result.Value,
                vacationsRequest.Result.Value,
                workCalendar);
            // If Clear ran during the await, the data is still returned to this caller but is not
            // cached, so stale results do not reappear after Clear.
            if (startedGeneration == generation)
            {
                Remember(key, data);
            }

            return ChatOperationResult<CalendarRangeData>.Success(data);
        }

        /// <summary>
        /// Fire-and-forget warm-up: the caller cannot await it, and failures are only written to
        /// Trace. An already cached range returns at once without any request.
        /// </summary>
        public async void Prefetch(DateTime from, DateTime to, bool includeWorked = true)
        {
            if (cache.ContainsKey(GetKey(from, to, includeWorked)))
            {
                return;
            }

            try
            {
                ChatOperationResult<CalendarRangeData> result = await LoadAsync(from, to, includeWorked);
                if (!result.IsSuccessful)
                {
                    Trace.TraceWarning("[PLANCAL-001] Next calendar period could not be prefetched. " + result.ErrorCode);
                }
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Trace.TraceWarning("[PLANCAL-002] Next calendar period could not be prefetched. " + ex.Message);
            }
        }

        /// <summary>
        /// Incrementing generation makes every load that started before this call skip Remember
        /// when it finishes.
        /// </summary>
        public void Clear()
        {
            generation++;
            cache.Clear();
            cacheOrder.Clear();
        }

        /// <summary>
        /// Returns null when both results succeeded; otherwise returns a failure carrying the first
        /// failed result's message and code.
        /// </summary>
        private static ChatOperationResult<CalendarRangeData> GetFailure(
            ChatOperationResult<List<TaskPlannerTask>> tasks,
            ChatOperationResult<List<TaskPlannerVacation>> vacations)
        {
            if (!tasks.IsSuccessful)
            {
                return ChatOperationResult<CalendarRangeData>.Failure(tasks.ErrorMessage, tasks.ErrorCode);
            }
            if (!vacations.IsSuccessful)
            {
                return ChatOperationResult<CalendarRangeData>.Failure(vacations.ErrorMessage, vacations.ErrorCode);
            }
            return null;
        }

        private static TaskPlannerWorkCalendar GetWorkCalendar(
            ChatOperationResult<TaskPlannerWorkCalendar> result)
        {
            if (result.IsSuccessful)
            {
                return result.Value;
            }

            Trace.TraceWarning("[PLANCAL-003] Work calendar could not be loaded; working time is not shaded. " + result.ErrorCode);
            return null;
        }

        /// <summary>
        /// Overwrites the entry and moves its key to the end of the order. For example, storing a
        /// seventh distinct key raises the count to 7, and the loop then drops the key at index 0,
        /// leaving six.
        /// </summary>
        private void Remember(string key, CalendarRangeData data)
        {
            cache[key] = data;
            cacheOrder.Remove(key);
            cacheOrder.Add(key);
            while (cacheOrder.Count > MaxCachedRanges)
            {
                cache.Remove(cacheOrder[0]);
                cacheOrder.RemoveAt(0);
            }
        }

        private static string GetKey(DateTime from, DateTime to, bool includeWorked)
        {
            // Yields "from|to|worked" when includeWorked is true and "from|to" when it is false,
            // using the dates as formatted by FormatDate.
            return TaskPlannerJson.FormatDate(from) + "|" + TaskPlannerJson.FormatDate(to) + (includeWorked ? "|worked" : "");
        }
    }

    /// <summary>
    /// One loaded range. Null task or vacation lists are replaced with empty lists, so callers can
    /// enumerate them without checks.
    /// </summary>
    internal sealed class CalendarRangeData
    {
        public CalendarRangeData(
            DateTime from,
            DateTime to,
            List<TaskPlannerTask> tasks,
            List<TaskPlannerVacation> vacations,
            TaskPlannerWorkCalendar workCalendar)
        {
            From = from;
            To = to;
            Tasks = tasks ?? new List<TaskPlannerTask>();
            Vacations = vacations ?? new List<TaskPlannerVacation>();
            WorkCalendar = workCalendar;
        }

        public DateTime From { get; }
        public DateTime To { get; }
        public List<TaskPlannerTask> Tasks { get; }
        public List<TaskPlannerVacation> Vacations { get; }
        public TaskPlannerWorkCalendar WorkCalendar { get; }

        public bool Contains(DateTime date)
        {
            // Inclusive at both ends and compares only the date part; the loader stores From and
            // To as dates, so times of day never matter.
            return date.Date >= From && date.Date <= To;
        }

        public List<TaskPlannerTask> GetFilteredTasks(TaskPlannerFilter filter)
        {
            // Keeps only scheduled tasks; a null filter keeps all of them.
            return Tasks.Where(task => task.IsScheduled && (filter == null || filter.Matches(task))).ToList();
        }

        public List<CalendarWorkedTask> GetWorkedTasks(TaskPlannerFilter filter, TimeZoneInfo zone)
        {
            // Passes every loaded task, not only scheduled ones, along with the filter.
            return CalendarTaskTime.GetWorkedTasks(Tasks, filter, zone);
        }

        public List<CalendarRunningTask> GetRunningTasks(TaskPlannerWorkspace workspace, TaskPlannerFilter filter, DateTime localNow, TimeZoneInfo zone)
        {
            if (workspace == null)
            {
                return new List<CalendarRunningTask>();
            }

            // Running activities are matched against the filtered scheduled tasks. A task id is
            // resolved from this range first and falls back to the workspace, so tasks outside the
            // range can still be found.
            return CalendarTaskTime.GetRunningTasks(
                workspace.Activities,
                GetFilteredTasks(filter),
                filter,
                id => Tasks.FirstOrDefault(task => task.Id == id) ?? workspace.FindTask(id),
                localNow,
                zone);
        }

        public List<TaskPlannerVacation> GetFilteredVacations(TaskPlannerFilter filter)
        {
            // A null filter or a null assignee returns a copy of all vacations. An assignee of -1
            // returns none, which matches TeamLayout, where -1 produces no member rows.
            int? assignee = filter == null ? (int?)null : filter.AssigneeUserId;
            if (!assignee.HasValue)
            {
                return Vacations.ToList();
            }
            if (assignee.Value == -1)
            {
                return new List<TaskPlannerVacation>();
            }
            return Vacations.Where(vacation => vacation.UserId == assignee.Value).ToList();
        }
    }
}
