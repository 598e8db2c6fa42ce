/*
 * Checks a selection of files against the last scanned graph before acting on them, then copies or
 * cuts them to the clipboard, deletes them, or shows one in Windows Explorer. Every action goes
 * through GetValidatedPaths first, so one bad path rejects the whole selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using ralroto.Models.Files;
using ralroto.Models.FileExplorer;
using ralroto.Services.Files;

namespace ralroto.Services.FileExplorer
{
    internal sealed class FileExplorerFileService
    {
        /// <summary>
        /// Removes duplicates ignoring case and requires each path to be a file in the snapshot,
        /// inside its root, still present as a file, and neither linked nor in a protected folder.
        /// A null selection counts as empty.
        /// </summary>
        public List<string> GetValidatedPaths(FileGraphSnapshot snapshot, IEnumerable<string> selectedPaths)
        {
            if (snapshot == null)
                throw new InvalidOperationException("[GRAPHFILES-001] Choose a folder first.");

            var knownPaths = new HashSet<string>(snapshot.Files.Select(file => file.Path), StringComparer.OrdinalIgnoreCase);
            var paths = (selectedPaths ?? Enumerable.Empty<string>()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (paths.Count == 0)
                throw new InvalidOperationException("[GRAPHFILES-002] Select at least one file.");

            foreach (var path in paths)
            {
                if (!knownPaths.Contains(path) || !FileSystemPathGuard.IsInsideFolder(path, snapshot.RootPath))
                    throw new InvalidOperationException("[GRAPHFILES-003] Only files in the scanned folder can be changed.");
                if (!File.Exists(path) || Directory.Exists(path))
                    throw new IOException("[GRAPHFILES-004] A selected file is no longer available. Refresh the graph.");
                if (FileSystemPathGuard.HasReparsePoint(path, Path.GetPathRoot(path)) ||
                    FileSystemPathGuard.IsProtectedFolder(path))
                    throw new IOException("[GRAPHFILES-005] A selected file is protected or is a symbolic link.");
            }

            return paths;
        }

        public static DataObject CreateClipboardData(IEnumerable<string> paths, bool isCut)
        {
            var fileList = new StringCollection();
            fileList.AddRange(paths.ToArray());

            var data = new DataObject();
            data.SetFileDropList(fileList);
            // The shell reads Preferred DropEffect to tell cut from copy: 2 means move and 1 means
            // copy, stored as the four bytes of an int.
            data.SetData("Preferred DropEffect", new MemoryStream(BitConverter.GetBytes(isCut ? 2 : 1)));
            return data;
        }

        public void SetClipboardFiles(FileGraphSnapshot snapshot, IEnumerable<string> selectedPaths, bool isCut)
        {
            // Passing true keeps the data on the clipboard after the application exits.
            Clipboard.SetDataObject(CreateClipboardData(GetValidatedPaths(snapshot, selectedPaths), isCut), true);
        }

        public List<FileSystemItemResult> DeleteFiles(FileGraphSnapshot snapshot, IEnumerable<string> selectedPaths)
        {
            var paths = GetValidatedPaths(snapshot, selectedPaths);
            return new ralroto.Services.Files.FileSystemChangeService().Delete(paths, false, false);
        }

        public void ShowFileInExplorer(FileGraphSnapshot snapshot, string selectedPath)
        {
            var path = GetValidatedPaths(snapshot, new[] { selectedPath })[0];
            // The /select, switch opens the containing folder with the file highlighted; the
            // quotes keep paths with spaces intact.
            Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + path + "\"") { UseShellExecute = true });
        }
    }
}
