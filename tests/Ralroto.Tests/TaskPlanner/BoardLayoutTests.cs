/*
 * Tests the board's layout helpers. They place tasks into ordered columns and project lanes, turn
 * a pointer offset into a drop gap and then a position between neighbours, step a column through
 * an id list, and bring a bound collection into a new order in place. Each test builds plain model
 * objects, calls the static helpers directly and compares ids, so neither a view nor a server
 * takes part.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ralroto.Models.TaskPlanner;
using ralroto.Services.TaskPlanner;
using Xunit;

namespace Ralroto.Tests.TaskPlanner
{
    public sealed class BoardLayoutTests
    {
        /// <summary>
        /// A custom zone fixed at +02:00 with no adjustment rules, so conversions give the same
        /// result on any machine and any date.
        /// </summary>
        private static readonly TimeZoneInfo Zone = TimeZoneInfo.CreateCustomTimeZone("Test+2", TimeSpan.FromHours(2), "Test+2", "Test+2");
        private static readonly DateTime Day = new DateTime(2026, 3, 10);

        /// <summary>
        /// Builds an instant from a wall-clock time on Day, shifted by dayOffset days, in Zone
        /// through TaskPlannerSchedule.ToUtc.
        /// </summary>
        private static DateTimeOffset At(int hour, int minute = 0, int dayOffset = 0) =>
            TaskPlannerSchedule.ToUtc(Day.AddDays(dayOffset), new TimeSpan(hour, minute, 0), Zone);

        [Fact]
        public void BoardPlacesTasksInTheirColumnsByPositionAndLanes()
        {
            // The columns are listed out of Position order, so the expected order 10, 20 proves
            // that Build sorts by Position and not by array order or Id.
            var columns = new[]
            {
                new TaskPlannerColumn { Id = 20, Name = "Done", Position = 2 },
                new TaskPlannerColumn { Id = 10, Name = "To do", Position = 1 }
            };
            // Tasks 1 and 2 sit in Done in reverse Position order. Task 3 names column 99, which
            // does not exist, and task 4 has no column. Task 5 is a project card. Task 6 is
            // deleted, and task 7 is rejected by the filter below.
            var tasks = new[]
            {
                new TaskPlannerTask { Id = 1, ColumnId = 20, Position = 2048, ProjectId = 5 },
                new TaskPlannerTask { Id = 2, ColumnId = 20, Position = 1024 },
                new TaskPlannerTask { Id = 3, ColumnId = 99, Position = 0 },
                new TaskPlannerTask { Id = 4, Position = 4096 },
                new TaskPlannerTask { Id = 5, Type = "project", Title = "Press", ColumnId = 10, Position = 100 },
                new TaskPlannerTask { Id = 6, ColumnId = 10, DeletedAt = DateTimeOffset.UtcNow },
                new TaskPlannerTask { Id = 7, ColumnId = 10, Title = "hidden" }
            };

            // Task 6 passes the predicate but is absent from every column, so Build itself drops
            // deleted tasks. The predicate removes only task 7.
            List<BoardColumnLayout> layout = BoardLayout.Build(columns, tasks, task => task.Title != "hidden");
            List<BoardLane> lanes = BoardLaneLayout.Build(layout, tasks);

            Assert.Equal(new[] { 10, 20 }, layout.Select(column => column.ColumnId));
            // A task whose column is gone or missing shows in the first column.
            Assert.Equal(new[] { 3, 5, 4 }, layout[0].Tasks.Select(task => task.Id));
            // Within a column, order follows Position: task 2 (1024) comes before task 1 (2048).
            Assert.Equal(new[] { 2, 1 }, layout[1].Tasks.Select(task => task.Id));
            // The lane for project 5 comes first, followed by one shared lane under
            // NoProjectLaneId for tasks that name no project.
            Assert.Equal(new[] { 5, BoardLaneLayout.NoProjectLaneId }, lanes.Select(lane => lane.LaneId));
            Assert.Equal("Press", lanes[0].Title);
            // Only task 1 has ProjectId 5, so the project card itself is not counted in its own
            // lane. The lane title comes from that card's Title.
            Assert.Equal(1, lanes[0].TaskCount);
        }

        [Fact]
        public void DropPlacementTakesThePositionBetweenItsNeighbours()
        {
            var tasks = new[]
            {
                new TaskPlannerTask { Id = 1, Position = 1000 },
                new TaskPlannerTask { Id = 2, Position = 2000 },
                new TaskPlannerTask { Id = 3, Position = 3000 }
            };
            // With these three slots a pointer at 75 is expected to fall between the second and
            // third card (gap 2), and 130 past all of them (gap 3).
            var slots = new List<BoardCardSlot> { new BoardCardSlot(0, 0, 40), new BoardCardSlot(1, 50, 40), new BoardCardSlot(2, 100, 40) };
            // Flat arrangement (false); GetDropPlacement reads neighbours from these entries by
            // gap index.
            List<BoardTreeEntry> entries = BoardTreeLayout.Arrange(tasks, false);

            int gap = BoardLayout.GetDropIndex(slots, 75, tasks.Length);
            // Task 1 dropped into gap 2 lands between positions 2000 and 3000, so it takes the
            // midpoint 2500.
            BoardDropPlacement placement = BoardTreeLayout.GetDropPlacement(entries, gap, tasks[0], false);

            Assert.Equal(2, gap);
            Assert.Equal(2500, placement.Position);
            // Past either end the card keeps one step from its only neighbour.
            Assert.Equal(3, BoardLayout.GetDropIndex(slots, 130, tasks.Length));
            // The step is 1024: after the last card at 3000 the position is 3000 + 1024 = 4024.
            Assert.Equal(4024, BoardTreeLayout.GetDropPlacement(entries, 3, tasks[0], false).Position);
            // Before the first card at 1000 the result is −24, so positions may go below zero.
            Assert.Equal(1000 - 1024, BoardTreeLayout.GetDropPlacement(entries, 0, tasks[2], false).Position);
        }

        [Fact]
        public void ColumnMovesStopAtEitherEnd()
        {
            var ids = new List<int> { 10, 20, 30 };

            // Moving 10 one step down swaps it with its neighbour 20.
            Assert.Equal(new[] { 20, 10, 30 }, BoardLayout.GetReorderedIds(ids, 10, 1));
            // This call starts from the original order 10, 20, 30, so the previous call did not
            // reorder ids in place. A step of −5 is clamped to the front.
            Assert.Equal(new[] { 30, 10, 20 }, BoardLayout.GetReorderedIds(ids, 30, -5));
            // A move that cannot happen returns null rather than an unchanged list. This covers
            // moving past the end and an id not in the list.
            Assert.Null(BoardLayout.GetReorderedIds(ids, 30, 1));
            Assert.Null(BoardLayout.GetReorderedIds(ids, 40, 1));
        }

        [Fact]
        public void BoundItemsAreMovedNotReplaced()
        {
            object a = new object(), b = new object(), c = new object(), d = new object();
            var bound = new ObservableCollection<object> { a, b, c };
            var replaced = new List<object>();
            // Records items from every non-Move event that reports OldItems (removals and
            // replacements), so moves of kept items are not counted.
            bound.CollectionChanged += (sender, e) => { if (e.OldItems != null && e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Move) replaced.AddRange(e.OldItems.Cast<object>()); };

            BoardLayout.SyncItems(bound, new List<object> { c, a, d });

            Assert.Equal(new[] { c, a, d }, bound);
            // Only b, which is absent from the target list, is reported as removed. a and c keep
            // the same instances, reached by moving them, and d is added.
            Assert.Equal(new[] { b }, replaced);
        }
    }
}
