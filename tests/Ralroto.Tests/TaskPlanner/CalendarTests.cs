/*
 * Tests the calendar's time arithmetic. It covers which timed blocks a day shows (planned tasks,
 * running timers and worked periods), how worked time follows the member filter and is hidden on
 * planned days, month summaries by local start month, parsing of a day's work intervals, and how a
 * running timer's counted spans end at the current moment. Instants are built in a fixed +02:00
 * zone through At, so expectations are written as local wall-clock minutes while the models hold
 * UTC values.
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
    public sealed class CalendarTests
    {
        private static readonly TimeZoneInfo Zone = TimeZoneInfo.CreateCustomTimeZone("Test+2", TimeSpan.FromHours(2), "Test+2", "Test+2");
        private static readonly DateTime Day = new DateTime(2026, 3, 10);

        private static DateTimeOffset At(int hour, int minute = 0, int dayOffset = 0) =>
            TaskPlannerSchedule.ToUtc(Day.AddDays(dayOffset), new TimeSpan(hour, minute, 0), Zone);

        [Fact]
        public void CalendarDayShowsPlannedRunningAndWorkedTime()
        {
            // A planned block from 09:00 to 10:00 local.
            var planned = new TaskPlannerTask { Id = 1, Title = "Drawing", StartsAt = At(9), DurationMinutes = 60 };
            // Two periods on Day, 13:00–13:40 and 14:00–14:30, plus one on the previous day that
            // must not appear on Day.
            var worked = new TaskPlannerTask
            {
                Id = 2,
                Title = "Model",
                WorkPeriods = new List<TaskPlannerWorkPeriod>
                {
                    new TaskPlannerWorkPeriod { UserId = 5, StartedAt = At(13), EndedAt = At(13, 40) },
                    new TaskPlannerWorkPeriod { UserId = 5, StartedAt = At(14), EndedAt = At(14, 30) },
                    new TaskPlannerWorkPeriod { UserId = 5, StartedAt = At(10, 0, -1), EndedAt = At(11, 0, -1) }
                }
            };
            // The range covers the single day Day.
            var range = new CalendarRangeData(Day, Day, new List<TaskPlannerTask> { planned, worked }, null, null);
            // The timer on task 3 names a task outside the range, so only its TaskTitle describes
            // it. User 6's timer since 09:10 is on planned task 1.
            var activities = new List<TaskPlannerActivity>
            {
                new TaskPlannerActivity { TaskId = 3, TaskTitle = "Call", UserId = 5, StartedAt = At(11) },
                new TaskPlannerActivity { TaskId = 1, UserId = 6, StartedAt = At(9, 10) }
            };
            // 11:45 local serves as the current moment. It becomes the end of the open timer on
            // task 3.
            DateTime localNow = Day.AddHours(11).AddMinutes(45);

            // The lookup finds nothing for id 3, yet the running item still carries a task titled
            // "Call", taken from the activity.
            List<CalendarRunningTask> running = CalendarTaskTime.GetRunningTasks(
                activities, range.GetFilteredTasks(null), null, id => range.Tasks.FirstOrDefault(task => task.Id == id), localNow, Zone);
            // Only the two periods on Day count. The period on the day before falls outside.
            List<CalendarWorkedTask> workedOnDay = CalendarTaskTime.GetWorkedOn(range.GetWorkedTasks(null, Zone), range.GetFilteredTasks(null), Day, Zone);
            List<CalendarTimedItem> items = CalendarLayout.GetTimedItems(range.GetFilteredTasks(null), running, workedOnDay, Day, Zone, 30);

            // The timer on the planned task is drawn by its planned block, not twice.
            Assert.Equal(new[] { 1, 3, 2 }, items.Select(item => item.Task.Id));
            Assert.True(items[0].IsPlanned);
            Assert.Equal("Call", items[1].Running.Task.Title);
            // The timer started at 11:00, which is 660 minutes into the day, and it ends at 11:45,
            // which is 705.
            Assert.Equal(11 * 60, items[1].StartMinute);
            Assert.Equal(11 * 60 + 45, items[1].EndMinute);
            // Worked periods of one task on one day make one block, first start to last end.
            Assert.Equal(13 * 60, items[2].StartMinute);
            // 13:00 to 14:30 gives 780 to 870 minutes. The 13:40–14:00 pause stays inside the
            // block.
            Assert.Equal(14 * 60 + 30, items[2].EndMinute);
            // The block keeps the id of the user who did the work.
            Assert.Equal(5, items[2].Worked.UserId);
        }

        [Fact]
        public void WorkedTimeFollowsTheMembersFilterAndSkipsTasksPlannedThatDay()
        {
            // The task is assigned to user 1 and starts on Day. The work was split: user 1 worked
            // an hour, user 2 worked an hour, and user 2 has one more zero-length period.
            var task = new TaskPlannerTask
            {
                Id = 7,
                AssigneeUserId = 1,
                StartDate = Day,
                WorkPeriods = new List<TaskPlannerWorkPeriod>
                {
                    new TaskPlannerWorkPeriod { UserId = 1, StartedAt = At(8), EndedAt = At(9) },
                    new TaskPlannerWorkPeriod { UserId = 2, StartedAt = At(10), EndedAt = At(11) },
                    new TaskPlannerWorkPeriod { UserId = 2, StartedAt = At(11), EndedAt = At(11) }
                }
            };
            var filter = new TaskPlannerFilter();
            // The filter picks user 2, who is not the assignee, so it decides whose worked time is
            // kept, not whose task it is.
            filter.AssigneeUserId = 2;

            List<CalendarWorkedTask> worked = CalendarTaskTime.GetWorkedTasks(new[] { task }, filter, Zone);

            // User 1's hour is left out even though user 1 is the assignee. What remains is one
            // entry for user 2.
            Assert.Equal(2, Assert.Single(worked).UserId);
            // When the task is among those shown on Day (its StartDate is Day), no separate worked
            // block is drawn for it. With no such tasks the block appears.
            Assert.Empty(CalendarTaskTime.GetWorkedOn(worked, new[] { task }, Day, Zone));
            Assert.Single(CalendarTaskTime.GetWorkedOn(worked, new TaskPlannerTask[0], Day, Zone));
        }

        [Fact]
        public void YearSummaryCountsTasksByTheirStartMonth()
        {
            // Task 1 falls on 31 January and is done. Task 2 starts at 23:00 UTC on 31 January,
            // which is 1 February locally. Task 3 belongs to 2025, and task 4 has no date at all.
            var tasks = new[]
            {
                new TaskPlannerTask { Id = 1, StartDate = new DateTime(2026, 1, 31), IsDone = true, LoggedMinutes = 30 },
                new TaskPlannerTask { Id = 2, StartsAt = new DateTimeOffset(2026, 1, 31, 23, 0, 0, TimeSpan.Zero), LoggedMinutes = 15 },
                new TaskPlannerTask { Id = 3, StartDate = new DateTime(2025, 12, 1), LoggedMinutes = 60 },
                new TaskPlannerTask { Id = 4 }
            };

            List<CalendarTaskSummary> months = CalendarTaskTime.GetMonthSummaries(tasks, 2026, Zone);
            CalendarTaskSummary total = CalendarTaskTime.GetTotal(months);

            // Always twelve entries, with January at index 0.
            Assert.Equal(12, months.Count);
            Assert.Equal(1, months[0].TaskCount);
            Assert.Equal(1, months[0].DoneCount);
            // 23:00 UTC on 31 January is 1 February at +02:00.
            Assert.Equal(15, months[1].LoggedMinutes);
            // The total sums the months: tasks 1 and 2, 30 + 15 = 45 minutes. Task 3's 60 minutes
            // lie in another year and are left out.
            Assert.Equal(2, total.TaskCount);
            Assert.Equal(45, total.LoggedMinutes);
        }

        [Fact]
        public void WorkDayAcceptsOrderedIntervalsUpToMidnightAndMarksTheFaultyField()
        {
            // The hour "8:00" is accepted without a leading zero, and "24:00" is accepted as an
            // end time.
            var valid = WorkIntervalParser.ValidateDay(new[] { ("8:00", "12:00"), ("13:00", "24:00") });
            // Row 1 is fine. Row 2 starts at 11:30, before row 1 ends at 12:00. Row 3 uses "24:00"
            // as a start and "9:5" as an end. Row 4 starts at 18:00, after its 17:00 end.
            var faulty = WorkIntervalParser.ValidateDay(new[] { ("08:00", "12:00"), ("11:30", "17:00"), ("24:00", "9:5"), ("18:00", "17:00") });

            Assert.True(valid.IsValid);
            Assert.Equal(new TimeSpan(24, 0, 0), valid.Intervals[1].End);
            // One error per input row, in row order, with None for a row that passes.
            Assert.Equal(new[] { WorkIntervalError.None, WorkIntervalError.OverlapsPrevious, WorkIntervalError.InvalidTimes, WorkIntervalError.StartNotBeforeEnd }, faulty.Errors.ToArray());
            // Any faulty row leaves no parsed intervals at all.
            Assert.Empty(faulty.Intervals);
            // A null list gives a day-level error rather than per-row errors.
            Assert.Equal(WorkDayError.NoIntervals, WorkIntervalParser.ValidateDay(null).DayError);
        }

        [Fact]
        public void RunningTimerShowsItsCountedSpansUpToTheLastCountedMoment()
        {
            // The timer started at 08:00, is still counting, and last reported at 13:30. Its spans
            // are listed out of order.
            var activity = new TaskPlannerActivity
            {
                TaskId = 9,
                StartedAt = At(8),
                IsCountingNow = true,
                CountingUntil = At(13, 30),
                CountedSpans = new List<TaskPlannerCountedSpan>
                {
                    new TaskPlannerCountedSpan { StartedAt = At(13), EndedAt = At(13, 10) },
                    new TaskPlannerCountedSpan { StartedAt = At(8), EndedAt = At(12) }
                }
            };

            CalendarRunningTask running = Assert.Single(CalendarTaskTime.GetRunningTasks(
                new[] { activity }, null, null, null, Day.AddHours(13).AddMinutes(20), Zone));

            Assert.Equal(9, running.Task.Id);
            // Spans come back sorted by start and converted to local time: 08:00 and then 13:00.
            Assert.Equal(new[] { Day.AddHours(8), Day.AddHours(13) }, running.Spans.Select(span => span.Item1));
            // The last span runs on to now (13:20), not to the later heartbeat at 13:30.
            Assert.Equal(Day.AddHours(13).AddMinutes(20), running.EndLocal);
        }
    }
}
