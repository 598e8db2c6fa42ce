/*
 * Carries the per-request data that tool execution needs: the target window, confirmation text and
 * flags, any validation error, and an untyped state object owned by the tool family.
 */
using System;

namespace ralroto.Services.Chat
{
    // Contains tool-specific state captured before a tool request is queued.
    internal sealed class ChatToolExecutionContext
    {
        public IntPtr TargetWindowHandle { get; set; }
        public string TargetWindowTitle { get; set; }
        public string ConfirmationMessage { get; set; }
        public object ToolState { get; set; }
        public string ValidationError { get; set; }
        public bool HasConfirmationDecision { get; set; }
        public bool WasConfirmedByUser { get; set; }
        public bool IsConfirmationRequired { get; set; }
    }
}
