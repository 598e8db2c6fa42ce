/*
 * Carries out create, rename, move, copy and delete on files and folders, and reports each path's
 * outcome as a Completed or Skipped FileSystemItemResult. Move and copy share one pipeline. It
 * runs the destination and into-itself checks, builds the target with TryGetTargetPath, checks for
 * the same path, and asks TryClearTarget whether an existing target may be replaced.
 * SetReplacingEntry then renames any existing target file to a temporary backup, runs the
 * operation, and either deletes the backup or restores it. Expected I/O exceptions are caught at
 * each step, logged as tagged trace warnings, and turned into short messages by GetOperationError.
 * Rename uses SetMovedEntry directly, without the backup step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security;
using Microsoft.VisualBasic.FileIO;
using ralroto.Models.Files;

namespace ralroto.Services.Files
{
    // Create, rename, copy, move and delete files or folders. Every operation
    // returns one FileSystemItemResult per input path so a partial failure in a
    // batch never aborts the items that already succeeded. Rename refuses to
    // overwrite, move and copy only replace files when asked to, and delete sends
    // items to the recycle bin unless a permanent delete is requested.
    internal sealed class FileSystemChangeService
    {
        /// <summary>
        /// An existing folder counts as success, so repeating the call reports Completed again.
        /// </summary>
        public FileSystemItemResult CreateFolder(string fullPath)
        {
            if (Directory.Exists(fullPath))
            {
                return FileSystemItemResult.Completed(fullPath, fullPath);
            }

            if (File.Exists(fullPath))
            {
                return FileSystemItemResult.Skipped(fullPath, "A file with this name already exists.");
            }

            try
            {
                Directory.CreateDirectory(fullPath);
                return FileSystemItemResult.Completed(fullPath, fullPath);
            }
            catch (Exception exception) when (IsExpectedException(exception))
            {
                Trace.TraceWarning("[FSCHANGE-001] Folder was not created. " + exception.Message);
                return FileSystemItemResult.Skipped(fullPath, "Unable to create the folder.");
            }
        }

        public FileSystemItemResult Rename(string fullPath, string newName)
        {
            // A null name is treated as empty before IsValidFileName checks it, and surrounding
            // spaces are dropped.
            string trimmed = (newName ?? "").Trim();
            if (!FileSystemPathGuard.IsValidFileName(trimmed))
            {
                return FileSystemItemResult.Skipped(fullPath, "New name is not a valid file name.");
            }

            string targetPath, error;
            // The target stays in the item's own parent folder. A path with no parent folder, such
            // as a drive root, is skipped here.
            if (!TryGetTargetPath(fullPath, GetParentFolder(fullPath), trimmed, out targetPath, out error))
            {
                return FileSystemItemResult.Skipped(fullPath, error);
            }

            // Rename runs no TryClearTarget step. If the new name is already taken, File.Move or
            // Directory.Move throws an IOException, and the item is skipped with the generic
            // in-use message.
            return SetMovedEntry(fullPath, targetPath, "[FSCHANGE-002] Entry was not renamed.");
        }

        public List<FileSystemItemResult> Move(List<string> fullPaths, string destinationFolder, bool isOverwriteAllowed)
        {
            List<FileSystemItemResult> results = new List<FileSystemItemResult>();
            foreach (string fullPath in fullPaths)
            {
                results.Add(GetMoveResult(fullPath, destinationFolder, isOverwriteAllowed));
            }

            return results;
        }

        private FileSystemItemResult GetMoveResult(string fullPath, string destinationFolder, bool isOverwriteAllowed)
        {
            // The destination is checked for each item, so a missing destination gives every path
            // its own Skipped result.
            if (!Directory.Exists(destinationFolder))
            {
                return FileSystemItemResult.Skipped(fullPath, "Destination folder does not exist.");
            }

            // The arguments are destination first, then source: moving C:\a into C:\a\b is refused
            // because the destination lies inside the source. Only folders are tested here.
            if (Directory.Exists(fullPath) && FileSystemPathGuard.IsInsideFolder(destinationFolder, fullPath))
            {
                return FileSystemItemResult.Skipped(fullPath, "A folder cannot be moved into itself.");
            }

            return GetCheckedMoveResult(fullPath, destinationFolder, isOverwriteAllowed);
        }

        private FileSystemItemResult GetCheckedMoveResult(string fullPath, string destinationFolder, bool isOverwriteAllowed)
        {
            string targetPath, error;
            // The item keeps its own name and lands directly in the destination folder.
            if (!TryGetTargetPath(fullPath, destinationFolder, GetName(fullPath), out targetPath, out error))
            {
                return FileSystemItemResult.Skipped(fullPath, error);
            }

            // Moving an item into the folder it already sits in is reported as Completed without
            // touching the disk, whereas Copy skips the same case.
            if (FileSystemPathGuard.IsSamePath(fullPath, targetPath))
            {
                return FileSystemItemResult.Completed(fullPath, targetPath);
            }

            // Nothing has been changed on disk yet; TryClearTarget only decides whether replacing
            // is permitted.
            if (!TryClearTarget(targetPath, isOverwriteAllowed, out error))
            {
                return FileSystemItemResult.Skipped(fullPath, error);
            }

            // The move runs inside SetReplacingEntry, so an existing target file is set aside
            // first and put back if the move leaves nothing at the target.
            return SetReplacingEntry(fullPath, targetPath, () => SetMovedEntry(fullPath, targetPath, "[FSCHANGE-003] Entry was not moved."));
        }

        /// <summary>
        /// An existing folder is never replaced, even with overwrite allowed. Only a file is
        /// replaced, and the replaced file is then deleted permanently rather than to the recycle bin.
        /// </summary>
        private static bool TryClearTarget(string targetPath, bool isOverwriteAllowed, out string error)
        {
            error = "";
            if (Directory.Exists(targetPath))
            {
                error = "A folder with this name already exists in the destination.";
                return false;
            }

            if (!File.Exists(targetPath))
            {
                return true;
            }

            if (!isOverwriteAllowed)
            {
                error = "A file with this name already exists in the destination.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called only to remove the backup after a replace has gone through. Its result is ignored
        /// there, so a failed delete leaves the .tmp file beside the target with only a trace
        /// warning.
        /// </summary>
        private static bool TryDeleteFile(string targetPath, out string error)
        {
            try
            {
                File.Delete(targetPath);
                error = "";
                return true;
            }
            catch (Exception exception) when (IsExpectedException(exception))
            {
                Trace.TraceWarning("[FSCHANGE-004] Existing file was not replaced. " + exception.Message);
                error = "The existing file could not be replaced.";
                return false;
            }
        }

        private static FileSystemItemResult SetReplacingEntry(string fullPath, string targetPath, Func<FileSystemItemResult> setEntry)
        {
            // With no target file present there is nothing to set aside, so the operation runs
            // directly.
            if (!File.Exists(targetPath))
            {
                return setEntry();
            }

            // The backup sits in the target's folder under the target's name plus a dot, a
            // 32-character hex GUID and .tmp, such as report.docx.<guid>.tmp. A fresh name is
            // generated on each call.
            string backupPath = targetPath + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                // A read-only file is kept, as deleting it would fail.
                if ((File.GetAttributes(targetPath) & FileAttributes.ReadOnly) != 0)
                {
                    return FileSystemItemResult.Skipped(fullPath, "The existing file could not be replaced.");
                }

                // Renaming the target aside, rather than deleting it, keeps the original
                // recoverable until the operation has finished.
                File.Move(targetPath, backupPath);
            }
            catch (Exception exception) when (IsExpectedException(exception))
            {
                Trace.TraceWarning("[FSCHANGE-004] Existing file was not replaced. " + exception.Message);
                return FileSystemItemResult.Skipped(fullPath, "The existing file could not be replaced.");
            }

            // SetMovedEntry and SetCopiedEntry catch their expected exceptions themselves, so in
            // those cases control returns here to decide what to do with the backup.
            FileSystemItemResult result = setEntry();
            // Success is judged by whether something now exists at the target path, not by the
            // result value. If something does, the backup is no longer needed.
            if (File.Exists(targetPath) || Directory.Exists(targetPath))
            {
                string error;
                TryDeleteFile(backupPath, out error);
                return result;
            }

            // Nothing arrived at the target, so the original file is moved back into place. If
            // that also fails, only a warning is logged and the backup stays under its .tmp name.
            try
            {
                File.Move(backupPath, targetPath);
            }
            catch (Exception exception) when (IsExpectedException(exception))
            {
                Trace.TraceWarning("[FSCHANGE-009] Existing file was not restored. " + exception.Message);
            }

            // The operation's own result is returned either way, so the caller sees the move or
            // copy outcome and not the restore outcome.
            return result;
        }

        /// <summary>
        /// The replaced target is set aside by this point and is put back if the move here
        /// fails.
        /// </summary>
        private static FileSystemItemResult SetMovedEntry(string fullPath, string targetPath, string logMessage)
        {
            try
            {
                // The folder test comes first. Any other path, including one that has since
                // disappeared, goes to File.Move, and its exception is reported through
                // GetOperationError.
                if (Directory.Exists(fullPath))
                {
                    Directory.Move(fullPath, targetPath);
                }
                else
                {
                    File.Move(fullPath, targetPath);
                }

                return FileSystemItemResult.Completed(fullPath, targetPath);
            }
            catch (Exception exception) when (IsExpectedException(exception))
            {
                Trace.TraceWarning(logMessage + " " + exception.Message);
                return FileSystemItemResult.Skipped(fullPath, GetOperationError(exception));
            }
        }

        public List<FileSystemItemResult> Copy(List<string> fullPaths, string destinationFolder, bool isOverwriteAllowed)
        {
            List<FileSystemItemResult> results = new List<FileSystemItemResult>();
            foreach (string fullPath in fullPaths)
            {
                results.Add(GetCopyResult(fullPath, destinationFolder, isOverwriteAllowed));
            }

            return results;
        }

        private FileSystemItemResult GetCopyResult(string fullPath, string destinationFolder, bool isOverwriteAllowed)
        {
            if (!Directory.Exists(destinationFolder))
            {
                return FileSystemItemResult.Skipped(fullPath, "Destination folder does not exist.");
            }

            // Copying C:\a into C:\a\b is refused here, which also keeps CopyFolder from walking
            // into its own output.
            if (Directory.Exists(fullPath) && FileSystemPathGuard.IsInsideFolder(destinationFolder, fullPath))
            {
                return FileSystemItemResult.Skipped(fullPath, "A folder cannot be copied into itself.");
            }

            return GetCheckedCopyResult(fullPath, destinationFolder, isOverwriteAllowed);
        }

        private FileSystemItemResult GetCheckedCopyResult(string fullPath, string destinationFolder, bool isOverwriteAllowed)
        {
            string targetPath, error;
            if (!TryGetTargetPath(fullPath, destinationFolder, GetName(fullPath), out targetPath, out error))
            {
                return FileSystemItemResult.Skipped(fullPath, error);
            }

            // Unlike Move, which reports this case as Completed, copying an item onto its own path
            // is skipped.
            if (FileSystemPathGuard.IsSamePath(fullPath, targetPath))
            {
                return FileSystemItemResult.Skipped(fullPath, "Source and destination are the same path.");
            }

            if (!TryClearTarget(targetPath, isOverwriteAllowed, out error))
            {
                return FileSystemItemResult.Skipped(fullPath, error);
            }

            // Uses the same backup-and-restore wrapper as Move, with SetCopiedEntry as the
            // operation.
            return SetReplacingEntry(fullPath, targetPath, () => SetCopiedEntry(fullPath, targetPath));
        }

        private static FileSystemItemResult SetCopiedEntry(string fullPath, string targetPath)
        {
            try
            {
                if (Directory.Exists(fullPath))
                {
                    // An exception partway through the folder tree is caught below and reported as
                    // Skipped for the whole item. Files copied before the failure stay in the
                    // target.
                    CopyFolder(fullPath, targetPath);
                }
                else
                {
                    // No overwrite flag is passed. Any existing target file has already been moved
                    // aside, so a file found at the target here makes File.Copy throw, and the
                    // item is skipped.
                    File.Copy(fullPath, targetPath);
                }

                return FileSystemItemResult.Completed(fullPath, targetPath);
            }
            catch (Exception exception) when (IsExpectedException(exception))
            {
                Trace.TraceWarning("[FSCHANGE-008] Entry was not copied. " + exception.Message);
                return FileSystemItemResult.Skipped(fullPath, GetOperationError(exception));
            }
        }

        /// <summary>
        /// Copies a folder tree depth-first by calling itself for each subfolder. Exceptions are
        /// left for SetCopiedEntry to catch.
        /// </summary>
        private static void CopyFolder(string sourceFolder, string targetFolder)
        {
            // The target is created first, so an empty source folder still produces an empty
            // target folder.
            Directory.CreateDirectory(targetFolder);
            foreach (string filePath in Directory.GetFiles(sourceFolder))
            {
                // Files inside the tree are copied with overwrite on, so a file already present in
                // a target subfolder is replaced.
                File.Copy(filePath, Path.Combine(targetFolder, GetName(filePath)), true);
            }

            foreach (string childFolder in Directory.GetDirectories(sourceFolder))
            {
                // Junction and symbolic-link subfolders are left out of the copy, as are
                // subfolders whose attributes cannot be read.
                if (!IsReparsePoint(childFolder))
                {
                    CopyFolder(childFolder, Path.Combine(targetFolder, GetName(childFolder)));
                }
            }
        }

        private static bool IsReparsePoint(string folder)
        {
            try
            {
                return (File.GetAttributes(folder) & FileAttributes.ReparsePoint) != 0;
            }
            catch (Exception exception) when (IsExpectedException(exception))
            {
                // A folder whose attributes cannot be read is treated as a reparse point, so
                // CopyFolder skips it instead of failing the whole copy.
                return true;
            }
        }

        public List<FileSystemItemResult> Delete(List<string> fullPaths, bool isPermanent, bool isRecursive)
        {
            List<FileSystemItemResult> results = new List<FileSystemItemResult>();
            foreach (string fullPath in fullPaths)
            {
                results.Add(GetDeleteResult(fullPath, isPermanent, isRecursive));
            }

            return results;
        }

        private FileSystemItemResult GetDeleteResult(string fullPath, bool isPermanent, bool isRecursive)
        {
            // Folders are tested before files. A path that is neither is skipped as missing,
            // without throwing.
            if (Directory.Exists(fullPath))
            {
                return GetFolderDeleteResult(fullPath, isPermanent, isRecursive);
            }

            if (!File.Exists(fullPath))
            {
                return FileSystemItemResult.Skipped(fullPath, "Path does not exist.");
            }

            return SetDeletedFile(fullPath, isPermanent);
        }

        private FileSystemItemResult GetFolderDeleteResult(string fullPath, bool isPermanent, bool isRecursive)
        {
            // With recursive off, only an empty folder is deleted. A folder whose contents cannot
            // be read counts as non-empty and is skipped with the same message.
            if (!isRecursive && !IsEmptyFolder(fullPath))
            {
                return FileSystemItemResult.Skipped(fullPath, "Folder is not empty. Pass 'recursive' to delete it with its contents.");
            }

            return SetDeletedFolder(fullPath, isPermanent);
        }

        private static FileSystemItemResult SetDeletedFile(string fullPath, bool isPermanent)
        {
            try
            {
                if (isPermanent)
                {
                    File.Delete(fullPath);
                }
                else
                {
                    // The recycle-bin route uses the Visual Basic FileSystem helper, which shows
                    // only error dialogs. With UICancelOption.ThrowException, a user cancel raises
                    // OperationCanceledException, which is caught below and reported as cancelled.
                    FileSystem.DeleteFile(fullPath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException);
                }

                // A deleted item has no new location, so the target value is empty.
                return FileSystemItemResult.Completed(fullPath, "");
            }
            catch (Exception exception) when (IsExpectedException(exception))
            {
                Trace.TraceWarning("[FSCHANGE-005] File was not deleted. " + exception.Message);
                return FileSystemItemResult.Skipped(fullPath, GetOperationError(exception));
            }
        }

        private static FileSystemItemResult SetDeletedFolder(string fullPath, bool isPermanent)
        {
            try
            {
                if (isPermanent)
                {
                    // Permanent deletion removes all contents. A non-empty folder only reaches
                    // this point when isRecursive was set, as checked in GetFolderDeleteResult.
                    Directory.Delete(fullPath, true);
                }
                else
                {
                    // Sends the folder to the recycle bin together with its contents.
                    FileSystem.DeleteDirectory(fullPath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException);
                }

                return FileSystemItemResult.Completed(fullPath, "");
            }
            catch (Exception exception) when (IsExpectedException(exception))
            {
                Trace.TraceWarning("[FSCHANGE-006] Folder was not deleted. " + exception.Message);
                return FileSystemItemResult.Skipped(fullPath, GetOperationError(exception));
            }
        }

        private static bool IsEmptyFolder(string fullPath)
        {
            try
            {
                // Reading only the first entry gives the answer without listing a large folder in
                // full.
                using (IEnumerator<string> entries = Directory.EnumerateFileSystemEntries(fullPath).GetEnumerator())
                {
                    return !entries.MoveNext();
                }
            }
            catch (Exception exception) when (IsExpectedException(exception))
            {
                Trace.TraceWarning("[FSCHANGE-007] Folder content was not read. " + exception.Message);
                return false;
            }
        }

        private static bool TryGetTargetPath(string fullPath, string folder, string name, out string targetPath, out string error)
        {
            targetPath = "";
            // For C:\ both the parent and the name come back empty, and for C:\a\ the name is
            // empty, so both are refused here with the same message.
            if (folder.Length == 0 || name.Length == 0)
            {
                error = "Path does not have a parent folder.";
                return false;
            }

            // The source must still exist; a path removed after the caller listed it is skipped
            // here.
            if (!Directory.Exists(fullPath) && !File.Exists(fullPath))
            {
                error = "Path does not exist.";
                return false;
            }

            // Path.Combine only joins the strings. Whether the target already exists is left to
            // TryClearTarget, or to the move itself in Rename.
            targetPath = Path.Combine(folder, name);
            error = "";
            return true;
        }

        private static string GetParentFolder(string fullPath)
        {
            try
            {
                // GetDirectoryName returns null for a root path, which becomes an empty string
                // here.
                return Path.GetDirectoryName(fullPath) ?? "";
            }
            catch (ArgumentException)
            {
                // A malformed path that raises ArgumentException also yields an empty string,
                // which TryGetTargetPath reports as having no parent folder.
                return "";
            }
        }

        private static string GetName(string fullPath)
        {
            try
            {
                return Path.GetFileName(fullPath) ?? "";
            }
            catch (ArgumentException)
            {
                // As in GetParentFolder, a malformed path gives an empty name, which
                // TryGetTargetPath refuses.
                return "";
            }
        }

        private static string GetOperationError(Exception exception)
        {
            // Maps the caught exception to one of three messages. IOException, ArgumentException
            // and the remaining types all share the generic in-use message.
            if (exception is UnauthorizedAccessException)
            {
                return "Access denied, or the item is read-only.";
            }

            if (exception is OperationCanceledException)
            {
                return "The operation was cancelled.";
            }

            return "The item is in use or could not be changed.";
        }

        private static bool IsExpectedException(Exception exception)
        {
            // OperationCanceledException is included so that a cancelled recycle-bin dialog
            // becomes a Skipped result instead of propagating.
            return exception is IOException
                || exception is UnauthorizedAccessException
                || exception is SecurityException
                || exception is ArgumentException
                || exception is NotSupportedException
                || exception is OperationCanceledException;
        }
    }
}
