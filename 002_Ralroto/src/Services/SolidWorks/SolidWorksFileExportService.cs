/*
 * Exports a batch of files through a running SOLIDWORKS session by opening each one, saving it
 * once per requested format and collecting per-file failure messages in an ExportResult. Export
 * records the active document's title and switches the user-preference toggles the formats need,
 * then runs ExportFiles. In a finally block it clears the foreground lock, restores the toggles
 * and reactivates the recorded document, even when an exception escapes. For each file, the
 * targets are chosen first. The file is opened and activated, each target is saved, and the
 * document is closed again only if it was not already visible before the export.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.Export;
using ralroto.Services.Export;

namespace ralroto.Services.SolidWorks
{
    internal sealed class SolidWorksFileExportService
    {
        /// <summary>
        /// Passed unchanged as the options argument of every SaveAs call.
        /// </summary>
        private const int SaveAsOptions = 3;

        /// <summary>
        /// Returns a result whose IsCompleted is false when the progress callback asked to stop.
        /// Failures that do not throw are added to result.FailedFiles and, if reportFailure is
        /// given, also passed to it as each file finishes.
        /// </summary>
        public ExportResult Export(SldWorks application, Func<SldWorks, string, ModelDoc2> openDocument,
            IEnumerable<ExportFileItem> files, ExportOptions options, Func<bool> reportProgress,
            Action<ExportFileItem, string> reportFailure = null)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            if (files == null)
            {
                throw new ArgumentNullException("files");
            }

            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (openDocument == null)
            {
                throw new ArgumentNullException("openDocument");
            }

            var result = new ExportResult();
            // Read before any file is opened, so RestoreActiveDocument can bring the user's
            // document back to the front afterwards.
            var activeTitle = GetActiveDocumentTitle(application);
            // Holds only the toggles that were actually changed, with their old values, so the
            // restore in the finally block touches nothing else.
            var previous = SetExportToggles(options.Formats, application.GetUserPreferenceToggle, application.SetUserPreferenceToggle);
            SolidWorksConnectionService.SetForegroundLock();

            try
            {
                result.IsCompleted = ExportFiles(application, openDocument, files, options, result, reportProgress, reportFailure);
            }
            finally
            {
                SolidWorksConnectionService.ClearForegroundLock();
                RestoreToggles(previous, application.SetUserPreferenceToggle);
                RestoreActiveDocument(application, activeTitle);
            }

            return result;
        }

        /// <summary>
        /// The progress callback runs before each file, and a false answer stops the loop before
        /// that file is opened. The method returns true only after every item has been processed.
        /// </summary>
        private static bool ExportFiles(SldWorks application, Func<SldWorks, string, ModelDoc2> openDocument, IEnumerable<ExportFileItem> files,
            ExportOptions options, ExportResult result, Func<bool> reportProgress, Action<ExportFileItem, string> reportFailure)
        {
            foreach (var file in files)
            {
                if (reportProgress != null && !reportProgress())
                {
                    return false;
                }

                // Remembering the count lets Skip pick out just the messages this file added. Skip
                // is evaluated after ExportFile returns, so it sees the finished list.
                var failureCount = result.FailedFiles.Count;
                ExportFile(application, openDocument, file, options, result);
                ReportNewFailures(file, result.FailedFiles.Skip(failureCount), reportFailure);
            }

            return true;
        }

        internal static void ReportNewFailures(ExportFileItem file, IEnumerable<string> failures,
            Action<ExportFileItem, string> reportFailure)
        {
            if (reportFailure == null)
            {
                return;
            }

            foreach (var failure in failures)
            {
                reportFailure(file, failure);
            }
        }

        /// <summary>
        /// A toggle is recorded only when its current value differs from the requested one and the
        /// set succeeds. For example, if two formats both name toggle 5 with true, and its current
        /// value is false, the first format sets it and records false, and the second is skipped.
        /// If it is already true, nothing is recorded, so a later format naming toggle 5 with false
        /// would still change it.
        /// </summary>
        internal static Dictionary<int, bool> SetExportToggles(IEnumerable<ExportFormatDefinition> formats,
            Func<int, bool> getToggle, Action<int, bool> setToggle)
        {
            var previousValues = new Dictionary<int, bool>();

            foreach (var format in formats)
            {
                foreach (var toggle in format.ExportToggles)
                {
                    if (!previousValues.ContainsKey(toggle.Key))
                    {
                        SetToggle(toggle.Key, toggle.Value, getToggle, setToggle, previousValues);
                    }
                }
            }

            return previousValues;
        }

        private static void SetToggle(int toggle, bool value, Func<int, bool> getToggle,
            Action<int, bool> setToggle, Dictionary<int, bool> previousValues)
        {
            // A COM failure here is logged and the toggle is left out of previousValues, so it is
            // not restored later.
            try
            {
                var previousValue = getToggle(toggle);

                if (previousValue == value)
                {
                    return;
                }

                setToggle(toggle, value);
                previousValues[toggle] = previousValue;
            }
            catch (COMException exception)
            {
                Trace.TraceWarning("[SWEXPORT-007] Could not set export preference " + toggle + ". " + exception.Message);
            }
        }

        /// <summary>
        /// Each toggle is restored on its own, so one COM failure does not stop the others from
        /// being put back.
        /// </summary>
        internal static void RestoreToggles(Dictionary<int, bool> previousValues, Action<int, bool> setToggle)
        {
            foreach (var toggle in previousValues)
            {
                try
                {
                    setToggle(toggle.Key, toggle.Value);
                }
                catch (COMException exception)
                {
                    Trace.TraceWarning("[SWEXPORT-008] Could not restore export preference " + toggle.Key + ". " + exception.Message);
                }
            }
        }

        private static void ExportFile(SldWorks application, Func<SldWorks, string, ModelDoc2> openDocument,
            ExportFileItem file, ExportOptions options, ExportResult result)
        {
            // Targets are worked out before opening, so a file with no supported format or only
            // existing outputs is never opened.
            var targets = GetExportTargets(options, file);

            if (targets.Count == 0)
            {
                return;
            }

            // Checked before openDocument runs, because afterwards the file would always be open.
            // This decides whether the finally block closes it.
            var wasVisibleBeforeExport = IsDocumentVisible(application, file.FullPath);
            ModelDoc2 document = null;

            try
            {
                document = openDocument(application, file.FullPath);

                // A null from the open callback counts as a failure for the whole file, and no
                // format is attempted.
                if (document == null)
                {
                    result.FailedFiles.Add("[SWEXPORT-003] " + file.FileName + ": Unable to open file.");
                    return;
                }

                ActivateAndSaveFormats(application, document, file, targets, options.PdfSheets, result);
            }
            catch (COMException exception)
            {
                result.FailedFiles.Add("[SWEXPORT-004] " + file.FileName + ": " + exception.Message);
            }
            finally
            {
                CloseOpenedDocument(application, file.FullPath, wasVisibleBeforeExport, document);
            }
        }

        /// <summary>
        /// If activation fails, none of the targets is saved. Otherwise the zoom-to-fit is applied
        /// once, before all of the targets.
        /// </summary>
        private static void ActivateAndSaveFormats(SldWorks application, ModelDoc2 document, ExportFileItem file, List<ExportTarget> targets,
            ExportPdfSheetSelection pdfSheets, ExportResult result)
        {
            if (!ActivateDocument(application, document))
            {
                result.FailedFiles.Add("[SWEXPORT-009] " + file.FileName + ": Unable to activate file.");
                return;
            }

            document.ViewZoomtofit();

            foreach (var target in targets)
            {
                SaveFormat(application, document, file, target, pdfSheets, result);
            }
        }

        /// <summary>
        /// Keeps the order of options.Formats. A format is skipped when it does not support the
        /// file's type, or when its output already exists and replacing is off. File.Exists is
        /// checked now, not at save time.
        /// </summary>
        private static List<ExportTarget> GetExportTargets(ExportOptions options, ExportFileItem file)
        {
            var targets = new List<ExportTarget>();

            foreach (var format in options.Formats)
            {
                if (!format.IsSupported(file.FileType))
                {
                    continue;
                }

                var exportPath = options.GetExportPath(format, file);

                if (!options.ReplaceExistingFiles && File.Exists(exportPath))
                {
                    continue;
                }

                targets.Add(new ExportTarget(format, exportPath));
            }

            return targets;
        }

        private static void SaveFormat(SldWorks application, ModelDoc2 document, ExportFileItem file, ExportTarget target,
            ExportPdfSheetSelection pdfSheets, ExportResult result)
        {
            var format = target.Format;

            try
            {
                object exportData;
                // An empty string means success, and exportData may still be null, which is then
                // passed to SaveAs as is.
                var exportDataError = GetExportData(application, document, file, format, pdfSheets, out exportData);

                if (exportDataError.Length > 0)
                {
                    result.FailedFiles.Add(GetFailure("[SWEXPORT-014]", file, format, ": " + exportDataError));
                    return;
                }

                // Creates any missing output folders. A failure here falls into the
                // IOException/UnauthorizedAccessException branch and is reported as 013.
                Directory.CreateDirectory(Path.GetDirectoryName(target.FilePath));
                var exportError = SaveDocument(document, target.FilePath, format, exportData);

                if (exportError == 0)
                {
                    return;
                }

                result.FailedFiles.Add(GetFailure("[SWEXPORT-005]", file, format, " (" + exportError + ")"));
            }
            catch (COMException exception)
            {
                result.FailedFiles.Add(GetFailure("[SWEXPORT-006]", file, format, ": " + exception.Message));
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                result.FailedFiles.Add(GetFailure("[SWEXPORT-013]", file, format, ": " + exception.Message));
            }
        }

        /// <summary>
        /// For example, code "[SWEXPORT-005]", file "A.SLDDRW", format "PDF" and detail " (2)" give
        /// "[SWEXPORT-005] A.SLDDRW - PDF (2)".
        /// </summary>
        private static string GetFailure(string code, ExportFileItem file, ExportFormatDefinition format, string detail)
        {
            return code + " " + file.FileName + " - " + format.DisplayName + detail;
        }

        /// <summary>
        /// Returns 0 only when SaveAs reports success and no error bits. A false return with errors
        /// still 0 is mapped to 1, so a failed save is never reported as 0. Warnings are ignored.
        /// </summary>
        private static int SaveDocument(ModelDoc2 document, string exportPath, ExportFormatDefinition format, object exportData)
        {
            var errors = 0;
            var warnings = 0;
            var savedWithoutErrors = document.Extension.SaveAs(
                exportPath,
                GetSaveAsVersion(format),
                SaveAsOptions,
                exportData,
                ref errors,
                ref warnings);

            if (savedWithoutErrors && errors == 0)
            {
                return 0;
            }

            return errors == 0 ? 1 : errors;
        }

        /// <summary>
        /// Passes the format's SaveAsVersion through. A value of 0 comes out as 0.
        /// </summary>
        private static int GetSaveAsVersion(ExportFormatDefinition format)
        {
            if (format.SaveAsVersion != 0)
            {
                return format.SaveAsVersion;
            }

            return 0;
        }

        /// <summary>
        /// Builds PDF export data only for drawings exported to PDF when a sheet selection is
        /// given. Every other case returns "" with exportData null. A non-empty return is an error
        /// message for the caller to report.
        /// </summary>
        private static string GetExportData(SldWorks application, ModelDoc2 document, ExportFileItem file,
            ExportFormatDefinition format, ExportPdfSheetSelection pdfSheets, out object exportData)
        {
            exportData = null;

            var isDrawingPdfExport = file.FileType == ExportFileType.Drawing && ExportFormatCatalog.IsPdf(format);

            if (pdfSheets == null || !isDrawingPdfExport)
            {
                return "";
            }

            string[] sheetNames;
            var sheetSelectionError = GetSheetNamesToExport(GetDocumentSheetNames(document), pdfSheets, out sheetNames);

            if (sheetSelectionError.Length > 0)
            {
                return sheetSelectionError;
            }

            // The cast yields null when SOLIDWORKS returns nothing or something other than
            // ExportPdfData, and that case is reported as an error.
            var pdfData = application.GetExportFileData((int)swExportDataFileType_e.swExportPdfData) as ExportPdfData;

            if (pdfData == null)
            {
                return "SOLIDWORKS did not provide PDF export settings.";
            }

            pdfData.ViewPdfAfterSaving = false;
            // For the Current and All scopes, sheetNames is still null here, because only Named
            // fills it.
            pdfData.SetSheets(GetSheetsToExport(pdfSheets.Scope), sheetNames);
            exportData = pdfData;

            return "";
        }

        /// <summary>
        /// Only the Named scope resolves names. Matching ignores case, but the document's own
        /// spelling is kept. For example, sheets "Sheet1" and "Sheet2" with a request for "sheet2"
        /// and "Sheet9" return "sheets not found: Sheet9. Available sheets: Sheet1, Sheet2." with
        /// sheetNames left null. A repeated request name adds that sheet twice, and an empty
        /// request gives an empty array with no error.
        /// </summary>
        internal static string GetSheetNamesToExport(IList<string> documentSheets, ExportPdfSheetSelection pdfSheets, out string[] sheetNames)
        {
            sheetNames = null;

            if (pdfSheets.Scope != ExportSheetScope.Named)
            {
                return "";
            }

            var resolvedSheets = new List<string>();
            var missingSheets = new List<string>();

            foreach (var name in pdfSheets.SheetNames)
            {
                var documentSheet = documentSheets.FirstOrDefault(sheet =>
                    string.Equals(sheet, name, StringComparison.OrdinalIgnoreCase));

                if (documentSheet == null)
                {
                    missingSheets.Add(name);
                }
                else
                {
                    resolvedSheets.Add(documentSheet);
                }
            }

            if (missingSheets.Count > 0)
            {
                return "sheets not found: " + string.Join(", ", missingSheets)
                    + ". Available sheets: " + string.Join(", ", documentSheets) + ".";
            }

            sheetNames = resolvedSheets.ToArray();
            return "";
        }

        /// <summary>
        /// A non-drawing document or a null result gives an empty list, so any named sheet request
        /// against it reports every name as missing. Null entries become "".
        /// </summary>
        private static List<string> GetDocumentSheetNames(ModelDoc2 document)
        {
            var drawing = document as DrawingDoc;
            var sheetValues = drawing == null
                ? null
                : drawing.GetSheetNames() as object[];

            if (sheetValues == null)
            {
                return new List<string>();
            }

            return sheetValues.Select(name => Convert.ToString(name) ?? "").ToList();
        }

        /// <summary>
        /// Any scope other than Current or Named falls back to exporting all sheets.
        /// </summary>
        private static int GetSheetsToExport(ExportSheetScope scope)
        {
            if (scope == ExportSheetScope.Current)
            {
                return (int)swExportDataSheetsToExport_e.swExportData_ExportCurrentSheet;
            }

            if (scope == ExportSheetScope.Named)
            {
                return (int)swExportDataSheetsToExport_e.swExportData_ExportSpecifiedSheets;
            }

            return (int)swExportDataSheetsToExport_e.swExportData_ExportAllSheets;
        }

        /// <summary>
        /// Returns the Visible flag of the first open document whose normalized path matches, and
        /// false when none matches. A COM error returns true, so CloseOpenedDocument then leaves
        /// the file open.
        /// </summary>
        private static bool IsDocumentVisible(SldWorks application, string filePath)
        {
            try
            {
                var documents = application.GetDocuments() as Array;

                if (documents == null)
                {
                    return false;
                }

                foreach (var documentObject in documents)
                {
                    var document = documentObject as ModelDoc2;

                    if (document == null || !AreSamePath(document.GetPathName(), filePath))
                    {
                        continue;
                    }

                    return document.Visible;
                }

                return false;
            }
            catch (COMException exception)
            {
                Trace.TraceWarning("[SWEXPORT-001] Could not check open documents. " + exception.Message);
                return true;
            }
        }

        private static bool AreSamePath(string firstPath, string secondPath)
        {
            return string.Equals(
                GetNormalizedPath(firstPath),
                GetNormalizedPath(secondPath),
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Blank paths become "", so two blank paths compare equal in AreSamePath. Paths that
        /// GetFullPath rejects are compared as their raw text.
        /// </summary>
        private static string GetNormalizedPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return "";
            }

            try
            {
                return Path.GetFullPath(path);
            }
            catch (ArgumentException)
            {
                return path;
            }
            catch (NotSupportedException)
            {
                return path;
            }
            catch (PathTooLongException)
            {
                return path;
            }
        }

        /// <summary>
        /// Closes only a document this export opened itself. A file that was already visible, or
        /// one that never opened, is left alone. The document's title is used, with the file name
        /// as a fallback when the title is blank.
        /// </summary>
        private static void CloseOpenedDocument(SldWorks application, string filePath, bool wasVisibleBeforeExport, ModelDoc2 document)
        {
            if (wasVisibleBeforeExport || document == null)
            {
                return;
            }

            try
            {
                var title = document.GetTitle();
                application.CloseDoc(string.IsNullOrWhiteSpace(title) ? Path.GetFileName(filePath) : title);
            }
            catch (COMException exception)
            {
                Trace.TraceWarning("[SWEXPORT-002] Could not close " + filePath + ". " + exception.Message);
            }
        }

        /// <summary>
        /// Returns "" when there is no active document or it cannot be read, which tells
        /// RestoreActiveDocument to do nothing.
        /// </summary>
        private static string GetActiveDocumentTitle(SldWorks application)
        {
            try
            {
                var activeDocument = application.ActiveDoc as ModelDoc2;
                return activeDocument == null ? "" : activeDocument.GetTitle() ?? "";
            }
            catch (COMException exception)
            {
                Trace.TraceWarning("[SWEXPORT-010] Could not read the active document. " + exception.Message);
                return "";
            }
        }

        /// <summary>
        /// Activation is confirmed by comparing paths, so a different document that answers to the
        /// same title counts as a failure.
        /// </summary>
        private static bool ActivateDocument(SldWorks application, ModelDoc2 document)
        {
            var activatedDocument = ActivateDocumentByTitle(application, document.GetTitle());
            return activatedDocument != null && AreSamePath(activatedDocument.GetPathName(), document.GetPathName());
        }

        /// <summary>
        /// A null from activation is logged as 011, and a thrown COM error as 012. Neither is added
        /// to the export result.
        /// </summary>
        private static void RestoreActiveDocument(SldWorks application, string title)
        {
            if (string.IsNullOrWhiteSpace(title))
            {
                return;
            }

            try
            {
                if (ActivateDocumentByTitle(application, title) != null)
                {
                    return;
                }

                Trace.TraceWarning("[SWEXPORT-011] Could not restore the active document " + title + ".");
            }
            catch (COMException exception)
            {
                Trace.TraceWarning("[SWEXPORT-012] Could not restore the active document " + title + ". " + exception.Message);
            }
        }

        /// <summary>
        /// Activates the document without rebuilding it. The errors output is not examined, and
        /// callers rely only on the returned document being null or not.
        /// </summary>
        private static ModelDoc2 ActivateDocumentByTitle(SldWorks application, string title)
        {
            var errors = 0;
            return application.ActivateDoc3(title, false, (int)swRebuildOnActivation_e.swDontRebuildActiveDoc, ref errors) as ModelDoc2;
        }

        /// <summary>
        /// Pairs one format with the output path already resolved for one file.
        /// </summary>
        private sealed class ExportTarget
        {
            public ExportTarget(ExportFormatDefinition format, string filePath)
            {
                Format = format;
                FilePath = filePath;
            }

            public ExportFormatDefinition Format { get; private set; }
            public string FilePath { get; private set; }
        }
    }
}
