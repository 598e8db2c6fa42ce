/*
 * Turns live server events for this business account into batched refreshes of the workspace.
 * Events add task ids or entity names to two pending sets and restart a 250 ms dispatcher timer,
 * so a burst of events collapses into one batch. When the timer fires, both sets are snapshotted
 * and cleared, and the refresh runs as a fire-and-forget task. Failures there are only traced.
 * InitializeLiveRefresh must run before events arrive, and StopLiveRefresh clears the pending work
 * and also stops the counting-boundary timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using ralroto.Models.TaskPlanner;

namespace ralroto.Services.TaskPlanner
{
    partial class TaskPlannerWorkspace
    {
        public void ApplyLiveEvent(TaskPlannerLiveEvent liveEvent)
        {
            // Events for other business accounts are ignored, as are any events after disposal.
            if (isDisposed || liveEvent == null || liveEvent.BusinessAccountId != BusinessAccountId)
                return;
            if (liveEvent.Event == "planner.activity.changed")
            {
                QueueRefresh("activity");
                return;
            }
            if (liveEvent.Event == "planner.changed")
                ApplyEntityChange(liveEvent);
        }

        void ApplyEntityChange(TaskPlannerLiveEvent liveEvent)
        {
            switch (liveEvent.Entity)
            {
                case "task":
                    // Deletions are applied locally at once; RemoveTasks raises its own Changed
                    // event, so the common RaiseChanged below is skipped.
                    if (liveEvent.Action == "deleted")
                    {
                        RemoveTasks(liveEvent.Ids);
                        return;
                    }
                    // Other task actions only queue a refetch, whose UpsertTasks raises Changed,
                    // so this case also returns early.
                    QueueTaskRefresh(liveEvent.Ids);
                    return;
                case "work_log":
                    QueueTaskRefresh(liveEvent.TaskIds);
                    break;
                case "column":
                    QueueRefresh("column");
                    return;
                case "settings":
                case "schedule":
                    ClearWorkCalendarCache();
                    QueueRefresh("settings");
                    break;
                case "vacation":
                    QueueRefresh("member");
                    break;
            }
            // Reached for work_log, settings, schedule, vacation and any unrecognised entity, so
            // listeners hear of the event right away, before the queued refresh completes.
            RaiseChanged(liveEvent.Entity, liveEvent.Ids, liveEvent.Action);
        }

        void QueueTaskRefresh(IEnumerable<int> ids)
        {
            // A null id list adds nothing but still restarts the timer.
            foreach (var id in ids ?? Enumerable.Empty<int>())
                pendingTaskIds.Add(id);
            RestartLiveRefreshTimer();
        }

        void QueueRefresh(string entity)
        {
            pendingEntities.Add(entity);
            RestartLiveRefreshTimer();
        }

        /// <summary>
        /// Stop then Start restarts the full interval, so each new event pushes the batch back by
        /// LiveRefreshDelay.
        /// </summary>
        void RestartLiveRefreshTimer()
        {
            if (liveRefreshTimer == null)
                return;
            liveRefreshTimer.Stop();
            liveRefreshTimer.Start();
        }

        void OnLiveRefreshTimer(object sender, EventArgs e)
        {
            liveRefreshTimer.Stop();
            // The sets are copied and cleared before the background work starts, so events
            // arriving during the refresh go into the next batch.
            var taskIds = pendingTaskIds.ToList();
            var entities = pendingEntities.ToList();
            pendingTaskIds.Clear();
            pendingEntities.Clear();
            RunInBackground(() => RefreshPendingAsync(taskIds, entities), "PLANWORK-008");
        }

        /// <summary>
        /// The refreshes run one after another in a fixed order: tasks, then columns, activities,
        /// members and settings.
        /// </summary>
        async Task RefreshPendingAsync(List<int> taskIds, List<string> entities)
        {
            if (taskIds.Count > 0)
                await RefreshTasksAsync(taskIds);
            if (entities.Contains("column"))
                await RefreshColumnsAsync();
            if (entities.Contains("activity"))
                await RefreshActivitiesAsync();
            if (entities.Contains("member"))
                await RefreshMembersAsync();
            if (entities.Contains("settings"))
                await RefreshSettingsAsync();
        }

        void InitializeLiveRefresh()
        {
            liveRefreshTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = LiveRefreshDelay
            };
            liveRefreshTimer.Tick += OnLiveRefreshTimer;
        }

        void StopLiveRefresh()
        {
            if (liveRefreshTimer == null)
                return;
            liveRefreshTimer.Stop();
            liveRefreshTimer.Tick -= OnLiveRefreshTimer;
            pendingTaskIds.Clear();
            pendingEntities.Clear();
            StopCountingBoundaryRefresh();
        }

        /// <summary>
        /// async void makes this fire-and-forget; any exception other than OutOfMemoryException is
        /// traced with the log code and swallowed, so it never reaches the dispatcher.
        /// </summary>
        async void RunInBackground(Func<Task> action, string logCode)
        {
            try
            {
                await action();
            }
            catch (Exception exception) when (!(exception is OutOfMemoryException))
            {
                System.Diagnostics.Trace.TraceWarning(
                    "[" + logCode + "] Task planner background refresh failed. " + exception.Message);
            }
        }
    }
}
