/*
 * Keeps the latest tool result for each tool call id in memory. Keys are matched ordinally and
 * case-sensitively.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Services.Chat
{
    internal sealed class ChatToolResultStore
    {
        private readonly Dictionary<string, ChatToolResultData> resultsByToolCallId =
            new Dictionary<string, ChatToolResultData>(StringComparer.Ordinal);

        public bool TryGetResult(string toolCallId, out ChatToolResultData result)
        {
            result = null;
            // Blank ids never match, and result is null on every false return.
            if (string.IsNullOrWhiteSpace(toolCallId))
            {
                return false;
            }

            return resultsByToolCallId.TryGetValue(toolCallId, out result);
        }

        public void SetResult(ChatToolResultData result)
        {
            // Null results and results with blank ids are ignored without error.
            if (result == null || string.IsNullOrWhiteSpace(result.ToolCallId))
            {
                return;
            }

            // A later result for the same id overwrites the earlier one.
            resultsByToolCallId[result.ToolCallId] = result;
        }

        public void Clear()
        {
            resultsByToolCallId.Clear();
        }
    }
}
