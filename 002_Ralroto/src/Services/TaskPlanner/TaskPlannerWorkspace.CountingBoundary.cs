/*
 * Schedules a one-shot refresh of the activity list for the moment the next counting boundary
 * arrives, then re-arms itself after each refresh. The delay is computed from the current
 * activities and the status service's server clock. The timer is created lazily, stopped before
 * each reschedule, and torn down by StopCountingBoundaryRefresh. When the timer fires, it hands
 * the refresh to the shared background runner.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace ralroto.Services.TaskPlanner
{
    partial class TaskPlannerWorkspace
    {
        void ScheduleCountingBoundaryRefresh()
        {
            // Stopping first drops any earlier schedule, so a disposed workspace or a null delay
            // leaves no timer running.
            countingBoundaryTimer?.Stop();
            if (isDisposed)
                return;
            // No value means there is no boundary to wait for, so the method returns with the
            // timer stopped.
            var delay = TimerCountedSpans.GetBoundaryRefreshDelay(activities, TaskPlannerStatusService.Current.GetServerNow());
            if (!delay.HasValue)
                return;
            if (countingBoundaryTimer == null)
            {
                countingBoundaryTimer = new DispatcherTimer(DispatcherPriority.Background);
                countingBoundaryTimer.Tick += OnCountingBoundaryTimer;
            }
            countingBoundaryTimer.Interval = delay.Value;
            countingBoundaryTimer.Start();
        }

        void StopCountingBoundaryRefresh()
        {
            if (countingBoundaryTimer == null)
                return;
            countingBoundaryTimer.Stop();
            countingBoundaryTimer.Tick -= OnCountingBoundaryTimer;
            countingBoundaryTimer = null;
        }

        void OnCountingBoundaryTimer(object sender, EventArgs e)
        {
            // Stopped so it cannot tick again while the asynchronous refresh is still running; it
            // is re-armed afterwards.
            countingBoundaryTimer?.Stop();
            RunInBackground(RefreshActivitiesAtBoundaryAsync, "PLANWORK-009");
        }

        async Task RefreshActivitiesAtBoundaryAsync()
        {
            // An early or imprecise tick is not treated as the boundary: the delay is recomputed
            // and the timer re-armed without fetching.
            if (!TimerCountedSpans.IsBoundaryReached(activities, TaskPlannerStatusService.Current.GetServerNow()))
            {
                ScheduleCountingBoundaryRefresh();
                return;
            }
            var shown = activities;
            await RefreshActivitiesAsync();
            // When the refresh replaced the list, SetActivities has already rescheduled; when the
            // list is unchanged (failed refresh or disposal), scheduling here keeps the timer from
            // staying stopped.
            if (ReferenceEquals(shown, activities))
                ScheduleCountingBoundaryRefresh();
        }

        DispatcherTimer countingBoundaryTimer;
        }
    }
