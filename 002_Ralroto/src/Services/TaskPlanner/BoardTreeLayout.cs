using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.TaskPlanner;

namespace ralroto.Services.TaskPlanner
{
    // Lays out a board lane (one status column) by keeping each parent card's direct children
    // together under it.
    //
    // This is pure logic with no UI and no API, so the layout rules can be tested on their own.

    internal static class BoardTreeLayout
    {
        // Turns the tasks of one column into blocks in tree order.
        public static List<BoardTreeEntry> Arrange(IEnumerable<TaskPlannerTask> columnTasks, bool isNestingEnabled)
        {
            var ordered = SortByPosition(columnTasks);
            if (!isNestingEnabled)
            {
                // With nesting off every card is a flat root at level 0, with no connector lines,
                // keeping the sorted position order.
                return ordered.Select(task => new BoardTreeEntry(task, 0, false, false, 0)).ToList();
            }
            // Only parents present in this column count, so a subtask whose parent sits in another
            // column is shown here as a root.
            var ids = new HashSet<int>(ordered.Select(task => task.Id));
            var builder = new TreeBuilder(ordered
                .Where(task => IsChildIn(task, ids))
                .ToLookup(task => task.ParentId.Value));
            // Roots are visited in position order, so top-level blocks keep the column's position
            // order.
            foreach (var task in ordered.Where(task => !IsChildIn(task, ids)))
            {
                builder.AddBranch(task, 0, false, 0);
            }
            // Anything still missing is part of a loop (A > B > A), which has no top parent. 
            // It is added here so it still shows up on the board.
            foreach (var task in ordered.Where(task => !builder.IsPlaced(task.Id)))
            {
                builder.AddBranch(task, 0, false, 0);
            }
            return builder.Entries;
        }

        private static bool IsChildIn(TaskPlannerTask task, HashSet<int> columnTaskIds)
        {
            // A task that names itself as parent is treated as a root, so it cannot hide itself.
            return task.ParentId.HasValue && task.ParentId.Value != task.Id
                && columnTaskIds.Contains(task.ParentId.Value);
        }

        private static List<TaskPlannerTask> SortByPosition(IEnumerable<TaskPlannerTask> tasks)
        {
            // Null input gives an empty list and null tasks are dropped, so the sort never sees a
            // null.
            var ordered = (tasks ?? Enumerable.Empty<TaskPlannerTask>()).Where(task => task != null).ToList();
            ordered.Sort(BoardLayout.CompareByPosition);
            return ordered;
        }

        // Works out what a drop will do before anything is saved, so the board can show
        // the same result right away.
        // The result names the task the card would follow and the position it would take.
        //
        // gapIndex is the gap in `entries` as the board shows it.
        //
        // isNestingEnabled false keeps the card flat, so the result is always level 0.
        public static BoardDropPlacement GetDropPlacement(
            IReadOnlyList<BoardTreeEntry> entries,
            int gapIndex,
            TaskPlannerTask moved,
            bool isNestingEnabled)
        {
            if (moved == null)
            {
                throw new ArgumentNullException(nameof(moved));
            }
            var shown = entries ?? new BoardTreeEntry[0];
            // The gap is clamped to 0..Count, so an out-of-range pointer lands at the top or
            // bottom.
            var dropped = Math.Max(0, Math.Min(gapIndex, shown.Count));
            var block = MovedBlock.Find(shown, moved.Id);
            // Dropping inside the card's own block (between its first and last entry) would nest
            // it under itself, so it counts as staying put.
            if (block.IsStrictlyInside(dropped))
            {
                return CreateSamePlacement(shown, block, dropped);
            }
            var others = block.GetOthers(shown);
            // The parent is looked up among the other entries, so the card stays under its current
            // parent; with no parent on the board it snaps among the roots.
            var parentIndex = isNestingEnabled ? FindParentIndex(others, moved) : -1;
            var peers = PeerGroup.Create(others, parentIndex);
            // Snap to the peer where the card actually lands, so the level is worked out from
            // the result, never from the raw gap.
            var snapped = peers.Snap(others, block.ToOthersGap(dropped));
            // Neighbour positions come from position order without the moved card, not from tree
            // order, because positions are stored flat across the column.
            var othersByPosition = SortByPosition(shown.Select(entry => entry.Task).Where(task => task.Id != moved.Id));
            var afterTaskId = GetAfterTaskId(others, peers, snapped, othersByPosition);
            var neighbors = GetNeighborPositions(othersByPosition, afterTaskId);
            return new BoardDropPlacement(
                block.ToShownGap(snapped, dropped),
                peers.Level,
                afterTaskId,
                BoardLayout.CalculatePosition(neighbors.previous, neighbors.next),
                neighbors.next,
                block.IsFound && peers.CountBefore(snapped) == peers.CountBefore(block.Start));
        }

