/*
 * Walks a resources folder breadth-first and sorts the drafting standards, drawing templates and
 * sheet formats it finds into a DrawingResourceFolderScan. A queue holds the folders still to
 * visit. Each visit lists the three file kinds, classifies them, and enqueues subfolders that are
 * not reparse points. The walk stops at 200 files or 2000 folders, marks the scan truncated, and
 * sorts the lists. File-system errors that the resource file service recognises become coded
 * warnings instead of aborting the scan.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using ralroto.Models.Drawings;

namespace ralroto.Services.SolidWorks
{
    internal sealed class DrawingResourceFolderDiscoveryService
    {
        /// <summary>
        /// Counts files of all kinds together, not per kind.
        /// </summary>
        private const int MaximumFiles = 200;
        private const int MaximumFolders = 2000;

        public DrawingResourceFolderScan Scan(
            string? folderPath,
            CancellationToken cancellation = default)
        {
            cancellation.ThrowIfCancellationRequested();
            // FolderPath is kept even when the folder is missing, so the result shows what was
            // asked for. A null path fails Directory.Exists and takes this branch.
            var scan = new DrawingResourceFolderScan { FolderPath = folderPath ?? "" };
            if (!Directory.Exists(folderPath))
            {
                scan.Warnings.Add("[DRAWSCAN-001] The resources folder is unavailable: " + folderPath);
                return scan;
            }

            var pending = new Queue<string>();
            pending.Enqueue(folderPath!);
            int folders = 0;
            // The folder counter only increments when the first two conditions pass, so at most
            // 2000 folders are visited. The file limit is rechecked before each folder because
            // AddFolderFiles can stop partway through one.
            while (pending.Count > 0 && GetFileCount(scan) < MaximumFiles && folders++ < MaximumFolders)
            {
                cancellation.ThrowIfCancellationRequested();
                string current = pending.Dequeue();
                AddFolderFiles(current, scan);
                AddChildFolders(current, pending, scan);
            }
            // Truncated when folders remain queued or the file limit was reached, so a tree
            // holding exactly 200 files is also reported as truncated.
            scan.IsTruncated = pending.Count > 0 || GetFileCount(scan) >= MaximumFiles;
            SortResults(scan);
            return scan;
        }

        private static void AddFolderFiles(string folder, DrawingResourceFolderScan scan)
        {
            foreach (string path in GetFiles(folder, scan))
            {
                string extension = Path.GetExtension(path);
                // Extensions are compared case-insensitively. Anything that is neither a standard
                // nor a template is an .slddrt sheet format, since GetFiles lists only these three
                // patterns.
                if (string.Equals(extension, ".sldstd", StringComparison.OrdinalIgnoreCase))
                    scan.DraftingStandards.Add(path);
                else if (string.Equals(extension, ".drwdot", StringComparison.OrdinalIgnoreCase))
                    scan.DocumentTemplates.Add(path);
                else
                    AddSheetFormat(path, scan);
                // Checked after every file, so the total never exceeds MaximumFiles even when one
                // folder holds more.
                if (GetFileCount(scan) >= MaximumFiles)
                    return;
            }
        }

        private static void AddSheetFormat(string path, DrawingResourceFolderScan scan)
        {
            if (TryGetFormat(path, out DrawingSheetFormat format))
                scan.SheetFormats[format].Add(path);
            else
                scan.UnclassifiedSheetFormats.Add(path);
        }

        /// <summary>
        /// Finds the sheet size in a file name: a Latin or Cyrillic A followed by one digit from 0
        /// to 4. The match must not touch a letter or digit on either side and must not be followed
        /// by a dimension such as "A4x3". Exactly one match is required. "Frame_A3" gives A3,
        /// because an underscore is not a letter. "BA3" and "A3A4" match nothing, and "A3 A4" has
        /// two matches, so it stays unclassified.
        /// </summary>
        internal static bool TryGetFormat(string path, out DrawingSheetFormat format)
        {
            // On failure the output is A4 but the method returns false, so callers must rely on
            // the return value.
            format = DrawingSheetFormat.A4;
            MatchCollection matches = Regex.Matches(
                Path.GetFileNameWithoutExtension(path) ?? "",
                @"(?<![\p{L}\p{N}])[AА](?<size>[0-4])(?![\p{L}\p{N}]|\s*[xх×]\s*\d)",
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            return matches.Count == 1
                && Enum.TryParse("A" + matches[0].Groups["size"].Value, true, out format);
        }

        private static IEnumerable<string> GetFiles(string folder, DrawingResourceFolderScan scan)
        {
            var result = new List<string>();
            try
            {
                // Three separate listings per folder. If a later pattern throws, files already
                // collected from earlier patterns are kept and a warning is added.
                result.AddRange(Directory.GetFiles(folder, "*.sldstd"));
                result.AddRange(Directory.GetFiles(folder, "*.slddrt"));
                result.AddRange(Directory.GetFiles(folder, "*.drwdot"));
            }
            catch (Exception exception) when (DrawingResourceFileService.IsFileException(exception))
            {
                scan.Warnings.Add("[DRAWSCAN-002] Cannot read folder: " + folder
                    + ". " + exception.Message);
            }
            return result;
        }

        private static void AddChildFolders(
            string folder,
            Queue<string> pending,
            DrawingResourceFolderScan scan)
        {
            try
            {
                foreach (string child in Directory.GetDirectories(folder))
                    AddChildFolder(child, pending, scan);
            }
            catch (Exception exception) when (DrawingResourceFileService.IsFileException(exception))
            {
                scan.Warnings.Add("[DRAWSCAN-003] Cannot list subfolders: " + folder
                    + ". " + exception.Message);
            }
        }

        private static void AddChildFolder(
            string child,
            Queue<string> pending,
            DrawingResourceFolderScan scan)
        {
            try
            {
                // Reparse points such as junctions and symbolic links are not queued, so the walk
                // does not follow links out of the tree or around a loop.
                if ((File.GetAttributes(child) & FileAttributes.ReparsePoint) == 0)
                    pending.Enqueue(child);
            }
            catch (Exception exception) when (DrawingResourceFileService.IsFileException(exception))
            {
                scan.Warnings.Add("[DRAWSCAN-004] Cannot inspect subfolder: " + child
                    + ". " + exception.Message);
            }
        }

        private static int GetFileCount(DrawingResourceFolderScan scan)
        {
            int count = scan.DocumentTemplates.Count + scan.DraftingStandards.Count
                + scan.UnclassifiedSheetFormats.Count;
            foreach (List<string> format in scan.SheetFormats.Values)
                count += format.Count;
            return count;
        }

        private static void SortResults(DrawingResourceFolderScan scan)
        {
            // Case-insensitive ordinal sorting gives the same order on each run, whatever order
            // the file system returned.
            scan.DocumentTemplates.Sort(StringComparer.OrdinalIgnoreCase);
            scan.DraftingStandards.Sort(StringComparer.OrdinalIgnoreCase);
            scan.UnclassifiedSheetFormats.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (List<string> formatFiles in scan.SheetFormats.Values)
                formatFiles.Sort(StringComparer.OrdinalIgnoreCase);
        }
    }
}
