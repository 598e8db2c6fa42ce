using System.Collections.Generic;

namespace ralroto.Services.Chat
{
    // Reports successful deletions, request failures, and the first request error message.
    internal sealed class ChatConversationBatchDeleteResult
    {
        // Initializes the collections used to report each conversation result.
        public ChatConversationBatchDeleteResult()
        {
            DeletedConversationIds = new List<int>();
            FailedConversationIds = new List<int>();
        }

        public List<int> DeletedConversationIds { get; private set; }
        public List<int> FailedConversationIds { get; private set; }
        /// <summary>
        /// Null when every request succeeded.
        /// </summary>
        public ChatOperationResult<object> FirstFailure { get; set; }
    }
}
