/*
 * Holds one outgoing chat message request: its request id, optional conversation, model and token
 * limit, reasoning text, message body and image attachments.
 */
using System.Collections.Generic;
using ralroto.Models.Chat;

namespace ralroto.Services.Chat
{
    internal sealed class ChatSendMessageData
    {
        public string RequestId { get; set; }
        public int? ConversationId { get; set; }
        public int? ModelId { get; set; }
        public string Reasoning { get; set; }
        public string Message { get; set; }
        public int? MaxTokens { get; set; }
        public List<ChatImageAttachment> Attachments { get; set; }
    }
}
