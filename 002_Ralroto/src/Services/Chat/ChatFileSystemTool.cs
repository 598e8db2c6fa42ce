/*
 * Defines the chat tool handler delegate, which turns a tool request into result data. Also holds
 * the name of the desktop file system chat tool and the names of its actions.
 */
namespace ralroto.Services.Chat
{
    internal delegate ChatToolResultData ChatToolHandler(Models.Chat.ChatToolRequest request);

    internal static class ChatFileSystemActions
    {
        /// <summary>
        /// This is the tool's own name; the constants after it are action names within that tool.
        /// </summary>
        public const string Tool = "desktop_windows_file_system";
        public const string GetRoots = "get_roots";
        public const string SelectFolder = "select_folder";
        public const string List = "list";
        public const string Attributes = "attributes";
        public const string CreateFolder = "create_folder";
        public const string Rename = "rename";
        public const string Copy = "copy";
        public const string Move = "move";
        public const string Delete = "delete";
        public const string ExtractArchive = "extract_archive";
        public const string RunProgram = "run_program";
    }
}
