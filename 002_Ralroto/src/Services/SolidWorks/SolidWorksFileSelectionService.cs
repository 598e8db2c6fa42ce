/*
 * Works out which SolidWorks model file a command should use: the saved active part or assembly,
 * or else a file picked from SolidWorks' recent-file list. GetActiveModel returns an
 * ActiveModelSelection whose NeedsRecentFiles flag tells the caller to fall back to
 * GetRecentFiles. GetSelectedFileError rechecks a picked path with the same IsSupportedFilePath
 * rules applied to recent entries, plus an existence check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks
{
    internal sealed class RecentSolidWorksFile
    {
        public RecentSolidWorksFile(string filePath)
        {
            FilePath = filePath;
            FileName = System.IO.Path.GetFileName(filePath);
        }

        public string FilePath { get; private set; }
        public string FileName { get; private set; }
    }

    /// <summary>
    /// GetActiveModel sets only one member per result: a path, an error, or the recent-files flag.
    /// </summary>
    internal sealed class ActiveModelSelection
    {
        public bool NeedsRecentFiles { get; set; }
        public string FilePath { get; set; }
        public string ErrorMessage { get; set; }
    }

    internal sealed class SolidWorksFileSelectionService
    {
        public ActiveModelSelection GetActiveModel(SldWorks application)
        {
            if (application == null)
                return new ActiveModelSelection
                {
                    ErrorMessage = "[SWFILESELECT-001] SolidWorks is not available."
                };

            try
            {
                var document = application.ActiveDoc as ModelDoc2;
                // No active document is not an error; the caller is told to offer recent files
                // instead.
                return document == null
                    ? new ActiveModelSelection { NeedsRecentFiles = true }
                    : GetModelSelection(document);
            }
            catch (Exception ex) when (ex is System.Runtime.InteropServices.COMException
                || ex is InvalidCastException)
            {
                string message =
                    "[SWFILESELECT-002] Failed to inspect the active model: " + ex.Message;
                return new ActiveModelSelection { ErrorMessage = message };
            }
        }

        private static ActiveModelSelection GetModelSelection(ModelDoc2 document)
        {
            int type = document.GetType();
            // Drawings and other types are rejected. A model never saved to a file gets its own
            // message because there is no path to return.
            bool isModel = type == (int)swDocumentTypes_e.swDocPART ||
                type == (int)swDocumentTypes_e.swDocASSEMBLY;
            if (!isModel)
                return new ActiveModelSelection
                {
                    ErrorMessage = "The active SolidWorks document is not a part or assembly."
                };

            string filePath = document.GetPathName();
            return string.IsNullOrWhiteSpace(filePath)
                ? new ActiveModelSelection { ErrorMessage = "The active document is not saved to a file." }
                : new ActiveModelSelection { FilePath = filePath };
        }

        public IList<RecentSolidWorksFile> GetRecentFiles(
            SldWorks application,
            bool assembliesOnly)
        {
            // Unlike GetActiveModel, a null application throws here instead of returning an error.
            if (application == null)
                throw new ArgumentNullException("application");

            return GetRecentFileEntries(
                application.GetRecentFiles() as Array,
                assembliesOnly);
        }

        internal static IList<RecentSolidWorksFile> GetRecentFileEntries(
            Array recentFiles,
            bool assembliesOnly)
        {
            var result = new List<RecentSolidWorksFile>();
            // A null or multi-dimensional array gives an empty list.
            if (recentFiles == null || recentFiles.Rank != 1)
                return result;

            // Paths are trimmed and deduplicated case-insensitively, keeping SolidWorks' order and
            // the first occurrence.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Every position of the recent-files array from the lower bound is taken as a path.
            // Example: bounds 0..5 read indices 0 through 5.
            for (int index = recentFiles.GetLowerBound(0);
                 index <= recentFiles.GetUpperBound(0);
                 index++)
            {
                // Entries that are not strings become empty and are then rejected.
                string filePath = (recentFiles.GetValue(index) as string ?? "").Trim();
                if (IsSupportedFilePath(filePath, assembliesOnly) && seen.Add(filePath))
                    result.Add(new RecentSolidWorksFile(filePath));
            }

            return result;
        }

        internal static bool IsSupportedFilePath(string filePath, bool assembliesOnly)
        {
            if (string.IsNullOrWhiteSpace(filePath) ||
                filePath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return false;

            // Only drive-rooted paths longer than three characters, such as C:\x or C:/x, and
            // paths starting with \\ count. Example: "C:\" and "C:part.sldprt" fail, while
            // "\\server\share\a.sldasm" passes.
            bool isAbsolute = (filePath.Length > 3 && char.IsLetter(filePath[0]) &&
                filePath[1] == ':' && (filePath[2] == '\\' || filePath[2] == '/')) ||
                filePath.StartsWith(@"\\", StringComparison.Ordinal);
            if (!isAbsolute)
                return false;

            string extension = Path.GetExtension(filePath);
            // Assemblies are always accepted, parts only when assembliesOnly is false. Example:
            // C:\m\a.SLDPRT passes with false and fails with true.
            return extension.Equals(".sldasm", StringComparison.OrdinalIgnoreCase) ||
                (!assembliesOnly && extension.Equals(".sldprt", StringComparison.OrdinalIgnoreCase));
        }

        public string GetSelectedFileError(string filePath, bool assembliesOnly)
        {
            if (!IsSupportedFilePath(filePath, assembliesOnly))
                return "[SWFILESELECT-003] Select a supported SolidWorks model file.";

            // Null means the path is usable. A well-formed path whose file is missing gets a
            // separate message, with the path on its own last line.
            return File.Exists(filePath)
                ? null
                : "[SWFILESELECT-004] The selected file is unavailable. " +
                  "It may have been moved, deleted, or stored on a disconnected drive.\r\n" + filePath;
        }
    }
}
