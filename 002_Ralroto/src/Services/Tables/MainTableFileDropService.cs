using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ralroto.Services.Tables
{
    /// <summary>The part and assembly files among dropped files and folders.</summary>
    internal static class MainTableFileDropService
    {
        private static readonly string[] ModelExtensions = { ".SLDASM", ".SLDPRT" };

        /// <summary>
        /// Dropped model files, then the model files of dropped folders (their subfolders too
        /// unless topLevelOnly); assemblies before parts within each folder, each file once.
        /// </summary>
        internal static string[] GetModelFiles(IEnumerable<string> paths, bool topLevelOnly)
        {
            List<string> files = new List<string>();
            SearchOption option = topLevelOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories;
            foreach (string path in paths ?? Enumerable.Empty<string>())
            {
                if (File.Exists(path) && IsModelFile(path))
                {
                    files.Add(path);
                }
                else if (Directory.Exists(path))
                {
                    foreach (string extension in ModelExtensions)
                        files.AddRange(FilePathSortService.SortByFileName(Directory.GetFiles(path, "*" + extension, option).Where(IsModelFile)));
                }
            }
            return files.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }

        private static bool IsModelFile(string path)
        {
            string name = Path.GetFileName(path);
            // Lock files SolidWorks keeps beside open documents start with "~$".
            return !name.StartsWith("~$", StringComparison.Ordinal)
                && ModelExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);
        }
    }
}
