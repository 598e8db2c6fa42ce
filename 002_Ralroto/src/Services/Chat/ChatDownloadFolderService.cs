using System;
using System.IO;
using System.Windows.Forms;

namespace ralroto.Services.Chat
{
    // Resolves the desktop folder used for internet materials requested by chat attachments.
    internal sealed class ChatDownloadFolderService
    {
        private const string DialogDescription = "Select where RALROTO should save the files downloaded from the internet.";

        private readonly FolderSelectionService folderSelectionService;
        private string confirmedFolder;

        public ChatDownloadFolderService()
        {
            folderSelectionService = new FolderSelectionService();
            confirmedFolder = "";
        }

        // Forgets the folder confirmed by the current chat window.
        public void ClearConfirmedFolder()
        {
            // The empty string, never null, marks "no folder", so Directory.Exists can be called
            // without a null check.
            confirmedFolder = "";
        }

        // Returns the folder already confirmed by this chat window, if it still exists.
        public string GetConfirmedFolder()
        {
            // A folder deleted after it was confirmed is forgotten, which makes the user choose
            // again.
            if (!Directory.Exists(confirmedFolder)) return "";
            return confirmedFolder;
        }

        // Stores a confirmed folder when it exists.
        internal void SetConfirmedFolder(string folder)
        {
            confirmedFolder = Directory.Exists(folder) ? folder : "";
        }

        // Gets the existing confirmed folder or asks the user to choose one.
        public ChatDownloadFolderSelection SelectFolder(IWin32Window owner)
        {
            // The recommended path is computed even when a folder is reused, so every selection
            // carries a fallback.
            string recommendedPath = GetRecommendedFolder();
            string existingFolder = GetConfirmedFolder();
            if (existingFolder.Length > 0)
            {
                return ChatDownloadFolderSelection.Reuse(existingFolder, recommendedPath);
            }

            string selectedFolder = folderSelectionService.SelectFolder(
                DialogDescription,
                recommendedPath,
                owner);
            // An empty result from the folder dialog means the user cancelled.
            if (selectedFolder.Length == 0)
            {
                return ChatDownloadFolderSelection.Cancel(recommendedPath);
            }

            SetConfirmedFolder(selectedFolder);
            // The choice is saved to settings so the next session's dialog starts from it.
            SetLastFolder(selectedFolder);
            return ChatDownloadFolderSelection.Select(selectedFolder, recommendedPath);
        }

        // Resolves the folder the folder browser starts from.
        public string GetRecommendedFolder()
        {
            return GetRecommendedFolder(
                Properties.Settings.Default.selected_folder,
                Environment.GetFolderPath(Environment.SpecialFolder.Personal));
        }

        // Picks the stored folder when it is set; otherwise falls back to the user's Documents folder.
        internal static string GetRecommendedFolder(string lastFolder, string fallbackFolder)
        {
            string selectedFolder = (lastFolder ?? "").Trim();
            // A stored folder is returned even if it no longer exists; only blank values fall back
            // to Documents.
            if (selectedFolder.Length > 0) return selectedFolder;
            return (fallbackFolder ?? "").Trim();
        }

        // Stores the folder in the recently-used folder setting.
        private static void SetLastFolder(string folder)
        {
            Properties.Settings.Default.selected_folder = folder;
            Properties.Settings.Default.Save();
        }
    }
}
