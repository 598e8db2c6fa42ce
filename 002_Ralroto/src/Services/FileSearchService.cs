/*
 * Collects the full paths of files that match a mask in a folder and, when AllDirectories is
 * requested, in every subfolder by calling GetFiles recursively. Each folder's own files come
 * before those of its subfolders. A folder whose files or subfolders cannot be listed adds
 * nothing, so an unreadable folder drops only its own part of the result instead of aborting the
 * whole search.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ralroto;

namespace ralroto.Services
{
    internal static class FileSearchService
    {
        public static List<string> GetFiles(string folder, string mask, SearchOption searchOption)
        {
            DirectoryInfo directory = new DirectoryInfo(folder);
            List<string> fileFullNames = GetFilesFromDirectory(directory, mask);
            if (searchOption != SearchOption.AllDirectories)
                return fileFullNames;

            foreach (DirectoryInfo subDirectory in GetDirectories(directory))
                fileFullNames.AddRange(GetFiles(subDirectory.FullName, mask, searchOption));

            return fileFullNames;
        }

        private static List<string> GetFilesFromDirectory(DirectoryInfo directory, string mask)
        {
            try
            {
                // ToList forces the enumeration inside the try, so access errors raised while
                // iterating are caught here and not in the caller.
                return directory
                    .EnumerateFiles(mask, SearchOption.TopDirectoryOnly)
                    .Select(file => file.FullName)
                    .ToList();
            }
            catch
            {
                return new List<string>();
            }
        }

        private static IEnumerable<DirectoryInfo> GetDirectories(DirectoryInfo directory)
        {
            try
            {
                // ToArray materialises the subfolders inside the try for the same reason, so
                // errors during enumeration yield an empty list instead of escaping into the
                // recursive loop.
                return directory.EnumerateDirectories("*", SearchOption.TopDirectoryOnly).ToArray();
            }
            catch
            {
                return Enumerable.Empty<DirectoryInfo>();
            }
        }
    }
}
