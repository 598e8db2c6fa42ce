/*
 * Startup helpers for the main window: temporary preview folders, the dictionary menu entries and
 * the initial choice of installed executable. Each preview folder created here is recorded in a
 * process-wide set, and DeletePreviewFolder deletes only paths found in that set. File-system
 * failures during cleanup or dictionary loading are logged as warnings rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ralroto.Properties;
using ralroto.Services.SolidWorks;
using ralroto.Services.Tables;

namespace ralroto.Services.Windows
{
    internal static class MainWindowStartupService
    {
        /// <summary>
        /// Compared without regard to case, so a path differing only in letter case still matches.
        /// It holds only folders made by CreatePreviewFolder.
        /// </summary>
        private static readonly HashSet<string> PreviewFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        internal static string CreatePreviewFolder()
        {
            // A GUID in N format (32 hex digits, no dashes) makes each folder name unique under
            // the temp directory.
            string folder = Path.Combine(Path.GetTempPath(), "RALROTO",
                "preview-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "ralroto-preview-folder.txt"), "");
            PreviewFolders.Add(folder);
            return folder;
        }

        internal static void DeletePreviewFolder(string path)
        {
            // Unknown or already removed paths return at once, so only folders this class created
            // are deleted. Because a path leaves the set before the delete is attempted, a failed
            // delete is not retried by a later call.
            if (string.IsNullOrEmpty(path) || !PreviewFolders.Remove(path))
            {
                return;
            }

            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (IOException exception)
            {
                // Only the exception type name is logged, not its message.
                Trace.TraceWarning("[MAINSTART-003] Preview cleanup failed: " + exception.GetType().Name);
            }
            catch (UnauthorizedAccessException exception)
            {
                Trace.TraceWarning("[MAINSTART-004] Preview cleanup failed: " + exception.GetType().Name);
            }
        }

        internal static string[] GetDictionaryItems()
        {
            try
            {
                return TableDictionaryService.CreateDefault()
                    .GetMenuItems(Settings.Default.dictionary_file_name);
            }
            catch (IOException exception)
            {
                Trace.TraceWarning("[MAINSTART-001] Dictionary unavailable: " + exception.GetType().Name);
            }
            catch (UnauthorizedAccessException exception)
            {
                Trace.TraceWarning("[MAINSTART-002] Dictionary unavailable: " + exception.GetType().Name);
            }

            // Reached only after a logged failure, so callers get an empty array instead of an
            // exception.
            return Array.Empty<string>();
        }

        internal static void InitializeSolidWorksVersion()
        {
            Settings settings = Settings.Default;
            // A remembered choice is kept as long as its executable file still exists.
            if (File.Exists(settings.solidworks_version) && settings.SolidWorks_version_remember_my_choice)
            {
                return;
            }

            IReadOnlyList<string> installed = SolidWorksInstallationService.GetInstalledExecutablePaths(settings.solidworks_version);
            // The path is chosen automatically only when exactly one installation is found; with
            // none or several, the settings are left unchanged.
            if (installed.Count != 1)
            {
                return;
            }

            // Setting the remember flag makes the next call return early, as long as this file
            // exists.
            settings.solidworks_version = installed[0];
            settings.SolidWorks_version_remember_my_choice = true;
        }
    }
}
