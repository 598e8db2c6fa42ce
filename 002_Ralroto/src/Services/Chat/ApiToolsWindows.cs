using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Chat;
using ralroto.Models.Files;
using ralroto.Services.Files;
using ralroto.Services.SolidWorks;

namespace ralroto.Services.Chat
{
    /// <summary>
    /// Runs the Windows desktop tools: the chat's file system inside its working folders, screen
    /// captures and the folder pickers other tools point the assistant to.
    /// </summary>
    internal sealed class ApiToolsWindows
    {
        private const string ActiveWindowScreenshotTool = "desktop_windows_get_active_window_screenshot";
        private const string FullScreenScreenshotTool = "desktop_windows_get_full_screen_screenshot";
        private const string SelectDrawingResourcesFolderTool = "desktop_windows_select_drawing_resources_folder";
        private const string SelectMaterialLibraryFolderTool = "desktop_windows_select_material_library_folder";

        private readonly ChatImageAttachmentService imageAttachmentService;
        private readonly ChatFileSystemScopeService fileSystemScope;
        private readonly ChatFileSystemConfirmationService confirmationService = new ChatFileSystemConfirmationService();
        private readonly FileSystemBrowseService browseService = new FileSystemBrowseService();
        private readonly FileSystemChangeService changeService = new FileSystemChangeService();
        private readonly FileSystemArchiveService archiveService = new FileSystemArchiveService();
        private readonly FolderSelectionService folderSelectionService = new FolderSelectionService();
        // The window the first active-window capture of a user request found in front; later
        // captures of the same request keep to it.
        private IntPtr requestTargetWindow = IntPtr.Zero;

        public ApiToolsWindows(ChatImageAttachmentService imageAttachmentService, ChatFileSystemScopeService fileSystemScope)
        {
            this.imageAttachmentService = imageAttachmentService ?? throw new ArgumentNullException("imageAttachmentService");
            this.fileSystemScope = fileSystemScope ?? throw new ArgumentNullException("fileSystemScope");
        }

        public static string[] GetSupportedToolNames()
        {
            return new[]
            {
                ChatFileSystemActions.Tool,
                ActiveWindowScreenshotTool,
                FullScreenScreenshotTool,
                SelectDrawingResourcesFolderTool,
                SelectMaterialLibraryFolderTool
            };
        }

        public bool IsSupported(ChatToolRequest request)
        {
            // A null request is never supported.
            return request != null && Array.IndexOf(GetSupportedToolNames(), request.Tool) >= 0;
        }

        public void ClearUserRequestState()
        {
            // The next active-window capture picks up the foreground window again.
            requestTargetWindow = IntPtr.Zero;
        }

        public void ClearConversationState()
        {
            ClearUserRequestState();
            // Clearing a conversation also resets the current request and the file system scope's
            // conversation state.
            fileSystemScope.ClearConversationState();
        }

        public ChatToolExecutionContext CreateExecutionContext(ChatToolRequest request)
        {
            ChatToolExecutionContext context = new ChatToolExecutionContext();
            if (request.Tool == ActiveWindowScreenshotTool)
            {
                // The target window is fixed when the context is made, not when the capture runs,
                // so focus moving to another window in between does not change what is captured. A
                // handle whose window has since been destroyed is replaced by the current
                // foreground window.
                if (requestTargetWindow == IntPtr.Zero || !NativeMethods.IsWindow(requestTargetWindow))
                {
                    requestTargetWindow = NativeMethods.GetForegroundWindow();
                }
                context.TargetWindowHandle = requestTargetWindow;
                context.TargetWindowTitle = GetWindowTitle(requestTargetWindow);
                return context;
            }
            if (request.Tool != ChatFileSystemActions.Tool)
            {
                return context;
            }

            string action = GetAction(request);
            // Only a select-folder call that names a path gets a folder plan. Without a path it
            // falls through to the general confirmation rules and leaves ToolState unset, so
            // SelectRoot later receives no plan.
            if (action == ChatFileSystemActions.SelectFolder && GetText(request.Arguments, "path").Length > 0)
            {
                // A named folder is added only after the user agrees to the folder plan.
                ChatFolderAccessPlan plan = fileSystemScope.CreateFolderAccessPlan(new[] { GetText(request.Arguments, "path") });
                bool confirm = plan.RequiresConfirmation;
                context.ToolState = plan;
                context.HasConfirmationDecision = true;
                context.IsConfirmationRequired = confirm;
                context.ConfirmationMessage = confirm
                    ? "Allow the assistant to read and change every file in this folder for this chat?" +
                        Environment.NewLine + "\"" + plan.Folders[0] + "\""
                    : "";
                return context;
            }

            // Every other action, and select-folder without a path, uses the confirmation
            // service's rules. No plan is stored for these.
            bool required = confirmationService.IsConfirmationRequired(action, request.Arguments, fileSystemScope);
            context.HasConfirmationDecision = true;
            context.IsConfirmationRequired = required;
            context.ConfirmationMessage = required ? confirmationService.GetMessage(action, request.Arguments) : "";
            return context;
        }

