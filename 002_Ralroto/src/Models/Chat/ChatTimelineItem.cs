/*
 * Parses one timeline entry. The "type" field decides whether the nested object under "message" or
 * under "tool_call" is parsed. GetMessages pulls the messages out of a timeline and leaves out the
 * tool calls.
 */
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.Chat
{
    internal sealed class ChatTimelineItem
    {
        public const string TypeMessage = "message";
        public const string TypeToolCall = "tool_call";

        public string Type { get; set; }

        public string OccurredAt { get; set; }

        public ChatMessage Message { get; set; }

        public ChatToolCall ToolCall { get; set; }

        public static ChatTimelineItem FromDictionary(Dictionary<string, object> data)
        {
            ChatTimelineItem item = new ChatTimelineItem();
            item.Type = JsonObjectReader.GetString(data, "type");
            item.OccurredAt = JsonObjectReader.GetString(data, "occurred_at");

            // The comparison is ordinal and case-sensitive, and only the object named by the type
            // is parsed. An item of any other type keeps both Message and ToolCall null.
            if (item.Type == TypeMessage)
            {
                item.Message = ChatMessage.FromDictionary(JsonObjectReader.GetObject(data, TypeMessage));
            }

            if (item.Type == TypeToolCall)
            {
                item.ToolCall = ChatToolCall.FromDictionary(JsonObjectReader.GetObject(data, TypeToolCall));
            }

            return item;
        }

        /// <summary>
        /// This is false for items whose type is neither "message" nor "tool_call", because neither
        /// nested object was parsed for them.
        /// </summary>
        public bool IsRenderable()
        {
            return Message != null || ToolCall != null;
        }

        /// <summary>
        /// Messages keep their order in the timeline. A null timeline gives an empty list.
        /// </summary>
        public static List<ChatMessage> GetMessages(List<ChatTimelineItem> timeline)
        {
            var messages = new List<ChatMessage>();
            if (timeline == null) return messages;

            foreach (var item in timeline)
            {
                if (item.Message != null) messages.Add(item.Message);
            }

            return messages;
        }
    }
}
