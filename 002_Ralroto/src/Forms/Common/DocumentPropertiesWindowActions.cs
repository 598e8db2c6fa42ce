/*
 * Reads or deletes document properties for the files listed in the main table, using the
 * application object from AppServices.solid_connect. Each run shows a progress scope over the
 * owner window and an error dialog on failure. Both public methods return an empty list when there
 * is nothing to process and null when no connection is available or the operation fails, so
 * callers can tell "nothing to do" apart from "failed".
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ralroto.Forms.Dialogs;
using ralroto.Forms.Main;
using ralroto.Models.Windows;
using ralroto.Services;
using ralroto.Services.Windows;

namespace ralroto.Forms.Common
{
    internal static class DocumentPropertiesWindowActions
    {
        public static List<DocumentPropertyRow> GetProperties(DesktopWindow owner)
        {
            // Each full path is built from the row's path and file_name_first_load. Distinct drops
            // rows pointing at the same file, so each document is processed once and the progress
            // count matches the work done.
            var files = MainTableWindowAdapter.GetRows()
                .Select(row => Path.Combine(row.Model.path, row.Model.file_name_first_load))
                .Distinct()
                .ToList();
            if (files.Count == 0)
            {
                return new List<DocumentPropertyRow>();
            }

            var application = AppServices.solid_connect();
            if (application == null)
            {
                return null;
            }

            return Run(owner, files.Count, progress => DocumentPropertiesService.GetProperties(
                application,
                files,
                Properties.Settings.Default.close_file_if_changes_have_taken_force,
                progress.Report));
        }

        public static List<DocumentPropertyRow> DeleteProperties(
            DesktopWindow owner,
            List<DocumentPropertyRow> rows)
        {
            if (rows.Count == 0)
            {
                // The same empty list is returned rather than null, because nothing failed.
                return rows;
            }

            var application = AppServices.solid_connect();
            if (application == null)
            {
                return null;
            }

            return Run(owner, rows.Count, progress => DocumentPropertiesService.DeleteProperties(
                application,
                rows,
                Properties.Settings.Default.close_file_if_changes_have_taken_force,
                progress.Report));
        }

        private static List<DocumentPropertyRow> Run(
            DesktopWindow owner,
            int count,
            System.Func<WindowProgressScope, List<DocumentPropertyRow>> action)
        {
            // Only COM, IO and InvalidOperation exceptions are caught and shown under the code
            // "DOCPROP-005"; any other exception propagates. The using block disposes the progress
            // scope before the catch runs, so the progress display is gone when the error dialog
            // opens.
            try
            {
                using (var progress = new WindowProgressScope(owner, count))
                {
                    return action(progress);
                }
            }
            catch (COMException exception)
            {
                ShowError(owner, exception.Message);
            }
            catch (IOException exception)
            {
                ShowError(owner, exception.Message);
            }
            catch (System.InvalidOperationException exception)
            {
                ShowError(owner, exception.Message);
            }

            return null;
        }

        private static void ShowError(DesktopWindow owner, string message)
        {
            using (var dialog = new ErrorDetailsDialog("DOCPROP-005", message))
            {
                WpfWindowService.ShowDialog(dialog, owner);
            }
        }
    }
}
