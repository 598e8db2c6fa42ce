using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ralroto.Models.TaskPlanner;

namespace ralroto.Services.TaskPlanner
{
    /// <summary>
    /// What the signed-in member may do in a business, from their role and the business's
    /// assignment policy. The server checks again; these rules only shape the views.
    /// </summary>
    internal static class TaskPlannerPermissions
    {
        public static bool CanCreateTask(string role, string assignmentPolicy)
        {
            return TaskPlannerCodes.IsManagerRole(role) || assignmentPolicy != TaskPlannerCodes.PolicyManagersOnly;
        }

        /// <summary>
        /// Under "self only" a member may take an unassigned task or keep their own; under
        /// "managers only" a member may not assign at all. A null task is a new one.
        /// </summary>
        public static bool CanChangeAssignee(TaskPlannerTask task, int currentUserId, string role, string assignmentPolicy)
        {
            if (task != null && !task.CanEdit) return false;
            if (TaskPlannerCodes.IsManagerRole(role)) return true;
            switch (assignmentPolicy)
            {
                case TaskPlannerCodes.PolicyManagersOnly:
                    return false;
                case TaskPlannerCodes.PolicySelfOnly:
                    return task == null || !task.AssigneeUserId.HasValue || task.AssigneeUserId.Value == currentUserId;
                default:
                    return true;
            }
        }

        public static bool CanLeaveUnassigned(string role, string assignmentPolicy)
        {
            return TaskPlannerCodes.IsManagerRole(role)
                || (assignmentPolicy != TaskPlannerCodes.PolicySelfOnly && assignmentPolicy != TaskPlannerCodes.PolicyManagersOnly);
        }

        /// <summary>
        /// Active members the session may give a task to, by name.
        /// </summary>
        public static List<TaskPlannerMember> GetAssignableMembers(IEnumerable<TaskPlannerMember> members, int currentUserId, string role, string assignmentPolicy)
        {
            bool isManager = TaskPlannerCodes.IsManagerRole(role);
            return (members ?? Enumerable.Empty<TaskPlannerMember>())
                .Where(member => member != null && member.IsActive)
                .Where(member =>
                {
                    switch (assignmentPolicy)
                    {
                        case TaskPlannerCodes.PolicyEveryoneExceptManagers:
                            return !member.IsManager;
                        case TaskPlannerCodes.PolicySelfOnly:
                            return isManager || member.UserId == currentUserId;
                        case TaskPlannerCodes.PolicyManagersOnly:
                            return isManager;
                        default:
                            return true;
                    }
                })
                .OrderBy(member => member.DisplayName, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        public static bool CanEditTask(TaskPlannerTask task)
        {
            return task != null && task.CanEdit && !task.IsDeleted;
        }

        public static bool CanEditWorkLog(TaskPlannerWorkLog log)
        {
            return log != null && log.CanEdit;
        }

        public static bool CanEditVacation(int userId, int currentUserId, string role)
        {
            return userId == currentUserId || TaskPlannerCodes.IsManagerRole(role);
        }

        public static bool CanDeleteMessage(TaskPlannerMessage message, int currentUserId)
        {
            return message != null && !message.IsDeleted && message.UserId == currentUserId;
        }

        public static bool CanDeleteAttachment(TaskPlannerAttachment attachment, int currentUserId, string role)
        {
            return attachment != null && !attachment.IsDeleted
                && (attachment.UserId == currentUserId || TaskPlannerCodes.IsManagerRole(role));
        }

        public static bool CanLogWorkForOthers(string role) => TaskPlannerCodes.IsManagerRole(role);

        public static bool CanManageColumns(string role) => TaskPlannerCodes.IsManagerRole(role);

        public static bool CanSeeAllReports(string role) => TaskPlannerCodes.IsManagerRole(role);

        /// <summary>
        /// A day from the manual-entry window's first day on; every day when no window applies.
        /// </summary>
        public static bool IsManualLogDateAllowed(TaskPlannerPastEdit pastEdit, DateTime date)
        {
            if (pastEdit == null || !pastEdit.AppliesToMe || !pastEdit.ManualLogAllowedFrom.HasValue) return true;
            return date.Date >= pastEdit.ManualLogAllowedFrom.Value.Date;
        }

        /// <summary>
        /// The past-edit window as a sentence; empty when no window applies to the session.
        /// </summary>
        public static string GetEditWindowHint(TaskPlannerPastEdit pastEdit)
        {
            if (pastEdit == null || !pastEdit.AppliesToMe) return "";
            DateTime? from = pastEdit.ManualLogAllowedFrom ?? pastEdit.AllowedFrom;
            if (pastEdit.Policy == TaskPlannerCodes.PastEditDisabled)
                return TaskPlannerText.Get("Permissions.EditWindowTodayHint", "Only today's time can be entered or changed.");
            if (!from.HasValue) return "";
            return TaskPlannerText.Format("Permissions.EditWindowHint", "Time can be entered or changed from {0} on.",
                from.Value.ToString("d", CultureInfo.CurrentCulture));
        }
    }
}
