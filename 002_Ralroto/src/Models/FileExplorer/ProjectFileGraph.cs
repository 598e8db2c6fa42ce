/*
 * Holds the result of scanning a project folder for references between files. A snapshot collects
 * the folders, files, links and warnings, and a progress record is produced for each scanned file.
 * FileGraphScanProgress pairs the shared snapshot and the current file with its own copies of that
 * file's links, so a consumer sees those links as they were when the report was built.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Models.FileExplorer
{
    internal sealed class FileGraphSnapshot
    {
        public string RootPath { get; set; } = "";
        public List<FileGraphFolder> Folders { get; }
            = new List<FileGraphFolder>();
        public List<FileGraphFile> Files { get; }
            = new List<FileGraphFile>();
        public List<FileGraphLink> Links { get; }
            = new List<FileGraphLink>();
        public List<string> Warnings { get; } = new List<string>();
        /// <summary>
        /// Starts true, so a new snapshot counts as complete until something clears the flag.
        /// </summary>
        public bool IsComplete { get; set; } = true;
        public bool IsScanning { get; set; }
    }

    internal sealed class FileGraphFolder
    {
        public string Path { get; set; } = "";
        public string ParentPath { get; set; } = "";
        public int Depth { get; set; }
    }

    internal sealed class FileGraphFile
    {
        public string Path { get; set; } = "";
        public string FolderPath { get; set; } = "";
        public FileGraphFileKind Kind { get; set; }
        public bool ReferencesRead { get; set; }
        public string ReferenceError { get; set; } = "";
        public FileGraphReadState ReadState { get; set; }
        public int IncomingCount { get; set; }
        public int OutgoingCount { get; set; }

        /// <summary>
        /// True only for a file whose references were read without error and that has no incoming
        /// or outgoing links. An unread file, or one whose read failed, is never reported as
        /// link-free, even when both counts are zero.
        /// </summary>
        public bool HasNoLinks =>
            ReferencesRead
                && string.IsNullOrEmpty(ReferenceError)
                && IncomingCount == 0
                && OutgoingCount == 0;
    }

    internal sealed class FileGraphLink
    {
        public string SourcePath { get; set; } = "";
        public string TargetPath { get; set; } = "";
        public bool IsExternal { get; set; }
        public bool IsMissing { get; set; }
    }

    internal sealed class FileGraphScanProgress
    {
        public FileGraphScanProgress(FileGraphSnapshot snapshot,
            FileGraphFile file,
            IEnumerable<FileGraphLink> links,
            int completedFiles, int totalFiles)
        {
            Snapshot = snapshot;
            File = file;
            // Each link is copied field by field, so later edits to the caller's link objects do
            // not change this report; a null sequence gives an empty list. The snapshot and the
            // file are kept as the same references the caller passed in.
            var linkCopies = new List<FileGraphLink>();
            foreach (var link in links ?? Array.Empty<FileGraphLink>())
            {
                linkCopies.Add(new FileGraphLink
                {
                    SourcePath = link.SourcePath,
                    TargetPath = link.TargetPath,
                    IsExternal = link.IsExternal,
                    IsMissing = link.IsMissing
                });
            }
            Links = linkCopies.AsReadOnly();
            CompletedFiles = completedFiles;
            TotalFiles = totalFiles;
        }

        public FileGraphSnapshot Snapshot { get; }
        public FileGraphFile File { get; }
        public IReadOnlyList<FileGraphLink> Links { get; }
        /// <summary>
        /// Empty string when no file is attached.
        /// </summary>
        public string CurrentPath => File?.Path ?? "";
        public int CompletedFiles { get; }
        public int TotalFiles { get; }
        /// <summary>
        /// Reports only whether a snapshot reference was supplied.
        /// </summary>
        public bool IsInventoryReady => Snapshot != null;
    }
}
