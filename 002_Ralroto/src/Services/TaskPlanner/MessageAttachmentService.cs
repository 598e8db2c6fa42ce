/*
 * Moves attachments for one business account from local file to server. CreateDraft and
 * CreateDraftFromPng turn a path or a pasted PNG into a MessageAttachmentDraft. A draft fails at
 * once when it is a folder or unreadable; otherwise a thumbnail is started in the background.
 * UploadAsync re-checks the file against the current storage limits, waits for one of two upload
 * slots and sends the file with its thumbnail, recording progress, success or failure on the
 * draft. Discard and CompleteSent end a draft and delete staged paste files; Discard also removes
 * any attachment already uploaded. Storage figures are refreshed at most every 30 seconds unless
 * forced and announced through StorageChanged.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.TaskPlanner;
using ralroto.Services.Chat;

namespace ralroto.Services.TaskPlanner
{
    /// <summary>
    /// Owns the attachment lifecycle for one opened business account: cache, storage limits, thumbnails
    /// and the uploads of drafts. A draft is created first, so local picks and pasted images
    /// can be rendered immediately, and then its upload is started.
    /// </summary>
    internal sealed class MessageAttachmentService
    {
        /// <summary>
        /// At most two drafts send at the same time; further calls wait in UploadAsync for a free
        /// slot.
        /// </summary>
        private const int ParallelUploads = 2;
        private static readonly TimeSpan StorageRefreshInterval = TimeSpan.FromSeconds(30);

        private readonly TaskPlannerApiClient api;
        private readonly int businessAccountId;
        private readonly SemaphoreSlim uploadSlots = new SemaphoreSlim(ParallelUploads);
        /// <summary>
        /// MinValue makes the first RefreshStorageAsync call load regardless of the interval.
        /// </summary>
        private DateTime storageLoadedAt = DateTime.MinValue;

        public MessageAttachmentService(TaskPlannerApiClient api, int businessAccountId)
        {
            this.api = api ?? throw new ArgumentNullException(nameof(api));
            this.businessAccountId = businessAccountId;
            // One cache instance per service; its constructor is also where the process-wide
            // cleanup may start.
            Cache = new MessageAttachmentCache(api, businessAccountId);
        }

        public event EventHandler StorageChanged;

        /// <summary>The shared disk cache – chat downloads and local staging go through it.</summary>
        public MessageAttachmentCache Cache { get; }

        /// <summary>
        /// Null until storage is loaded or arrives with an upload or delete result.
        /// </summary>
        public TaskPlannerStorage Storage { get; private set; }

        // ---- drafts -----------------------------------------------------------------------

        /// <summary>Stages a local file as a draft. A folder becomes a failed draft with its explanation.</summary>
        public MessageAttachmentDraft CreateDraft(string filePath, bool isTemporaryFile)
        {
            // The trailing separator is trimmed, so a folder path like C:\Docs\Reports\ yields the
            // name Reports instead of an empty string.
            var fileName = Path.GetFileName((filePath ?? "").TrimEnd(Path.DirectorySeparatorChar));

            // Directory.Exists returns false for a null path, which then fails below as
            // unreadable.
            if (Directory.Exists(filePath))
            {
                // A folder draft is never marked temporary, so discarding it cannot delete
                // anything.
                var folderDraft = new MessageAttachmentDraft(filePath, fileName, 0, false);
                folderDraft.SetFailed(
                    TaskPlannerText.Get("Attachments.FolderText", "Folders can't be sent. Zip the folder and attach the archive."),
                    null);
                return folderDraft;
            }

            MessageAttachmentDraft draft;
            try
            {
                // The size is read once here; later changes to the file are not reflected in
                // SizeBytes.
                draft = new MessageAttachmentDraft(filePath, fileName, new FileInfo(filePath).Length, isTemporaryFile);
            }
            catch (Exception exception) when (IsFileException(exception))
            {
                System.Diagnostics.Trace.TraceWarning(
                    "[PLANATTACH-001] Attachment file could not be read. " + exception.GetType().Name);

                // A failed draft still carries the path and name, so it can be shown together with
                // its error.
                draft = new MessageAttachmentDraft(filePath, fileName, 0, isTemporaryFile);
                draft.SetFailed(
                    TaskPlannerText.Get("Attachments.FileUnavailableText", "The file can't be read."),
                    null);
                return draft;
            }

            // The preview follows the draft in the background; the draft itself is already sendable.
            PrepareThumbnailAsync(draft);

            return draft;
        }

        public MessageAttachmentDraft CreateDraftFromPng(byte[] png)
        {
            // The name comes from local time to the second. Pastes within the same second share a
            // name, but SaveOutgoingFile gives each one its own folder.
            var fileName = "image-" + DateTime.Now.ToString("yyyyMMdd-HHmmss", System.Globalization.CultureInfo.InvariantCulture) + ".png";
            var saved = Cache.SaveOutgoingFile(fileName, png);
            if (!saved.IsSuccessful)
            {
                // A failed paste has an empty path, which UploadAsync later treats as having
                // nothing to upload.
                var failedDraft = new MessageAttachmentDraft("", fileName, png?.Length ?? 0, false);
                failedDraft.SetFailed(saved.ErrorMessage, saved.ErrorCode);
                return failedDraft;
            }

            // The staged file is marked temporary, so Discard and CompleteSent delete its folder.
            return CreateDraft(saved.Value, true);
        }

        /// <summary>Returns the violated limit for a candidate; null when it may be staged.</summary>
        public string GetProblem(MessageAttachmentDraft draft, out string errorCode)
        {
            errorCode = null;
            // Storage may still be null here and is passed to the rules as it is.
            return draft == null
                ? null
                : MessageAttachmentRules.GetFileProblem(draft.FileName, draft.SizeBytes, Storage, out errorCode);
        }

        private async Task PrepareThumbnailAsync(MessageAttachmentDraft draft)
        {
            // Only file types that the rules accept for thumbnails are decoded.
            if (!MessageAttachmentRules.CanCreateThumbnail(draft.FileName))
            {
                return;
            }

            var path = draft.FilePath;
            // Decoding runs on the thread pool. A null result is ignored by SetThumbnail.
            var thumbnail = await Task.Run(() => MessageAttachmentThumbnail.CreateFromFile(path));
            draft.SetThumbnail(thumbnail);
        }

        // ---- uploads ----------------------------------------------------------------------

        /// <summary>Uploads a staged draft. Failures stay on the draft so it can be retried or discarded.</summary>
        public async Task UploadAsync(MessageAttachmentDraft draft, int conversationId)
        {
            // An already uploaded or discarded draft is left alone; a failed draft may be uploaded
            // again.
            if (draft == null || draft.Status == MessageAttachmentDraftStatus.Uploaded || draft.IsDiscarded)
            {
                return;
            }
            // A draft with no local file, or a folder, cannot be fixed by uploading again.
            if (draft.FilePath.Length == 0 || Directory.Exists(draft.FilePath))
            {
                return;
            }

            // The server limits may have changed since the draft was staged.
            var problem = GetProblem(draft, out var code);
            if (problem != null)
            {
                // The failure keeps the limit's error code, so the draft is not treated as a
                // retryable technical failure.
                draft.SetFailed(problem, code);
                return;
            }

            // Resets progress and error and creates a fresh cancellation source; Discard cancels
            // this token.
            var ct = draft.StartUpload();
            try
            {
                // A discard while waiting for a slot cancels the wait. The method then returns
                // without a Release, since no slot was taken, and the draft keeps its Waiting
                // status.
                await uploadSlots.WaitAsync(ct);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            try
            {
                await SendDraftAsync(draft, conversationId, ct);
            }
            finally
            {
                // The slot is released whatever SendDraftAsync does, including when it throws.
                uploadSlots.Release();
            }
        }

        private async Task SendDraftAsync(MessageAttachmentDraft draft, int conversationId, CancellationToken ct)
        {
            // The status moves to Uploading only after a slot is obtained, so drafts still queued
            // show as Waiting.
            draft.SetUploading();

            if (draft.Thumbnail == null)
            {
                // Awaited here, unlike in CreateDraft, so a thumbnail can go with the upload when
                // the background one has not yet arrived. A file that yields no thumbnail is
                // uploaded without one.
                await PrepareThumbnailAsync(draft);
            }

            var thumbnail = draft.Thumbnail;
            // Progress<long> captures the current synchronization context, so SetProgress runs
            // there. Its reports are ignored once the status has left Uploading.
            var progress = new Progress<long>(draft.SetProgress);
            var result = await api.UploadAttachmentAsync(
                businessAccountId, conversationId,
                draft.FilePath, draft.FileName,
                thumbnail?.Bytes, thumbnail?.ContentType,
                progress, ct);

            // Checked before the result is applied, so a discarded draft never reaches Uploaded or
            // Failed.
            if (draft.IsDiscarded)
            {
                // The upload finished after the draft was removed – the new attachment must not survive.
                DiscardUploaded(result);
                return;
            }

            // A successful response without an attachment is handled as a failure.
            if (!result.IsSuccessful || result.Value?.Attachment == null)
            {
                System.Diagnostics.Trace.TraceWarning(
                    "[PLANATTACH-002] Attachment could not be uploaded. " + result.ErrorCode);

                draft.SetFailed(result.ErrorMessage, result.ErrorCode);

                if (result.ErrorCode == "PLANNER_STORAGE_QUOTA_EXCEEDED")
                {
                    // Started without awaiting. force bypasses the 30-second interval, so the
                    // limits are fresh for the next GetProblem.
                    _ = RefreshStorageAsync(force: true);
                }
                return;
            }

            // Storage from the upload response replaces the stored figures before the draft is
            // marked Uploaded.
            ApplyStorage(result.Value.Storage);
            draft.SetUploaded(result.Value.Attachment.Id);
        }

        /// <summary>Removes a staged or pasted file. A finished upload is deleted on the server too.</summary>
        public void Discard(MessageAttachmentDraft draft)
        {
            if (draft == null || draft.IsDiscarded)
            {
                return;
            }

            // The id is read before Discard changes the draft, and only for an Uploaded draft. A
            // draft still uploading is handled when its upload returns in SendDraftAsync.
            var uploadedId = draft.Status == MessageAttachmentDraftStatus.Uploaded ? draft.AttachmentId : null;
            draft.Discard();

            if (draft.IsTemporaryFile)
            {
                // Only temporary files are deleted, and DeleteOutgoingFile ignores paths outside
                // the Outgoing folder.
                Cache.DeleteOutgoingFile(draft.FilePath);
            }
            if (uploadedId != null)
            {
                // Not awaited; a failure is only traced.
                _ = DeleteUnsentAsync(uploadedId);
            }
        }

        /// <summary>After a successful send: the cached original is no longer needed.</summary>
        public void CompleteSent(MessageAttachmentDraft draft)
        {
            if (draft == null)
            {
                return;
            }

            // Marks the draft discarded like Discard does, but leaves the server attachment in
            // place.
            draft.Discard();
            if (draft.IsTemporaryFile)
            {
                Cache.DeleteOutgoingFile(draft.FilePath);
            }
        }

        private void DiscardUploaded(ChatOperationResult<TaskPlannerAttachmentResult> result)
        {
            // Only a successful result carries an id to delete; a failed upload created nothing to
            // remove.
            var attachmentId = result.IsSuccessful ? result.Value?.Attachment?.Id : null;
            if (attachmentId != null)
            {
                _ = DeleteUnsentAsync(attachmentId);
            }
        }

        private async Task DeleteUnsentAsync(string attachmentId)
        {
            var deleted = await DeleteAsync(attachmentId);
            if (!deleted.IsSuccessful)
            {
                System.Diagnostics.Trace.TraceWarning(
                    "[PLANATTACH-003] Unsent attachment could not be deleted. " + deleted.ErrorCode);
            }
        }

        public async Task<ChatOperationResult<TaskPlannerAttachmentResult>> DeleteAsync(string attachmentId)
        {
            // Uses no cancellation token, so the delete runs to the end once started.
            var result = await api.DeleteAttachmentAsync(businessAccountId, attachmentId, CancellationToken.None);
            if (result.IsSuccessful)
            {
                // The storage returned with a delete replaces the current figures when it is
                // present.
                ApplyStorage(result.Value?.Storage);
            }
            return result;
        }

        // ---- storage ----------------------------------------------------------------------

        public async Task RefreshStorageAsync(bool force)
        {
            // Example: after a load at time T, a call at T+10s without force returns at once; a
            // call at T+31s loads again.
            if (!force && DateTime.UtcNow - storageLoadedAt < StorageRefreshInterval)
            {
                return;
            }

            // Set before the await, so calls made while the request is running also see a fresh
            // time and skip.
            storageLoadedAt = DateTime.UtcNow;
            var result = await api.GetStorageAsync(businessAccountId, CancellationToken.None);
            if (!result.IsSuccessful)
            {
                System.Diagnostics.Trace.TraceWarning(
                    "[PLANATTACH-004] Planner storage could not be loaded. " + result.ErrorCode);
                // Reset so that the next call retries instead of waiting out the interval.
                storageLoadedAt = DateTime.MinValue;
                return;
            }

            ApplyStorage(result.Value);
        }

        public void ApplyStorage(TaskPlannerStorage storage)
        {
            if (storage == null)
            {
                return;
            }

            Storage = storage;
            // Storage figures from a refresh, an upload or a delete all restart the refresh
            // interval.
            storageLoadedAt = DateTime.UtcNow;
            // Raised on the thread that applied the storage.
            StorageChanged?.Invoke(this, EventArgs.Empty);
        }

        private static bool IsFileException(Exception exception)
        {
            return exception is IOException ||
                   exception is UnauthorizedAccessException ||
                   exception is ArgumentException ||
                   exception is NotSupportedException ||
                   exception is System.Security.SecurityException;
        }
    }

    /// <summary>
    /// One staged attachment in the composer: a local file or pasted image that is rendered and
    /// uploaded independently of the message text.
    /// </summary>
    internal sealed class MessageAttachmentDraft
    {
        /// <summary>
        /// Replaced on each StartUpload; Discard cancels the most recent one.
        /// </summary>
        private CancellationTokenSource cancellation;

        public MessageAttachmentDraft(string filePath, string fileName, long sizeBytes, bool isTemporaryFile)
        {
            // A null path becomes empty, which UploadAsync treats as nothing to upload.
            FilePath = filePath ?? "";
            // Blank names fall back to "file".
            FileName = string.IsNullOrWhiteSpace(fileName) ? "file" : fileName;
            // Negative sizes are clamped to zero.
            SizeBytes = Math.Max(0, sizeBytes);
            IsTemporaryFile = isTemporaryFile;
        }

        public event EventHandler Changed;

        public string FilePath { get; }
        public string FileName { get; }
        public long SizeBytes { get; }

        /// <summary>Pasted images live in a temporary folder and are deleted with the draft.</summary>
        public bool IsTemporaryFile { get; }

        public MessageAttachmentDraftStatus Status { get; private set; }
        public long UploadedBytes { get; private set; }
        public string ErrorText { get; private set; }

        /// <summary>Stable code; null means the failure was technical and may be retried.</summary>
        public string ErrorCode { get; private set; }

        public string AttachmentId { get; private set; }
        public MessageAttachmentThumbnail Thumbnail { get; private set; }
        public bool IsDiscarded { get; private set; }

        /// <summary>
        /// True for both end states; the initial state, Waiting and Uploading count as unfinished.
        /// </summary>
        public bool IsFinished =>
            Status == MessageAttachmentDraftStatus.Uploaded || Status == MessageAttachmentDraftStatus.Failed;

        internal CancellationToken StartUpload()
        {
            cancellation = new CancellationTokenSource();
            // Stays Waiting until UploadAsync gets a slot and calls SetUploading.
            Status = MessageAttachmentDraftStatus.Waiting;
            UploadedBytes = 0;
            ErrorText = null;
            ErrorCode = null;
            RaiseChanged();
            return cancellation.Token;
        }

        internal void SetUploading()
        {
            Status = MessageAttachmentDraftStatus.Uploading;
            RaiseChanged();
        }

        internal void SetProgress(long uploadedBytes)
        {
            // Reports that arrive before the upload starts or after it ends are dropped, so a late
            // report cannot change a finished draft.
            if (Status != MessageAttachmentDraftStatus.Uploading)
            {
                return;
            }

            UploadedBytes = Math.Max(0, uploadedBytes);
            RaiseChanged();
        }

        internal void SetUploaded(string attachmentId)
        {
            AttachmentId = attachmentId;
            // Progress is set to the full size, so it shows as complete regardless of the last
            // report.
            UploadedBytes = SizeBytes;
            Status = MessageAttachmentDraftStatus.Uploaded;
            RaiseChanged();
        }

        internal void SetFailed(string errorText, string errorCode)
        {
            // Blank error texts are replaced by a generic message, so a failed draft always has
            // text to show.
            ErrorText = string.IsNullOrWhiteSpace(errorText)
                ? TaskPlannerText.Get("Error.Unknown", "The operation could not be completed.")
                : errorText;
            ErrorCode = errorCode;
            Status = MessageAttachmentDraftStatus.Failed;
            RaiseChanged();
        }

        internal void SetThumbnail(MessageAttachmentThumbnail thumbnail)
        {
            if (thumbnail == null)
            {
                // A null thumbnail keeps any earlier one and raises no event.
                return;
            }

            Thumbnail = thumbnail;
            RaiseChanged();
        }

        internal void Discard()
        {
            // The flag is set before cancelling, so code reacting to the cancellation already sees
            // the draft as discarded. No Changed event is raised.
            IsDiscarded = true;
            cancellation?.Cancel();
        }

        private void RaiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
