/*
 * Lets a list of drawing file paths be exported to PDF by handing them to a shared ExportService.
 * CreateOptions looks up the PDF format in the export format catalog and adds it to fresh options.
 * Export and GetConflictingPdfPaths both turn the raw paths into numbered drawing items through
 * CreateDrawingItems before passing them on. Export refuses to run when the options carry no
 * format, so callers are expected to build options with CreateOptions first.
 */
using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.Drawings;
using ralroto.Models.Export;
using ralroto.Services.Export;

namespace ralroto.Services.Drawings
{
    internal sealed class DrawingPdfExportService
    {
        private readonly ExportService _exportService = new ExportService();

        public ExportOptions CreateOptions()
        {
            var options = new ExportOptions();
            var format = GetPdfFormat();

            // When the catalog has no PDF format the options stay empty, and Export later returns
            // DRAWPDF-001 instead of exporting anything.
            if (format != null)
            {
                options.Formats.Add(format);
            }

            return options;
        }

        public ExportResult Export(
            SldWorks application,
            Func<SldWorks, string, ModelDoc2> openDocument,
            IEnumerable<string> drawingPaths,
            ExportOptions options,
            Func<bool> reportProgress,
            Action<ExportFileItem, string> reportFailure = null)
        {
            // A failure result is built here instead of calling the export service with no format
            // to produce. The message goes into FailedFiles the same way a per-file failure would.
            if (options == null || options.Formats.Count == 0)
            {
                return CreateFailure("[DRAWPDF-001] The PDF export format is unavailable.");
            }

            return _exportService.ExportFiles(
                application,
                openDocument,
                CreateDrawingItems(drawingPaths),
                options,
                reportProgress,
                reportFailure);
        }

        /// <summary>
        /// Gets the PDF export format.
        /// </summary>
        internal static ExportFormatDefinition GetPdfFormat()
        {
            return ExportFormatCatalog.GetFormats()
                .FirstOrDefault(ExportFormatCatalog.IsPdf);
        }

        public List<string> GetConflictingPdfPaths(
            IEnumerable<string> drawingPaths,
            ExportOptions options)
        {
            return _exportService.GetConflictingExportPaths(
                CreateDrawingItems(drawingPaths),
                options);
        }

        internal static List<ExportFileItem> CreateDrawingItems(
            IEnumerable<string> drawingPaths)
        {
            var items = new List<ExportFileItem>();

            if (drawingPaths == null)
            {
                return items;
            }

            foreach (string drawingPath in drawingPaths)
            {
                if (string.IsNullOrWhiteSpace(drawingPath))
                {
                    continue;
                }

                // FileNumber counts only the paths that are kept. For example, ["a", " ", "b"]
                // yields items numbered 1 and 2, so blank entries leave no gap in the numbering.
                items.Add(new ExportFileItem(
                    drawingPath,
                    ExportFileType.Drawing,
                    true)
                {
                    FileNumber = items.Count + 1
                });
            }

            return items;
        }

        private static ExportResult CreateFailure(string message)
        {
            var result = new ExportResult();
            result.FailedFiles.Add(message);
            return result;
        }
    }
}
