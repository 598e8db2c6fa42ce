/*
 * Holds the planner's assignee, project and search filters, raises Changed when one of them really
 * changes, and tests tasks and activity entries against them. Every Matches overload joins its
 * three tests with AND, and an unset filter lets everything through.
 */
using System;

namespace ralroto.Models.TaskPlanner
{
    internal sealed class TaskPlannerFilter
    {
        /// <summary>
        /// Sentinel filter value that selects items with no assignee or no project, instead of
        /// standing for a real id.
        /// </summary>
        public const int NoneId = -1;

        private int? assigneeUserId;
        private int? projectId;
        private string searchText = "";

        public event EventHandler Changed;

        public int? AssigneeUserId
        {
            get { return assigneeUserId; }
            set
            {
                // Assigning the current value again raises nothing, so listeners refresh only on a
                // real change.
                if (assigneeUserId == value) return;
                assigneeUserId = value;
                RaiseChanged();
            }
        }

        public int? ProjectId
        {
            get { return projectId; }
            set
            {
                if (projectId == value) return;
                projectId = value;
                RaiseChanged();
            }
        }

        public string SearchText
        {
            get { return searchText; }
            set
            {
                // Null becomes empty and outer spaces are dropped before comparing, so "  bug "
                // and "bug" count as the same search.
                string next = (value ?? "").Trim();
                if (next == searchText) return;
                searchText = next;
                RaiseChanged();
            }
        }

        public bool IsEmpty =>
            !assigneeUserId.HasValue && !projectId.HasValue && searchText.Length == 0;

        public void Clear()
        {
            // Resets all three fields and raises Changed once, not once per field; an already
            // empty filter raises nothing.
            if (IsEmpty) return;
            assigneeUserId = null;
            projectId = null;
            searchText = "";
            RaiseChanged();
        }

        public bool Matches(TaskPlannerTask task)
        {
            if (task == null) return false;
            return IsAssigneeMatch(task) && IsProjectMatch(task)
                && IsSearchMatch(task.Title);
        }

        public bool Matches(TaskPlannerActivity activity)
        {
            if (activity == null) return false;

            // For activities the assignee filter is compared directly with the activity's UserId,
            // with no NoneId case, while the project test does handle NoneId.
            bool assigneeMatches =
                !assigneeUserId.HasValue || assigneeUserId.Value == activity.UserId;
            bool projectMatches = !projectId.HasValue
                || (projectId.Value == NoneId
                    ? !activity.ProjectId.HasValue
                    : activity.ProjectId == projectId.Value);

            return assigneeMatches && projectMatches
                && IsSearchMatch(activity.TaskTitle);
        }

        public bool Matches(TaskPlannerTask task, int workerUserId)
        {
            if (task == null) return false;

            // The worker id passed in takes the place of the task's own assignee, so
            // task.AssigneeUserId is not consulted.
            bool assigneeMatches =
                !assigneeUserId.HasValue || assigneeUserId.Value == workerUserId;

            return assigneeMatches && IsProjectMatch(task)
                && IsSearchMatch(task.Title);
        }

        private bool IsAssigneeMatch(TaskPlannerTask task)
        {
            if (!assigneeUserId.HasValue) return true;

            // With NoneId only unassigned tasks pass; otherwise the nullable assignee must equal
            // the id, so an unassigned task fails.
            return assigneeUserId.Value == NoneId
                ? !task.AssigneeUserId.HasValue
                : task.AssigneeUserId == assigneeUserId.Value;
        }

        private bool IsProjectMatch(TaskPlannerTask task)
        {
            if (!projectId.HasValue) return true;

            return projectId.Value == NoneId
                ? !task.ProjectId.HasValue
                : task.ProjectId == projectId.Value;
        }

        private bool IsSearchMatch(string title)
        {
            // Culture-aware, case-insensitive substring test. An empty search passes everything,
            // and a null title counts as empty, so it fails any non-empty search. For example,
            // "rep" matches "Quarterly Report".
            return searchText.Length == 0
                || (title ?? "").IndexOf(
                    searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        private void RaiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
