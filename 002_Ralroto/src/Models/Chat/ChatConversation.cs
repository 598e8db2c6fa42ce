/*
 * Builds a conversation summary from a parsed JSON dictionary. It reads the id, title and message
 * count, and reads the delete-warning flag from a nested "retention" object rather than from the
 * top level.
 */
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.Chat
{
    internal sealed class ChatConversation
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public int MessagesCount { get; set; }

        public bool ShowDeleteWarning { get; set; }

        public static ChatConversation FromDictionary(Dictionary<string, object> data)
        {
            return new ChatConversation
            {
                Id = JsonObjectReader.GetInt(data, "id"),
                Title = JsonObjectReader.GetString(data, "title"),
                MessagesCount = JsonObjectReader.GetInt(data, "messages_count"),
                ShowDeleteWarning = GetShowDeleteWarning(data)
            };
        }

        /// <summary>
        /// The flag is two levels deep, under "retention" and then "show_delete_warning", so the
        /// nested object is fetched first and then read.
        /// </summary>
        private static bool GetShowDeleteWarning(Dictionary<string, object> data)
        {
            var retention = JsonObjectReader.GetObject(data, "retention");
            return JsonObjectReader.GetBool(retention, "show_delete_warning");
        }
    }
}
