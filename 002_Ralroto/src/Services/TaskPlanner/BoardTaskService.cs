using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.TaskPlanner;
using ralroto.Services.Chat;

namespace ralroto.Services.TaskPlanner
{
    // Drag and drop, work timer, assignee and delete of one task on the column
    // board. Thin over the workspace (TaskPlannerService), which drives the
    // move, work-log and delete endpoints; here the column move is applied to
    // the cache locally at once so the drop is not late in the UI, and put
    // back when the server rejects it.
    internal sealed class BoardTaskService
    {
        private readonly TaskPlannerWorkspace workspace;

        public BoardTaskService(TaskPlannerWorkspace workspace)
        {
            this.workspace = workspace ?? throw new ArgumentNullException(nameof(workspace));
        }

        // Applies one column-board drop: the column, and the position it
        // implies within the target column, then the block of subtasks that
        // moves with it into the chosen slot. Restores the task's and the
        // block's prior state when the server rejects, calling showChange
        // after each local change so the board redraws.
        public async System.Threading.Tasks.Task<ChatOperationResult<TaskPlannerMoveResult>> MoveAsync(
            TaskPlannerTask task, int columnId, BoardDropPlacement placement,
            IReadOnlyList<TaskPlannerTask> subtasks, Action showChange)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            if (placement == null)
            {
                throw new ArgumentNullException(nameof(placement));
            }

            // Null rows are dropped, and so is the dragged task if it appears in its own list, so
            // no row is placed or restored twice.
            var block = (subtasks ?? new TaskPlannerTask[0])
                .Where(item => item != null && item.Id != task.Id).ToList();

            // The snapshot is taken before any local change, covering the task and every block
            // row, so a rejection can put all of them back.
            var previous = new[] { task }.Concat(block).Select(TaskPlacement.Capture).ToList();
            ApplyPlacement(task, columnId, placement.Position);
            ApplyBlockPlacement(block, columnId, placement);
            showChange?.Invoke();

            // Only the task and the drop point go to the server. The flag tells it that subtasks
            // travel along, and the server places them itself.
            var result = await workspace.MoveTaskAsync(
                task.Id, columnId, placement.AfterTaskId, block.Count > 0);

            if (!result.IsSuccessful)
            {
                // Every snapshotted row is restored, then the board redraws once more to drop the
                // optimistic state.
                previous.ForEach(placementBefore => placementBefore.Restore());
                showChange?.Invoke();
            }

            return result;
        }

        // A drop to the task's own place leaves it there; anything else is a move.
        public bool IsMoveNeeded(TaskPlannerTask task, int columnId, BoardDropPlacement placement)
        {
            if (task == null || placement == null)
            {
                return false;
            }

            bool sameColumn =
                BoardLayout.GetColumnId(task, BoardLayout.SortColumns(workspace.Columns)) == columnId;

            // Both the column and the place have to match for the drop to be skipped.
            return !sameColumn || !placement.IsSamePlace;
        }

        // The block that moves along with the task; empty when the task is
        // missing or not in columnId.
        public List<TaskPlannerTask> GetBlockSubtasks(TaskPlannerTask task, int columnId)
        {
            // Compares the raw ColumnId, not the layout's column, so a task without a stored
            // column carries no block.
            if (task == null || task.ColumnId != columnId)
            {
                return new List<TaskPlannerTask>();
            }

            return BoardTreeLayout.GetBlockSubtasks(task, workspace.Tasks);
        }

        // How many subtasks a project's move carries with it.
        public int GetBlockSubtaskCount(TaskPlannerTask task)
        {
            return BoardTreeLayout.GetBlockSubtasks(task, workspace.Tasks).Count;
        }

        // Spreads a block (sorted by position) across the slot the task itself
        // took: evenly between placement.Position and .NextPosition when there
        // is a task after the drop point, else stepping forward in gaps of
        // 1024, until the server's answer corrects it.
        private void ApplyBlockPlacement(
            List<TaskPlannerTask> block, int columnId, BoardDropPlacement placement)
        {
            // Sorts the caller's list in place, so the subtasks keep their relative order inside
            // the new slot.
            block.Sort(BoardLayout.CompareByPosition);

            for (int i = 0; i < block.Count; i++)
            {
                // With Position 1000 and NextPosition 2000, three subtasks get 1250, 1500 and
                // 1750. Without a next task they get 2024, 3048 and 4072.
                long position = placement.NextPosition.HasValue
                    ? placement.Position
                      + (placement.NextPosition.Value - placement.Position) * (i + 1) / (block.Count + 1)
                    : placement.Position + 1024L * (i + 1);

                ApplyPlacement(block[i], columnId, position);
            }
        }

