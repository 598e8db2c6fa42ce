/*
 * Decides which file-system actions requested by chat need local confirmation and builds the
 * dialog text from the action's arguments. Both public methods match action names ignoring case.
 * Program launches ask only until ChatFileSystemScopeService reports the program as approved; the
 * other actions depend only on the action name and the "overwrite" flag. Path lists in messages
 * are shortened to three shown names.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Services.Chat
{
    // Decides when a planned chat file-system operation requires local user confirmation.
    internal sealed class ChatFileSystemConfirmationService
    {
        /// <summary>
        /// For example, five selected paths are shown as "5 items, including" followed by the first
        /// three.
        /// </summary>
        private const int MaxPreviewPaths = 3;

        // Determines whether an operation requires local user confirmation.
        public bool IsConfirmationRequired(
            string action,
            Dictionary<string, object> arguments,
            ChatFileSystemScopeService scope)
        {
            if (IsAction(action, "run_program"))
            {
                // A null scope always asks.
                return !IsProgramApproved(arguments, scope);
            }

            // Destroying or replacing existing content is always explicit.
            if (IsAction(action, "move") || IsAction(action, "delete"))
            {
                return true;
            }

            // Any other action, including create_folder, rename and unknown names, needs no
            // confirmation, even though GetMessage has text for create_folder and rename.
            if (!IsAction(action, "copy") && !IsAction(action, "extract_archive"))
            {
                return false;
            }

            // copy and extract_archive ask only when "overwrite" is true.
            return JsonObjectReader.GetBool(arguments, "overwrite");
        }

        // Reports whether the requested program was already approved in this chat.
        private static bool IsProgramApproved(
            Dictionary<string, object> arguments,
            ChatFileSystemScopeService scope)
        {
            if (scope == null)
            {
                return false;
            }

            // The scope receives the trimmed program_path value.
            return scope.IsProgramApproved(GetText(arguments, "program_path"));
        }

        // Builds the final local dialog text from exact validated arguments.
        public string GetMessage(string action, Dictionary<string, object> arguments)
        {
            if (IsAction(action, "create_folder"))
            {
                return "Create folder \"" + GetText(arguments, "path") + "\"?";
            }
            if (IsAction(action, "rename"))
            {
                return "Rename \"" + GetText(arguments, "path") + "\" to \"" + GetText(arguments, "new_name") + "\"?";
            }
            if (IsAction(action, "copy"))
            {
                return GetCopyMessage(arguments);
            }
            if (IsAction(action, "move"))
            {
                return GetMoveMessage(arguments);
            }
            if (IsAction(action, "delete"))
            {
                return GetDeleteMessage(arguments);
            }
            if (IsAction(action, "extract_archive"))
            {
                return GetExtractMessage(arguments);
            }
            if (IsAction(action, "run_program"))
            {
                return GetRunMessage(arguments);
            }
            // An unknown action yields empty text.
            return "";
        }

        // Describes a copy operation.
        private static string GetCopyMessage(Dictionary<string, object> arguments)
        {
            List<string> paths = JsonObjectReader.GetStringList(arguments, "paths");
            string copyMessage = "Copy " + GetPathSummary(paths) + " to \"" + GetText(arguments, "destination_folder") + "\"?";
            return copyMessage + GetOverwriteSuffix(arguments);
        }

        // Describes a move operation.
        private static string GetMoveMessage(Dictionary<string, object> arguments)
        {
            List<string> paths = JsonObjectReader.GetStringList(arguments, "paths");
            string moveMessage = "Move " + GetPathSummary(paths) + " to \"" + GetText(arguments, "destination_folder") + "\"?";
            return moveMessage + GetOverwriteSuffix(arguments);
        }

        // Describes a Recycle Bin or permanent deletion operation.
        private static string GetDeleteMessage(Dictionary<string, object> arguments)
        {
            List<string> paths = JsonObjectReader.GetStringList(arguments, "paths");
            if (JsonObjectReader.GetBool(arguments, "permanent"))
            {
                return "Permanently delete " + GetPathSummary(paths) + "? Deleted items cannot be restored.";
            }
            return "Move " + GetPathSummary(paths) + " to the Recycle Bin?";
        }

        // Describes an archive extraction operation.
        private static string GetExtractMessage(Dictionary<string, object> arguments)
        {
            string destination = GetText(arguments, "destination_folder");
            // An empty destination_folder is described as a new folder next to the archive.
            string folderText = destination.Length == 0 ? "a new folder next to the archive" : "\"" + destination + "\"";
            return "Extract archive \"" + GetText(arguments, "path") + "\" into " + folderText + "?" + GetOverwriteSuffix(arguments);
        }

        // Describes a program launch before local confirmation.
        private static string GetRunMessage(Dictionary<string, object> arguments)
        {
            List<string> programArguments = JsonObjectReader.GetStringList(arguments, "arguments");
            // Arguments are joined with single spaces and no quoting, so ["-o", "out dir"] is
            // shown as "-o out dir".
            string argumentsText = programArguments.Count == 0 ? "" : Environment.NewLine + "Arguments: " + string.Join(" ", programArguments);
            // The closing line tells the user that approval lasts for the chat, matching the check
            // in IsProgramApproved.
            return "Run program \"" + GetText(arguments, "program_path") + "\"?" + argumentsText + Environment.NewLine +
                "This program will then run in this chat without asking again.";
        }

        // Describes whether an operation can replace existing files.
        private static string GetOverwriteSuffix(Dictionary<string, object> arguments)
        {
            if (!JsonObjectReader.GetBool(arguments, "overwrite"))
            {
                return "";
            }

            return " Existing files with the same name will be replaced.";
        }

        // Builds a bounded description of selected paths.
        private static string GetPathSummary(List<string> paths)
        {
            if (paths.Count == 0)
            {
                return "no items";
            }
            if (paths.Count <= MaxPreviewPaths)
            {
                // Up to three paths are each quoted, for example "a", "b".
                return "\"" + string.Join("\", \"", paths) + "\"";
            }

            List<string> visiblePaths = paths.GetRange(0, MaxPreviewPaths);
            // The count covers every path, so four paths read as "4 items, including" followed by
            // the first three quoted.
            return paths.Count + " items, including \"" + string.Join("\", \"", visiblePaths) + "\"";
        }

        // Case-insensitively compares a backend action name.
        private static bool IsAction(string action, string expected)
        {
            return string.Equals(action, expected, StringComparison.OrdinalIgnoreCase);
        }

        // Reads and trims a confirmation string argument.
        private static string GetText(Dictionary<string, object> arguments, string key)
        {
            // Only single-value arguments are trimmed; paths from the lists are shown as received.
            return JsonObjectReader.GetString(arguments, key).Trim();
        }
    }
}
