/*
 * Describes where the task planner should navigate: a business account, a view name, and
 * optionally a task, a conversation or a history entity. FromNotification chooses the destination
 * for a notification by checking message types first, then a task, and otherwise falls back to the
 * team or board view.
 */
using System;

namespace ralroto.Models.TaskPlanner
{
    internal sealed class TaskPlannerTarget
    {
        public int? BusinessAccountId { get; set; }
        public string View { get; set; }
        public int? TaskId { get; set; }
        public int? ConversationId { get; set; }
        public string HistoryEntityType { get; set; }
        public int? HistoryEntityId { get; set; }

        /// <summary>
        /// View stays null here; only the account and the task are set.
        /// </summary>
        public static TaskPlannerTarget ForTask(int businessAccountId, int taskId)
        {
            return new TaskPlannerTarget
            {
                BusinessAccountId = businessAccountId,
                TaskId = taskId
            };
        }

        public static TaskPlannerTarget ForConversation(int businessAccountId, int conversationId)
        {
            return new TaskPlannerTarget
            {
                BusinessAccountId = businessAccountId,
                View = "messages",
                ConversationId = conversationId
            };
        }

        public static TaskPlannerTarget ForView(string view)
        {
            return new TaskPlannerTarget { View = view };
        }

        public static TaskPlannerTarget ForHistory(string entityType, int entityId)
        {
            return new TaskPlannerTarget
            {
                View = "history",
                HistoryEntityType = entityType,
                HistoryEntityId = entityId
            };
        }

        public static TaskPlannerTarget FromNotification(TaskPlannerNotification notification)
        {
            // A null notification leads to the board view with no business account.
            if (notification == null) return ForView("board");

            int businessAccountId = notification.BusinessAccountId;
            // A message-type notification with a conversation opens the messages view even when a
            // task id is present. For example, "mentioned" with conversation 12 and task 5 opens
            // conversation 12. A message type with no conversation falls through to the task
            // check.
            if (notification.ConversationId.HasValue && IsMessageNotification(notification.Type))
            {
                return ForConversation(businessAccountId, notification.ConversationId.Value);
            }

            if (notification.TaskId.HasValue)
            {
                return ForTask(businessAccountId, notification.TaskId.Value);
            }

            // With neither route available, "vacation_added" opens the team view and every other
            // type opens the board.
            string view = notification.Type == "vacation_added" ? "team" : "board";
            return new TaskPlannerTarget
            {
                BusinessAccountId = businessAccountId,
                View = view
            };
        }

        private static bool IsMessageNotification(string type)
        {
            // Exact, case-sensitive match against three type names.
            return type == "task_comment" || type == "mentioned" || type == "direct_message";
        }
    }
}