        // The moved block can span several entries, so "same place" has to cover all of them.
        private static BoardDropPlacement CreateSamePlacement(IReadOnlyList<BoardTreeEntry> entries, MovedBlock block, int gap)
        {
            var first = entries[block.Start];
            // Resolve to whichever end of the block the gap is nearer to.
            var homeGap = (gap - block.Start <= block.End - gap) ? block.Start : block.End;
            // The card keeps its current level and position, with no after-task, so nothing needs
            // saving.
            return new BoardDropPlacement(homeGap, first.Level, null, first.Task.Position, null, true);
        }

        // Returns the task the moved card would follow: the peer before the gap; otherwise the
        // parent when it has no other children; otherwise the task just before the first peer
        // in position order. Without a parent and with no peer before the gap there is none.
        private static int? GetAfterTaskId(List<BoardTreeEntry> others, PeerGroup peers, int snapped, List<TaskPlannerTask> othersByPosition)
        {
            var before = peers.CountBefore(snapped);
            if (before > 0)
            {
                return others[peers.Indexes[before - 1]].Task.Id;
            }
            if (peers.Parent == null)
            {
                return null;
            }
            if (peers.Indexes.Count == 0)
            {
                // With a parent but no peers, the card goes right after its parent.
                return peers.Parent.Id;
            }
            var first = othersByPosition.IndexOf(others[peers.Indexes[0]].Task);
            // A first-peer drop with nothing before that peer in position order means the card
            // goes first in the column.
            return first > 0 ? othersByPosition[first - 1].Id : (int?)null;
        }

        private static (long? previous, long? next) GetNeighborPositions(List<TaskPlannerTask> othersByPosition, int? afterTaskId)
        {
            var neighborIndex = afterTaskId.HasValue
                ? othersByPosition.FindIndex(task => task.Id == afterTaskId.Value)
                : -1;
            long? previous = neighborIndex >= 0 ? othersByPosition[neighborIndex].Position : (long?)null;
            // When afterTaskId is null or not found, neighborIndex is -1, so next is the first
            // task and the card becomes first.
            long? next = neighborIndex + 1 < othersByPosition.Count ? othersByPosition[neighborIndex + 1].Position : (long?)null;
            return (previous, next);
        }

        private static int FindParentIndex(IReadOnlyList<BoardTreeEntry> entries, TaskPlannerTask moved)
        {
            return moved.ParentId.HasValue ? IndexOf(entries, moved.ParentId.Value) : -1;
        }

        // Moves a task’s entire block by `offset` peer slots and returns the gap index for drag‑and‑drop.
        // The block may span several entries; only peers count as slots, so a parent does not detach from its children.
        // Returns null when the task is not on this board, the offset is zero, or the block is already at the edge.
        public static int? GetReorderGapIndex(IReadOnlyList<BoardTreeEntry> entries, int taskId, int offset)
        {
            var shown = entries ?? new BoardTreeEntry[0];
            var index = IndexOf(shown, taskId);
            if (index < 0 || offset == 0)
            {
                return null;
            }
            // Only the peers under the same visible parent count as slots, so a card never jumps
            // into another parent's children.
            var peers = PeerGroup.Create(shown, FindParentAbove(shown, index)).Indexes;
            var slot = peers.IndexOf(index) + offset;
            if (slot < 0 || slot >= peers.Count)
            {
                return null;
            }
            // Moving up uses the gap before the target peer. Moving down uses the gap after the
            // target's whole branch, so the block passes that peer's subtasks too.
            return offset < 0 ? peers[slot] : GetBranchEnd(shown, peers[slot]);
        }

        // Returns the entry index of a task's visible parent, or -1 if it has none on this board.
        private static int FindParentAbove(IReadOnlyList<BoardTreeEntry> entries, int index)
        {
            // The first shallower entry above is the parent because TreeBuilder emits children
            // right after their parent.
            for (var i = index - 1; i >= 0; i--)
            {
                if (entries[i].Level < entries[index].Level)
                {
                    return i;
                }
            }
            return -1;
        }

        // Returns every subtask of a task in the same column, walking the ParentId chain breadth‑first.
        // Result is ordered by Position.
        public static List<TaskPlannerTask> GetBlockSubtasks(TaskPlannerTask task, IEnumerable<TaskPlannerTask> allTasks)
        {
            if (task == null || !task.ColumnId.HasValue)
            {
                return new List<TaskPlannerTask>();
            }
            // Only children in the same column are counted, so a subtree that moved partly to
            // another column is cut at the column edge.
            var childrenByParent = GetChildrenByParent(allTasks, task.ColumnId);
            var descendants = CollectDescendants(task.Id, childrenByParent);
            descendants.Sort(BoardLayout.CompareByPosition);
            return descendants;
        }