        // Row's snapshot - its column, position and flag state - for putting
        // back when the server rejects its move (one per row moved).
        private sealed class TaskPlacement
        {
            /// <summary>
            /// Holds a reference to the live row, so Restore writes back into the same object the
            /// board shows.
            /// </summary>
            private TaskPlannerTask task;
            private int? columnId;
            private long position;
            private bool isDone;
            private DateTimeOffset? completedAt;

            public static TaskPlacement Capture(TaskPlannerTask task)
            {
                return new TaskPlacement
                {
                    task = task,
                    columnId = task.ColumnId,
                    position = task.Position,
                    isDone = task.IsDone,
                    completedAt = task.CompletedAt
                };
            }

            public void Restore()
            {
                task.ColumnId = columnId;
                task.Position = position;
                task.IsDone = isDone;
                task.CompletedAt = completedAt;
            }
        }

        // The task's target column and position, applied optimistically. The
        // done flag follows the column's; CompletedAt is stamped now when it
        // becomes done and cleared when it does not.
        private void ApplyPlacement(TaskPlannerTask task, int columnId, long position)
        {
            TaskPlannerColumn column = workspace.FindColumn(columnId);

            task.ColumnId = columnId;
            task.Position = position;

            // When the column is unknown, the flag and CompletedAt stay as they were. CompletedAt
            // changes only when the flag actually flips.
            if (column != null && column.IsDone != task.IsDone)
            {
                task.IsDone = column.IsDone;
                task.CompletedAt = column.IsDone ? (DateTimeOffset?)DateTimeOffset.UtcNow : null;
            }
        }

        // The assignee picker's save.
        public System.Threading.Tasks.Task<ChatOperationResult<TaskPlannerTask>> AssignAsync(
            TaskPlannerTask task, int? userId)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            return workspace.UpdateTaskAsync(task.Id, new TaskPlannerTaskInput { AssigneeUserId = userId });
        }

        // The work timer: whether the current user has a running work log on
        // this task.
        public bool IsTimerRunningForMe(TaskPlannerTask task)
        {
            // A null running list counts as not running.
            return task != null && task.RunningUserIds != null
                && task.RunningUserIds.Contains(workspace.CurrentUserId);
        }

        public async System.Threading.Tasks.Task<ChatOperationResult<bool>> ToggleTimerAsync(TaskPlannerTask task)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            if (IsTimerRunningForMe(task))
            {
                // The stop call takes no task id, so it stops the current user's running log
                // wherever it is.
                return ToBoolResult(await workspace.StopTimerAsync());
            }

            return ToBoolResult(await workspace.StartTimerAsync(task.Id));
        }

        // Removes task and its subtask branch.
        // Returns the removed ids.
        public System.Threading.Tasks.Task<ChatOperationResult<List<int>>> DeleteAsync(TaskPlannerTask task)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            return workspace.DeleteTaskAsync(task.Id);
        }

        // The Subtasks (n) button's n: the larger of the workspace's loaded
        // descendant count and the server's own count, since the loaded rows
        // may not include this task's deeper ones.
        public int GetSubtaskCount(TaskPlannerTask task)
        {
            if (task == null)
            {
                return 0;
            }

            // For example, 2 loaded descendants with a server count of 5 shows 5.
            return Math.Max(BoardTreeLayout.GetDescendantCount(task, workspace.Tasks), task.SubtaskCount);
        }

        private static ChatOperationResult<bool> ToBoolResult<T>(ChatOperationResult<T> result)
        {
            // Only success or failure survives. The payload is dropped, and the error text and
            // code pass through unchanged.
            return result.IsSuccessful
                ? ChatOperationResult<bool>.Success(true)
                : ChatOperationResult<bool>.Failure(result.ErrorMessage, result.ErrorCode);
        }
    }
}
