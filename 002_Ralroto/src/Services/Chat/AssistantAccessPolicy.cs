/*
 * Lets tool calls skip user confirmation when the confirmation setting is off: Apply marks the
 * context as already decided, not requiring confirmation and confirmed, unless the context is null
 * or the flag false.
 */
using ralroto.Properties;
using ralroto.Services.Automation;

namespace ralroto.Services.Chat
{
    internal static class AssistantAccessPolicy
    {
        public static bool HasFullAccess => !Settings.Default.assistant_require_confirmation;

        public static void Apply(ChatToolExecutionContext context, bool hasFullAccess)
        {
            if (context == null || !hasFullAccess)
            {
                return;
            }

            context.HasConfirmationDecision = true;
            context.IsConfirmationRequired = false;
            context.WasConfirmedByUser = true;
        }
    }
}
