/*
 * Applies a schedule change to the task locally first, lets the caller redraw, then saves it
 * through the workspace. If the save succeeds, the task takes the schedule from the saved result.
 * If the result is unsuccessful or the call throws, the schedule captured beforehand is put back.
 * The callback runs after the local change and again once the outcome is settled.
 */
using System;
using System.Threading.Tasks;
using ralroto.Models.TaskPlanner;
using ralroto.Services.Chat;

namespace ralroto.Services.TaskPlanner
{
    internal sealed class CalendarRescheduleService
    {
        private readonly TaskPlannerWorkspace workspace;

        public CalendarRescheduleService(TaskPlannerWorkspace workspace)
        {
            this.workspace = workspace ?? throw new ArgumentNullException(nameof(workspace));
        }

        public async Task<ChatOperationResult<TaskPlannerTask>> RescheduleAsync(TaskPlannerTask task,
            TaskPlannerTaskInput changes, Action showChange)
        {
            if (task == null)
                throw new ArgumentNullException(nameof(task));
            if (changes == null)
                throw new ArgumentNullException(nameof(changes));
            // Captured before any change so the finally block can restore it.
            TaskPlannerTaskInput previous = CalendarReschedule.CaptureSchedule(task);
            CalendarReschedule.ApplySchedule(task, changes);
            showChange?.Invoke();
            bool isSaved = false;
            try
            {
                ChatOperationResult<TaskPlannerTask> result = await workspace.UpdateTaskAsync(task.Id, changes);
                isSaved = result.IsSuccessful;
                // Adopt the schedule the server accepted.
                if (isSaved && result.Value != null)
                    CalendarReschedule.ApplySchedule(task, CalendarReschedule.CaptureSchedule(result.Value));
                return result;
            }
            finally
            {
                // Also reached when UpdateTaskAsync throws, because isSaved is still false then.
                if (!isSaved)
                    CalendarReschedule.ApplySchedule(task, previous);
                showChange?.Invoke();
            }
        }
    }
}
