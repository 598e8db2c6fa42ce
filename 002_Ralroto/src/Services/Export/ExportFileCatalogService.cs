/*
 * Finds SOLIDWORKS assembly, part and drawing files under a folder and its subfolders, then
 * filters them by user options. Search scans the folder once per mask and tags each file with its
 * type and whether it sits directly in the searched folder. GetSelectedFiles works only on that
 * stored tag, so it can drop subfolder files without reading the disk again. Search must therefore
 * run before GetSelectedFiles. Both methods return a new list, which is empty when the input is
 * missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ralroto.Services.SolidWorks;
using ralroto.Models.Export;

namespace ralroto.Services.Export
{
    // Поиск файлов SOLIDWORKS и применение исключений.
    internal sealed class ExportFileCatalogService
    {
        /// <summary>
        /// Each mask drives one search pass, so Search returns all assemblies first, then all
        /// parts, then all drawings.
        /// </summary>
        private const string AssemblyMask = "*.SLDASM";
        private const string PartMask = "*.SLDPRT";
        private const string DrawingMask = "*.SLDDRW";
        /// <summary>
        /// The markers match as case-insensitive substrings anywhere in the file name, so a name
        /// like "recopy_frame" is excluded just as "frame copy" is.
        /// </summary>
        private const string BackupMarker = "backup";
        private const string CopyMarker = "copy";
        private const string RussianCopyMarker = "копия";

        /// <summary>
        /// A blank or missing folder gives an empty list instead of an exception.
        /// </summary>
        public List<ExportFileItem> Search(string folder)
        {
            var files = new List<ExportFileItem>();
            if (string.IsNullOrWhiteSpace(folder)) return files;
            if (!Directory.Exists(folder)) return files;

            // The root is normalized once so every file's folder is compared in the same form; for
            // example, "C:\Work\" becomes "C:\Work".
            var rootFolder = GetNormalizedFolder(folder);
            files.AddRange(GetFiles(rootFolder, AssemblyMask, ExportFileType.Assembly));
            files.AddRange(GetFiles(rootFolder, PartMask, ExportFileType.Part));
            files.AddRange(GetFiles(rootFolder, DrawingMask, ExportFileType.Drawing));
            return files;
        }

        private static List<ExportFileItem> GetFiles(string rootFolder, string mask, ExportFileType fileType)
        {
            var files = new List<ExportFileItem>();
            foreach (string filePath in FileSearchService.GetFiles(rootFolder, mask, SearchOption.AllDirectories))
            {
                files.Add(new ExportFileItem(filePath, fileType, IsInRootFolder(filePath, rootFolder)));
            }
            return files;
        }

        private static bool IsInRootFolder(string filePath, string rootFolder)
        {
            // For root "C:\Work", the file "C:\work\a.sldprt" gives "C:\work", which matches
            // because case is ignored; "C:\Work\Sub\b.sldprt" does not match.
            string folder = GetNormalizedFolder(Path.GetDirectoryName(filePath));
            return string.Equals(
                folder,
                rootFolder,
                StringComparison.OrdinalIgnoreCase);
        }

        private static string GetNormalizedFolder(string folder)
        {
            // A null folder becomes an empty string, so the comparison never gets a null.
            // A drive root keeps one separator so it stays an absolute path.
            string trimmed = (folder ?? "").TrimEnd(
                Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar);
            // For example, "C:\" trims to "C:", which has length 2 with a volume separator, so it
            // returns "C:\" again and matches the folder of "C:\a.sldprt".
            if (trimmed.Length == 2 && trimmed[1] == Path.VolumeSeparatorChar)
                return trimmed + Path.DirectorySeparatorChar;
            return trimmed;
        }

        /// <summary>
        /// FileNumber is written onto the caller's items, counting from 1 in result order. Items
        /// that are filtered out keep whatever number they already had.
        /// </summary>
        public List<ExportFileItem> GetSelectedFiles(
            IEnumerable<ExportFileItem> files,
            ExportSelectionOptions options)
        {
            var result = new List<ExportFileItem>();
            if (files == null || options == null) return result;
            foreach (ExportFileItem file in files)
            {
                if (IsIncluded(file, options))
                {
                    file.FileNumber = result.Count + 1;
                    result.Add(file);
                }
            }
            return result;
        }

        private static bool IsIncluded(ExportFileItem file, ExportSelectionOptions options)
        {
            // The subfolder rule is checked first and relies only on the flag that Search set.
            if (!options.IncludeSubfolders && !file.IsInRootFolder)
                return false;
            if (!IsFileTypeIncluded(file.FileType, options)) return false;
            return !IsExcludedByName(file.FileName, options);
        }

        private static bool IsFileTypeIncluded(ExportFileType fileType, ExportSelectionOptions options)
        {
            // Any type that is not Assembly or Part falls through to the drawing setting.
            if (fileType == ExportFileType.Assembly) return options.IncludeAssemblies;
            if (fileType == ExportFileType.Part) return options.IncludeParts;
            return options.IncludeDrawings;
        }

        private static bool IsExcludedByName(string fileName, ExportSelectionOptions options)
        {
            if (options.ExcludeBackupFiles && HasMarker(fileName, BackupMarker)) return true;
            if (options.ExcludeCopyFiles && HasMarker(fileName, CopyMarker)) return true;
            return options.ExcludeRussianCopyFiles && HasMarker(fileName, RussianCopyMarker);
        }

        private static bool HasMarker(string fileName, string marker)
        {
            // Matching is ordinal and case-insensitive, so "BACKUP" and "Backup" both count.
            return fileName.IndexOf(marker, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
