/*
 * Extracts a .zip file into a folder after checking, from the sizes declared in the archive's own
 * entry headers, that it stays within the entry-count, total-size and ratio limits. Extract
 * rejects a missing or non-.zip path up front. GetExtractResult then opens the archive and runs
 * GetLimitError before any file is written, and SetExtractedEntries handles the entries one at a
 * time. A problem that stops the whole archive becomes a Failure result. A problem with a single
 * entry only adds it to the skipped list and extraction continues, so Success can come back with
 * every entry skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Security;
using ralroto.Models.Files;

namespace ralroto.Services.Files
{
    // Extracts ZIP archives with guards against malformed entries and archive bombs.
    // Compression ratio is only checked when the unpacked size is large, because
    // tiny documents (DOCX/XLSX are ZIPs) legitimately compress by orders of
    // magnitude.
    internal sealed class FileSystemArchiveService
    {
        /// <summary>
        /// Compared with archive.Entries.Count, which counts folder entries as well as files.
        /// </summary>
        public const int MaxEntryCount = 5000;
        /// <summary>
        /// 2 GiB, which GetSizeError reports to the user as 2048 MB.
        /// </summary>
        public const long MaxTotalBytes = 2L * 1024L * 1024L * 1024L;
        public const long MaxCompressionRatio = 200;
        /// <summary>
        /// 10 MiB; an archive that declares less unpacked data than this skips the ratio test
        /// entirely.
        /// </summary>
        private const long RatioCheckThresholdBytes = 10L * 1024L * 1024L;

        public FileSystemExtractResult Extract(string archivePath, string destinationFolder, bool isOverwriteAllowed)
        {
            if (!File.Exists(archivePath))
            {
                return FileSystemExtractResult.Failure("Archive does not exist.");
            }

            // Only the extension is checked here. A file named .zip that is not a ZIP fails later
            // inside ZipFile.OpenRead and is reported as unreadable by the catch below.
            if (!IsZipArchive(archivePath))
            {
                return FileSystemExtractResult.Failure("Only .zip archives are supported.");
            }

            // Only the exception types listed in IsExpectedException become a Failure result; any
            // other exception reaches the caller.
            try
            {
                return GetExtractResult(archivePath, destinationFolder, isOverwriteAllowed);
            }
            catch (Exception exception) when (IsExpectedException(exception))
            {
                Trace.TraceWarning("[FSARCH-001] Archive was not extracted. " + exception.Message);
                return FileSystemExtractResult.Failure("The archive could not be read.");
            }
        }

        private FileSystemExtractResult GetExtractResult(string archivePath, string destinationFolder, bool isOverwriteAllowed)
        {
            using (ZipArchive archive = ZipFile.OpenRead(archivePath))
            {
                // The limits are read before anything is written, and the destination folder is
                // created only after they pass, so a rejected archive leaves nothing new on disk.
                string limitError = GetLimitError(archive);
                if (limitError.Length > 0)
                {
                    return FileSystemExtractResult.Failure(limitError);
                }

                Directory.CreateDirectory(destinationFolder);
                return SetExtractedEntries(archive, destinationFolder, isOverwriteAllowed);
            }
        }

        private FileSystemExtractResult SetExtractedEntries(ZipArchive archive, string destinationFolder, bool isOverwriteAllowed)
        {
            List<string> files = new List<string>();
            List<FileSystemItemResult> skipped = new List<FileSystemItemResult>();

            // Each entry is handled on its own and ends up in either files or skipped; folder
            // entries end up in neither.
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                SetExtractedEntry(entry, destinationFolder, isOverwriteAllowed, files, skipped);
            }

            return FileSystemExtractResult.Success(destinationFolder, files, skipped);
        }

        private void SetExtractedEntry(ZipArchiveEntry entry, string destinationFolder, bool isOverwriteAllowed, List<string> files, List<FileSystemItemResult> skipped)
        {
            string targetPath, error;
            // A false return with an empty error is the quiet case for folder entries, which are
            // not listed as skipped.
            if (!TryGetEntryPath(entry, destinationFolder, out targetPath, out error))
            {
                if (error.Length > 0)
                {
                    skipped.Add(FileSystemItemResult.Skipped(entry.FullName, error));
                }
                return;
            }

            // Entries are written as the loop goes. With overwrite off, two entries that resolve
            // to the same path leave the first on disk and list the second as skipped.
            if (File.Exists(targetPath) && !isOverwriteAllowed)
            {
                skipped.Add(FileSystemItemResult.Skipped(entry.FullName, "A file with this name already exists."));
                return;
            }

            SetExtractedFile(entry, targetPath, files, skipped);
        }

        private void SetExtractedFile(ZipArchiveEntry entry, string targetPath, List<string> files, List<FileSystemItemResult> skipped)
        {
            try
            {
                // Parent folders are created from each file entry's own path, so a folder that
                // appears only as a directory entry, with no files under it, is never created.
                Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
                // Overwrite is passed as true because the existence check in SetExtractedEntry has
                // already decided whether replacing is allowed.
                entry.ExtractToFile(targetPath, true);
                files.Add(targetPath);
            }
            catch (Exception exception) when (IsExpectedException(exception))
            {
                Trace.TraceWarning("[FSARCH-002] Entry was not extracted. " + exception.Message);
                skipped.Add(FileSystemItemResult.Skipped(entry.FullName, "The entry could not be written to disk."));
            }
        }

        private static bool TryGetEntryPath(ZipArchiveEntry entry, string destinationFolder, out string targetPath, out string error)
        {
            targetPath = "";
            error = "";
            // An empty Name means the entry's full name ends in a separator, which marks a folder
            // entry; it returns false with no error.
            if (entry.Name.Length == 0)
            {
                return false;
            }

            if (!FileSystemPathGuard.TryGetFullPath(Path.Combine(destinationFolder, entry.FullName), out targetPath, out error))
            {
                return false;
            }

            // Path.Combine lets an entry name such as "../x.txt", or a rooted name, point outside
            // the destination. Comparing the resolved full path with the folder catches both
            // cases.
            if (FileSystemPathGuard.IsInsideFolder(targetPath, destinationFolder))
            {
                return true;
            }

            error = "The entry points outside the destination folder.";
            return false;
        }

        private static string GetLimitError(ZipArchive archive)
        {
            if (archive.Entries.Count > MaxEntryCount)
            {
                return "The archive has more than " + MaxEntryCount + " entries.";
            }

            long totalBytes = 0;
            long compressedBytes = 0;
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                // Length and CompressedLength are the sizes declared in the archive headers,
                // summed over all entries before any data is decompressed.
                totalBytes += entry.Length;
                compressedBytes += entry.CompressedLength;
            }

            return GetSizeError(totalBytes, compressedBytes);
        }

        private static string GetSizeError(long totalBytes, long compressedBytes)
        {
            if (totalBytes > MaxTotalBytes)
            {
                return "The archive unpacks to more than " + (MaxTotalBytes / 1024 / 1024) + " MB.";
            }

            // Small unpacked totals pass whatever their ratio. A compressed total of zero also
            // passes here, so the division below never divides by zero.
            if (totalBytes < RatioCheckThresholdBytes || compressedBytes <= 0)
            {
                return "";
            }

            // Integer division: 50 MiB declared from 200 KiB compressed gives 256, which is over
            // 200 and is rejected. The same data from 300 KiB gives 170 and passes.
            return totalBytes / compressedBytes > MaxCompressionRatio
                ? "The archive is compressed far beyond the allowed ratio."
                : "";
        }

        private static bool IsZipArchive(string archivePath)
        {
            // The comparison ignores case, so ARCHIVE.ZIP is accepted.
            return string.Equals(Path.GetExtension(archivePath), ".zip", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsExpectedException(Exception exception)
        {
            // InvalidDataException is included because ZipFile raises it for a corrupt or non-ZIP
            // file, which is then reported as unreadable.
            return exception is IOException
                || exception is UnauthorizedAccessException
                || exception is SecurityException
                || exception is ArgumentException
                || exception is NotSupportedException
                || exception is InvalidDataException;
        }
    }
}
