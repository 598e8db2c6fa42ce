/*
 * Turns one conversation object from a parsed JSON dictionary into a typed record. Scalar fields
 * are pulled through the JsonObjectReader and TaskPlannerJson helpers, and the nested last-message
 * object is handed to TaskPlannerMessage for its own parsing.
 */
using System;
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.TaskPlanner
{
    internal sealed class TaskPlannerConversation
    {
        public int Id { get; set; }
        public int BusinessAccountId { get; set; }
        public string Kind { get; set; }
        public string Title { get; set; }
        public int? TaskId { get; set; }
        public string TaskType { get; set; }
        public int? OtherUserId { get; set; }
        public TaskPlannerMessage LastMessage { get; set; }
        public DateTimeOffset? LastMessageAt { get; set; }
        public int UnreadCount { get; set; }
        public int LastReadMessageId { get; set; }

        /// <summary>
        /// Returns null when the dictionary has no "id" value, so a caller parsing a list can tell
        /// an unusable entry from a real one. Otherwise each field is read by its snake_case key,
        /// with the nullable-string, nullable-int and moment readers used for fields the payload
        /// may leave empty.
        /// </summary>
        public static TaskPlannerConversation FromDictionary(
            Dictionary<string, object> data)
        {
            if (!JsonObjectReader.HasValue(data, "id"))
            {
                return null;
            }

            return new TaskPlannerConversation
            {
                Id = JsonObjectReader.GetInt(data, "id"),
                BusinessAccountId = JsonObjectReader.GetInt(data, "business_account_id"),
                Kind = JsonObjectReader.GetString(data, "kind"),
                Title = TaskPlannerJson.GetNullableString(data, "title"),
                TaskId = JsonObjectReader.GetNullableInt(data, "task_id"),
                TaskType = TaskPlannerJson.GetNullableString(data, "task_type"),
                OtherUserId = JsonObjectReader.GetNullableInt(data, "other_user_id"),
                LastMessage = TaskPlannerMessage.FromDictionary(
                    JsonObjectReader.GetObject(data, "last_message")),
                LastMessageAt = TaskPlannerJson.GetMoment(data, "last_message_at"),
                UnreadCount = JsonObjectReader.GetInt(data, "unread_count"),
                LastReadMessageId = JsonObjectReader.GetInt(data, "last_read_message_id")
            };
        }
    }
}
