/*
 * Turns raw live-update JSON text into a planner event. The text is deserialized, events whose
 * name lacks the "planner." prefix are dropped, and common fields are lifted out of the "data"
 * object while the whole object stays in Data. TaskPlannerLiveEventArgs wraps a parsed event for
 * event handlers.
 */
using System;
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.TaskPlanner
{
    internal sealed class TaskPlannerLiveEvent
    {
        public string MessageId { get; set; }
        public string Event { get; set; }
        public Dictionary<string, object> Data { get; set; } = new Dictionary<string, object>();
        public int? BusinessAccountId { get; set; }
        public string Entity { get; set; }
        public List<int> Ids { get; set; } = new List<int>();
        public string Action { get; set; }
        public int? ActorUserId { get; set; }
        public List<int> TaskIds { get; set; } = new List<int>();
        public int? ConversationId { get; set; }
        public string AttachmentId { get; set; }

        public static TaskPlannerLiveEvent FromJson(string text)
        {
            var root = Deserialize(text);
            string name = JsonObjectReader.GetString(root, "event");
            // Ordinal, case-sensitive prefix test; any other event name returns null, so callers
            // receive only planner events.
            if (!name.StartsWith("planner.", StringComparison.Ordinal)) return null;

            var data = JsonObjectReader.GetObject(root, "data");
            return new TaskPlannerLiveEvent
            {
                MessageId = JsonObjectReader.GetString(root, "message_id"),
                Event = name,
                Data = data,
                BusinessAccountId = GetBusinessAccountId(data),
                Entity = TaskPlannerJson.GetNullableString(data, "entity"),
                Ids = JsonObjectReader.GetIntList(data, "ids"),
                Action = TaskPlannerJson.GetNullableString(data, "action"),
                ActorUserId = JsonObjectReader.GetNullableInt(data, "actor_user_id"),
                TaskIds = JsonObjectReader.GetIntList(data, "task_ids"),
                ConversationId = JsonObjectReader.GetNullableInt(data, "conversation_id"),
                AttachmentId = TaskPlannerJson.GetNullableString(data, "attachment_id")
            };
        }

        private static Dictionary<string, object> Deserialize(string text)
        {
            // Blank text returns null without parsing. Parse failures that surface as
            // ArgumentException or InvalidOperationException also return null, while any other
            // exception propagates to the caller.
            if (string.IsNullOrWhiteSpace(text)) return null;
            try { return JsonObjectReader.ToObject(ChatJsonSerializer.Create().DeserializeObject(text)); }
            catch (Exception ex)
                when (ex is ArgumentException || ex is InvalidOperationException)
            {
                return null;
            }
        }

        private static int? GetBusinessAccountId(Dictionary<string, object> data)
        {
            // The top-level business_account_id wins, and the nested "notification" object is
            // consulted only when that value is absent.
            int? value = JsonObjectReader.GetNullableInt(data, "business_account_id");
            if (value != null) return value;

            var notification = JsonObjectReader.GetObject(data, "notification");
            return JsonObjectReader.GetNullableInt(notification, "business_account_id");
        }
    }

    internal sealed class TaskPlannerLiveEventArgs : EventArgs
    {
        public TaskPlannerLiveEventArgs(TaskPlannerLiveEvent liveEvent)
        {
            Event = liveEvent;
        }

        public TaskPlannerLiveEvent Event { get; }
    }
}
