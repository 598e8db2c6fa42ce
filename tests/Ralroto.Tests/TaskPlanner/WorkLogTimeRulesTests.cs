/*
 * Checks the task planner's time rules and schedule helpers against a fixed +02:00 zone and one
 * fixed local day. Each test builds instants with At, so expected and actual values pass through
 * the same local-to-UTC conversion. The cases cover where a duration entry starts, when a span
 * leaves working time, clock-time parsing, the manual duration bounds, and the week, month and
 * overdue calculations.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ralroto.Models.TaskPlanner;
using ralroto.Services.TaskPlanner;
using Xunit;

namespace Ralroto.Tests.TaskPlanner
{
    public sealed class WorkLogTimeRulesTests
    {
        // A fixed +02:00 zone, so the tests do not depend on the machine's zone.
        private static readonly TimeZoneInfo Zone = TimeZoneInfo.CreateCustomTimeZone("Test+2", TimeSpan.FromHours(2), "Test+2", "Test+2");
        private static readonly DateTime Day = new DateTime(2026, 3, 10);

        /// <summary>
        /// Turns a local clock time on Day into a UTC instant; with the +02:00 zone, At(13) is
        /// 11:00 UTC.
        /// </summary>
        private static DateTimeOffset At(int hour, int minute = 0) => TaskPlannerSchedule.ToUtc(Day, new TimeSpan(hour, minute, 0), Zone);

        [Fact]
        public void DurationEntryStartsAfterTheDaysLastFinishedEntry()
        {
            // The last entry has no EndedAt, so it is still running. The expected start of 13:00
            // is the end of the latest finished entry, not the running entry's 14:00.
            var logs = new List<TaskPlannerWorkLog>
            {
                new TaskPlannerWorkLog { StartedAt = At(8), EndedAt = At(10) },
                new TaskPlannerWorkLog { StartedAt = At(11), EndedAt = At(13) },
                new TaskPlannerWorkLog { StartedAt = At(14) }
            };

            DateTimeOffset start = WorkLogTimeRules.GetDurationStart(Day, logs, null, Zone);

            Assert.Equal(At(13), start);
            // Converting back gives the local wall clock 13:00, so ToLocal undoes ToUtc for this
            // zone.
            Assert.Equal(new DateTime(2026, 3, 10, 13, 0, 0), TaskPlannerSchedule.ToLocal(start, Zone));
        }

        [Fact]
        public void DurationEntryWithoutEntriesStartsWithTheWorkingDayOrAtNine()
        {
            // The intervals are listed out of order, and the expected 7:30 is the earliest start,
            // not the first one listed.
            var workDay = new TaskPlannerWorkDay
            {
                Date = Day,
                IsWorkingDay = true,
                Intervals = new List<(DateTimeOffset Start, DateTimeOffset End)> { (At(13), At(17)), (At(7, 30), At(12)) }
            };
            // These are the same intervals on a day that is not a working day, so they are ignored
            // and the 9:00 fallback is expected.
            var dayOff = new TaskPlannerWorkDay { Date = Day, IsWorkingDay = false, Intervals = workDay.Intervals };

            Assert.Equal(At(7, 30), WorkLogTimeRules.GetDurationStart(Day, null, workDay, Zone));
            Assert.Equal(At(9), WorkLogTimeRules.GetDurationStart(Day, null, dayOff, Zone));
        }

        [Fact]
        public void SpanIsOutsideWorkingTimeWhenAGapOrEitherEndIsUncovered()
        {
            // Two intervals that meet at 12:00 count as unbroken cover, while withGap leaves 12:00
            // to 13:00 uncovered.
            var working = new List<(DateTimeOffset, DateTimeOffset)> { (At(9), At(12)), (At(12), At(17)) };
            var withGap = new List<(DateTimeOffset, DateTimeOffset)> { (At(9), At(12)), (At(13), At(17)) };

            Assert.False(WorkLogTimeRules.IsOutsideWorkingTime(At(10), At(16), working));
            Assert.True(WorkLogTimeRules.IsOutsideWorkingTime(At(10), At(16), withGap));
            // A span that starts before 9:00, or on the next line ends after 17:00, is outside,
            // and so is any span with null intervals.
            Assert.True(WorkLogTimeRules.IsOutsideWorkingTime(At(8), At(10), working));
            Assert.True(WorkLogTimeRules.IsOutsideWorkingTime(At(16), At(18), working));
            Assert.True(WorkLogTimeRules.IsOutsideWorkingTime(At(10), At(11), null));
        }

        /// <summary>
        /// 545 is 9 × 60 + 5. The value -1 marks an expected null, since an attribute cannot hold a
        /// TimeSpan. Four digits without a colon still parse, but a one-digit minute field and
        /// 24:00 are rejected.
        /// </summary>
        [Theory]
        [InlineData("9:05", 545)]
        [InlineData("0905", 545)]
        [InlineData("24:00", -1)]
        [InlineData("9:5", -1)]
        [InlineData("noon", -1)]
        public void ClockTimeParsesHoursAndMinutesOfOneDay(string text, int minutes)
        {
            TimeSpan? parsed = WorkLogTimeRules.ParseClockTime(text);

            Assert.Equal(minutes < 0 ? (TimeSpan?)null : TimeSpan.FromMinutes(minutes), parsed);
        }

        [Fact]
        public void ManualDurationRunsFromOneMinuteToEightHours()
        {
            // The bounds are inclusive, from 1 to 480 minutes (eight hours); null and 0 fail.
            Assert.False(WorkLogTimeRules.IsManualDurationValid(null));
            Assert.False(WorkLogTimeRules.IsManualDurationValid(0));
            Assert.True(WorkLogTimeRules.IsManualDurationValid(1));
            Assert.True(WorkLogTimeRules.IsManualDurationValid(480));
            Assert.False(WorkLogTimeRules.IsManualDurationValid(481));
        }

        [Fact]
        public void ScheduleConvertsLocalDaysAndFindsWeeksMonthsAndOverdueTasks()
        {
            // Half past midnight at +02:00 is 22:30 UTC on the previous day, and ToLocal maps it
            // back.
            DateTimeOffset instant = TaskPlannerSchedule.ToUtc(Day, new TimeSpan(0, 30, 0), Zone);
            Assert.Equal(new DateTimeOffset(2026, 3, 9, 22, 30, 0, TimeSpan.Zero), instant);
            Assert.Equal(Day.AddMinutes(30), TaskPlannerSchedule.ToLocal(instant, Zone));

            // 10 March 2026 is a Tuesday.
            Assert.Equal(new DateTime(2026, 3, 9), TaskPlannerSchedule.GetWeekStart(Day, CultureInfo.GetCultureInfo("de-DE")));
            // The week starts on the culture's first day of the week: Monday for de-DE and Sunday
            // for en-US.
            Assert.Equal(new DateTime(2026, 3, 8), TaskPlannerSchedule.GetWeekStart(Day, CultureInfo.GetCultureInfo("en-US")));

            // For a December day the range ends on the first day of the next month, across the
            // year boundary. This ToLocal overload takes no zone.
            var month = TaskPlannerSchedule.GetMonthRange(new DateTime(2026, 12, 17));
            Assert.Equal(new DateTime(2026, 12, 1), TaskPlannerSchedule.ToLocal(month.Item1).Date);
            Assert.Equal(new DateTime(2027, 1, 1), TaskPlannerSchedule.ToLocal(month.Item2).Date);

            // A task is overdue only when its end date is before the given day and IsDone is
            // false; a task ending on that day is not overdue.
            var open = new TaskPlannerTask { StartDate = Day.AddDays(-3), EndDate = Day.AddDays(-1) };
            var done = new TaskPlannerTask { StartDate = Day.AddDays(-3), EndDate = Day.AddDays(-1), IsDone = true };
            var endsToday = new TaskPlannerTask { StartDate = Day.AddDays(-3), EndDate = Day };
            Assert.True(TaskPlannerSchedule.IsOverdue(open, Day));
            Assert.False(TaskPlannerSchedule.IsOverdue(done, Day));
            Assert.False(TaskPlannerSchedule.IsOverdue(endsToday, Day));
        }
    }
}