        public static int GetDescendantCount(TaskPlannerTask task, IEnumerable<TaskPlannerTask> allTasks)
        {
            // Unlike GetBlockSubtasks this counts across all columns; deleted tasks are still left
            // out.
            return task == null ? 0 : CollectDescendants(task.Id, GetChildrenByParent(allTasks, null)).Count;
        }

        // Groups every living child by its parent ID, optionally limited to one column.
        private static ILookup<int, TaskPlannerTask> GetChildrenByParent(IEnumerable<TaskPlannerTask> allTasks, int? columnId)
        {
            // Deleted children are dropped, so their own children are not reached through them
            // either.
            var candidates = (allTasks ?? Enumerable.Empty<TaskPlannerTask>()).Where(task => task != null && !task.IsDeleted && task.ParentId.HasValue);
            if (columnId.HasValue)
            {
                candidates = candidates.Where(task => task.ColumnId == columnId);
            }
            return candidates.ToLookup(task => task.ParentId.Value);
        }

        // Collects all descendants of one root, breadth-first.
        // The seen-set guards against cycles in the data.
        private static List<TaskPlannerTask> CollectDescendants(int rootId, ILookup<int, TaskPlannerTask> childrenByParent)
        {
            var descendants = new List<TaskPlannerTask>();
            var seenIds = new HashSet<int> { rootId };
            var pending = new Queue<int>();
            pending.Enqueue(rootId);
            while (pending.Count > 0)
            {
                foreach (var child in childrenByParent[pending.Dequeue()])
                {
                    if (seenIds.Add(child.Id))
                    {
                        descendants.Add(child);
                        pending.Enqueue(child.Id);
                    }
                }
            }
            return descendants;
        }

        // Index just past the last entry of the branch starting at `index` — the first entry that is
        // not a descendant. A task's own subtree is the contiguous run in between.
        private static int GetBranchEnd(IReadOnlyList<BoardTreeEntry> entries, int index)
        {
            var end = index + 1;
            while (end < entries.Count && entries[end].Level > entries[index].Level)
            {
                end++;
            }
            return end;
        }

        private static int IndexOf(IReadOnlyList<BoardTreeEntry> entries, int taskId)
        {
            for (var i = 0; i < entries.Count; i++)
            {
                if (entries[i].Task.Id == taskId)
                {
                    return i;
                }
            }
            return -1;
        }

        // Walks the parent-child relationships and builds a flat list with each card's depth.
        // A parent is added first, followed immediately by its children.
        private sealed class TreeBuilder
        {
            private readonly ILookup<int, TaskPlannerTask> childrenByParent;
            private readonly HashSet<int> placedIds = new HashSet<int>();

            public List<BoardTreeEntry> Entries { get; } = new List<BoardTreeEntry>();

            public TreeBuilder(ILookup<int, TaskPlannerTask> childrenByParent)
            {
                this.childrenByParent = childrenByParent;
            }

            public bool IsPlaced(int taskId)
            {
                return placedIds.Contains(taskId);
            }

            public void AddBranch(TaskPlannerTask task, int level, bool isLastSibling, int passingLines)
            {
                // A task already placed is skipped, so loops and cards reached twice appear only
                // once.
                if (!placedIds.Add(task.Id))
                {
                    return;
                }
                // Children already placed are left out before HasNestedBelow is set, so a card
                // whose children were all placed elsewhere shows no nested marker.
                var children = childrenByParent[task.Id].Where(child => !placedIds.Contains(child.Id)).ToList();
                Entries.Add(new BoardTreeEntry(task, level, isLastSibling, children.Count > 0, passingLines));
                // The bit for this level is set only when more siblings follow, so the vertical
                // line keeps running past this card's children. For example, a level 2 card that
                // is not last sets bit 1 (value 2) for its children.
                var linesForChildren = level > 0 && !isLastSibling
                    ? passingLines | (1 << (level - 1))
                    : passingLines;
                for (var i = 0; i < children.Count; i++)
                {
                    AddBranch(children[i], level + 1, i == children.Count - 1, linesForChildren);
                }
            }
        }

        // The block being moved, as a half-open [Start, End) run in a snapshot.
        // "IsFound means Start >= 0" lives on the type instead of every call site.
        private sealed class MovedBlock
        {
            private MovedBlock(int start, int end)
            {
                Start = start;
                End = end;
            }

            public int Start { get; }
            public int End { get; }

            public bool IsFound
            {
                get { return Start >= 0; }
            }

            private int Length
            {
                get { return IsFound ? End - Start : 0; }
            }

            public static MovedBlock Find(IReadOnlyList<BoardTreeEntry> entries, int taskId)
            {
                var start = IndexOf(entries, taskId);
                // End is one past the branch, so a block with no subtasks has a length of 1.
                return new MovedBlock(start, start < 0 ? -1 : GetBranchEnd(entries, start));
            }

