/*
 * Builds one chat message from server JSON. It reads the scalar fields, builds a ChatModel only
 * when the "model" object has entries, and parses image attachments and file attachments through
 * their own list parsers. Usage is kept as a raw dictionary, not parsed further.
 */
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.Chat
{
    internal sealed class ChatMessage
    {
        /// <summary>
        /// These are the two values that Feedback is compared against.
        /// </summary>
        public const string FeedbackLiked = "liked";
        public const string FeedbackDisliked = "disliked";

        public int Id { get; set; }

        public string Role { get; set; }

        public string Content { get; set; }

        public ChatModel Model { get; set; }

        public string ReasoningMode { get; set; }

        public Dictionary<string, object> Usage { get; set; }

        public string Feedback { get; set; }

        public List<ChatImageAttachment> Attachments { get; set; }

        public List<ChatFileAttachment> Files { get; set; }

        public string CreatedAt { get; set; }

        public static ChatMessage FromDictionary(Dictionary<string, object> data)
        {
            var chatMessage = new ChatMessage();
            var rawModel = JsonObjectReader.GetObject(data, "model");
            chatMessage.Id = JsonObjectReader.GetInt(data, "id");
            chatMessage.Role = JsonObjectReader.GetString(data, "role");
            chatMessage.Content = JsonObjectReader.GetString(data, "content");
            // An empty "model" object gives a null Model rather than a model with default values.
            chatMessage.Model = rawModel.Count > 0 ? ChatModel.FromDictionary(rawModel) : null;
            chatMessage.ReasoningMode = JsonObjectReader.GetString(data, "reasoning_mode");
            chatMessage.Usage = JsonObjectReader.GetObject(data, "usage");
            chatMessage.Feedback = JsonObjectReader.GetString(data, "feedback");
            chatMessage.Attachments = ChatImageAttachment.FromList(JsonObjectReader.GetObjectList(data, "attachments"));
            chatMessage.Files = ChatFileAttachment.FromList(JsonObjectReader.GetObjectList(data, "files"));
            chatMessage.CreatedAt = JsonObjectReader.GetString(data, "created_at");
            return chatMessage;
        }
    }
}
