using System;
using System.IO;

namespace Ralroto.SolidWorksAddIn.ProjectPackaging
{
    internal static class ProjectPackagePaths
    {
        /// <summary>
        /// Folder for files that lie outside the root folder; they keep only their file name.
        /// </summary>
        private const string ExternalFolderName = "External";

        public static string NormalizePath(string path)
        {
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        public static bool AreSame(string left, string right)
        {
            return string.Equals(NormalizePath(left), NormalizePath(right), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// "P\sub\a.sldprt" under root P gives "sub/a.sldprt"; a file outside P gives
        /// "External/a.sldprt".
        /// </summary>
        public static string GetEntryName(string rootFolder, string path)
        {
            string root = NormalizePath(rootFolder) + Path.DirectorySeparatorChar;
            string fullPath = NormalizePath(path);
            string relative = fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase)
                ? fullPath.Substring(root.Length)
                : Path.Combine(ExternalFolderName, Path.GetFileName(fullPath));
            return relative.Replace('\\', '/');
        }
    }
}
