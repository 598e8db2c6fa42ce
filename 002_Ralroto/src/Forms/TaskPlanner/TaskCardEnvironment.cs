/*
 * Settable bag of data a task card needs but does not own: current user, member lookup,
 * activities, server and local time, project grouping and people, and culture and zone. Only the
 * activity list, culture and zone have defaults; the delegates start null and the times and id
 * start at their default values until the caller sets them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ralroto.Models.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    // Everything a card needs that is owned elsewhere: people, activity, projects.
    internal sealed class TaskCardEnvironment
    {
        public int CurrentUserId { get; set; }
        public Func<int, TaskPlannerMember> FindMember { get; set; }
        public DateTimeOffset? ActivitiesServerTime { get; set; }
        public DateTimeOffset ServerNow { get; set; }
        public DateTime Today { get; set; }
        public IReadOnlyList<TaskPlannerActivity> Activities { get; set; } = new TaskPlannerActivity[0];
        public bool IsGroupedByProject { get; set; }
        public Func<int, IReadOnlyList<int>> GetProjectPeople { get; set; }
        public Func<TaskPlannerTask, int> GetBlockSubtaskCount { get; set; }
        public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;
        public TimeZoneInfo Zone { get; set; } = TimeZoneInfo.Local;
    }
}