            public bool IsStrictlyInside(int gap)
            {
                return IsFound && gap > Start && gap < End;
            }

            public List<BoardTreeEntry> GetOthers(IReadOnlyList<BoardTreeEntry> entries)
            {
                return IsFound ? entries.Take(Start).Concat(entries.Skip(End)).ToList() : entries.ToList();
            }

            // Maps a gap counted against the shown entries to the same gap in the list without the block.
            public int ToOthersGap(int shownGap)
            {
                // Gaps after the block move back by its length, and gaps at or before Start stay
                // the same. For example, with Start 2, End 5 and gap 7, the result is 4.
                return IsFound && shownGap > Start ? shownGap - Length : shownGap;
            }

            public int ToShownGap(int othersGap, int droppedGap)
            {
                if (!IsFound || othersGap < Start)
                {
                    return othersGap;
                }
                if (othersGap > Start)
                {
                    return othersGap + Length;
                }
                // The block's own place maps to its far end when the drop came from past Start.
                return droppedGap > Start ? End : Start;
            }
        }

        // One peer list: the tasks that would become siblings if the moved card landed here.
        // Indexes skip any deeper branch nested between two of them.
        private sealed class PeerGroup
        {
            private int rangeStart;
            private int rangeEnd;

            public int Level { get; private set; }

            public TaskPlannerTask Parent { get; private set; }

            public static PeerGroup Create(IReadOnlyList<BoardTreeEntry> entries, int parentIndex)
            {
                var peers = new PeerGroup
                {
                    Level = parentIndex < 0 ? 0 : entries[parentIndex].Level + 1,
                    Parent = parentIndex < 0 ? null : entries[parentIndex].Task,
                    rangeStart = parentIndex + 1,
                    rangeEnd = parentIndex < 0 ? entries.Count : GetBranchEnd(entries, parentIndex),
                };
                for (var i = peers.rangeStart; i < peers.rangeEnd; i++)
                {
                    if (entries[i].Level == peers.Level)
                    {
                        peers.Indexes.Add(i);
                    }
                }
                return peers;
            }

            public List<int> Indexes { get; } = new List<int>();

            // Clamps the gap to the group's range and moves it past any deeper entries.
            public int Snap(IReadOnlyList<BoardTreeEntry> entries, int gap)
            {
                var snapped = Math.Max(rangeStart, Math.Min(rangeEnd, gap));
                // A gap inside a deeper branch moves to that branch's end, so the card never
                // splits a peer from its children.
                while (snapped < rangeEnd && entries[snapped].Level > Level)
                {
                    snapped++;
                }
                return snapped;
            }

            // Number of peers that sit before the gap.
            public int CountBefore(int gap)
            {
                return Indexes.Count(index => index < gap);
            }
        }
    }

    // One card in a lane, together with how far it's nested in.
    internal sealed class BoardTreeEntry
    {
        public BoardTreeEntry(TaskPlannerTask task, int level, bool isLastSibling, bool hasNestedBelow, int passingLines)
        {
            Task = task;
            // Negative levels are raised to 0, so a root is never counted as last nested.
            Level = Math.Max(0, level);
            IsLastNested = isLastSibling && Level > 0;
            HasNestedBelow = hasNestedBelow;
            PassingLines = passingLines;
        }

        public TaskPlannerTask Task { get; }
        public int Level { get; }
        public bool IsNested => Level > 0;
        public bool IsLastNested { get; }
        public bool HasNestedBelow { get; }

        // Bit i is on when depth level i + 1 still has cards coming below this one.
        public int PassingLines { get; }
    }

    // Where a card would end up while it is dragged, computed by BoardTreeLayout
    // from the board and the gap the pointer is over — so the card can show that place before it
    // is saved.
    internal sealed class BoardDropPlacement
    {
        public BoardDropPlacement(int gapIndex, int level, int? afterTaskId, long position, long? nextPosition, bool isSamePlace)
        {
            GapIndex = gapIndex;
            Level = level;
            AfterTaskId = afterTaskId;
            Position = position;
            NextPosition = nextPosition;
            IsSamePlace = isSamePlace;
        }

        // True when the card would land as a nested child rather than a root card.
        public bool IsNested => Level > 0;

        /// The board gap this card would land in — pass this on when saving.
        public int GapIndex { get; }

        public int Level { get; }
        public int? AfterTaskId { get; }
        public long Position { get; }

        /// Position of the card the drop would go right before, or null if it would be last in the list.
        public long? NextPosition { get; }

        /// Dropping here leaves the card exactly where it already is, so there is nothing to save.
        public bool IsSamePlace { get; }
    }
}
