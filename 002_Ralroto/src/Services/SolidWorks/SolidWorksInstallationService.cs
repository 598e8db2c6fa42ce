/*
 * Builds the list of SLDWORKS.exe files that exist on disk, in priority order: the configured
 * path, then the setup folder of each registered release, then the default folder under both
 * Program Files locations. GetInstalledExecutablePaths gathers every candidate and
 * GetRegisteredFolders supplies the registry part. The final filter drops missing files and
 * duplicates, so an empty list means none was found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace ralroto.Services.SolidWorks
{
    /// <summary>
    /// Finds the SLDWORKS.exe files installed on this machine: the configured one first, then each
    /// release's setup folder from the registry, then the default install folder.
    /// </summary>
    internal static class SolidWorksInstallationService
    {
        private const string ExecutableName = "SLDWORKS.exe";
        private const string RegistryRoot = @"SOFTWARE\SolidWorks";

        public static IReadOnlyList<string> GetInstalledExecutablePaths(string configuredPath)
        {
            var candidates = new List<string>();
            if (!string.IsNullOrWhiteSpace(configuredPath))
                candidates.Add(configuredPath);
            // Registry folders arrive newest release name first, so after the configured path the
            // newest registered install wins.
            candidates.AddRange(GetRegisteredFolders().Select(folder => Path.Combine(folder, ExecutableName)));
            // ProgramW6432 names the 64-bit Program Files even from a 32-bit process; when both
            // entries give the same folder, the Distinct below merges them.
            foreach (string programFiles in new[] { Environment.GetEnvironmentVariable("ProgramW6432"), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) })
            {
                if (!string.IsNullOrWhiteSpace(programFiles))
                    candidates.Add(Path.Combine(programFiles, "SOLIDWORKS Corp", "SOLIDWORKS", ExecutableName));
            }
            // Distinct keeps the first occurrence, so the order of addition above survives; paths
            // differing only in case count as one.
            return candidates
                .Where(File.Exists)
                .Select(Path.GetFullPath)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>Each "SOLIDWORKS 20xx" key keeps its install folder under Setup.</summary>
        private static IEnumerable<string> GetRegisteredFolders()
        {
            var folders = new List<string>();
            try
            {
                // The 64-bit view is opened explicitly so a 32-bit process still reads the 64-bit
                // SolidWorks keys rather than the redirected ones.
                using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(RegistryRoot))
                {
                    if (root == null)
                        return folders;
                    // A descending string sort puts "SOLIDWORKS 2024" before "SOLIDWORKS 2022".
                    foreach (string name in root.GetSubKeyNames().Where(name => name.StartsWith("SOLIDWORKS 20", StringComparison.OrdinalIgnoreCase)).OrderByDescending(name => name))
                    {
                        using (RegistryKey setup = root.OpenSubKey(name + @"\Setup"))
                        {
                            // A missing Setup key or a non-string value both give null and are
                            // skipped.
                            string folder = setup == null ? null : setup.GetValue("SolidWorks Folder") as string;
                            if (!string.IsNullOrWhiteSpace(folder))
                                folders.Add(folder);
                        }
                    }
                }
            }
            catch (Exception exception) when (exception is System.Security.SecurityException || exception is UnauthorizedAccessException || exception is IOException)
            {
            }
            // After a caught access or IO error this returns whatever folders were read before it,
            // possibly none.
            return folders;
        }
    }
}
