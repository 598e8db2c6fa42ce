namespace ralroto.Services.Chat
{
    // Describes the local folder receiving files downloaded for the current chat turn.
    internal sealed class ChatDownloadFolderSelection
    {
        /// <summary>
        /// Cancel is the only state with IsSelected false and an empty FolderPath, and IsReused is
        /// true only when no dialog was shown.
        /// </summary>
        public bool IsSelected { get; private set; }
        public bool IsReused { get; private set; }
        public string FolderPath { get; private set; }
        public string RecommendedPath { get; private set; }

        // Creates a newly confirmed folder selection.
        public static ChatDownloadFolderSelection Select(string folderPath, string recommendedPath)
        {
            return Create(true, false, folderPath, recommendedPath);
        }

        // Creates a reused folder selection without launching the folder browser.
        public static ChatDownloadFolderSelection Reuse(string folderPath, string recommendedPath)
        {
            return Create(true, true, folderPath, recommendedPath);
        }

        // Creates a cancelled folder selection for the current action.
        public static ChatDownloadFolderSelection Cancel(string recommendedPath)
        {
            return Create(false, false, "", recommendedPath);
        }

        // Creates a folder selection result with its recommended fallback path.
        private static ChatDownloadFolderSelection Create(
            bool isSelected,
            bool isReused,
            string folderPath,
            string recommendedPath)
        {
            return new ChatDownloadFolderSelection
            {
                IsSelected = isSelected,
                IsReused = isReused,
                FolderPath = folderPath,
                RecommendedPath = recommendedPath
            };
        }
    }
}
