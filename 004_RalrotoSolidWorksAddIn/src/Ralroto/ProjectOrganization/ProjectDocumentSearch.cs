/*
 * Lists the files matching a wildcard mask in a folder and in all of its subfolders, depth first.
 * Each folder's own files come before those of its subfolders. A folder that cannot be read
 * contributes nothing, and the search still continues.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ralroto.ProjectOrganization
{
    internal static class ProjectDocumentSearch
    {
        public static List<string> GetFiles(string folder, string mask)
        {
            // This constructor is outside any try, so a null or malformed folder string throws to
            // the caller. A missing folder throws DirectoryNotFoundException, an IOException,
            // which is caught below and gives an empty list.
            DirectoryInfo directory = new DirectoryInfo(folder);
            List<string> result = GetFilesFromDirectory(directory, mask);

            foreach (DirectoryInfo child in GetDirectories(directory))
                result.AddRange(GetFiles(child.FullName, mask));

            return result;
        }

        private static List<string> GetFilesFromDirectory(DirectoryInfo directory, string mask)
        {
            try
            {
                // ToList forces the lazy enumeration inside the try, so errors raised while
                // enumerating are caught here and not by the caller.
                return directory.EnumerateFiles(mask, SearchOption.TopDirectoryOnly)
                    .Select(file => file.FullName)
                    .ToList();
            }
            catch (IOException)
            {
                return new List<string>();
            }
            catch (UnauthorizedAccessException)
            {
                return new List<string>();
            }
        }

        private static IEnumerable<DirectoryInfo> GetDirectories(DirectoryInfo directory)
        {
            try
            {
                // ToArray materializes the list for the same reason, keeping enumeration errors
                // inside this catch.
                return directory.EnumerateDirectories("*", SearchOption.TopDirectoryOnly).ToArray();
            }
            catch (IOException)
            {
                return Enumerable.Empty<DirectoryInfo>();
            }
            catch (UnauthorizedAccessException)
            {
                return Enumerable.Empty<DirectoryInfo>();
            }
        }
    }
}
