/*
 * Keeps planner attachments on the local disk. GetLocalFileAsync returns the path of a received
 * file and downloads it into a per-attachment folder under Files only when no copy of the expected
 * size is already there. GetThumbnailAsync keeps a thumbnail file beside that copy. Pasted images
 * are written by SaveOutgoingFile into a fresh folder under Outgoing and removed again by
 * DeleteOutgoingFile. The first instance created in a process starts a background sweep that
 * deletes folders whose last write time is past their lifetime, and Touch moves a folder's time
 * forward whenever a cached copy is served. OpenFile and SaveCopy act on paths the cache returned
 * and report failures as results rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.TaskPlanner;
using ralroto.Services.Chat;

namespace ralroto.Services.TaskPlanner
{
    /// <summary>
    /// The client's disk cache for planner files. It serves two purposes:
    /// - received attachments live in
    ///   %LocalAppData%\RALROTO\TaskPlanner\Files\{attachmentId}\{displayName}, so unchanged files are
    ///   only downloaded once and opening them happens locally,
    /// - pasted images wait in the Outgoing folder until they are sent.
    /// Received files are recreatable, so deleting their folder never loses anything.
    /// </summary>
    internal sealed class MessageAttachmentCache
    {
        /// <summary>
        /// Public error code that OpenFile returns both for a forbidden type and for a start that
        /// failed.
        /// </summary>
        public const string OpenFailedErrorCode = "PLANFILE_OPEN_FAILED";

        /// <summary>
        /// Stored in the attachment's own folder, so the cleanup that deletes that folder removes
        /// the thumbnail together with the file.
        /// </summary>
        private const string ThumbnailFileName = ".thumbnail";
        /// <summary>
        /// Downloads are written to the target path plus this suffix and renamed only after
        /// success, so a file at the final path has been received completely.
        /// </summary>
        private const string PartialSuffix = ".part";
        /// <summary>
        /// Compared with a folder's last write time in DeleteOldFolders: a received-file folder
        /// that has not been written or touched for more than 30 days is deleted.
        /// </summary>
        private static readonly TimeSpan CacheLifetime = TimeSpan.FromDays(30);
        /// <summary>
        /// Staging folders for pasted images are deleted once their last write is more than one day
        /// old.
        /// </summary>
        private static readonly TimeSpan OutgoingLifetime = TimeSpan.FromDays(1);

        /// <summary>
        /// Shared by every instance. It stays 0 until StartCleanupOnce swaps in 1, which lets only
        /// the first constructor call start the sweep.
        /// </summary>
        private static int isCleanupStarted;

        private readonly TaskPlannerApiClient api;
        private readonly int businessAccountId;
        /// <summary>
        /// Holds in-flight downloads keyed by attachment id, compared case-sensitively. Access is
        /// guarded by locking the dictionary itself, and each entry is removed when its task ends.
        /// </summary>
        private readonly Dictionary<string, Task<ChatOperationResult<string>>> downloads =
            new Dictionary<string, Task<ChatOperationResult<string>>>(StringComparer.Ordinal);

        public MessageAttachmentCache(TaskPlannerApiClient api, int businessAccountId)
        {
            this.api = api ?? throw new ArgumentNullException(nameof(api));
            this.businessAccountId = businessAccountId;
            // Every construction calls this, but only the first one in the process starts any
            // work.
            StartCleanupOnce();
        }

        public static string GetRootFolder()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "RALROTO", "TaskPlanner");
        }

        private static string GetFilesFolder()
        {
            return Path.Combine(GetRootFolder(), "Files");
        }

        private static string GetOutgoingFolder()
        {
            return Path.Combine(GetRootFolder(), "Outgoing");
        }

        public static string GetCachedFilePath(TaskPlannerAttachment attachment)
        {
            // The attachment name passes through the safe-name rule, so the file on disk may be
            // named differently from the attachment.
            return Path.Combine(GetAttachmentFolder(attachment.Id), MessageAttachmentRules.GetSafeFileName(attachment.Name));
        }

        private static string GetAttachmentFolder(string attachmentId)
        {
            // The id also passes through the safe-name rule before it becomes a folder name.
            return Path.Combine(GetFilesFolder(), MessageAttachmentRules.GetSafeFileName(attachmentId));
        }

        /// <summary>
        /// The local path of an attachment; downloads it first when it is not in the cache. Concurrent
        /// requests for one attachment share the same download, so every caller shows the same progress.
        /// </summary>
        public Task<ChatOperationResult<string>> GetLocalFileAsync(TaskPlannerAttachment attachment, IProgress<long> progress)
        {
            if (attachment == null)
            {
                throw new ArgumentNullException(nameof(attachment));
            }

            var id = attachment.Id;
            Task<ChatOperationResult<string>> task;
            // Lookup and insert happen under one lock, so two concurrent calls for the same id
            // cannot both start a download.
            lock (downloads)
            {
                if (downloads.TryGetValue(id, out task))
                {
                    // A caller that joins a running download gets the existing task. The progress
                    // reporter passed with this call is not used; only the one given by the call
                    // that started the download receives reports.
                    return task;
                }

                // The async method runs synchronously up to its first await, and that happens
                // inside the lock. When a valid cached copy exists, the task is already complete
                // at this point.
                task = DownloadToCacheAsync(attachment, progress);
                downloads[id] = task;
            }

            // The entry is removed once the download has finished, whatever its outcome.
            task.ContinueWith(_ =>
            {
                lock (downloads)
                {
                    downloads.Remove(id);
                }
            }, TaskScheduler.Default);

            // Every caller for the same download receives the same task instance, including its
            // result.
            return task;
        }

        private async Task<ChatOperationResult<string>> DownloadToCacheAsync(TaskPlannerAttachment attachment, IProgress<long> progress)
        {
            var path = GetCachedFilePath(attachment);
            // Validity is judged only by the byte length matching SizeBytes. A copy of the same
            // length is reused without reading its content.
            if (IsCachedCopyValid(path, attachment.SizeBytes))
            {
                // Refreshes the folder time, so the 30-day cleanup counts from this use.
                Touch(path);
                return ChatOperationResult<string>.Success(path);
            }

            // Example: ...\Files\{id}\report.pdf is downloaded into ...\report.pdf.part first.
            var partialPath = path + PartialSuffix;
            ChatOperationResult<bool> result;
            try
            {
                // Creates the attachment folder when it is missing and does nothing when it
                // exists.
                Directory.CreateDirectory(Path.GetDirectoryName(path));

                // FileMode.Create truncates any leftover partial file from an earlier attempt.
                using (var stream = new FileStream(partialPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // The using block closes the stream before the rename below, because a file
                    // still open for writing cannot be moved.
                    result = await api.DownloadAttachmentAsync(businessAccountId, attachment.Id, stream, progress, CancellationToken.None);
                }

                if (result.IsSuccessful)
                {
                    // Only a successful download replaces the cached copy. An unsuccessful one
                    // leaves the partial file for the removal further down.
                    ReplaceFile(partialPath, path);
                }
            }
            catch (Exception exception) when (IsFileException(exception))
            {
                Trace.TraceWarning("[PLANFILE-001] Attachment could not be saved to the cache. " + exception.GetType().Name);
                // Any partially written data is removed, so the next request starts fresh.
                TryDelete(partialPath);
                return ChatOperationResult<string>.Failure(
                    TaskPlannerText.Get("Attachments.CacheWriteFailedText", "The file can't be saved on this computer."),
                    "PLANFILE_WRITE_FAILED");
            }

            // An error from the API is passed on with its own message and code, after the partial
            // file has been removed.
            if (!result.IsSuccessful)
            {
                TryDelete(partialPath);
                return ChatOperationResult<string>.Failure(result.ErrorMessage, result.ErrorCode);
            }

            return ChatOperationResult<string>.Success(path);
        }

        /// <summary>The thumbnail belongs to the attachment and lives inside its folder.</summary>
        public async Task<byte[]> GetThumbnailAsync(TaskPlannerAttachment attachment)
        {
            // Returns null without touching the disk or the network when there is no thumbnail or
            // the attachment is deleted.
            if (attachment == null || !attachment.HasThumbnail || attachment.IsDeleted)
            {
                return null;
            }

            var path = Path.Combine(GetAttachmentFolder(attachment.Id), ThumbnailFileName);
            // The disk read runs on the thread pool. A missing or unreadable file yields null and
            // falls through to a download.
            var cached = await Task.Run(() => TryReadAllBytes(path));
            if (cached != null)
            {
                return cached;
            }

            using (var stream = new MemoryStream())
            {
                // The thumbnail is received into memory rather than onto disk, so a failed
                // download leaves no file behind.
                var result = await api.DownloadThumbnailAsync(businessAccountId, attachment.Id, stream, CancellationToken.None);
                if (!result.IsSuccessful)
                {
                    Trace.TraceWarning("[PLANFILE-002] Attachment thumbnail could not be loaded. " + result.ErrorCode);
                    return null;
                }

                var bytes = stream.ToArray();
                // Writing is best effort: a failure is only traced, and the bytes are still
                // returned.
                await Task.Run(() => TryWriteAllBytes(path, bytes));
                return bytes;
            }
        }

        private static bool IsCachedCopyValid(string path, long expectedSize)
        {
            try
            {
                var info = new FileInfo(path);
                // A missing file gives Exists false, and an unusable path lands in the catch; both
                // count as not cached.
                return info.Exists && info.Length == expectedSize;
            }
            catch (Exception exception) when (IsFileException(exception))
            {
                return false;
            }
        }

        /// <summary>
        /// Opens a local copy with the associated program. Forbidden executable types are only ever
        /// saved, never started.
        /// </summary>
        public static ChatOperationResult<bool> OpenFile(string path)
        {
            // The check runs on the path before any start attempt, so forbidden types never reach
            // Process.Start.
            if (MessageAttachmentRules.IsForbiddenFile(path))
            {
                return ChatOperationResult<bool>.Failure(
                    TaskPlannerText.Get("Attachments.OpenForbiddenText", "This type of file can't be opened from the chat. Use Save as instead."),
                    OpenFailedErrorCode);
            }

            try
            {
                // UseShellExecute makes Windows open the file with the program associated with its
                // extension.
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                return ChatOperationResult<bool>.Success(true);
            }
            catch (Exception exception) when (
                exception is Win32Exception ||
                exception is InvalidOperationException ||
                exception is FileNotFoundException)
            {
                Trace.TraceWarning("[PLANFILE-003] Attachment could not be opened. " + exception.GetType().Name);
                return ChatOperationResult<bool>.Failure(
                    TaskPlannerText.Get("Attachments.OpenFailedText", "Windows couldn't open the file. Use Save as to keep a copy."),
                    OpenFailedErrorCode);
            }
        }

        public static ChatOperationResult<bool> SaveCopy(string sourcePath, string targetPath)
        {
            try
            {
                // The true argument overwrites an existing file at the target.
                File.Copy(sourcePath, targetPath, true);
                return ChatOperationResult<bool>.Success(true);
            }
            catch (Exception exception) when (IsFileException(exception))
            {
                Trace.TraceWarning("[PLANFILE-004] Attachment copy could not be saved. " + exception.GetType().Name);
                return ChatOperationResult<bool>.Failure(
                    TaskPlannerText.Get("Attachments.SaveFailedText", "The file couldn't be saved there. Choose another folder."),
                    "PLANFILE_WRITE_FAILED");
            }
        }

        /// <summary>
        /// Pasted images are kept here in a folder of their own until they are sent.
        /// </summary>
        public ChatOperationResult<string> SaveOutgoingFile(string fileName, byte[] bytes)
        {
            var folder = GetOutgoingFolder();
            // Every pasted image gets its own folder, named by a new GUID in its 32-digit form
            // without hyphens. Two images with the same name therefore do not collide, and the
            // folder can later be deleted as a whole.
            var target = Path.Combine(folder, Guid.NewGuid().ToString("N"), MessageAttachmentRules.GetSafeFileName(fileName));
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // A null byte array writes an empty file.
                File.WriteAllBytes(target, bytes ?? new byte[0]);
                return ChatOperationResult<string>.Success(target);
            }
            catch (Exception exception) when (IsFileException(exception))
            {
                Trace.TraceWarning("[PLANFILE-005] Pasted image could not be saved. " + exception.GetType().Name);
                return ChatOperationResult<string>.Failure(
                    TaskPlannerText.Get("Attachments.CacheWriteFailedText", "The file can't be saved on this computer."),
                    "PLANFILE_WRITE_FAILED");
            }
        }

        public void DeleteOutgoingFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            // Only files created by SaveOutgoingFile may be removed – a regular attachment path must never be.
            var folder = Path.GetDirectoryName(path) ?? "";
            // The trailing separator requires the parent folder to lie below Outgoing, not to be
            // Outgoing itself. Example: Outgoing\abc\image.png has the parent Outgoing\abc and is
            // removed with that folder. Outgoing\image.png has the parent Outgoing and is skipped,
            // as is any path outside it. Case is ignored.
            if (!folder.StartsWith(GetOutgoingFolder() + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            try
            {
                // The whole GUID folder is deleted recursively, not only the file.
                Directory.Delete(folder, true);
            }
            catch (Exception exception) when (IsFileException(exception))
            {
                Trace.TraceWarning("[PLANFILE-006] Temporary attachment could not be deleted. " + exception.GetType().Name);
            }
        }

        // ---- maintenance ------------------------------------------------------------------

        /// <summary> Runs once per process and never blocks the UI startup. Deletes cache folders that
        /// have not been used for a while; received files stay available until then, staged files
        /// only until a day has passed.
        /// </summary>
        private static void StartCleanupOnce()
        {
            // Interlocked.Exchange returns the previous value atomically, so among concurrent
            // constructors only one sees 0.
            if (Interlocked.Exchange(ref isCleanupStarted, 1) == 1)
            {
                return;
            }

            // Runs on the thread pool and is not awaited, so the constructor returns right away.
            Task.Run(() =>
            {
                DeleteOldFolders(GetFilesFolder(), CacheLifetime);
                // The two sweeps are separate calls, so a failure in the first one still lets the
                // Outgoing sweep run.
                DeleteOldFolders(GetOutgoingFolder(), OutgoingLifetime);
            });
        }

        private static void DeleteOldFolders(string root, TimeSpan lifetime)
        {
            try
            {
                if (!Directory.Exists(root))
                {
                    return;
                }

                // Example: with the 30-day lifetime, a folder last written 31 days ago is older
                // than the threshold and is deleted; one written 29 days ago stays.
                var threshold = DateTime.UtcNow - lifetime;
                // The catch sits outside the loop, so a file error on one folder ends the sweep of
                // this root for the current run.
                foreach (var folder in Directory.GetDirectories(root))
                {
                    // Touch() refreshes the modification time every time the cache serves a file.
                    if (Directory.GetLastWriteTimeUtc(folder) < threshold)
                    {
                        // Deletes the folder with everything in it, including the thumbnail and
                        // any partial file.
                        Directory.Delete(folder, true);
                    }
                }
            }
            catch (Exception exception) when (IsFileException(exception))
            {
                Trace.TraceWarning("[PLANFILE-007] Old chat files could not be cleaned up. " + exception.GetType().Name);
            }
        }

        private static void Touch(string path)
        {
            try
            {
                // The time is set on the folder rather than on the file, because the sweep judges
                // folders.
                Directory.SetLastWriteTimeUtc(Path.GetDirectoryName(path), DateTime.UtcNow);
            }
            catch (Exception exception) when (IsFileException(exception))
            {
                Trace.TraceWarning("[PLANFILE-008] Cached attachment date could not be updated. " + exception.GetType().Name);
            }
        }

        /// <summary>
        /// .NET 4.8 cannot overwrite a file by a move, so the old copy is removed first. A failed
        /// download never reaches this point because the partial file is deleted.
        /// </summary>
        private static void ReplaceFile(string source, string target)
        {
            if (File.Exists(target))
            {
                File.Delete(target);
            }
            File.Move(source, target);
        }

        private static byte[] TryReadAllBytes(string path)
        {
            try
            {
                // Returns null both for a missing file and for a read error, and callers treat the
                // two alike.
                return File.Exists(path) ? File.ReadAllBytes(path) : null;
            }
            catch (Exception exception) when (IsFileException(exception))
            {
                return null;
            }
        }

        private static void TryWriteAllBytes(string path, byte[] bytes)
        {
            try
            {
                // The folder may have been removed by the cleanup since the download, so it is
                // created again.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, bytes);
            }
            catch (Exception exception) when (IsFileException(exception))
            {
                Trace.TraceWarning("[PLANFILE-010] Attachment thumbnail could not be cached. " + exception.GetType().Name);
            }
        }

        private static void TryDelete(string path)
        {
            try
            {
                // A missing file is not an error; nothing happens.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception exception) when (IsFileException(exception))
            {
                Trace.TraceWarning("[PLANFILE-011] Partial attachment could not be deleted. " + exception.GetType().Name);
            }
        }

        private static bool IsFileException(Exception exception)
        {
            // ArgumentException and NotSupportedException cover malformed paths, so a bad name or
            // id becomes a reported failure rather than an exception.
            return exception is IOException ||
                   exception is UnauthorizedAccessException ||
                   exception is ArgumentException ||
                   exception is NotSupportedException ||
                   exception is System.Security.SecurityException;
        }
    }
}
