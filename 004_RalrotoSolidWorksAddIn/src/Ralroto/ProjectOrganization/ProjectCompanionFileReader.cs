/*
 * For each document path, collects the other files in the same folder whose name without its
 * extension is the same. For example, "C:\p\a.SLDPRT" picks up "C:\p\a.pdf". Results are keyed
 * case-insensitively by document path, and only documents with at least one companion get an
 * entry. Folders that cannot be read count as having no companions.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ralroto.ProjectOrganization
{
    internal static class ProjectCompanionFileReader
    {
        public static Dictionary<string, List<string>> GetCompanionFiles(IEnumerable<string> documentPaths)
        {
            Dictionary<string, List<string>> result =
                new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            foreach (string documentPath in documentPaths)
            {
                // A path already keyed is skipped. A duplicate whose first scan found nothing is
                // scanned again, because no key was added for it.
                if (result.ContainsKey(documentPath))
                    continue;

                List<string> companions = GetCompanionFiles(documentPath);
                if (companions.Count > 0)
                    result.Add(documentPath, companions);
            }

            return result;
        }

        private static List<string> GetCompanionFiles(string documentPath)
        {
            List<string> result = new List<string>();
            string folder = Path.GetDirectoryName(documentPath);
            string baseName = Path.GetFileNameWithoutExtension(documentPath);

            // A bare file name with no folder, or a path ending in a separator, leaves nothing to
            // search.
            if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(baseName))
                return result;

            foreach (string path in GetFolderFiles(folder, baseName))
            {
                if (IsCompanionFile(path, documentPath, baseName))
                    result.Add(path);
            }

            return result;
        }

        private static bool IsCompanionFile(string path, string documentPath, string baseName)
        {
            // The mask also matches the document itself, so it is excluded here.
            if (string.Equals(path, documentPath, StringComparison.OrdinalIgnoreCase))
                return false;

            // This re-check is needed because the mask "a.*" also matches "a.b.txt", whose name
            // without its extension is "a.b", not "a".
            return string.Equals(
                Path.GetFileNameWithoutExtension(path),
                baseName,
                StringComparison.OrdinalIgnoreCase);
        }

        private static string[] GetFolderFiles(string folder, string baseName)
        {
            try
            {
                return Directory.GetFiles(folder, baseName + ".*");
            }
            catch (Exception exception)
                when (exception is IOException
                    || exception is UnauthorizedAccessException
                    || exception is ArgumentException)
            {
                return new string[0];
            }
        }
    }
}
