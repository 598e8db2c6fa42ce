/*
 * Turns user paths into normalised full paths with TryGetFullPath, which every other check calls
 * first, so all comparisons run on full paths without trailing separators. Containment, sameness
 * and protected-folder checks compare those strings without case, while HasReparsePoint climbs
 * from a path toward a root and reads the attributes of each existing entry. The checks that
 * answer "refuse" (IsProtectedFolder, HasReparsePoint) return true when a path cannot be
 * normalised, while IsInsideFolder and IsSamePath return false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;

namespace ralroto.Services.Files
{
    // Path rules shared by the file tools: absolute paths only, names without invalid
    // characters, containment compared on normalised full paths without case, and no
    // drive roots, system folders, junctions or symbolic links.
    internal static class FileSystemPathGuard
    {
        /// <summary>
        /// Resolved on each call through GetProtectedFolders, so the paths follow the running
        /// machine; a folder Environment.GetFolderPath cannot resolve comes back empty and is
        /// skipped.
        /// </summary>
        private static readonly Environment.SpecialFolder[] ProtectedFolders =
        {
            Environment.SpecialFolder.Windows,
            Environment.SpecialFolder.System,
            Environment.SpecialFolder.SystemX86,
            Environment.SpecialFolder.ProgramFiles,
            Environment.SpecialFolder.ProgramFilesX86,
            Environment.SpecialFolder.CommonProgramFiles,
            Environment.SpecialFolder.CommonProgramFilesX86
        };

        /// <summary>
        /// Accepts only rooted paths; the result has no trailing separator unless it is a drive root.
        /// </summary>
        public static bool TryGetFullPath(string path, out string fullPath, out string error)
        {
            fullPath = "";
            // A null path is treated like an empty one, and surrounding spaces are removed before
            // any check.
            string trimmed = (path ?? "").Trim();
            if (trimmed.Length == 0)
            {
                error = "Path is empty.";
                return false;
            }

            try
            {
                // A path rooted without a drive, such as \Work, counts as absolute, and
                // GetFullPath resolves it against the current drive.
                if (!Path.IsPathRooted(trimmed))
                {
                    error = "Path is not absolute.";
                    return false;
                }

                // GetFullPath folds "." and ".." segments, so C:\Work\a\..\b\ becomes C:\Work\b
                // once the trailing separator is trimmed.
                fullPath = TrimSeparators(Path.GetFullPath(trimmed));
                error = "";
                return true;
            }
            catch (Exception exception) when (exception is ArgumentException || exception is NotSupportedException ||
                exception is PathTooLongException || exception is SecurityException)
            {
                error = "Path is not valid. " + exception.Message;
                return false;
            }
        }

        public static bool IsValidFileName(string name)
        {
            // Besides invalid characters, the "." and ".." entries and names ending in a dot or a
            // space are refused, since Windows drops trailing dots and spaces from names.
            return !string.IsNullOrWhiteSpace(name)
                && name != "." && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && !name.EndsWith(".", StringComparison.Ordinal)
                && !name.EndsWith(" ", StringComparison.Ordinal);
        }

        /// <summary>True when the path is the folder itself or lies anywhere below it.</summary>
        public static bool IsInsideFolder(string path, string folder)
        {
            string fullPath, fullFolder, error;
            if (!TryGetFullPath(path, out fullPath, out error) || !TryGetFullPath(folder, out fullFolder, out error))
            {
                return false;
            }

            if (string.Equals(fullPath, fullFolder, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // The separator keeps siblings apart: with folder C:\Work the prefix is C:\Work\, so
            // C:\Work2\a is outside while C:\Work\a is inside; a drive root such as C:\ already
            // ends with one.
            string prefix = EndsWithSeparator(fullFolder) ? fullFolder : fullFolder + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsSamePath(string first, string second)
        {
            string firstPath, secondPath, error;
            return TryGetFullPath(first, out firstPath, out error)
                && TryGetFullPath(second, out secondPath, out error)
                && string.Equals(firstPath, secondPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Drive roots, and the system and program folders with all they hold.</summary>
        public static bool IsProtectedFolder(string path)
        {
            string fullPath, error;
            if (!TryGetFullPath(path, out fullPath, out error))
            {
                // A path that cannot be normalised counts as protected, so callers refuse it.
                return true;
            }

            // Comparing with the trimmed root catches the drive itself, for example D:\, while
            // D:\Data falls through to the system folder list, which also covers everything below
            // those folders.
            if (string.Equals(fullPath, TrimSeparators(Path.GetPathRoot(fullPath)), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return GetProtectedFolders().Any(folder => IsInsideFolder(fullPath, folder));
        }

        /// <summary>
        /// True when the path, or a folder between it and the root, is a junction or a symbolic
        /// link; the root itself is not checked. Entries whose attributes cannot be read count as links.
        /// </summary>
        public static bool HasReparsePoint(string path, string root)
        {
            string current, fullRoot, error;
            if (!TryGetFullPath(path, out current, out error) || !TryGetFullPath(root, out fullRoot, out error))
            {
                return true;
            }

            // Climbs one parent at a time and stops on reaching the root, which is not tested: for
            // C:\Work\a\b.txt with root C:\Work it tests C:\Work\a\b.txt and C:\Work\a. For a path
            // outside the root, the climb ends after the drive root, whose parent is null.
            while (!string.IsNullOrEmpty(current) && !string.Equals(current, fullRoot, StringComparison.OrdinalIgnoreCase))
            {
                if (IsReparsePoint(current))
                {
                    return true;
                }

                current = Path.GetDirectoryName(current);
            }

            return false;
        }

        private static bool IsReparsePoint(string path)
        {
            try
            {
                // An entry that does not exist yet is not a link, so a path about to be created
                // passes.
                if (!File.Exists(path) && !Directory.Exists(path))
                {
                    return false;
                }

                return (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException ||
                exception is SecurityException || exception is ArgumentException || exception is NotSupportedException)
            {
                // Attributes that cannot be read are reported as a link, so the caller refuses the
                // path.
                return true;
            }
        }

        private static IEnumerable<string> GetProtectedFolders()
        {
            return ProtectedFolders
                .Select(Environment.GetFolderPath)
                .Where(folder => !string.IsNullOrEmpty(folder));
        }

        private static string TrimSeparators(string path)
        {
            string root = Path.GetPathRoot(path) ?? "";
            string trimmed = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // TrimEnd would turn C:\ into C:, which is shorter than the root C:\, so the root is
            // kept; C:\Work\ becomes C:\Work.
            return trimmed.Length < root.Length ? root : trimmed;
        }

        private static bool EndsWithSeparator(string path)
        {
            return path.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
                || path.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal);
        }
    }
}
