/*
 * Exports a list of SolidWorks documents to a chosen format and reports the outcome for each one.
 * Export resolves the paths, taken either from the request or from the active document.
 * ExportDocuments has DocumentExportPlan build a report from those paths, the options, the
 * format's unavailability reason and File.Exists. Only the planned results are passed to
 * SolidWorksFileExportService, whose open and failure callbacks are routed back to the matching
 * result by full path. Success is then judged by whether the output file exists and its last-write
 * time changed from a snapshot taken before the export, not by the export call alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using ralroto.Models.Export;
using ralroto.Models.SolidWorks;
using ralroto.Services.Export;

namespace ralroto.Services.SolidWorks
{
    /// <summary>Exports part, assembly and drawing documents. A document that
    /// is not open yet is opened hidden and read-only; a document the user
    /// already had open is used as it is.</summary>
    internal sealed class SolidWorksDocumentExportService
    {
        private readonly ExportFormatCatalogService formatCatalogService = new ExportFormatCatalogService();
        private readonly SolidWorksFileExportService fileExportService = new SolidWorksFileExportService();

        /// <summary>
        /// Returns null with error set when SolidWorks is absent, when no path can be resolved, or
        /// when a COMException escapes. Otherwise it returns a report with error left as "", and
        /// problems with single documents are kept inside that report.
        /// </summary>
        public DocumentExportReport Export(SldWorks application, ExportDocumentsRequest request, out string error)
        {
            error = "";
            if (application == null)
            {
                error = "[DOCEXPORT-001] SolidWorks is not running.";
                return null;
            }
            try
            {
                List<string> paths = GetDocumentPaths(application, request, out error);
                // Paths are null only in active-document mode when the path is empty, and
                // GetDocumentPaths has already set the error in that case.
                return paths != null ? ExportDocuments(application, paths, request) : null;
            }
            catch (COMException exception)
            {
                error = "[DOCEXPORT-002] SolidWorks error: " + exception.Message;
                return null;
            }
        }

        private DocumentExportReport ExportDocuments(SldWorks application, List<string> paths, ExportDocumentsRequest request)
        {
            ExportOptions options = request.CreateExportOptions();
            // The refusal text and File.Exists are handed to the plan, which decides which
            // documents go ahead.
            string refusal = formatCatalogService.GetUnavailableReason(application, request.Format);
            DocumentExportReport report = DocumentExportPlan.Create(paths, options, refusal, File.Exists);
            // The request's own warnings are put ahead of the warnings the plan added.
            report.Warnings.InsertRange(0, request.Warnings);
            List<DocumentExportResult> planned = report.GetPlannedResults();
            // When nothing is planned, SolidWorks is not asked to export at all.
            if (planned.Count > 0)
            {
                ExportPlannedDocuments(application, planned, options);
            }
            return report;
        }

        private static List<string> GetDocumentPaths(SldWorks application, ExportDocumentsRequest request, out string error)
        {
            error = "";
            if (!request.IsActiveDocument)
            {
                // Request paths are passed on as given, without normalizing.
                return request.DocumentPaths;
            }
            string path = GetActiveDocumentPath(application, out error);
            // Null tells the caller to stop; the error is already DOCEXPORT-003 or DOCEXPORT-004.
            return path.Length != 0 ? new List<string> { path } : null;
        }

        public static string GetActiveDocumentPath(SldWorks application, out string error)
        {
            ModelDoc2 document = application.ActiveDoc as ModelDoc2;
            if (document == null)
            {
                error = "[DOCEXPORT-003] SolidWorks has no active document.";
                return "";
            }
            string path = Convert.ToString(document.GetPathName()) ?? "";
            error = path.Length == 0 ? "[DOCEXPORT-004] The active document has no file yet: save it first." : "";
            return path;
        }

        private void ExportPlannedDocuments(SldWorks application, List<DocumentExportResult> planned, ExportOptions options)
        {
            // Both maps ignore case and use ToDictionary, so planned results must have distinct
            // full paths and distinct output paths under that comparison, or ArgumentException is
            // thrown.
            Dictionary<string, DocumentExportResult> resultsByPath = planned.ToDictionary(
                result => result.File.FullPath, StringComparer.OrdinalIgnoreCase);
            // The write times are captured before exporting. A null entry means the output did not
            // exist yet.
            Dictionary<string, DateTime?> writeTimes = planned.ToDictionary(
                result => result.OutputPath, result => GetWriteTime(result.OutputPath), StringComparer.OrdinalIgnoreCase);
            // The open callback finds its result through the path it receives, so that path has to
            // equal a planned File.FullPath, ignoring case. Failures are recorded on the same
            // result.
            fileExportService.Export(application,
                (app, path) => OpenDocument(app, path, resultsByPath[path]),
                planned.Select(result => result.File).ToList(),
                options,
                null,
                (file, failure) => resultsByPath[file.FullPath].SetError(failure));
            // Outcomes are settled only after every planned document has gone through the export.
            foreach (DocumentExportResult result in planned)
            {
                SetOutcome(result, writeTimes[result.OutputPath]);
            }
        }

        // A document the user already opened is used as it is; only the ones
        // opened here are hidden.
        private static ModelDoc2 OpenDocument(SldWorks application, string path, DocumentExportResult result)
        {
            ModelDoc2 document = SolidWorksHiddenDocumentOpener.FindOpenDocument(application, path);
            if (document != null)
            {
                return document;
            }
            int errors;
            int warnings;
            // Documents opened here are read-only (writable is false), and their type comes from
            // the file extension.
            document = SolidWorksHiddenDocumentOpener.OpenHidden(
                application, path, SolidWorksHiddenDocumentOpener.GetDocumentType(path), false, out errors, out warnings);
            if (document == null)
            {
                result.SetError("[DOCEXPORT-005] SolidWorks could not open the document. Error " + errors.ToString() + ".");
            }
            return document;
        }

        private static void SetOutcome(DocumentExportResult result, DateTime? previousWriteTime)
        {
            // A result that already holds an error, whether from the plan, the open step or the
            // export callback, is left as it is.
            if (result.Error.Length > 0)
            {
                return;
            }
            FileInfo output = GetExistingFile(result.OutputPath);
            // For example, an output that had write time T and still has T gets DOCEXPORT-006. An
            // output that was missing before (null) and exists now counts as exported with its
            // length.
            if (output != null && output.LastWriteTimeUtc != previousWriteTime)
            {
                result.SetExported(output.Length);
                return;
            }
            result.SetError("[DOCEXPORT-006] SolidWorks reported success but did not write the output file.");
        }

        private static DateTime? GetWriteTime(string path)
        {
            FileInfo output = GetExistingFile(path);
            return output != null ? (DateTime?)output.LastWriteTimeUtc : null;
        }

        /// <summary>
        /// Returns null for a missing file and also for a path that is malformed or not accessible,
        /// so such an output reads as "not written".
        /// </summary>
        private static FileInfo GetExistingFile(string path)
        {
            try
            {
                FileInfo info = new FileInfo(path);
                return info.Exists ? info : null;
            }
            catch (Exception exception) when (exception is IOException
                || exception is UnauthorizedAccessException
                || exception is ArgumentException
                || exception is NotSupportedException)
            {
                return null;
            }
        }
    }
}
