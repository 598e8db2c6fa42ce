/*
 * Describes the outcome of one tool call, returned for a request. A completed outcome carries a
 * result dictionary. Failed and rejected outcomes carry an error dictionary with a single
 * "message" entry. The factory methods replace null ids with empty strings and set exactly one of
 * Result and Error.
 */
using System.Collections.Generic;

namespace ralroto.Services.Chat
{
    internal sealed class ChatToolResultData
    {
        public string RequestId { get; set; }
        public string ToolCallId { get; set; }
        /// <summary>
        /// Holds "completed", "failed" or "rejected" when built by the factories below.
        /// </summary>
        public string Status { get; set; }
        public Dictionary<string, object> Result { get; set; }
        public Dictionary<string, object> Error { get; set; }

        public static ChatToolResultData CreateCompleted(
            string requestId,
            string toolCallId,
            Dictionary<string, object> result)
        {
            // The result dictionary is stored as passed, null included.
            return new ChatToolResultData
            {
                RequestId = requestId ?? "",
                ToolCallId = toolCallId ?? "",
                Status = "completed",
                Result = result,
                Error = null
            };
        }

        public static ChatToolResultData CreateFailed(
            string requestId,
            string toolCallId,
            string message)
        {
            return CreateErrorResult(requestId, toolCallId, "failed", message);
        }

        public static ChatToolResultData CreateRejected(
            string requestId,
            string toolCallId,
            string message)
        {
            return CreateErrorResult(requestId, toolCallId, "rejected", message);
        }

        private static ChatToolResultData CreateErrorResult(
            string requestId,
            string toolCallId,
            string status,
            string message)
        {
            // A blank or whitespace message is replaced by "Tool execution failed.", so Error
            // always holds a non-empty message.
            return new ChatToolResultData
            {
                RequestId = requestId ?? "",
                ToolCallId = toolCallId ?? "",
                Status = status,
                Result = null,
                Error = new Dictionary<string, object>
                {
                    { "message", string.IsNullOrWhiteSpace(message) ? "Tool execution failed." : message }
                }
            };
        }
    }
}