        public Task<ChatToolResultData> ExecuteAsync(ChatToolRequest request, ChatToolExecutionContext context, CancellationToken cancellationToken)
        {
            // Cancellation is checked once before the work starts. Every tool then runs
            // synchronously, and its result is wrapped in a completed task.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                switch (request.Tool)
                {
                    case ActiveWindowScreenshotTool:
                        return Task.FromResult(CaptureActiveWindow(request, context));
                    case FullScreenScreenshotTool:
                        // The virtual screen spans every monitor, and its origin can be negative
                        // when a monitor lies left of or above the primary one.
                        return Task.FromResult(Capture(request, System.Windows.Forms.SystemInformation.VirtualScreen, "screen", ""));
                    case SelectDrawingResourcesFolderTool:
                        return Task.FromResult(SelectFolder(request, "Select the folder with the drawing templates and sheet formats.",
                            DrawingCreationSettingsService.GetTemplatesFolder()));
                    case SelectMaterialLibraryFolderTool:
                        return Task.FromResult(SelectFolder(request, "Select the folder for the custom material library.",
                            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RALROTO", "Materials")));
                    default:
                        return Task.FromResult(ExecuteFileSystem(request, context));
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException ||
                exception is ExternalException || exception is InvalidOperationException)
            {
                return Task.FromResult(CreateFailed(request, exception.Message));
            }
        }

        #region File system

        private ChatToolResultData ExecuteFileSystem(ChatToolRequest request, ChatToolExecutionContext context)
        {
            string action = GetAction(request);
            Dictionary<string, object> arguments = request.Arguments;
            // A confirmation that was required but not yet given fails the action before any of
            // the actions below runs.
            if (context != null && context.IsConfirmationRequired && !context.WasConfirmedByUser)
            {
                return CreateFailed(request, "This file system action requires user confirmation.");
            }

            switch (action)
            {
                case ChatFileSystemActions.GetRoots:
                    return CreateCompleted(request, GetRootsResult());
                case ChatFileSystemActions.SelectFolder:
                    return SelectRoot(request, context);
                case ChatFileSystemActions.List:
                    return List(request, arguments);
                case ChatFileSystemActions.Attributes:
                    return GetAttributes(request, arguments);
                case ChatFileSystemActions.CreateFolder:
                    return RunOnPath(request, GetText(arguments, "path"), path => new List<FileSystemItemResult> { changeService.CreateFolder(path) });
                case ChatFileSystemActions.Rename:
                    return RunOnPath(request, GetText(arguments, "path"),
                        path => new List<FileSystemItemResult> { changeService.Rename(path, GetText(arguments, "new_name")) });
                case ChatFileSystemActions.Copy:
                    return RunOnPaths(request, (paths, destination) => changeService.Copy(paths, destination, JsonObjectReader.GetBool(arguments, "overwrite")));
                case ChatFileSystemActions.Move:
                    return RunOnPaths(request, (paths, destination) => changeService.Move(paths, destination, JsonObjectReader.GetBool(arguments, "overwrite")));
                case ChatFileSystemActions.Delete:
                    return Delete(request, arguments);
                case ChatFileSystemActions.ExtractArchive:
                    return ExtractArchive(request, arguments);
                case ChatFileSystemActions.RunProgram:
                    return RunProgram(request, arguments);
                default:
                    return CreateFailed(request, "Unknown file system action \"" + action + "\".");
            }
        }

        private Dictionary<string, object> GetRootsResult()
        {
            return new Dictionary<string, object>
            {
                { "roots", fileSystemScope.GetRoots().ToArray() },
                { "max_root_count", ChatFileSystemScopeService.MaxRootCount },
                { "full_access", AssistantAccessPolicy.HasFullAccess }
            };
        }

        private ChatToolResultData SelectRoot(ChatToolRequest request, ChatToolExecutionContext context)
        {
            ChatFileSystemRootSelection selection;
            // With no plan, the root is chosen with no path given.
            ChatFolderAccessPlan plan = context?.ToolState as ChatFolderAccessPlan;
            if (plan == null)
            {
                selection = fileSystemScope.SelectRoot(null);
            }
            else
            {
                string error;
                // The plan must apply before a selection is reported. If it fails, its error is
                // returned and nothing is selected.
                if (!fileSystemScope.ApplyAccessPlan(plan, out error)) return CreateFailed(request, error);
                // A folder the chat already covers is reported as reused.
                selection = plan.Folders.Count > 0
                    ? ChatFileSystemRootSelection.Select(plan.Folders[0])
                    : fileSystemScope.SetRoot(GetText(request.Arguments, "path"));
            }
            if (selection.ErrorMessage.Length > 0) return CreateFailed(request, selection.ErrorMessage);

            Dictionary<string, object> result = GetRootsResult();
            result["is_selected"] = selection.IsSelected;
            result["is_reused"] = selection.IsReused;
            result["folder_path"] = selection.FolderPath;
            return CreateCompleted(request, result);
        }

        private ChatToolResultData List(ChatToolRequest request, Dictionary<string, object> arguments)
        {
            string folder;
            string error;
            if (!fileSystemScope.TryGetAllowedPath(GetText(arguments, "path"), out folder, out error)) return CreateFailed(request, error);

            // When max_items is missing, the browse service's default limit applies.
            int? maxItems = JsonObjectReader.GetNullableInt(arguments, "max_items");
            FileSystemListResult list = browseService.GetEntries(
                folder,
                JsonObjectReader.GetBool(arguments, "recursive"),
                GetText(arguments, "pattern"),
                maxItems ?? FileSystemBrowseService.DefaultListItems);
            if (!list.IsSuccess) return CreateFailed(request, list.ErrorMessage);
            return CreateCompleted(request, new Dictionary<string, object>
            {
                { "path", folder },
                { "entries", list.Entries.Select(ToEntry).ToArray() },
                { "truncated", list.WasTruncated }
            });
        }

        private ChatToolResultData GetAttributes(ChatToolRequest request, Dictionary<string, object> arguments)
        {
            List<string> paths;
            string error;
            if (!TryGetAllowedPaths(JsonObjectReader.GetStringList(arguments, "paths"), out paths, out error)) return CreateFailed(request, error);
            return CreateCompleted(request, new Dictionary<string, object>
            {
                { "entries", browseService.GetAttributes(paths).Select(ToEntry).ToArray() }
            });
        }

        private ChatToolResultData Delete(ChatToolRequest request, Dictionary<string, object> arguments)
        {
            List<string> paths;
            string error;
            if (!TryGetAllowedPaths(JsonObjectReader.GetStringList(arguments, "paths"), out paths, out error)) return CreateFailed(request, error);
            return CreateItemsResult(request, changeService.Delete(
                paths, JsonObjectReader.GetBool(arguments, "permanent"), JsonObjectReader.GetBool(arguments, "recursive")));
        }

        private ChatToolResultData ExtractArchive(ChatToolRequest request, Dictionary<string, object> arguments)
        {
            string archive;
            string error;
            if (!fileSystemScope.TryGetAllowedPath(GetText(arguments, "path"), out archive, out error)) return CreateFailed(request, error);
            // Without a destination the archive goes into a new folder of its own name beside it.
            string destinationText = GetText(arguments, "destination_folder");
            if (destinationText.Length == 0)
            {
                // Example: C:\Work\parts.zip extracts into C:\Work\parts. For a path with no
                // parent folder, only the bare name is left, and the scope check below then
                // decides on it.
                destinationText = Path.Combine(Path.GetDirectoryName(archive) ?? "", Path.GetFileNameWithoutExtension(archive));
            }
            string destination;
            // The destination has to pass the same scope check as the archive itself.
            if (!fileSystemScope.TryGetAllowedPath(destinationText, out destination, out error)) return CreateFailed(request, error);

            FileSystemExtractResult result = archiveService.Extract(archive, destination, JsonObjectReader.GetBool(arguments, "overwrite"));
            if (!result.IsSuccess) return CreateFailed(request, result.ErrorMessage);
            return CreateCompleted(request, new Dictionary<string, object>
            {
                { "destination_folder", result.DestinationFolder },
                { "files", result.Files.ToArray() },
                { "skipped", result.Skipped.Select(ToItem).ToArray() }
            });
        }

        private ChatToolResultData RunProgram(ChatToolRequest request, Dictionary<string, object> arguments)
        {
            string programPath = GetText(arguments, "program_path");
            // The path must be rooted and point to an existing file; relative names are never
            // searched for.
            if (!Path.IsPathRooted(programPath) || !File.Exists(programPath))
            {
                return CreateFailed(request, "Program does not exist.");
            }

            // The program is recorded before the process starts, so it stays recorded even if the
            // start throws.
            fileSystemScope.SetApprovedProgram(programPath);
            ProcessStartInfo start = new ProcessStartInfo(programPath, string.Join(" ",
                JsonObjectReader.GetStringList(arguments, "arguments").Select(QuoteArgument)))
            {
                // With shell execution off, the file is started directly rather than opened
                // through a file association. Its own folder becomes the working directory.
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(programPath) ?? ""
            };
            // Disposing the Process object only releases the handle; the program keeps running. If
            // Start returns null, the process id is reported as 0.
            using (Process process = Process.Start(start))
            {
                return CreateCompleted(request, new Dictionary<string, object>
                {
                    { "program_path", programPath },
                    { "process_id", process == null ? 0 : process.Id }
                });
            }
        }

        private ChatToolResultData RunOnPath(ChatToolRequest request, string pathText, Func<string, List<FileSystemItemResult>> run)
        {
            string path;
            string error;
            if (!fileSystemScope.TryGetAllowedPath(pathText, out path, out error)) return CreateFailed(request, error);
            return CreateItemsResult(request, run(path));
        }

        private ChatToolResultData RunOnPaths(ChatToolRequest request, Func<List<string>, string, List<FileSystemItemResult>> run)
        {
            List<string> paths;
            string destination;
            string error;
            // The destination is checked only after every source path passes. error holds the
            // message of whichever check failed first.
            if (!TryGetAllowedPaths(JsonObjectReader.GetStringList(request.Arguments, "paths"), out paths, out error) ||
                !fileSystemScope.TryGetAllowedPath(GetText(request.Arguments, "destination_folder"), out destination, out error))
            {
                return CreateFailed(request, error);
            }
            return CreateItemsResult(request, run(paths, destination));
        }

        /// <summary>
        /// An empty list fails with "No paths were given.". The first path outside the scope stops
        /// the loop and returns its error, leaving fullPaths only partly filled.
        /// </summary>
        private bool TryGetAllowedPaths(List<string> paths, out List<string> fullPaths, out string error)
        {
            fullPaths = new List<string>();
            error = paths.Count == 0 ? "No paths were given." : "";
            foreach (string path in paths)
            {
                string fullPath;
                if (!fileSystemScope.TryGetAllowedPath(path, out fullPath, out error)) return false;
                fullPaths.Add(fullPath);
            }
            // Success requires error to end up empty, which relies on each successful lookup
            // setting it back to empty.
            return error.Length == 0;
        }

        private static ChatToolResultData CreateItemsResult(ChatToolRequest request, List<FileSystemItemResult> items)
        {
            return CreateCompleted(request, new Dictionary<string, object>
            {
                { "items", items.Select(ToItem).ToArray() },
                { "completed_count", items.Count(item => item.IsCompleted) },
                { "skipped_count", items.Count(item => !item.IsCompleted) }
            });
        }

        private static Dictionary<string, object> ToItem(FileSystemItemResult item)
        {
            return new Dictionary<string, object>
            {
                { "path", item.Path },
                { "target_path", item.TargetPath },
                { "completed", item.IsCompleted },
                { "error", item.ErrorMessage }
            };
        }

        private static Dictionary<string, object> ToEntry(FileSystemEntryInfo entry)
        {
            return new Dictionary<string, object>
            {
                { "path", entry.FullPath },
                { "name", entry.Name },
                { "is_folder", entry.IsFolder },
                { "exists", entry.Exists },
                { "size", entry.Length },
                { "last_write_time", entry.Exists ? entry.LastWriteTime.ToUniversalTime().ToString("o") : "" },
                { "attributes", entry.Exists ? entry.Attributes.ToString() : "" }
            };
        }

        private static string QuoteArgument(string argument)
        {
            // Arguments without spaces, tabs or quotes pass as they are; others are wrapped in
            // quotes with inner quotes escaped. For example, say "hi" becomes "say \"hi\"", and an
            // empty argument becomes "" so it still counts as one argument.
            return argument.IndexOfAny(new[] { ' ', '\t', '"' }) < 0 && argument.Length > 0
                ? argument
                : "\"" + argument.Replace("\"", "\\\"") + "\"";
        }

        #endregion

        #region Screen captures and folder pickers

        private ChatToolResultData CaptureActiveWindow(ChatToolRequest request, ChatToolExecutionContext context)
        {
            IntPtr window = context == null ? IntPtr.Zero : context.TargetWindowHandle;
            NativeMethods.Rect bounds;
            if (window == IntPtr.Zero || !NativeMethods.IsWindow(window) || !NativeMethods.GetWindowRect(window, out bounds))
            {
                return CreateFailed(request, "No active window is available.");
            }
            // GetWindowRect gives edges in screen coordinates, so width is Right minus Left.
            Rectangle area = Rectangle.FromLTRB(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
            // context is not null here, because a nonzero handle can only come from it.
            return Capture(request, area, "active_window", context.TargetWindowTitle ?? "");
        }

        private ChatToolResultData Capture(ChatToolRequest request, Rectangle area, string source, string windowTitle)
        {
            // A zero or negative size is rejected here because a Bitmap of that size would throw
            // ArgumentException, which the catch above does not handle.
            if (area.Width <= 0 || area.Height <= 0)
            {
                return CreateFailed(request, "The capture area is empty.");
            }
            using (Bitmap bitmap = new Bitmap(area.Width, area.Height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    // This copies screen pixels, not window contents, so anything drawn over the
                    // target area also appears in the capture.
                    graphics.CopyFromScreen(area.Location, Point.Empty, area.Size);
                }
                // source also names the file: screen.png or active_window.png.
                ChatOperationResult<ChatImageAttachment> image = imageAttachmentService.CreateAttachment(bitmap, source, source + ".png");
                if (!image.IsSuccessful) return CreateFailed(request, image.ErrorMessage);
                return CreateCompleted(request, new Dictionary<string, object>
                {
                    { "image", image.Value.ToPayload() },
                    { "window_title", windowTitle }
                });
            }
        }

        private ChatToolResultData SelectFolder(ChatToolRequest request, string description, string recommendedFolder)
        {
            // An empty result means the user cancelled the picker. This is still a completed call,
            // with is_selected set to false.
            string folder = folderSelectionService.SelectFolder(description, recommendedFolder, null);
            return CreateCompleted(request, new Dictionary<string, object>
            {
                { "is_selected", folder.Length > 0 },
                { "folder_path", folder }
            });
        }

        private static string GetWindowTitle(IntPtr window)
        {
            if (window == IntPtr.Zero) return "";
            // GetWindowText counts the terminating null in maxCount, so titles are cut to at most
            // 511 characters.
            StringBuilder title = new StringBuilder(512);
            NativeMethods.GetWindowText(window, title, title.Capacity);
            return title.ToString();
        }

        #endregion

        private static string GetAction(ChatToolRequest request)
        {
            // Actions are matched case-insensitively, while tool names in IsSupported must match
            // exactly.
            return GetText(request.Arguments, "action").ToLowerInvariant();
        }

        private static string GetText(Dictionary<string, object> arguments, string key)
        {
            return JsonObjectReader.GetString(arguments, key).Trim();
        }

        private static ChatToolResultData CreateCompleted(ChatToolRequest request, Dictionary<string, object> result)
        {
            return ChatToolResultData.CreateCompleted(request.RequestId, request.ToolCallId, result);
        }

        private static ChatToolResultData CreateFailed(ChatToolRequest request, string message)
        {
            // request may be null here, so both ids fall back to empty strings.
            return ChatToolResultData.CreateFailed(request?.RequestId ?? "", request?.ToolCallId ?? "", message);
        }

        private static class NativeMethods
        {
            [StructLayout(LayoutKind.Sequential)]
            internal struct Rect
            {
                public int Left;
                public int Top;
                public int Right;
                public int Bottom;
            }

            [DllImport("user32.dll")]
            internal static extern IntPtr GetForegroundWindow();

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool IsWindow(IntPtr window);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool GetWindowRect(IntPtr window, out Rect rect);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            internal static extern int GetWindowText(IntPtr window, StringBuilder text, int maxCount);
        }
    }
}
