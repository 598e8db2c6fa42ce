/*
 * Cuts a list of model files down to the allowed count. Paths are first deduplicated
 * case-insensitively by their resolved full path, keeping each first occurrence in its original
 * spelling, and the list is then cut at the limit. ApplyToItems does the same for arbitrary
 * objects: it takes each object's path, runs Apply, and keeps the objects whose path key is in the
 * allowed set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models;

namespace ralroto.Services.Access
{
    internal static class ModelLoadLimitService
    {
        public static ModelLoadLimitResult Apply(IEnumerable<string> files, int? modelLimit)
        {
            List<string> uniqueFiles = GetUniqueFiles(files);
            int allowedCount = GetAllowedCount(uniqueFiles.Count, modelLimit);
            // The result also reports the distinct-file count before trimming and the limit used.
            return new ModelLoadLimitResult(uniqueFiles.GetRange(0, allowedCount).ToArray(), uniqueFiles.Count, modelLimit);
        }

        public static List<T> ApplyToItems<T>(IEnumerable<T> items, Func<T, string> getFilePath, int? modelLimit, out ModelLoadLimitResult result) where T : class
        {
            if (getFilePath == null) throw new ArgumentNullException("getFilePath");

            // Null elements are dropped first so that each index in itemList matches the same
            // index in paths.
            List<T> itemList = (items ?? Enumerable.Empty<T>()).Where(item => item != null).ToList();
            string[] paths = itemList.Select(getFilePath).ToArray();
            result = Apply(paths, modelLimit);
            HashSet<string> allowedPaths = new HashSet<string>(result.AllowedFiles.Select(GetPathKey), StringComparer.OrdinalIgnoreCase);
            // Items are matched by key, so two items whose paths differ only in case both survive
            // when that path is allowed.
            return itemList.Where((item, index) => !string.IsNullOrWhiteSpace(paths[index]) && allowedPaths.Contains(GetPathKey(paths[index]))).ToList();
        }

        private static List<string> GetUniqueFiles(IEnumerable<string> files)
        {
            List<string> uniqueFiles = new List<string>();
            HashSet<string> seenPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (files == null) return uniqueFiles;

            foreach (string file in files)
            {
                // Blank entries are skipped and not counted toward the limit.
                if (string.IsNullOrWhiteSpace(file)) continue;
                string path = GetPathKey(file);
                // A later duplicate such as "A.BIN" after "a.bin" is skipped, and the first
                // spelling is kept.
                if (!seenPaths.Add(path)) continue;
                uniqueFiles.Add(file);
            }

            return uniqueFiles;
        }

        private static int GetAllowedCount(int fileCount, int? modelLimit)
        {
            if (!modelLimit.HasValue) return fileCount;
            // A negative limit allows nothing; a null limit allows every file.
            return Math.Min(fileCount, Math.Max(0, modelLimit.Value));
        }

        private static string GetPathKey(string file)
        {
            try
            {
                // Relative paths resolve against the current directory, so "x.bin" and ".\x.bin"
                // share one key.
                return System.IO.Path.GetFullPath(file.Trim());
            }
            catch (ArgumentException)
            {
                // If a path cannot be resolved, its trimmed text serves as the key instead.
                return file.Trim();
            }
            catch (NotSupportedException)
            {
                return file.Trim();
            }
            catch (System.IO.PathTooLongException)
            {
                return file.Trim();
            }
            catch (System.Security.SecurityException)
            {
                return file.Trim();
            }
        }
    }
}
