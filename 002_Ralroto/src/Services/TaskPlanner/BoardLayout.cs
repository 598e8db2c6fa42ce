using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ralroto.Models.TaskPlanner;

namespace ralroto.Services.TaskPlanner
{
    /// <summary>
    /// One board column with the tasks it shows, in position order.
    /// </summary>
    internal sealed class BoardColumnLayout
    {
        public BoardColumnLayout(TaskPlannerColumn column)
        {
            Column = column;
        }

        public TaskPlannerColumn Column { get; }
        public int ColumnId => Column.Id;
        public List<TaskPlannerTask> Tasks { get; } = new List<TaskPlannerTask>();
    }

    /// <summary>
    /// A shown card's place in its list: its index and its vertical bounds.
    /// </summary>
    internal sealed class BoardCardSlot
    {
        public BoardCardSlot(int index, double top, double height)
        {
            Index = index;
            Top = top;
            Height = height;
        }

        public int Index { get; }
        public double Top { get; }
        public double Height { get; }
    }

    /// <summary>
    /// Places tasks in the board's columns and keeps the board's order.
    /// </summary>
    internal static class BoardLayout
    {
        // Gap between neighbouring positions when a card goes to either end.
        private const long PositionStep = 1024;

        public static List<TaskPlannerColumn> SortColumns(IEnumerable<TaskPlannerColumn> columns)
        {
            return (columns ?? Enumerable.Empty<TaskPlannerColumn>())
                .Where(column => column != null)
                .OrderBy(column => column.Position)
                .ThenBy(column => column.Id)
                .ToList();
        }

        /// <summary>
        /// The column the board shows the task in: its own column when that is loaded, else the
        /// first column; 0 when the board has no column.
        /// </summary>
        public static int GetColumnId(TaskPlannerTask task, IReadOnlyList<TaskPlannerColumn> sortedColumns)
        {
            if (sortedColumns == null || sortedColumns.Count == 0)
                return 0;
            if (task != null && task.ColumnId.HasValue && sortedColumns.Any(column => column.Id == task.ColumnId.Value))
                return task.ColumnId.Value;
            return sortedColumns[0].Id;
        }

        public static List<BoardColumnLayout> Build(
            IEnumerable<TaskPlannerColumn> columns,
            IEnumerable<TaskPlannerTask> tasks,
            Func<TaskPlannerTask, bool> matches)
        {
            List<TaskPlannerColumn> sorted = SortColumns(columns);
            List<BoardColumnLayout> layout = sorted.Select(column => new BoardColumnLayout(column)).ToList();
            if (layout.Count == 0)
                return layout;

            Dictionary<int, BoardColumnLayout> byId = layout.ToDictionary(column => column.ColumnId);
            foreach (TaskPlannerTask task in (tasks ?? Enumerable.Empty<TaskPlannerTask>())
                .Where(task => task != null && !task.IsDeleted && (matches == null || matches(task))))
            {
                byId[GetColumnId(task, sorted)].Tasks.Add(task);
            }
            foreach (BoardColumnLayout column in layout)
                column.Tasks.Sort(CompareByPosition);
            return layout;
        }

        public static int CompareByPosition(TaskPlannerTask left, TaskPlannerTask right)
        {
            int byPosition = left.Position.CompareTo(right.Position);
            return byPosition != 0 ? byPosition : left.Id.CompareTo(right.Id);
        }

        /// <summary>
        /// The position between two neighbours; a step past the one neighbour at either end.
        /// </summary>
        public static long CalculatePosition(long? previous, long? next)
        {
            if (previous.HasValue && next.HasValue)
                return previous.Value + (next.Value - previous.Value) / 2;
            if (previous.HasValue)
                return previous.Value + PositionStep;
            if (next.HasValue)
                return next.Value - PositionStep;
            return PositionStep;
        }

        /// <summary>
        /// The gap the pointer is over: before the first card whose middle lies below it, else
        /// after the last card.
        /// </summary>
        public static int GetDropIndex(IReadOnlyList<BoardCardSlot> slots, double y, int count)
        {
            foreach (BoardCardSlot slot in (slots ?? new BoardCardSlot[0]).OrderBy(slot => slot.Index))
            {
                if (y < slot.Top + slot.Height / 2)
                    return slot.Index;
            }
            return count;
        }

        /// <summary>
        /// The ids with one id moved by offset steps, stopping at either end; null when nothing
        /// moves.
        /// </summary>
        public static List<int> GetReorderedIds(List<int> ids, int id, int offset)
        {
            int index = ids == null ? -1 : ids.IndexOf(id);
            if (index < 0)
                return null;
            int target = Math.Max(0, Math.Min(ids.Count - 1, index + offset));
            if (target == index)
                return null;
            var reordered = ids.ToList();
            reordered.RemoveAt(index);
            reordered.Insert(target, id);
            return reordered;
        }

        /// <summary>
        /// Brings a bound collection to the desired items and order, moving items that stay
        /// instead of replacing them.
        /// </summary>
        public static void SyncItems<T>(ObservableCollection<T> items, IList<T> desired)
        {
            var wanted = new HashSet<T>(desired);
            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (!wanted.Contains(items[i]))
                    items.RemoveAt(i);
            }
            for (int i = 0; i < desired.Count; i++)
            {
                int current = items.IndexOf(desired[i]);
                if (current < 0)
                    items.Insert(i, desired[i]);
                else if (current != i)
                    items.Move(current, i);
            }
        }
    }
}
