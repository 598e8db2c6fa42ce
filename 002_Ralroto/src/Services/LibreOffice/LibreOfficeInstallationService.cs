/*
 * Finds a LibreOffice program directory by collecting candidate paths and checking each one.
 * Candidates come from the UNO InstallPath registry value in the machine and user hives, in both
 * the 64-bit and 32-bit views, and from the default LibreOffice\program folders under both Program
 * Files locations. GetProgramDirectory returns a candidate that contains soffice.exe, or the empty
 * string when none does. Expected registry and path errors are swallowed, so an unreadable or
 * malformed candidate is simply skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using Microsoft.Win32;

namespace ralroto.Services.LibreOffice
{
    /// <summary>
    /// Resolves the installed LibreOffice program directory.
    /// </summary>
    internal sealed class LibreOfficeInstallationService
    {
        private const string UnoInstallPathKey = @"SOFTWARE\LibreOffice\UNO\InstallPath";
        private const string ExecutableName = "soffice.exe";

        public string GetProgramDirectory()
        {
            foreach (var candidate in GetCandidates()) {
                var directory = GetValidProgramDirectory(candidate);
                if (directory.Length > 0) {
                    return directory;
                }
            }

            return "";
        }

        private static IEnumerable<string> GetCandidates()
        {
            // The case-insensitive set drops duplicates, so a path registered in several hives or
            // views is checked once.
            var candidates = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            AddRegistryCandidate(candidates, RegistryHive.LocalMachine, RegistryView.Registry64);
            AddRegistryCandidate(candidates, RegistryHive.LocalMachine, RegistryView.Registry32);
            AddRegistryCandidate(candidates, RegistryHive.CurrentUser, RegistryView.Registry64);
            AddRegistryCandidate(candidates, RegistryHive.CurrentUser, RegistryView.Registry32);

            AddDefaultCandidate(candidates, Environment.SpecialFolder.ProgramFiles);
            AddDefaultCandidate(candidates, Environment.SpecialFolder.ProgramFilesX86);
            return candidates;
        }

        private static void AddRegistryCandidate(
            ISet<string> candidates,
            RegistryHive hive,
            RegistryView view)
        {
            try {
                using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
                using (var key = baseKey.OpenSubKey(UnoInstallPathKey)) {
                    // GetValue(null) reads the key's default value, and the as-cast ignores values
                    // that are not strings. A missing subkey leaves key null and adds nothing.
                    var value = key?.GetValue(null) as string;
                    if (!string.IsNullOrWhiteSpace(value)) {
                        candidates.Add(value);
                    }
                }
            } catch (Exception exception) when (IsExpectedRegistryFailure(exception)) {
                // Missing or restricted registry roots fall back to default install paths.
            }
        }

        private static void AddDefaultCandidate(
            ISet<string> candidates,
            Environment.SpecialFolder folder)
        {
            var root = Environment.GetFolderPath(folder);
            if (root.Length == 0) {
                return;
            }
            candidates.Add(Path.Combine(root, "LibreOffice", "program"));
        }

        private static string GetValidProgramDirectory(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) {
                return "";
            }

            try {
                // Registry values may be quoted, so whitespace and then surrounding quotes are
                // stripped before normalizing; "\"C:\LO\program\" " becomes C:\LO\program.
                var directory = Path.GetFullPath(path.Trim().Trim('"'));
                // The presence of the executable is the only test of a valid directory; a
                // directory without it yields the empty string.
                return File.Exists(Path.Combine(directory, ExecutableName))
                    ? directory
                    : "";
            } catch (Exception exception) when (IsExpectedPathFailure(exception)) {
                return "";
            }
        }

        private static bool IsExpectedRegistryFailure(Exception exception)
        {
            // PlatformNotSupportedException covers platforms where the Windows registry API is
            // unavailable; any other exception type propagates.
            return exception is IOException
                || exception is UnauthorizedAccessException
                || exception is SecurityException
                || exception is PlatformNotSupportedException;
        }

        private static bool IsExpectedPathFailure(Exception exception)
        {
            return exception is ArgumentException
                || exception is IOException
                || exception is NotSupportedException
                || exception is UnauthorizedAccessException;
        }
    }
}
