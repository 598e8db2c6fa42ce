/*
 * Builds a planner chat message from a deserialized JSON object, including mentions, linked task
 * ids, linked task summaries and attachments. Linked tasks and attachments are parsed entry by
 * entry through TaskPlannerLinkedTask.FromDictionary and TaskPlannerAttachment.FromDictionary.
 */
using System;
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.TaskPlanner
{
    internal sealed class TaskPlannerMessage
    {
        public int Id { get; set; }
        public int ConversationId { get; set; }
        public int BusinessAccountId { get; set; }
        public int? UserId { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// These lists start empty, so a message built directly never exposes a null collection.
        /// </summary>
        public List<int> MentionedUserIds { get; set; } = new List<int>();
        public List<int> LinkedTaskIds { get; set; } = new List<int>();
        public List<TaskPlannerLinkedTask> LinkedTasks { get; set; } = new List<TaskPlannerLinkedTask>();
        public List<TaskPlannerAttachment> Attachments { get; set; } = new List<TaskPlannerAttachment>();
        public string ClientMessageId { get; set; }
        public bool IsDeleted { get; set; }
        public DateTimeOffset? CreatedAt { get; set; }

        public static TaskPlannerMessage FromDictionary(Dictionary<string, object> data)
        {
            // Without an "id" value the message is treated as absent and null is returned.
            if (!JsonObjectReader.HasValue(data, "id")) return null;

            return new TaskPlannerMessage
            {
                Id = JsonObjectReader.GetInt(data, "id"),
                ConversationId = JsonObjectReader.GetInt(data, "conversation_id"),
                BusinessAccountId = JsonObjectReader.GetInt(data, "business_account_id"),
                UserId = JsonObjectReader.GetNullableInt(data, "user_id"),
                Body = TaskPlannerJson.GetNullableString(data, "body"),
                MentionedUserIds = JsonObjectReader.GetIntList(data, "mentioned_user_ids"),
                LinkedTaskIds = JsonObjectReader.GetIntList(data, "linked_task_ids"),
                LinkedTasks = TaskPlannerJson.GetList(data, "linked_tasks", TaskPlannerLinkedTask.FromDictionary),
                Attachments = TaskPlannerJson.GetList(data, "attachments", TaskPlannerAttachment.FromDictionary),
                ClientMessageId = TaskPlannerJson.GetNullableString(data, "client_message_id"),
                IsDeleted = JsonObjectReader.GetBool(data, "is_deleted"),
                CreatedAt = TaskPlannerJson.GetMoment(data, "created_at")
            };
        }
    }
}
