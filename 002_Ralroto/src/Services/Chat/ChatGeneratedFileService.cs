using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Chat;

namespace ralroto.Services.Chat
{
    /// <summary>
    /// Downloads files the assistant generated (chat/files/{file_id}) to a place the user chose,
    /// or to a temporary folder to open them.
    /// </summary>
    internal sealed class ChatGeneratedFileService
    {
        internal const long MaxDownloadBytes = 100L * 1024L * 1024L;
        // Files that would run code when opened are only saved, never opened from the chat.
        private static readonly string[] RunnableExtensions =
        {
            ".exe", ".com", ".bat", ".cmd", ".msi", ".ps1", ".vbs", ".vbe", ".js", ".jse", ".wsf", ".scr", ".lnk", ".hta", ".reg", ".cpl", ".jar"
        };
        private readonly ChatApiClient apiClient;

        public ChatGeneratedFileService(ChatApiClient apiClient)
        {
            this.apiClient = apiClient;
        }

        public static string GetSafeFileName(ChatFileAttachment file)
        {
            string name = (file?.Name ?? "").Replace('/', '\\').Split('\\').Last().Trim();
            foreach (char invalid in Path.GetInvalidFileNameChars()) name = name.Replace(invalid, '_');
            return name.Trim('.', ' ').Length == 0 ? "file" : name;
        }

        public static bool CanOpen(ChatFileAttachment file)
        {
            return file != null && file.IsDownloadable() &&
                !RunnableExtensions.Contains(Path.GetExtension(GetSafeFileName(file)), StringComparer.OrdinalIgnoreCase);
        }

        public Task<ChatOperationResult<string>> SaveAsync(
            ChatLoginSession session, ChatFileAttachment file, string filename, CancellationToken cancellationToken)
        {
            return DownloadAsync(session, file, filename, cancellationToken);
        }

        public async Task<ChatOperationResult<string>> OpenAsync(
            ChatLoginSession session, ChatFileAttachment file, CancellationToken cancellationToken)
        {
            if (!CanOpen(file))
            {
                return ChatOperationResult<string>.Failure("This file can only be saved.", "file_not_openable");
            }
            string folder = Path.Combine(Path.GetTempPath(), "RALROTO", "ChatFiles", Guid.NewGuid().ToString("N"));
            ChatOperationResult<string> result = await DownloadAsync(
                session, file, Path.Combine(folder, GetSafeFileName(file)), cancellationToken);
            if (!result.IsSuccessful) return result;
            try
            {
                Process.Start(new ProcessStartInfo(result.Value) { UseShellExecute = true });
                return result;
            }
            catch (Exception exception) when (exception is System.ComponentModel.Win32Exception || exception is InvalidOperationException)
            {
                return ChatOperationResult<string>.Failure("No program opens this file.", "file_open_failed");
            }
        }

        /// <summary>The download goes to a temporary file first, so a failed one leaves no partial file.</summary>
        private async Task<ChatOperationResult<string>> DownloadAsync(
            ChatLoginSession session, ChatFileAttachment file, string filename, CancellationToken cancellationToken)
        {
            if (session == null || !session.IsValid())
            {
                return ChatOperationResult<string>.Failure("Sign in to download files.", "UNAUTHENTICATED");
            }
            if (file == null || !file.IsDownloadable())
            {
                return ChatOperationResult<string>.Failure("File unavailable.", "file_unavailable");
            }
            string partial = filename + ".part";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));
                ChatApiResult result;
                using (FileStream stream = new FileStream(partial, FileMode.Create, FileAccess.Write))
                {
                    result = await apiClient.DownloadAsync(
                        "chat/files/" + Uri.EscapeDataString(file.FileId), session.AccessToken, stream, MaxDownloadBytes, cancellationToken);
                }
                if (!result.IsSuccessful)
                {
                    File.Delete(partial);
                    return ChatOperationResult<string>.Failure(result.Message, result.ErrorCode);
                }
                if (File.Exists(filename)) File.Delete(filename);
                File.Move(partial, filename);
                return ChatOperationResult<string>.Success(filename);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                return ChatOperationResult<string>.Failure("The file could not be written.", "file_write_failed");
            }
        }
    }
}
