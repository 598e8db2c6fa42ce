/*
 * Deletes a list of conversations one request at a time through RalrotoChatService and records
 * which ids succeeded and which failed. Each request is awaited before the next starts, and a
 * failed request does not stop the loop. The first failed operation is kept whole so its message
 * can be shown after the batch.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Chat;

namespace ralroto.Services.Chat
{
    // Deletes selected conversations sequentially and preserves each request result.
    internal sealed class ChatConversationBatchDeleteService
    {
        private readonly RalrotoChatService chatService;

        // Initializes the batch service with the chat service that owns conversation deletion routing.
        public ChatConversationBatchDeleteService(RalrotoChatService chatService)
        {
            // Null arguments throw here, while failures of individual requests are only recorded.
            if (chatService == null)
            {
                throw new ArgumentNullException("chatService");
            }

            this.chatService = chatService;
        }

        // Deletes each unique positive conversation id in order.
        public async Task<ChatConversationBatchDeleteResult> DeleteConversationsAsync(
            ChatLoginSession session,
            IEnumerable<int> conversationIds,
            IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            if (conversationIds == null)
            {
                throw new ArgumentNullException("conversationIds");
            }

            ChatConversationBatchDeleteResult result = new ChatConversationBatchDeleteResult();
            HashSet<int> uniqueIds = new HashSet<int>();
            foreach (int conversationId in conversationIds)
            {
                // Ids of zero or below are skipped, and HashSet.Add returning false drops repeats.
                // For example, the input 5, 0, 5, 7 sends requests only for 5 and 7.
                if (conversationId <= 0 || !uniqueIds.Add(conversationId))
                {
                    continue;
                }

                // The token is passed to each delete call; the loop itself does not check it
                // between iterations.
                ChatOperationResult<object> operation = await chatService
                    .DeleteConversationAsync(session, conversationId, cancellationToken)
                    .ConfigureAwait(false);
                AddOperationResult(result, conversationId, operation, progress);
            }
            return result;
        }

        // Stores a successful or failed request result without changing the overall batch state.
        private static void AddOperationResult(
            ChatConversationBatchDeleteResult result,
            int conversationId,
            ChatOperationResult<object> operation,
            IProgress<int> progress)
        {
            if (operation.IsSuccessful)
            {
                result.DeletedConversationIds.Add(conversationId);
                // Progress reports the deleted id and fires only on success; failures appear only
                // in the returned result.
                if (progress != null)
                {
                    progress.Report(conversationId);
                }
                return;
            }

            result.FailedConversationIds.Add(conversationId);
            // Later failures still add their id but never replace the first recorded failure.
            if (result.FirstFailure == null)
            {
                result.FirstFailure = operation;
            }
        }
    }
}
