using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Chat;

namespace ralroto.Services.Chat
{
    /// <summary>
    /// Keeps the content of chat images by image id for the open chat window, so a picture sent or
    /// downloaded once is not fetched again.
    /// </summary>
    internal sealed class ChatImageCache
    {
        private readonly RalrotoChatService chatService;
        private readonly Dictionary<string, string> contents = new Dictionary<string, string>();

        public ChatImageCache(RalrotoChatService chatService)
        {
            this.chatService = chatService;
        }

        public void SetContent(ChatImageAttachment attachment, string dataBase64)
        {
            if (attachment == null || string.IsNullOrWhiteSpace(dataBase64)) return;
            attachment.DataBase64 = dataBase64;
            if (attachment.HasImageId()) contents[attachment.ImageId] = dataBase64;
        }

        /// <summary>Fills the attachment's content from the cache, or else from the server.</summary>
        public async Task<ChatOperationResult<ChatImageAttachment>> LoadContentAsync(
            ChatLoginSession session, ChatImageAttachment attachment, CancellationToken cancellationToken)
        {
            string dataBase64;
            if (contents.TryGetValue(attachment.ImageId ?? "", out dataBase64))
            {
                attachment.DataBase64 = dataBase64;
                return ChatOperationResult<ChatImageAttachment>.Success(attachment);
            }

            ChatOperationResult<ChatImageAttachment> result = await chatService.GetImageAsync(session, attachment.ImageId, cancellationToken);
            if (!result.IsSuccessful) return result;
            if (!result.Value.HasContent())
            {
                return ChatOperationResult<ChatImageAttachment>.Failure("The image has no content.", "image_unavailable");
            }
            if (!string.IsNullOrWhiteSpace(result.Value.MimeType)) attachment.MimeType = result.Value.MimeType;
            SetContent(attachment, result.Value.DataBase64);
            return ChatOperationResult<ChatImageAttachment>.Success(attachment);
        }

        public void Clear()
        {
            contents.Clear();
        }
    }
}
