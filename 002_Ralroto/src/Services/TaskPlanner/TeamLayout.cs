/*
 * Builds the rows of the team view. There is one row per active member that passes the assignee
 * filter, plus one row for unassigned tasks, and each row has one cell per requested day. Each
 * cell holds that day's absence, timed items, date-only tasks, running item and worked minutes.
 * BuildRows wraps the inputs once in TeamSource, and BuildRow narrows them to one user before
 * asking CalendarLayout and CalendarTaskTime for each day. The remaining helpers place times on a
 * fixed 08:00–18:00 band as fractions, count an activity's minutes and pick the next refresh time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.TaskPlanner;

namespace ralroto.Services.TaskPlanner
{
    internal static class TeamLayout
    {
        /// <summary>
        /// The band is 600 minutes long; GetBandFraction maps any time into this window.
        /// </summary>
        public static readonly TimeSpan BandStart = TimeSpan.FromHours(8);
        public static readonly TimeSpan BandEnd = TimeSpan.FromHours(18);

        /// <summary>
        /// Turns each input into a list once, with null inputs becoming empty, so the per-member
        /// and per-day filters can re-read the data safely.
        /// </summary>
        private sealed class TeamSource
        {
            public TeamSource(
                IEnumerable<TaskPlannerTask> tasks,
                IEnumerable<TaskPlannerVacation> vacations,
                IEnumerable<CalendarRunningTask> running,
                IEnumerable<CalendarWorkedTask> worked,
                IReadOnlyList<DateTime> days,
                TimeZoneInfo zone)
            {
                Tasks = (tasks ?? Enumerable.Empty<TaskPlannerTask>()).ToList();
                Vacations = (vacations ?? Enumerable.Empty<TaskPlannerVacation>()).ToList();
                Running = (running ?? Enumerable.Empty<CalendarRunningTask>()).ToList();
                Worked = (worked ?? Enumerable.Empty<CalendarWorkedTask>()).ToList();
                Days = days ?? new List<DateTime>();
                Zone = zone;
            }

            public List<TaskPlannerTask> Tasks { get; }
            public List<TaskPlannerVacation> Vacations { get; }
            public List<CalendarRunningTask> Running { get; }
            public List<CalendarWorkedTask> Worked { get; }
            public IReadOnlyList<DateTime> Days { get; }
            public TimeZoneInfo Zone { get; }
        }

        public static List<TeamRow> BuildRows(
            IEnumerable<TaskPlannerMember> members,
            IEnumerable<TaskPlannerTask> tasks,
            IEnumerable<TaskPlannerVacation> vacations,
            IReadOnlyList<DateTime> days,
            int? assigneeFilter,
            TimeZoneInfo zone,
            IEnumerable<CalendarRunningTask> running = null,
            IEnumerable<CalendarWorkedTask> worked = null)
        {
            TeamSource source = new TeamSource(tasks, vacations, running, worked, days, zone);
            List<TeamRow> rows = GetRowMembers(members, assigneeFilter)
                .Select(member => BuildRow(member, source))
                .ToList();
            // The unassigned row is added last, only when the filter is absent or -1 and at least
            // one task has no assignee.
            if ((!assigneeFilter.HasValue || assigneeFilter.Value == -1)
                && source.Tasks.Any(task => !task.AssigneeUserId.HasValue))
            {
                rows.Add(BuildRow(null, source));
            }
            return rows;
        }

        private static IEnumerable<TaskPlannerMember> GetRowMembers(
            IEnumerable<TaskPlannerMember> members,
            int? assigneeFilter)
        {
            // Null members and inactive members never get a row.
            IEnumerable<TaskPlannerMember> active = (members ?? Enumerable.Empty<TaskPlannerMember>())
                .Where(member => member != null && member.IsActive);
            if (!assigneeFilter.HasValue)
            {
                return active;
            }

            if (assigneeFilter.Value == -1)
            {
                // -1 selects no members, so only the unassigned row can appear.
                return Enumerable.Empty<TaskPlannerMember>();
            }

            return active.Where(member => member.UserId == assigneeFilter.Value);
        }

        private static TeamRow BuildRow(TaskPlannerMember member, TeamSource source)
        {
            int? userId = member == null ? (int?)null : member.UserId;
            // With a null userId, lifted equality matches exactly the tasks whose AssigneeUserId
            // is null, which fills the unassigned row.
            List<TaskPlannerTask> memberTasks = source.Tasks.Where(task => task.AssigneeUserId == userId).ToList();
            List<CalendarRunningTask> memberRunning = source.Running.Where(item => item.Activity.UserId == userId).ToList();
            List<CalendarWorkedTask> memberWorked = source.Worked.Where(item => item.UserId == userId).ToList();
            TeamRow row = new TeamRow(member);
            foreach (DateTime day in source.Days)
            {
                List<CalendarWorkedTask> worked = CalendarTaskTime.GetWorkedOn(memberWorked, memberTasks, day, source.Zone);
                TeamCell cell = new TeamCell(
                    day.Date,
                    userId.HasValue ? CalendarLayout.FindAbsence(source.Vacations, userId.Value, day) : null,
                    CalendarLayout.GetTimedItems(memberTasks, memberRunning, worked, day, source.Zone, 0),
                    memberTasks
                        .Where(task => CalendarLayout.IsDateOnlyOn(task, day))
                        .OrderBy(task => task.Id)
                        .ToList())
                {
                    // Takes the first running item whose local end falls on this day.
                    Running = memberRunning.FirstOrDefault(item => item.EndLocal.Date == day.Date),
                    WorkedMinutes = GetWorkedMinutes(memberWorked, day)
                };
                row.Cells.Add(cell);
            }
            return row;
        }

        private static int GetWorkedMinutes(IEnumerable<CalendarWorkedTask> worked, DateTime day)
        {
            DateTime dayStart = day.Date;
            DateTime dayEnd = dayStart.AddDays(1);
            // Clips each worked interval to the day, from midnight up to but excluding the next
            // midnight, and drops intervals that do not overlap it. An interval from 23:00 to
            // 01:30 counts 60 minutes on the first day and 90 on the next. Only the total is
            // rounded.
            return (int)Math.Round(worked
                .Select(item =>
                {
                    DateTime end = item.EndLocal < dayEnd ? item.EndLocal : dayEnd;
                    DateTime start = item.StartLocal > dayStart ? item.StartLocal : dayStart;
                    return end - start;
                })
                .Where(span => span > TimeSpan.Zero)
                .Sum(span => span.TotalMinutes));
        }

        public static double GetBandFraction(TimeSpan time)
        {
            // For example, 13:00 gives 300 / 600 = 0.5, and 07:00 gives -0.1, which is clamped to
            // 0.
            double fraction = (time - BandStart).TotalMinutes / (BandEnd - BandStart).TotalMinutes;
            return Math.Max(0.0, Math.Min(1.0, fraction));
        }

        public static (double Start, double End) GetBandSpan(double startMinute, double endMinute, double minimumWidth)
        {
            double start = GetBandFraction(TimeSpan.FromMinutes(startMinute));
            double end = GetBandFraction(TimeSpan.FromMinutes(endMinute));
            // The width is at least minimumWidth and at most the whole band. For 17:55–18:00 with
            // a minimum of 0.05, start is 0.9917, end is 1.0 and the width becomes 0.05. Start is
            // then pulled back to 0.95, giving (0.95, 1.0), so the span stays inside the band.
            double width = Math.Min(1.0, Math.Max(minimumWidth, end - start));
            start = Math.Min(start, 1.0 - width);
            return (start, start + width);
        }

        public static int GetCountedMinutes(TaskPlannerActivity activity, DateTimeOffset? serverTime, DateTimeOffset now)
        {
            if (activity == null)
            {
                return 0;
            }

            // Time is counted up to CountingUntil when that has already passed, and up to now
            // otherwise.
            DateTimeOffset counting = serverTime.HasValue
                && activity.CountingUntil.HasValue
                && activity.CountingUntil.Value < now
                    ? activity.CountingUntil.Value
                    : now;
            // Adds whole minutes elapsed since serverTime only while the activity is counting and
            // serverTime is known, and never adds a negative amount. With CountedMinutes 30,
            // serverTime 10:00 and now 10:07:40, the result is 37; with CountingUntil at 10:05, it
            // is 35.
            return activity.CountedMinutes + (activity.IsCountingNow && serverTime.HasValue
                ? (int)Math.Max(0.0, Math.Floor((counting - serverTime.Value).TotalMinutes))
                : 0);
        }

        public static DateTimeOffset GetNextActivityRefresh(
            IEnumerable<TaskPlannerActivity> activities,
            DateTimeOffset lastRead)
        {
            // The next refresh is at most five minutes after lastRead, and is moved earlier to the
            // first NextCountingAt or CountingUntil that comes before it. A null activity list
            // leaves the five-minute default.
            DateTimeOffset next = lastRead.AddMinutes(5);
            foreach (TaskPlannerActivity item in activities ?? Enumerable.Empty<TaskPlannerActivity>())
            {
                if (item.NextCountingAt.HasValue && item.NextCountingAt.Value < next)
                {
                    next = item.NextCountingAt.Value;
                }

                if (item.CountingUntil.HasValue && item.CountingUntil.Value < next)
                {
                    next = item.CountingUntil.Value;
                }
            }
            return next;
        }
    }

    /// <summary>
    /// Member is null for the unassigned row, and Cells follow the order of the requested days.
    /// </summary>
    internal sealed class TeamRow
    {
        public TeamRow(TaskPlannerMember member)
        {
            Member = member;
        }

        public TaskPlannerMember Member { get; }
        public List<TeamCell> Cells { get; } = new List<TeamCell>();
    }

    internal sealed class TeamCell
    {
        public TeamCell(DateTime date, TaskPlannerVacation absence, List<CalendarTimedItem> timedItems, List<TaskPlannerTask> dateOnlyTasks)
        {
            Date = date;
            Absence = absence;
            TimedItems = timedItems ?? new List<CalendarTimedItem>();
            DateOnlyTasks = dateOnlyTasks ?? new List<TaskPlannerTask>();
        }

        public DateTime Date { get; }
        public TaskPlannerVacation Absence { get; }
        public List<CalendarTimedItem> TimedItems { get; }
        public List<TaskPlannerTask> DateOnlyTasks { get; }
        public CalendarRunningTask Running { get; set; }
        public int WorkedMinutes { get; set; }
        /// <summary>
        /// Sums the minute lengths of planned timed items only, so worked or running items do not
        /// count as busy.
        /// </summary>
        public int BusyMinutes => (int)Math.Round(TimedItems
            .Where(item => item.IsPlanned)
            .Sum(item => item.EndMinute - item.StartMinute));
        public bool HasPlannedTimedItems => TimedItems.Any(item => item.IsPlanned);
        /// <summary>
        /// True only when the cell has no absence, no timed or date-only items, no running item and
        /// no worked minutes.
        /// </summary>
        public bool IsEmpty => Absence == null
            && TimedItems.Count == 0
            && DateOnlyTasks.Count == 0
            && Running == null
            && WorkedMinutes == 0;
    }
}
