/*
 * Models planner notifications and the requests that mark them read. A notification page parses
 * each entry, a has-more flag and unread counts. Each notification carries a data block with task
 * details, changed fields, a message preview and an optional vacation. TaskPlannerReadRequest
 * builds one of four payload shapes through its factory methods and hands out dictionary copies,
 * so adding or removing keys in a returned dictionary leaves the request unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Services.Chat;

namespace ralroto.Models.TaskPlanner
{
    internal sealed class TaskPlannerNotification
    {
        public int Id { get; set; }
        public int BusinessAccountId { get; set; }
        public string BusinessName { get; set; }
        public string Type { get; set; }
        public int? ActorUserId { get; set; }
        public string ActorName { get; set; }
        public int? TaskId { get; set; }
        public int? ConversationId { get; set; }
        public int? MessageId { get; set; }
        public int? VacationId { get; set; }
        public TaskPlannerNotificationData Data { get; set; } = new TaskPlannerNotificationData();
        public DateTimeOffset? ReadAt { get; set; }
        public DateTimeOffset? CreatedAt { get; set; }
        /// <summary>
        /// Unread exactly when ReadAt is null.
        /// </summary>
        public bool IsUnread => ReadAt == null;

        public static TaskPlannerNotification FromDictionary(Dictionary<string, object> data)
        {
            // Entries with no "id" value become null.
            if (!JsonObjectReader.HasValue(data, "id")) return null;

            return new TaskPlannerNotification
            {
                Id = JsonObjectReader.GetInt(data, "id"),
                BusinessAccountId = JsonObjectReader.GetInt(data, "business_account_id"),
                BusinessName = JsonObjectReader.GetString(data, "business_name"),
                Type = JsonObjectReader.GetString(data, "type"),
                ActorUserId = JsonObjectReader.GetNullableInt(data, "actor_user_id"),
                ActorName = TaskPlannerJson.GetNullableString(data, "actor_name"),
                TaskId = JsonObjectReader.GetNullableInt(data, "task_id"),
                ConversationId = JsonObjectReader.GetNullableInt(data, "conversation_id"),
                MessageId = JsonObjectReader.GetNullableInt(data, "message_id"),
                VacationId = JsonObjectReader.GetNullableInt(data, "vacation_id"),
                Data = TaskPlannerNotificationData.FromDictionary(JsonObjectReader.GetObject(data, "data")),
                ReadAt = TaskPlannerJson.GetMoment(data, "read_at"),
                CreatedAt = TaskPlannerJson.GetMoment(data, "created_at")
            };
        }
    }

    internal sealed class TaskPlannerNotificationData
    {
        public string TaskTitle { get; set; }
        public string TaskType { get; set; }
        public List<string> ChangedFields { get; set; } = new List<string>();
        public string MessagePreview { get; set; }
        public TaskPlannerNotificationVacation Vacation { get; set; }

        public static TaskPlannerNotificationData FromDictionary(Dictionary<string, object> data)
        {
            return new TaskPlannerNotificationData
            {
                TaskTitle = TaskPlannerJson.GetNullableString(data, "task_title"),
                TaskType = TaskPlannerJson.GetNullableString(data, "task_type"),
                ChangedFields = JsonObjectReader.GetStringList(data, "changed_fields"),
                MessagePreview = TaskPlannerJson.GetNullableString(data, "message_preview"),
                Vacation = TaskPlannerNotificationVacation
                    .FromDictionary(JsonObjectReader.GetObject(data, "vacation"))
            };
        }
    }

    internal sealed class TaskPlannerNotificationVacation
    {
        public string Kind { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        public static TaskPlannerNotificationVacation FromDictionary(
            Dictionary<string, object> data)
        {
            // When TaskPlannerJson.IsEmpty reports the object as empty, null is returned, so
            // Vacation is set only for notifications that carry vacation details.
            if (TaskPlannerJson.IsEmpty(data)) return null;

            return new TaskPlannerNotificationVacation
            {
                Kind = JsonObjectReader.GetString(data, "kind"),
                StartDate = TaskPlannerJson.GetDate(data, "start_date"),
                EndDate = TaskPlannerJson.GetDate(data, "end_date")
            };
        }
    }

    internal sealed class TaskPlannerNotificationPage
    {
        public List<TaskPlannerNotification> Notifications { get; set; }
            = new List<TaskPlannerNotification>();
        public bool HasMore { get; set; }
        public TaskPlannerUnreadCounts Unread { get; set; }

        public static TaskPlannerNotificationPage FromDictionary(Dictionary<string, object> data)
        {
            return new TaskPlannerNotificationPage
            {
                Notifications = TaskPlannerJson.GetList(
                    data, "notifications", TaskPlannerNotification.FromDictionary),
                HasMore = JsonObjectReader.GetBool(data, "has_more"),
                Unread = TaskPlannerUnreadCounts.FromDictionary(
                    JsonObjectReader.GetObject(data, "unread"))
            };
        }
    }

    internal sealed class TaskPlannerReadRequest
    {
        /// <summary>
        /// Stays private and is exposed only through copies from ToDictionary.
        /// </summary>
        private readonly Dictionary<string, object> payload;

        private TaskPlannerReadRequest(Dictionary<string, object> payload)
        {
            this.payload = payload;
        }

        public static TaskPlannerReadRequest ForIds(IEnumerable<int> ids)
        {
            return new TaskPlannerReadRequest(new Dictionary<string, object>
            {
                { "ids", (ids ?? Enumerable.Empty<int>()).Distinct().ToList() }
            });
        }

        public static TaskPlannerReadRequest ForAll(int? businessAccountId)
        {
            return new TaskPlannerReadRequest(new Dictionary<string, object>
            {
                { "all", true },
                { "business_account_id", businessAccountId }
            });
        }

        public static TaskPlannerReadRequest ForTask(
            int businessAccountId,
            int taskId)
        {
            return new TaskPlannerReadRequest(new Dictionary<string, object>
            {
                { "business_account_id", businessAccountId },
                { "task_id", taskId }
            });
        }

        public static TaskPlannerReadRequest ForConversation(int conversationId)
        {
            return new TaskPlannerReadRequest(new Dictionary<string, object>
            {
                { "conversation_id", conversationId }
            });
        }

        public Dictionary<string, object> ToDictionary()
        {
            // A new dictionary with the same entries; its values are the same objects, so the ids
            // list is shared with the request.
            return new Dictionary<string, object>(payload);
        }
    }
}
