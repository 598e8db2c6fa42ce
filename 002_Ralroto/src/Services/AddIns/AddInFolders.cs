/*
 * Works out where add-ins live: a root under the user's local application data, or a non-blank
 * override, with the state file, one folder per add-in id and each add-in's data subfolder
 * combined beneath it. One lock guards the override and the list of extra development roots, so
 * threads only ever read or write whole values. GetNormalizedPath, IsSameFolder and
 * IsSameOrInsideFolder compare folders as full paths, ignoring case and trailing separators, and
 * treat a path that cannot be resolved as matching nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ralroto.Services.AddIns
{
    /// <summary>Stable folder locations for discoverable first-party add-ins.</summary>
    internal static class AddInFolders
    {
        public const string ManifestFileName = "ralroto-add-in.json";
        public const string StateFileName = "add-ins.json";
        public const string DataFolderName = "data";
        public const string PendingUpdateFolderName = ".update";
        private static readonly object SyncRoot = new object();
        private static string rootFolderOverride;
        /// <summary>
        /// Starts as an empty array and is only replaced as a whole, never changed in place by this
        /// class, so a list handed out by GetAdditionalRoots keeps its contents.
        /// </summary>
        private static IReadOnlyList<string> additionalRoots = new string[0];

        /// <summary>Returns the host-owned root outside the mutable ralroto executable folder.</summary>
        public static string GetRootFolder()
        {
            // The lock covers only the read of the override; the default path uses no shared
            // state, so it is built outside the lock.
            lock (SyncRoot)
            {
                if (rootFolderOverride != null)
                    return rootFolderOverride;
            }
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "RALROTO",
                "AddIns");
        }

        /// <summary>Returns the host-owned persistent enablement-state file.</summary>
        public static string GetStateFilePath()
        {
            return Path.Combine(GetRootFolder(), StateFileName);
        }

        /// <summary>Returns one add-in folder by its manifest identifier.</summary>
        public static string GetAddInFolder(string id)
        {
            // A null id combines with an empty string, which gives back the root folder itself.
            return Path.Combine(GetRootFolder(), id ?? "");
        }

        /// <summary>Returns the stable folder supplied to an add-in's Load lifecycle.</summary>
        public static string GetDataFolder(string addInFolder)
        {
            return Path.Combine(addInFolder ?? "", DataFolderName);
        }

        /// <summary>Returns optional development folders checked in addition to <see cref="GetRootFolder"/>.</summary>
        public static IReadOnlyList<string> GetAdditionalRoots()
        {
            lock (SyncRoot)
            {
                return additionalRoots;
            }
        }

        /// <summary>Copies the development roots used by the next unload/discover/load cycle.</summary>
        public static void SetAdditionalRoots(IEnumerable<string> folders)
        {
            lock (SyncRoot)
            {
                // Copies into a new list, so later changes to the caller's collection do not reach
                // the roots; null resets them to empty.
                additionalRoots = new List<string>(folders ?? new string[0]);
            }
        }

        internal static void SetRootFolderOverride(string folder)
        {
            lock (SyncRoot)
            {
                // Blank or whitespace input clears the override, and GetRootFolder then falls back
                // to the local application data path.
                rootFolderOverride = string.IsNullOrWhiteSpace(folder) ? null : folder;
            }
        }

        /// <summary>Normalizes a path for comparison without rejecting a missing folder tree.</summary>
        internal static string GetNormalizedPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return null;
            try
            {
                // Example: " C:\Add\Ins\ " is trimmed, resolved to a full path and loses its
                // trailing separator, so it compares equal to C:\Add\Ins.
                return Path.GetFullPath(path.Trim())
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }
            catch (Exception exception)
                when (exception is ArgumentException || exception is NotSupportedException ||
                    exception is PathTooLongException || exception is System.Security.SecurityException)
            {
                // Invalid characters, unsupported formats, over-long paths and denied access all
                // give null instead of an exception, so callers treat such a path as unmatched.
                return null;
            }
        }

        internal static bool IsSameFolder(string first, string second)
        {
            string normalized_first = GetNormalizedPath(first);
            string normalized_second = GetNormalizedPath(second);
            // Two unusable paths are never the same folder, even if the two strings are equal.
            return normalized_first != null && normalized_second != null &&
                string.Equals(normalized_first, normalized_second, StringComparison.OrdinalIgnoreCase);
        }

        internal static bool IsSameOrInsideFolder(string path, string folder)
        {
            string normalized_path = GetNormalizedPath(path);
            string normalized_folder = GetNormalizedPath(folder);
            if (normalized_path == null || normalized_folder == null)
                return false;
            if (string.Equals(normalized_path, normalized_folder, StringComparison.OrdinalIgnoreCase))
                return true;
            // Adding the separator to the prefix stops a sibling that shares a prefix from
            // matching: C:\Add\InsOld is not inside C:\Add\Ins.
            return normalized_path.StartsWith(
                normalized_folder + Path.DirectorySeparatorChar,
                StringComparison.OrdinalIgnoreCase);
        }
    }
}
