/*
 * Result objects that file system operations hand back: the outcome for one path, one listed file
 * or folder, a folder listing, and an archive extraction. Each result type with a private
 * constructor is built only through its static factories: Completed or Skipped for one path,
 * Success or Failure for listings and extractions. Failure results from Failure always carry fresh
 * empty collections, so callers can enumerate them without a null check. FileSystemItemResult
 * turns null strings into "", while the listing and extraction types store what they are given.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ralroto.Models.Files
{
    /// <summary>The outcome of one file system change for one input path.</summary>
    public sealed class FileSystemItemResult
    {
        /// <summary>
        /// Null inputs become "", so the strings can be shown or compared without null checks.
        /// </summary>
        private FileSystemItemResult(string path, string targetPath, bool isCompleted, string errorMessage)
        {
            Path = path ?? "";
            TargetPath = targetPath ?? "";
            IsCompleted = isCompleted;
            ErrorMessage = errorMessage ?? "";
        }

        public string Path { get; }
        public string TargetPath { get; }
        public bool IsCompleted { get; }
        public string ErrorMessage { get; }

        /// <summary>
        /// ErrorMessage is "" here, so IsCompleted, not the message, tells success from skip.
        /// </summary>
        public static FileSystemItemResult Completed(string path, string targetPath)
        {
            return new FileSystemItemResult(path, targetPath, true, "");
        }

        /// <summary>
        /// TargetPath is always "" for a skipped path, because no target was produced.
        /// </summary>
        public static FileSystemItemResult Skipped(string path, string errorMessage)
        {
            return new FileSystemItemResult(path, "", false, errorMessage);
        }
    }

    /// <summary>One listed file or folder, or a path that does not exist.</summary>
    public sealed class FileSystemEntryInfo
    {
        public string FullPath { get; private set; } = "";
        public string Name { get; private set; } = "";
        public bool IsFolder { get; private set; }
        public bool Exists { get; private set; }
        public long Length { get; private set; }
        public DateTime LastWriteTime { get; private set; }
        public FileAttributes Attributes { get; private set; }

        /// <summary>
        /// Exists is set to true without checking the disk again. Length comes from
        /// FileInfo.Length, which reads the file size, and stays 0 for a DirectoryInfo. IsFolder is
        /// true only when the info is a DirectoryInfo.
        /// </summary>
        public static FileSystemEntryInfo Create(FileSystemInfo info)
        {
            return new FileSystemEntryInfo
            {
                FullPath = info.FullName,
                Name = info.Name,
                IsFolder = info is DirectoryInfo,
                Exists = true,
                Length = info is FileInfo file ? file.Length : 0,
                LastWriteTime = info.LastWriteTime,
                Attributes = info.Attributes
            };
        }

        /// <summary>
        /// Only FullPath and Name are set; Exists stays false, Length 0, and LastWriteTime and
        /// Attributes keep their default values. For example, "C:\a\b.txt" gives the name "b.txt",
        /// and null gives "" for both.
        /// </summary>
        public static FileSystemEntryInfo CreateMissing(string fullPath)
        {
            return new FileSystemEntryInfo { FullPath = fullPath ?? "", Name = System.IO.Path.GetFileName(fullPath ?? "") };
        }
    }

    /// <summary>A folder listing; a failed listing carries its reason and no entries.</summary>
    public sealed class FileSystemListResult
    {
        /// <summary>
        /// The entries list is stored as given, not copied.
        /// </summary>
        private FileSystemListResult(bool isSuccess, List<FileSystemEntryInfo> entries, bool wasTruncated, string errorMessage)
        {
            IsSuccess = isSuccess;
            Entries = entries;
            WasTruncated = wasTruncated;
            ErrorMessage = errorMessage;
        }

        public bool IsSuccess { get; }
        public List<FileSystemEntryInfo> Entries { get; }
        public bool WasTruncated { get; }
        public string ErrorMessage { get; }

        /// <summary>
        /// The caller's truncation flag and list are stored as they are; the ErrorMessage is "".
        /// </summary>
        public static FileSystemListResult Success(List<FileSystemEntryInfo> entries, bool wasTruncated)
        {
            return new FileSystemListResult(true, entries, wasTruncated, "");
        }

        /// <summary>
        /// A failure has an empty list and WasTruncated false, so only ErrorMessage carries
        /// information.
        /// </summary>
        public static FileSystemListResult Failure(string errorMessage)
        {
            return new FileSystemListResult(false, new List<FileSystemEntryInfo>(), false, errorMessage);
        }
    }

    /// <summary>The files an archive gave and the entries it skipped.</summary>
    public sealed class FileSystemExtractResult
    {
        /// <summary>
        /// The lists are kept by reference; nothing here copies them.
        /// </summary>
        private FileSystemExtractResult(bool isSuccess, string destinationFolder, List<string> files, List<FileSystemItemResult> skipped, string errorMessage)
        {
            IsSuccess = isSuccess;
            DestinationFolder = destinationFolder;
            Files = files;
            Skipped = skipped;
            ErrorMessage = errorMessage;
        }

        public bool IsSuccess { get; }
        public string DestinationFolder { get; }
        public List<string> Files { get; }
        public List<FileSystemItemResult> Skipped { get; }
        public string ErrorMessage { get; }

        /// <summary>
        /// Still a success when Skipped is not empty: Files holds what was written, and Skipped
        /// holds a per-entry reason for the rest.
        /// </summary>
        public static FileSystemExtractResult Success(string destinationFolder, List<string> files, List<FileSystemItemResult> skipped)
        {
            return new FileSystemExtractResult(true, destinationFolder, files, skipped, "");
        }

        /// <summary>
        /// DestinationFolder is "" and both lists are empty, so a failed extraction has no partial
        /// files to report.
        /// </summary>
        public static FileSystemExtractResult Failure(string errorMessage)
        {
            return new FileSystemExtractResult(false, "", new List<string>(), new List<FileSystemItemResult>(), errorMessage);
        }
    }
}
