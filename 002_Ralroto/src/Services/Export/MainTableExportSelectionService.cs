/*
 * Turns the table cells the user has selected into a numbered list of model files to export.
 * GetFiles keeps only cells whose row and column are visible and reduces them to distinct row
 * indices in ascending order. It then asks GetPath for the file behind each row's model, and an
 * empty path from GetPath means that row is skipped. Paths are compared without regard to case, so
 * two rows pointing at the same file give one item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ralroto.Models;
using ralroto.Models.Export;
using ralroto.Models.Tables;

namespace ralroto.Services.Export
{
    internal static class MainTableExportSelectionService
    {
        internal static List<ExportFileItem> GetFiles(
            IEnumerable<TableCell> cells,
            ModelsStore models,
            ExportFileType fileType)
        {
            var files = new List<ExportFileItem>();
            // A null input gives an empty list rather than an exception.
            if (cells == null || models == null) return files;

            var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var rowIndex in cells
                .Where(IsVisibleCell)
                .Select(cell => cell.RowIndex)
                .Distinct()
                .OrderBy(index => index))
            {
                var path = GetPath(models.GetByIndex(rowIndex), fileType);
                // Skips rows without a usable file and any path already listed, since HashSet.Add
                // returns false for a duplicate.
                if (path.Length == 0 || !paths.Add(path)) continue;
                files.Add(new ExportFileItem(path, fileType, true)
                {
                    FileNumber = files.Count + 1
                });
            }
            return files;
        }

        private static bool IsVisibleCell(TableCell cell)
        {
            // Negative indices are rejected before the owning row and column are touched.
            return cell != null && cell.RowIndex >= 0 && cell.ColumnIndex >= 0 &&
                cell.OwningRow.Visible && cell.OwningColumn.Visible;
        }

        private static string GetPath(SWModelsData model, ExportFileType fileType)
        {
            if (model == null) return "";
            try
            {
                var path = fileType == ExportFileType.Drawing
                    ? model.GetDrawingPath()
                    : Path.Combine(model.path ?? "", model.file_name_first_load ?? "");
                // Any type other than Drawing or Part is treated as an assembly. A path whose
                // extension does not match the requested type gives an empty result.
                var extension = fileType == ExportFileType.Drawing ? ".slddrw" :
                    fileType == ExportFileType.Part ? ".sldprt" : ".sldasm";
                if (!string.Equals(Path.GetExtension(path), extension, StringComparison.OrdinalIgnoreCase))
                    return "";
                return File.Exists(path) ? Path.GetFullPath(path) : "";
            }
            catch (Exception exception) when (exception is ArgumentException ||
                exception is NotSupportedException || exception is IOException)
            {
                // Malformed paths and I/O errors also count as no file, so one bad row does not
                // stop the list.
                return "";
            }
        }
    }
}
