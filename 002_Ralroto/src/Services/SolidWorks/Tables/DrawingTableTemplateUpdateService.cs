/*
 * Edits a table template file in place. It optionally backs the file up, then inserts the template
 * into a hidden host drawing, records a summary, applies format and row-height changes and saves
 * the table over the same path. It then inserts the saved file into a second host drawing to
 * record the summary after the change. The backup path and both summaries go into
 * report.TemplateUpdate, and change counts and warnings are added to the report. Each step stops
 * at the first failure with a coded error, and a COMException becomes error 003.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using ralroto.Models.Drawings;

namespace ralroto.Services.SolidWorks.Tables
{
    /// <summary>
    /// Updates a standalone table template in the template selected for drawing_table_create.
    /// </summary>
    internal sealed class DrawingTableTemplateUpdateService
    {
        private const string BackupFolderName = "_backup";
        /// <summary>
        /// Largest difference, in meters, between the requested and the read-back row height that
        /// still counts as set.
        /// </summary>
        private const double RowHeightToleranceMeters = 0.000001;

        /// <summary>
        /// Applies format and row-height changes to the template, saves it and reads it back.
        /// With request.Backup the template file is copied beforehand.
        /// </summary>
        public bool Update(SldWorks application, DrawingTableRequest request, DrawingTableEditReport report, out string error)
        {
            error = "";
            if (application == null)
            {
                error = "[DRAWTABTPL-001] SolidWorks is not running.";
                return false;
            }

            if (!File.Exists(request.TemplatePath))
            {
                error = "[DRAWTABTPL-002] The table template file does not exist: " + request.TemplatePath;
                return false;
            }

            var result = new DrawingTableTemplateUpdateResult();
            // The backup is written before SolidWorks touches the file, and a failed backup stops
            // the update with error 005.
            if (request.Backup)
            {
                result.BackupPath = CreateBackup(request.TemplatePath, out error);
                if (result.BackupPath.Length == 0)
                {
                    return false;
                }
            }

            // Assigned before IsTemplateUpdated, which writes the Before summary into it.
            report.TemplateUpdate = result;
            try
            {
                if (!IsTemplateUpdated(application, request, report, out error))
                {
                    return false;
                }

                return IsSavedTemplateRead(application, request.TemplatePath, result, out error);
            }
            catch (COMException exception)
            {
                error = "[DRAWTABTPL-003] SolidWorks error: " + exception.Message;
                return false;
            }
        }

        /// <summary>
        /// The using block disposes the host after saving, so the temporary drawing is closed on
        /// every return path.
        /// </summary>
        private static bool IsTemplateUpdated(SldWorks application, DrawingTableRequest request, DrawingTableEditReport report, out string error)
        {
            using (var host = DrawingTableTemplateHostDrawing.Create(application, out error))
            {
                if (host == null)
                {
                    return false;
                }

                var table = host.InsertTemplate(request.TemplatePath, out error);
                if (table == null)
                {
                    return false;
                }

                report.TemplateUpdate.Before = ReadSummary(table);
                ApplyChanges(table, request, report);
                return IsTemplateSaved(table, request.TemplatePath, out error);
            }
        }

        /// <summary>
        /// A second host reads the file as it was saved, not the table that was edited in memory.
        /// </summary>
        private static bool IsSavedTemplateRead(SldWorks application, string templatePath, DrawingTableTemplateUpdateResult result, out string error)
        {
            using (var host = DrawingTableTemplateHostDrawing.Create(application, out error))
            {
                var table = host == null ? null : host.InsertTemplate(templatePath, out error);
                if (table == null)
                {
                    error = "[DRAWTABTPL-004] The template file was saved, but reading it back failed: " + error;
                    return false;
                }

                result.After = ReadSummary(table);
                return true;
            }
        }

        /// <summary>
        /// File.Copy does not overwrite, and GetBackupPath picks a name that is still free. Only
        /// file-related exceptions are caught, and they return "" with error 005.
        /// </summary>
        internal static string CreateBackup(string templatePath, out string error)
        {
            error = "";
            try
            {
                var backupPath = GetBackupPath(templatePath, DateTime.Now);
                Directory.CreateDirectory(Path.GetDirectoryName(backupPath));
                File.Copy(templatePath, backupPath, false);
                return backupPath;
            }
            catch (Exception exception) when (IsFileException(exception))
            {
                error = "[DRAWTABTPL-005] The backup copy of the template could not be written: " + exception.Message;
                return "";
            }
        }

        /// <summary>
        /// For Part.sldtbt this gives _backup\Part.&lt;yyyy-MM-dd&gt;-1.sldtbt next to the
        /// template, then -2, -3 and so on while a file with that name exists. With no parent
        /// directory the backup folder is just "_backup".
        /// </summary>
        internal static string GetBackupPath(string templatePath, DateTime date)
        {
            var backupFolder = Path.Combine(Path.GetDirectoryName(templatePath) ?? "", BackupFolderName);
            var baseName = Path.GetFileNameWithoutExtension(templatePath) + "." + date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "-";
            var extension = Path.GetExtension(templatePath);
            var number = 1;
            var path = Path.Combine(backupFolder, baseName + "1" + extension);
            while (File.Exists(path))
            {
                number++;
                path = Path.Combine(backupFolder, baseName + number.ToString(CultureInfo.InvariantCulture) + extension);
            }

            return path;
        }

        private static bool IsFileException(Exception exception)
        {
            return exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException || exception is NotSupportedException;
        }

        /// <summary>
        /// Counts that cannot be read default to 0, which gives an empty summary. Row heights are
        /// stored in millimeters.
        /// </summary>
        private static DrawingTableTemplateSummary ReadSummary(TableAnnotation table)
        {
            var rowCount = DrawingTableComAccess.Read(() => table.TotalRowCount, 0);
            var columnCount = DrawingTableComAccess.Read(() => table.TotalColumnCount, 0);
            var rowFormats = new List<DrawingTableTextFormat>();
            var rowHeights = new List<double>();
            for (var row = 0; row < rowCount; row++)
            {
                // Each lambda captures its own copy of the row index.
                var index = row;
                rowFormats.AddRange(DrawingTableFormatReader.ReadRowFormats(table, index, columnCount));
                rowHeights.Add(DrawingTableUnits.GetMillimeters(DrawingTableComAccess.Read(() => table.GetRowHeight(index), 0.0)));
            }

            return DrawingTableTemplateSummary.Create(rowCount, columnCount, DrawingTableFormatReader.ReadTableFormat(table), rowFormats, rowHeights);
        }

        private static void ApplyChanges(TableAnnotation table, DrawingTableRequest request, DrawingTableEditReport report)
        {
            if (request.Format.HasAnyField)
            {
                DrawingTableFormatEditor.SetFormat(table, request, report);
            }

            if (request.RowHeightMm.HasValue)
            {
                report.ChangedCount += SetRowHeights(table, request.RowHeightMm.Value, report.Warnings);
            }
        }

        /// <summary>
        /// Sets every row, then reads each height back. A row counts as changed only when there was
        /// no error and it is within 0.000001 m of the target; any other row adds warning 006 with
        /// the height it kept.
        /// </summary>
        private static int SetRowHeights(TableAnnotation table, double heightMm, List<string> warnings)
        {
            var rowCount = DrawingTableComAccess.Read(() => table.TotalRowCount, 0);
            var targetHeightMeters = DrawingTableUnits.GetMeters(heightMm);
            var changedCount = 0;
            for (var row = 0; row < rowCount; row++)
            {
                var index = row;
                var setError = DrawingTableComAccess.Change(() =>
                {
                    table.SetRowHeight(index, targetHeightMeters, 0);
                });
                var heightMeters = DrawingTableComAccess.Read(() => table.GetRowHeight(index), 0.0);
                if (setError.Length == 0 && Math.Abs(heightMeters - targetHeightMeters) <= RowHeightToleranceMeters)
                {
                    changedCount++;
                    continue;
                }

                warnings.Add("[DRAWTABTPL-006] Row " + index.ToString(CultureInfo.InvariantCulture) + " kept the height of " + DrawingTableUnits.GetMillimeters(heightMeters).ToString(CultureInfo.InvariantCulture) + " mm" + (setError.Length > 0 ? ": " + setError : "."));
            }

            return changedCount;
        }

        /// <summary>
        /// A true return from SaveAsTemplate is not trusted alone: the file's last write time must
        /// also differ from the time read before saving, otherwise error 008 is returned.
        /// </summary>
        private static bool IsTemplateSaved(TableAnnotation table, string templatePath, out string error)
        {
            error = "";
            var lastWriteTimeUtc = File.GetLastWriteTimeUtc(templatePath);
            var saveError = DrawingTableComAccess.ChangeChecked(() => table.SaveAsTemplate(templatePath), "SolidWorks returned false.");
            if (saveError.Length > 0)
            {
                error = "[DRAWTABTPL-007] SolidWorks could not save the table template. " + saveError;
                return false;
            }

            if (File.GetLastWriteTimeUtc(templatePath) != lastWriteTimeUtc)
            {
                return true;
            }

            error = "[DRAWTABTPL-008] SolidWorks reported success, but the template file was not updated.";
            return false;
        }
    }
}
