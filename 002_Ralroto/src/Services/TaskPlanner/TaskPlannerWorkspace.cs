/*
 * Holds an in-memory copy of one business account's task planner board: members, columns, tasks,
 * activities and settings. The copy is kept current by API calls and live refreshes. LoadAsync
 * fills every collection at once. The mutating methods call the API first and then fold the
 * server's answer into the local state. Tasks live both in a list and in an id dictionary, which
 * all task helpers update together. Every change raises Changed, and parent tasks or moved
 * branches that go stale are queued for a debounced refetch. Disposal cancels the shared lifetime
 * token and silences all events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using ralroto.Models.TaskPlanner;
using ralroto.Services.Chat;

namespace ralroto.Services.TaskPlanner
{
    internal sealed partial class TaskPlannerWorkspace : IDisposable
    {

        /// <summary>
        /// Done tasks stay on the board only if completed within this many days of today; used by
        /// both the load query and IsInBoardScope.
        /// </summary>
        private const int BoardDoneDays = 30;
        private const int TaskPageLimit = 2000;
        private readonly TaskPlannerApiClient api;
        /// <summary>
        /// Server time of the last full or incremental task sync; null until LoadAsync succeeds,
        /// which makes RefreshUpdatedTasksAsync do nothing.
        /// </summary>
        DateTimeOffset? lastTaskSyncTime;
        bool isDisposed;
        /// <summary>
        /// The live refresh timer is created here, so live events can be queued from construction
        /// on.
        /// </summary>
        public TaskPlannerWorkspace(TaskPlannerApiClient api, int businessAccountId, int currentUserId)
        {
            this.api = api ?? throw new ArgumentNullException(nameof(api));
            BusinessAccountId = businessAccountId;
            CurrentUserId = currentUserId;
            InitializeLiveRefresh();
        }

        public event EventHandler<TaskPlannerChangedEventArgs> Changed;
        public event EventHandler<TaskPlannerErrorEventArgs> BackgroundFailed;

        public int BusinessAccountId { get; }
        public int CurrentUserId { get; }
        public IReadOnlyList<TaskPlannerMember> Members { get { return members; } }
        public IReadOnlyList<TaskPlannerColumn> Columns { get { return columns; } }
        public IReadOnlyList<TaskPlannerTask> Tasks { get { return tasks; } }
        public IReadOnlyList<TaskPlannerActivity> Activities { get { return activities; } }
        public DateTimeOffset? ActivitiesServerTime { get; private set; }
        public TaskPlannerSettings Settings { get; private set; }
        public TaskPlannerApiClient Api { get { return api; } }

        /// <summary>
        /// Constant-time lookup through tasksById rather than a scan of the task list.
        /// </summary>
        public TaskPlannerTask FindTask(int id)
        {
            TaskPlannerTask task;
            return tasksById.TryGetValue(id, out task) ? task : null;
        }

        public TaskPlannerMember FindMember(int userId)
        {
            return members.FirstOrDefault(member => member.UserId == userId);
        }

        public TaskPlannerColumn FindColumn(int id)
        {
            return columns.FirstOrDefault(column => column.Id == id);
        }

        /// <summary>
        /// Sorts again instead of trusting the list order, so ties on Position fall back to the
        /// lower Id.
        /// </summary>
        public TaskPlannerColumn GetFirstColumn()
        {
            return columns.OrderBy(column => column.Position).ThenBy(column => column.Id).FirstOrDefault();
        }

        public async Task<ChatOperationResult<bool>> LoadAsync(CancellationToken ct)
        {
            // The linked token cancels when either the caller's token or the workspace lifetime is
            // cancelled.
            using (var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, lifetime.Token))
            {
                var token = linked.Token;
                var membersRequest = api.GetMembersAsync(BusinessAccountId, DateTime.Today, token);
                var columnsRequest = api.GetColumnsAsync(BusinessAccountId, token);
                var tasksRequest = api.GetTasksAsync(BusinessAccountId, CreateBoardQuery(), token);
                var activitiesRequest = api.GetActivitiesAsync(BusinessAccountId, token);
                var settingsRequest = api.GetSettingsAsync(BusinessAccountId, token);
                // All five requests run at the same time, and nothing is applied until every one
                // has finished.
                await Task.WhenAll(membersRequest, columnsRequest, tasksRequest, activitiesRequest, settingsRequest);
                if (isDisposed)
                    return ChatOperationResult<bool>.Failure("Workspace is closed.", CancelledErrorCode);

                // Every result is checked before any state is touched, so one failed request
                // leaves the previous data intact; only the first failure is reported.
                var failure = new FailureCollector();
                failure.Add(membersRequest.Result);
                failure.Add(columnsRequest.Result);
                failure.Add(tasksRequest.Result);
                failure.Add(activitiesRequest.Result);
                failure.Add(settingsRequest.Result);
                if (failure.HasFailure)
                    return ChatOperationResult<bool>.Failure(failure.Message, failure.Code);

                SetMembers(membersRequest.Result.Value);
                SetColumns(columnsRequest.Result.Value);
                ReplaceTasks(tasksRequest.Result.Value);
                SetActivities(activitiesRequest.Result.Value);
                Settings = settingsRequest.Result.Value;
                RaiseChanged("workspace", Array.Empty<int>(), "loaded");
                return ChatOperationResult<bool>.Success(true);
            }
        }

        /// <summary>
        /// Example: with BoardDoneDays at 30, done tasks count from 30 days before today's local
        /// date, capped at TaskPageLimit tasks.
        /// </summary>
        private static TaskPlannerTaskQuery CreateBoardQuery()
        {
            return new TaskPlannerTaskQuery
            {
                IncludeDone = true,
                DoneSince = DateTime.Today.AddDays(-BoardDoneDays),
                Limit = TaskPageLimit
            };
        }

        /// <summary>
        /// The list and the dictionary are both cleared so they stay in step; deleted tasks are
        /// skipped.
        /// </summary>
        private void ReplaceTasks(TaskPlannerTaskList list)
        {
            tasks.Clear();
            tasksById.Clear();
            foreach (var task in list.Tasks.Where(item => !item.IsDeleted))
                AddTask(task);
            // Falls back to the local UTC clock when the server sends no time, so incremental sync
            // still has a starting point.
            lastTaskSyncTime = list.ServerTime ?? DateTimeOffset.UtcNow;
        }

        public async Task<ChatOperationResult<TaskPlannerTask>> CreateTaskAsync(TaskPlannerTaskInput input)
        {
            var result = await api.CreateTaskAsync(BusinessAccountId, input, lifetime.Token);
            if (result.IsSuccessful && result.Value != null)
                UpsertTasks(new[] { result.Value }, "created");
            return result;
        }

        public async Task<ChatOperationResult<TaskPlannerTask>> UpdateTaskAsync(int taskId, TaskPlannerTaskInput changes)
        {
            var result = await api.UpdateTaskAsync(BusinessAccountId, taskId, changes, lifetime.Token);
            if (result.IsSuccessful && result.Value != null)
                UpsertTasks(new[] { result.Value }, "updated");
            return result;
        }

        public async Task<ChatOperationResult<TaskPlannerMoveResult>> MoveTaskAsync(
            int taskId,
            int columnId,
            int? afterTaskId,
            bool withSubtasks = false)
        {
            var result = await api.MoveTaskAsync(BusinessAccountId, taskId, columnId, afterTaskId, withSubtasks, lifetime.Token);
            if (result.IsSuccessful && result.Value != null)
                ApplyMoveResult(result.Value);
            return result;
        }

        public async Task<ChatOperationResult<List<int>>> DeleteTaskAsync(int taskId)
        {
            var result = await api.DeleteTaskAsync(BusinessAccountId, taskId, lifetime.Token);
            if (result.IsSuccessful)
            {
                // When the server returns no id list or an empty one, only the requested task is
                // removed locally.
                var deletedIds = result.Value != null && result.Value.Count > 0
                    ? result.Value
                    : new List<int> { taskId };
                RemoveTasks(deletedIds);
            }
            return result;
        }

        /// <summary>
        /// Reordered entries only update the position of tasks already held; unknown ids are
        /// ignored.
        /// </summary>
        private void ApplyMoveResult(TaskPlannerMoveResult move)
        {
            var changedIds = new List<int>();
            foreach (var entry in move.Reordered)
            {
                var task = FindTask(entry.Id);
                if (task != null)
                {
                    task.Position = entry.Position;
                    changedIds.Add(entry.Id);
                }
            }
            // The moved task and its subtasks replace the local copies whole; null entries are
            // skipped.
            var changed = new[] { move.Task }.Concat(move.MovedSubtasks).Where(task => task != null).ToList();
            foreach (var task in changed)
            {
                SetTask(task);
                changedIds.Add(task.Id);
            }
            RaiseChanged("task", changedIds.Distinct().ToList(), "moved");
            // Parents of moved tasks are refetched because their subtask data may have changed.
            QueueProjectRefresh(changed.Where(task => task.ParentId.HasValue).Select(task => task.ParentId.Value).Distinct());
        }

        public async Task<ChatOperationResult<TaskPlannerTimerResult>> StartTimerAsync(int taskId)
        {
            var result = await api.StartTimerAsync(BusinessAccountId, taskId, ct: lifetime.Token);
            if (!result.IsSuccessful)
                return result;

            TaskPlannerAfterHoursNotice.Current.ApplyTimerStart(result.Value);
            var refreshedTaskIds = new List<int> { taskId };
            // A stopped log from another business account is not refreshed here.
            var stopped = result.Value == null ? null : result.Value.StoppedWorkLog;
            if (stopped != null && stopped.BusinessAccountId == BusinessAccountId)
                refreshedTaskIds.Add(stopped.TaskId);
            await RefreshAfterTimerChangeAsync(refreshedTaskIds);
            return result;
        }

        public async Task<ChatOperationResult<TaskPlannerWorkLog>> StopTimerAsync()
        {
            var result = await api.StopTimerAsync(ct: lifetime.Token);
            if (!result.IsSuccessful)
                return result;

            var stopped = result.Value;
            // Example: a null result or a stop in another account gives an empty list, so no tasks
            // are fetched, but activities are still refreshed.
            var refreshedTaskIds = stopped == null || stopped.BusinessAccountId != BusinessAccountId
                ? new List<int>()
                : new List<int> { stopped.TaskId };
            await RefreshAfterTimerChangeAsync(refreshedTaskIds);
            return result;
        }

        /// <summary>
        /// Tasks and activities are awaited in order; the status refresh is not awaited, so the
        /// caller returns without waiting for it.
        /// </summary>
        private async Task RefreshAfterTimerChangeAsync(List<int> taskIds)
        {
            await RefreshTasksAsync(taskIds);
            await RefreshActivitiesAsync();
            RunInBackground(() => TaskPlannerStatusService.Current.RefreshNowAsync(CancellationToken.None), "PLANWORK-001");
        }

        /// <summary>
        /// Merges server copies into the board. Tasks that are deleted or outside the board are
        /// collected for removal. Unchanged versions are skipped. Other tasks replace the local
        /// copy, and their descendants are updated. Afterwards one Changed event is raised, and
        /// stale parents and moved branches are queued for refetch.
        /// </summary>
        void UpsertTasks(IEnumerable<TaskPlannerTask> changed, string action)
        {
            var changedIds = new List<int>();
            var removedIds = new List<int>();
            var staleProjects = new HashSet<int>();
            var movedBranches = new HashSet<int>();
            foreach (var task in changed.Where(item => item != null))
            {
                if (task.IsDeleted || !IsInBoardScope(task))
                {
                    removedIds.Add(task.Id);
                    continue;
                }
                var existing = FindTask(task.Id);
                // Tasks with no UpdatedAt never count as the same version, so they are always
                // applied.
                if (existing != null && IsSameVersion(existing, task))
                    continue;

                // Both checks read the old copy, so they must run before SetTask overwrites it.
                staleProjects.UnionWith(GetStaleProjectIds(existing, task));
                if (IsBranchMoved(existing, task))
                    movedBranches.UnionWith(TaskBranchRules.GetDescendantIds(task.Id, tasks));

                SetTask(task);
                changedIds.Add(task.Id);
                // Ids of descendants changed by TaskBranchRules go into the same Changed event as
                // the task.
                changedIds.AddRange(TaskBranchRules.UpdateDescendants(task, tasks));
            }
            if (removedIds.Count > 0)
                RemoveTasks(removedIds);
            if (changedIds.Count > 0)
                RaiseChanged("task", changedIds.Distinct().ToList(), action);
            QueueProjectRefresh(staleProjects);
            if (movedBranches.Count > 0)
                QueueTaskRefresh(movedBranches);
        }

        void SetTask(TaskPlannerTask task)
        {
            // Linear scan for the position, so a replaced task keeps its place in the list order.
            var index = tasks.FindIndex(item => item.Id == task.Id);
            if (index < 0)
                AddTask(task);
            else
            {
                tasks[index] = task;
                tasksById[task.Id] = task;
            }
        }

        void AddTask(TaskPlannerTask task)
        {
            tasks.Add(task);
            tasksById[task.Id] = task;
        }

        /// <summary>
        /// Duplicate and unknown ids are ignored. Parents of the removed tasks are queued for
        /// refetch, and Changed fires only when something was removed.
        /// </summary>
        void RemoveTasks(IEnumerable<int> ids)
        {
            var removedIds = new List<int>();
            var parentIds = new HashSet<int>();
            foreach (var id in ids.Distinct())
            {
                var task = FindTask(id);
                if (task == null)
                    continue;
                tasks.Remove(task);
                tasksById.Remove(id);
                removedIds.Add(id);
                if (task.ParentId.HasValue)
                    parentIds.Add(task.ParentId.Value);
            }
            if (removedIds.Count > 0)
                RaiseChanged("task", removedIds, "deleted");
            QueueProjectRefresh(parentIds);
        }

        static bool IsInBoardScope(TaskPlannerTask task)
        {
            // Tasks that are not done, or have no completion time, are always in scope.
            if (!task.IsDone || !task.CompletedAt.HasValue)
                return true;
            // Example: with a 30-day window, a task completed 31 local days ago is out of scope
            // and gets removed; one completed 30 days ago stays.
            return task.CompletedAt.Value.ToLocalTime().Date >= DateTime.Today.AddDays(-BoardDoneDays);
        }

        /// <summary>
        /// Any difference in these fields counts as a new version. RunningUserIds must match in the
        /// same order.
        /// </summary>
        static bool IsSameVersion(TaskPlannerTask first, TaskPlannerTask second)
        {
            return first.UpdatedAt.HasValue
                && first.UpdatedAt == second.UpdatedAt
                && first.LoggedMinutes == second.LoggedMinutes
                && first.SubtaskCount == second.SubtaskCount
                && first.SubtaskDoneCount == second.SubtaskDoneCount
                && first.CanEdit == second.CanEdit
                && first.RunningUserIds.SequenceEqual(second.RunningUserIds)
                && IsSameBranch(first, second);
        }

        static bool IsSameBranch(TaskPlannerTask first, TaskPlannerTask second)
        {
            return first.ParentId == second.ParentId
                && first.ParentTitle == second.ParentTitle
                && first.ParentColor == second.ParentColor
                && first.ProjectId == second.ProjectId
                && first.ProjectTitle == second.ProjectTitle
                && first.ProjectColor == second.ProjectColor
                && first.Depth == second.Depth;
        }

        /// <summary>
        /// Example: parent 5 to parent 8 gives [8, 5]. A new task under parent 5 gives [5]. Same
        /// parent with the same IsDone gives an empty list. Same parent 5 with IsDone changed gives
        /// [5].
        /// </summary>
        internal static IEnumerable<int> GetStaleProjectIds(TaskPlannerTask existing, TaskPlannerTask task)
        {
            var ids = new List<int>();
            if (task == null || (existing != null && existing.ParentId == task.ParentId && existing.IsDone == task.IsDone))
                return ids;
            if (task.ParentId.HasValue)
                ids.Add(task.ParentId.Value);
            if (existing != null && existing.ParentId.HasValue)
                ids.Add(existing.ParentId.Value);
            return ids.Distinct().ToList();
        }

        /// <summary>
        /// A new task (no existing copy) is never a moved branch; a change of parent or Type is.
        /// </summary>
        internal static bool IsBranchMoved(TaskPlannerTask existing, TaskPlannerTask task)
        {
            return existing != null && task != null && (existing.ParentId != task.ParentId || existing.Type != task.Type);
        }

        void QueueProjectRefresh(IEnumerable<int> projectIds)
        {
            // Only parents currently held on the board are refetched; others are dropped.
            var ids = projectIds.Where(id => FindTask(id) != null).ToList();
            if (ids.Count > 0)
                QueueTaskRefresh(ids);
        }

        /// <summary>
        /// After disposal no Changed event is raised, so late background work cannot reach
        /// listeners.
        /// </summary>
        void RaiseChanged(string entity, IReadOnlyList<int> ids, string action)
        {
            if (isDisposed)
                return;
            Changed?.Invoke(this, new TaskPlannerChangedEventArgs(entity, ids, action));
        }

        void RaiseBackgroundFailed(string code, string message)
        {
            if (isDisposed)
                return;
            BackgroundFailed?.Invoke(this, new TaskPlannerErrorEventArgs(code, message));
        }

        public void Dispose()
        {
            if (isDisposed)
                return;
            // The flag is set first, so any callback that runs while stopping sees the workspace
            // as closed.
            isDisposed = true;
            StopLiveRefresh();
            // Cancelling the lifetime token reaches every in-flight API call made with it.
            lifetime.Cancel();
        }

        /// <summary>
        /// Steps run one after another; settings are not refetched here.
        /// </summary>
        public async Task ResyncAsync()
        {
            await RefreshUpdatedTasksAsync();
            await RefreshColumnsAsync();
            await RefreshActivitiesAsync();
            await RefreshMembersAsync();
        }

        async Task RefreshUpdatedTasksAsync()
        {
            if (isDisposed || lastTaskSyncTime == null)
                return;
            var query = new TaskPlannerTaskQuery
            {
                UpdatedSince = lastTaskSyncTime.Value - SyncOverlap,
                Limit = TaskPageLimit
            };
            var result = await api.GetTasksAsync(BusinessAccountId, query, lifetime.Token);
            if (!IsUsable(result, "PLANWORK-002")) return;
            lastTaskSyncTime = result.Value.ServerTime ?? DateTimeOffset.UtcNow;
            UpsertTasks(result.Value.Tasks, "updated");
        }

        /// <summary>
        /// Ids of zero or below and duplicates are dropped. Example: 450 ids are fetched in chunks
        /// of 200, 200 and 50, at indexes 0, 200 and 400.
        /// </summary>
        public async Task RefreshTasksAsync(IEnumerable<int> ids)
        {
            var uniqueIds = (ids ?? Enumerable.Empty<int>()).Where(id => id > 0).Distinct().ToList();
            for (var index = 0; index < uniqueIds.Count; index += IdsPerRequest)
            {
                var chunk = uniqueIds.Skip(index).Take(IdsPerRequest).ToList();
                var query = new TaskPlannerTaskQuery { Ids = chunk, Limit = IdsPerRequest };
                var result = await api.GetTasksAsync(BusinessAccountId, query, lifetime.Token);
                // An unusable result stops the remaining chunks as well.
                if (!IsUsable(result, "PLANWORK-003")) return;
                UpsertTasks(result.Value.Tasks, "updated");
                // Requested ids missing from the answer are treated as gone and removed locally.
                RemoveTasks(chunk.Except(result.Value.Tasks.Select(task => task.Id)));
            }
        }

        public async Task RefreshColumnsAsync()
        {
            var result = await api.GetColumnsAsync(BusinessAccountId, lifetime.Token);
            if (!IsUsable(result, "PLANWORK-004")) return;
            SetColumns(result.Value);
            RaiseChanged("column", columns.Select(column => column.Id).ToList(), "updated");
        }

        public async Task RefreshMembersAsync()
        {
            var result = await api.GetMembersAsync(BusinessAccountId, DateTime.Today, lifetime.Token);
            if (!IsUsable(result, "PLANWORK-005")) return;
            SetMembers(result.Value);
            RaiseChanged("member", members.Select(member => member.UserId).ToList(), "updated");
        }

        public async Task RefreshActivitiesAsync()
        {
            var result = await api.GetActivitiesAsync(BusinessAccountId, lifetime.Token);
            if (!IsUsable(result, "PLANWORK-006")) return;
            SetActivities(result.Value);
            RaiseChanged("activity", activities.Select(activity => activity.UserId).ToList(), "updated");
        }

        public async Task RefreshSettingsAsync()
        {
            var result = await api.GetSettingsAsync(BusinessAccountId, lifetime.Token);
            if (!IsUsable(result, "PLANWORK-007")) return;
            Settings = result.Value;
            ClearWorkCalendarCache();
            RaiseChanged("settings", Array.Empty<int>(), "updated");
        }

        /// <summary>
        /// Returns false quietly when disposed or cancelled; any other failure is traced and
        /// reported through BackgroundFailed.
        /// </summary>
        bool IsUsable<T>(ChatOperationResult<T> result, string logCode)
        {
            if (isDisposed)
                return false;
            if (result.IsSuccessful && result.Value != null)
                return true;
            if (result.ErrorCode == CancelledErrorCode)
                return false;
            System.Diagnostics.Trace.TraceWarning("[" + logCode + "] Task planner data could not be refreshed. " + result.ErrorCode + " " + result.ErrorMessage);
            RaiseBackgroundFailed(result.ErrorCode, result.ErrorMessage);
            return false;
        }

        void SetMembers(List<TaskPlannerMember> value)
        {
            members = value ?? new List<TaskPlannerMember>();
        }

        void SetColumns(List<TaskPlannerColumn> value)
        {
            // Kept sorted by Position, then Id, so the Columns property lists columns in board
            // order.
            columns = (value ?? new List<TaskPlannerColumn>()).OrderBy(column => column.Position).ThenBy(column => column.Id).ToList();
        }

        /// <summary>
        /// A null list becomes empty with no server time, and the boundary timer is rescheduled for
        /// the new activities.
        /// </summary>
        void SetActivities(TaskPlannerActivityList value)
        {
            activities = value == null ? new List<TaskPlannerActivity>() : value.Activities;
            ActivitiesServerTime = value == null ? (DateTimeOffset?)null : value.ServerTime;
            ScheduleCountingBoundaryRefresh();
        }

        /// <summary>
        /// Returns the scheduled tasks without storing them in the workspace; deleted tasks are
        /// filtered out.
        /// </summary>
        public async Task<ChatOperationResult<List<TaskPlannerTask>>> LoadScheduledTasksAsync(DateTime fromLocalDate, DateTime toLocalDate, bool includeWorked)
        {
            var query = new TaskPlannerTaskQuery
            {
                From = fromLocalDate.Date,
                To = toLocalDate.Date,
                IncludeWorked = includeWorked,
                IncludeDone = true,
                Limit = TaskPageLimit
            };
            var result = await api.GetTasksAsync(BusinessAccountId, query, lifetime.Token);
            if (!result.IsSuccessful)
                return ChatOperationResult<List<TaskPlannerTask>>.Failure(result.ErrorMessage, result.ErrorCode);
            return ChatOperationResult<List<TaskPlannerTask>>.Success(
                result.Value.Tasks.Where(task => !task.IsDeleted).ToList());
        }

        public Task<ChatOperationResult<List<TaskPlannerVacation>>> LoadVacationsAsync(DateTime fromLocalDate, DateTime toLocalDate)
        {
            return api.GetVacationsAsync(BusinessAccountId, fromLocalDate.Date, toLocalDate.Date, ct: lifetime.Token);
        }

        public async Task<ChatOperationResult<TaskPlannerWorkCalendar>> LoadWorkCalendarAsync(DateTime fromLocalDate, DateTime toLocalDate)
        {
            // The cache key holds both requested dates, so only an identical range reuses a cached
            // calendar.
            var key = TaskPlannerJson.FormatDate(fromLocalDate) + "|" + TaskPlannerJson.FormatDate(toLocalDate);
            TaskPlannerWorkCalendar cached;
            if (workCalendarCache.TryGetValue(key, out cached))
                return ChatOperationResult<TaskPlannerWorkCalendar>.Success(cached);

            // The request covers one extra day on each side of the requested range.
            var result = await api.GetWorkCalendarAsync(
                BusinessAccountId,
                fromLocalDate.Date.AddDays(-1),
                toLocalDate.Date.AddDays(1),
                lifetime.Token);
            // Results arriving after disposal are not cached.
            if (result.IsSuccessful && result.Value != null && !isDisposed)
                workCalendarCache[key] = result.Value;
            return result;
        }

        void ClearWorkCalendarCache()
        {
            workCalendarCache.Clear();
        }

        /// <summary>
        /// The debounce interval for batching live-event refreshes.
        /// </summary>
        static readonly TimeSpan LiveRefreshDelay = TimeSpan.FromMilliseconds(250);
        static readonly TimeSpan SyncOverlap = TimeSpan.FromSeconds(5);
        /// <summary>
        /// The maximum number of ids in one RefreshTasksAsync request.
        /// </summary>
        const int IdsPerRequest = 200;
        /// <summary>
        /// Cancelled requests carry this code and are neither traced nor reported.
        /// </summary>
        const string CancelledErrorCode = "REQUEST_CANCELLED";
        /// <summary>
        /// Keeps the first failed result only. A null error code is stored as an empty string, so
        /// HasFailure still holds.
        /// </summary>
        sealed class FailureCollector
        {
            public string Code { get; private set; }
            public string Message { get; private set; }
            public bool HasFailure { get { return Code != null; } }

            public void Add<T>(ChatOperationResult<T> result)
            {
                if (HasFailure || result.IsSuccessful)
                    return;
                Code = result.ErrorCode ?? "";
                Message = result.ErrorMessage;
            }
        }
        readonly CancellationTokenSource lifetime = new CancellationTokenSource();
        /// <summary>
        /// The list and tasksById must always hold the same tasks; only AddTask, SetTask,
        /// RemoveTasks and ReplaceTasks change them.
        /// </summary>
        readonly List<TaskPlannerTask> tasks = new List<TaskPlannerTask>();
        readonly Dictionary<int, TaskPlannerTask> tasksById = new Dictionary<int, TaskPlannerTask>();
        /// <summary>
        /// These lists are replaced whole rather than edited, and the public properties hand them
        /// out as they are.
        /// </summary>
        List<TaskPlannerMember> members = new List<TaskPlannerMember>();
        List<TaskPlannerColumn> columns = new List<TaskPlannerColumn>();
        List<TaskPlannerActivity> activities = new List<TaskPlannerActivity>();
        DispatcherTimer liveRefreshTimer;
        /// <summary>
        /// Pending work for the next live refresh batch; OnLiveRefreshTimer drains both sets.
        /// </summary>
        readonly HashSet<int> pendingTaskIds = new HashSet<int>();
        readonly HashSet<string> pendingEntities = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Calendars keyed by date range; the cache is cleared when settings or schedule change.
        /// </summary>
        readonly Dictionary<string, TaskPlannerWorkCalendar> workCalendarCache =
            new Dictionary<string, TaskPlannerWorkCalendar>(StringComparer.Ordinal);

        public async Task<ChatOperationResult<TaskPlannerVacation>> CreateVacationAsync(TaskPlannerVacationInput input)
        {
            var result = await api.CreateVacationAsync(BusinessAccountId, input, lifetime.Token);
            if (result.IsSuccessful && result.Value != null)
                NotifyVacationChanged(result.Value.Id, "created");
            return result;
        }

        public async Task<ChatOperationResult<TaskPlannerVacation>> UpdateVacationAsync(int vacationId, TaskPlannerVacationInput changes)
        {
            var result = await api.UpdateVacationAsync(BusinessAccountId, vacationId, changes, lifetime.Token);
            // Unlike create, an update is reported on success even without a returned vacation,
            // using the given id.
            if (result.IsSuccessful)
                NotifyVacationChanged(vacationId, "updated");
            return result;
        }

        public async Task<ChatOperationResult<bool>> DeleteVacationAsync(int vacationId)
        {
            var result = await api.DeleteVacationAsync(BusinessAccountId, vacationId, lifetime.Token);
            if (result.IsSuccessful)
                NotifyVacationChanged(vacationId, "deleted");
            return result;
        }

        /// <summary>
        /// Vacations change member data, so a member refresh is queued, and listeners are told at
        /// once.
        /// </summary>
        void NotifyVacationChanged(int vacationId, string action)
        {
            QueueRefresh("member");
            RaiseChanged("vacation", new List<int> { vacationId }, action);
        }
    }
}
