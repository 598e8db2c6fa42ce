/*
 * Lists the items in a folder, optionally walking breadth-first through its subfolders, and
 * reports metadata for given paths. GetEntries checks the folder and pattern and clamps the item
 * count with GetLimit. SetEntries then drains a queue of FolderLevel records, adding each level's
 * matching items until the limit is reached. A folder that cannot be read is logged and treated as
 * empty instead of failing the whole listing. Subfolders that are reparse points appear in the
 * listing but are not entered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security;
using ralroto.Models.Files;

namespace ralroto.Services.Files
{
    // Read-only browsing of folder contents. File contents are never read; the
    // recursive mode uses an explicit queue and a depth limit so deep folder
    // trees do not blow the stack.
    internal sealed class FileSystemBrowseService
    {
        public const int MaxListItems = 1000;
        public const int DefaultListItems = 200;
        public const int MaxDepth = 10;
        /// <summary>
        /// Built once from Path.GetInvalidFileNameChars, with the two wildcard characters removed.
        /// </summary>
        private static readonly char[] InvalidMaskCharacters = GetInvalidMaskCharacters();

        public FileSystemListResult GetEntries(string folder, bool isRecursive, string pattern, int maxItems)
        {
            if (!Directory.Exists(folder))
            {
                return FileSystemListResult.Failure("Folder does not exist.");
            }

            // GetMask signals rejection with an empty mask. A blank or null pattern never produces
            // it, because such a pattern becomes "*".
            string mask = GetMask(pattern);
            if (mask.Length == 0)
            {
                return FileSystemListResult.Failure("Pattern contains characters that are not allowed.");
            }

            List<FileSystemEntryInfo> entries = new List<FileSystemEntryInfo>();
            // wasTruncated is true only when at least one more matching item was found after the
            // list had filled.
            bool wasTruncated = SetEntries(folder, mask, isRecursive, GetLimit(maxItems), entries);
            return FileSystemListResult.Success(entries, wasTruncated);
        }

        private bool SetEntries(string folder, string mask, bool isRecursive, int limit, List<FileSystemEntryInfo> entries)
        {
            // The queue makes the walk breadth-first, so when the limit cuts the list short, the
            // shallower items are the ones kept.
            Queue<FolderLevel> pending = new Queue<FolderLevel>();
            pending.Enqueue(new FolderLevel(folder, 0));
            while (pending.Count > 0)
            {
                FolderLevel level = pending.Dequeue();
                // Truncation ends the walk at once, and folders still in the queue are not
                // visited.
                if (SetLevelEntries(level, mask, limit, entries))
                {
                    return true;
                }

                // The starting folder is depth 0, and children are queued only from levels below
                // MaxDepth, so items down to depth 10 are listed.
                if (isRecursive && level.Depth < MaxDepth)
                {
                    SetPendingFolders(pending, level);
                }
            }

            return false;
        }

        private bool SetLevelEntries(FolderLevel level, string mask, int limit, List<FileSystemEntryInfo> entries)
        {
            // The limit is checked before each add. With a limit of 2 and exactly 2 matches in
            // total, both are added and the result is not marked truncated. A third match in any
            // later folder returns true.
            foreach (FileSystemInfo info in GetLevelInfos(level.Path, mask))
            {
                if (entries.Count >= limit)
                {
                    return true;
                }

                entries.Add(FileSystemEntryInfo.Create(info));
            }

            return false;
        }

        private void SetPendingFolders(Queue<FolderLevel> pending, FolderLevel level)
        {
            // Subfolders are enumerated with "*", independent of the mask, so a pattern such as
            // "*.txt" still descends into every folder.
            foreach (DirectoryInfo directory in GetChildFolders(level.Path))
            {
                // Junctions and symbolic links to folders are not entered, so a link pointing back
                // at an ancestor is not walked again.
                if ((directory.Attributes & FileAttributes.ReparsePoint) == 0)
                {
                    pending.Enqueue(new FolderLevel(directory.FullName, level.Depth + 1));
                }
            }
        }

        public List<FileSystemEntryInfo> GetAttributes(List<string> fullPaths)
        {
            List<FileSystemEntryInfo> entries = new List<FileSystemEntryInfo>();
            // A null list gives an empty result. Otherwise there is one entry per input path, in
            // order, and a path that does not exist is reported through CreateMissing.
            foreach (string fullPath in fullPaths ?? new List<string>())
            {
                entries.Add(GetEntry(fullPath));
            }

            return entries;
        }

        private static FileSystemEntryInfo GetEntry(string fullPath)
        {
            // The folder test comes first, so a path naming a folder is reported as a folder.
            if (Directory.Exists(fullPath))
            {
                return FileSystemEntryInfo.Create(new DirectoryInfo(fullPath));
            }

            if (File.Exists(fullPath))
            {
                return FileSystemEntryInfo.Create(new FileInfo(fullPath));
            }

            return FileSystemEntryInfo.CreateMissing(fullPath);
        }

        private List<FileSystemInfo> GetLevelInfos(string folder, string mask)
        {
            try
            {
                DirectoryInfo directory = new DirectoryInfo(folder);
                // The lazy enumeration is copied into a list inside the try, so errors raised
                // while enumerating reach this catch and not the caller's loop.
                return new List<FileSystemInfo>(directory.EnumerateFileSystemInfos(mask, SearchOption.TopDirectoryOnly));
            }
            catch (Exception exception) when (IsExpectedException(exception))
            {
                Trace.TraceWarning("[FSBROWSE-001] Folder was skipped. " + exception.Message);
                return new List<FileSystemInfo>();
            }
        }

        private List<DirectoryInfo> GetChildFolders(string folder)
        {
            try
            {
                DirectoryInfo directory = new DirectoryInfo(folder);
                // The list is filled here, inside the try, for the same reason as in
                // GetLevelInfos.
                return new List<DirectoryInfo>(directory.EnumerateDirectories("*", SearchOption.TopDirectoryOnly));
            }
            catch (Exception exception) when (IsExpectedException(exception))
            {
                Trace.TraceWarning("[FSBROWSE-002] Subfolders were skipped. " + exception.Message);
                return new List<DirectoryInfo>();
            }
        }

        private static int GetLimit(int maxItems)
        {
            // Zero or a negative value falls back to 200, and anything above 1000 is capped: 50
            // stays 50, and 5000 becomes 1000.
            if (maxItems <= 0)
            {
                return DefaultListItems;
            }

            return maxItems <= MaxListItems ? maxItems : MaxListItems;
        }

        private static string GetMask(string pattern)
        {
            string trimmed = (pattern ?? "").Trim();
            if (trimmed.Length == 0)
            {
                return "*";
            }

            // The wildcards * and ? stay allowed. Any other character returned by
            // Path.GetInvalidFileNameChars makes the pattern invalid.
            return trimmed.IndexOfAny(InvalidMaskCharacters) < 0 ? trimmed : "";
        }

        private static char[] GetInvalidMaskCharacters()
        {
            List<char> characters = new List<char>(Path.GetInvalidFileNameChars());
            characters.Remove('*');
            characters.Remove('?');
            return characters.ToArray();
        }

        private static bool IsExpectedException(Exception exception)
        {
            return exception is IOException
                || exception is UnauthorizedAccessException
                || exception is SecurityException
                || exception is ArgumentException
                || exception is NotSupportedException;
        }

        /// <summary>
        /// Pairs a folder path with its distance from the starting folder, for the queue in
        /// SetEntries.
        /// </summary>
        private sealed class FolderLevel
        {
            public FolderLevel(string path, int depth)
            {
                Path = path;
                Depth = depth;
            }

            public string Path { get; private set; }
            public int Depth { get; private set; }
        }
    }
}
