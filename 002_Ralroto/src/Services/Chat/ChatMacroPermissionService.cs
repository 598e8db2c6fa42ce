/*
 * Holds one approval flag: confirmation stays required until Grant sets it, and Clear requires
 * confirmation again.
 */
namespace ralroto.Services.Chat
{
    internal sealed class ChatMacroPermissionService
    {
        private bool isApproved;

        public bool IsConfirmationRequired()
        {
            return !isApproved;
        }

        public void Grant()
        {
            isApproved = true;
        }

        public void Clear()
        {
            isApproved = false;
        }
    }
}
