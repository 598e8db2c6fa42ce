/*
 * Defines two result types for chat folder requests. ChatFileSystemRootSelection reports a picker
 * outcome: Select adds a new folder, Reuse means an existing folder already covers the request,
 * Cancel means the user backed out, and Reject carries a reason. IsSelected is true only for
 * Select and Reuse. ChatFolderAccessPlan lists folders waiting for the user's consent, or gives
 * the reason the request was refused.
 */
namespace ralroto.Services.Chat
{
    /// <summary>The answer when a chat asks for a working folder.</summary>
    internal sealed class ChatFileSystemRootSelection
    {
        public bool IsSelected { get; private set; }
        public bool IsReused { get; private set; }
        public string FolderPath { get; private set; }
        public string ErrorMessage { get; private set; }

        public static ChatFileSystemRootSelection Select(string folderPath)
        {
            return Create(true, false, folderPath, "");
        }

        public static ChatFileSystemRootSelection Reuse(string folderPath)
        {
            return Create(true, true, folderPath, "");
        }

        public static ChatFileSystemRootSelection Cancel()
        {
            // Cancel and Reject differ only in ErrorMessage, so an empty message with IsSelected
            // false means the user closed the picker.
            return Create(false, false, "", "");
        }

        public static ChatFileSystemRootSelection Reject(string errorMessage)
        {
            return Create(false, false, "", errorMessage);
        }

        private static ChatFileSystemRootSelection Create(
            bool isSelected,
            bool isReused,
            string folderPath,
            string errorMessage)
        {
            return new ChatFileSystemRootSelection
            {
                IsSelected = isSelected,
                IsReused = isReused,
                FolderPath = folderPath,
                ErrorMessage = errorMessage
            };
        }
    }

    /// <summary>Normalized folders produced before the add-in changes chat permissions.</summary>
    internal sealed class ChatFolderAccessPlan
    {
        public bool IsSuccessful { get; private set; }
        public System.Collections.Generic.List<string> Folders { get; private set; }
        public string ErrorMessage { get; private set; }

        public bool RequiresConfirmation
        {
            // A successful plan with no folders means every requested folder is already covered,
            // so there is nothing to ask the user about.
            get { return IsSuccessful && Folders.Count > 0; }
        }

        public static ChatFolderAccessPlan Allow(
            System.Collections.Generic.List<string> folders)
        {
            return new ChatFolderAccessPlan
            {
                IsSuccessful = true,
                Folders = folders ?? new System.Collections.Generic.List<string>(),
                ErrorMessage = ""
            };
        }

        public static ChatFolderAccessPlan Reject(string errorMessage)
        {
            return new ChatFolderAccessPlan
            {
                IsSuccessful = false,
                Folders = new System.Collections.Generic.List<string>(),
                ErrorMessage = errorMessage ?? "Folder access is unavailable."
            };
        }
    }
}
