/*
 * Inspects SolidWorks drawing files sheet by sheet and turns the results into processing-table
 * rows, and also lists the drawing files in a folder. LoadRowsAsync sends the work to the
 * SolidWorks background worker. There it connects to SolidWorks, opens the first row's drawing
 * through a DrawingProcessingContext, and reads every sheet's drafting standard, template path,
 * template state, custom properties and preview. The document that was active before, and the
 * drawing's active sheet, are put back afterwards. Any warning collected along the way makes the
 * whole load fail, so callers get either a complete set of sheets or an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Forms.Drawings;
using ralroto.Models.Drawings;
using ralroto.Models.SolidWorks;
using ralroto.Services.Drawings;
using SldWorks=global::SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks
{
    sealed class DrawingBatchInspectionService
    {
        /// <summary>
        /// Validates the input and returns an empty list at once for zero rows, without touching
        /// SolidWorks. Otherwise the SolidWorks work runs through SolidWorksBackgroundWorker with
        /// the same token.
        /// </summary>
        public Task<List<DrawingProcessingTableItem>> LoadRowsAsync(
            IReadOnlyList<DrawingProcessingTableItem> rows, CancellationToken cancellation)
        {
            if (rows == null)
            {
                throw new ArgumentNullException(nameof(rows));
            }
            if (rows.Count == 0)
            {
                return Task.FromResult(new List<DrawingProcessingTableItem>());
            }
            return SolidWorksBackgroundWorker.ExecuteAsync(
                () => LoadRows(rows, cancellation), cancellation);
        }

        /// <summary>
        /// Only the drawing of rows[0] is inspected; the other rows add entries only through
        /// CanCreateDrawing. Example: rows [A (creatable), B (not creatable)] with A's drawing on
        /// disk gives one model entry for A, which is then merged with A's sheet inspections.
        /// </summary>
        List<DrawingProcessingTableItem> LoadRows(
            IReadOnlyList<DrawingProcessingTableItem> rows, CancellationToken cancellation)
        {
            var processor = new DrawingProcessingTableService();
            var result = rows.Where(row => row.CanCreateDrawing)
                .Select(row => DrawingProcessingTableItem.CreateModel(
                    row.ModelPath, row.DrawingPath, row.SourceModel))
                .ToList();
            var path = rows[0].DrawingPath;
            var exists = File.Exists(path);
            // A row that cannot create a drawing only makes sense if its drawing file is still
            // there, so that case is an error rather than an empty result.
            if (!rows[0].CanCreateDrawing && !exists)
            {
                throw new IOException("[DRAWSCAN-002] The drawing is no longer available.");
            }
            if (exists)
            {
                var inspections = InspectInBackground(path, cancellation);
                // Inspect numbers its single path as file 1, so the row's own FileNumber is
                // written over that number here.
                foreach (var inspection in inspections)
                {
                    inspection.FileNumber = rows[0].FileNumber;
                }
                // With no creatable rows, the sheet inspections become the rows themselves;
                // otherwise they are merged into the model entries built above.
                if (result.Count == 0)
                {
                    result = processor.CreateFromInspections(inspections);
                }
                else
                {
                    processor.ApplyInspections(result, inspections);
                }
            }
            // Cancellation is checked before each preview load, because loading previews can be
            // slow for many items.
            foreach (var item in result)
            {
                cancellation.ThrowIfCancellationRequested();
                item.DrawingExists = exists;
                processor.LoadPreviews(item);
            }
            return result;
        }

        /// <summary>
        /// The foreground lock is held only while SolidWorks is being driven, and the finally block
        /// releases it even when inspection throws.
        /// </summary>
        List<DrawingSheetInspection> InspectInBackground(
            string path, CancellationToken cancellation)
        {
            SolidWorksConnectionService.SetForegroundLock();
            try
            {
                return InspectPreservingActiveDocument(path, cancellation);
            }
            finally
            {
                SolidWorksConnectionService.ClearForegroundLock();
            }
        }

        List<DrawingSheetInspection> InspectPreservingActiveDocument(
            string path, CancellationToken cancellation)
        {
            // The callback passed to Connect throws when no SolidWorks version has been chosen, so
            // that case ends here with DRAWSCAN-003.
            var connection = SolidWorksConnectionService.Connect(
                () => throw new InvalidOperationException(
                    "[DRAWSCAN-003] Select a SolidWorks version in application settings."));
            if (!connection.IsSuccessful)
            {
                throw new InvalidOperationException("[DRAWSCAN-004] Could not connect to SolidWorks.");
            }
            var warnings = new List<string>();
            // Open failures and every other warning go into the local list, and progress reporting
            // is turned off with null. Cancellation is read from the token on each IsCancelled
            // call.
            var context = new DrawingProcessingContext(connection.Application,
                new DrawingDocumentOpener((application, filePath) =>
                    SolidWorksConnectionService.GetModelDocument(
                        application, filePath,
                        code => "[DRAWSCAN-005] Drawing open failed: " + code,
                        warnings.Add)), warnings.Add,
                null, () => cancellation.IsCancellationRequested);
            // The title of the user's active document is captured before any drawing is opened; an
            // empty title means nothing was active and nothing is restored.
            var activeBeforeInspection = connection.Application.ActiveDoc as SldWorks.ModelDoc2;
            var activeTitle = activeBeforeInspection == null
                ? "" : activeBeforeInspection.GetTitle();
            List<DrawingSheetInspection> result;
            try
            {
                result = Inspect(context, new[] { path },
                    DrawingSheetFormatResources.FromSettings());
            }
            finally
            {
                // The restore runs in finally so that an exception during inspection still leaves
                // the user's document active; its own failures join the warning list.
                RestoreActiveDocument(connection.Application, activeTitle, warnings);
            }
            // Cancellation is checked only after the restore, so a cancelled load still puts the
            // active document back first.
            cancellation.ThrowIfCancellationRequested();
            // Warnings take priority: with both an empty result and warnings, the message is the
            // joined warnings, one per line.
            if (result.Count == 0 || warnings.Count > 0)
            {
                throw new InvalidOperationException(warnings.Count > 0
                    ? string.Join(Environment.NewLine, warnings)
                    : "[DRAWSCAN-006] The drawing contains no readable sheets.");
            }
            return result;
        }

        /// <summary>
        /// Reactivates the document by title without rebuilding it. Failures become warnings
        /// instead of exceptions, because this runs inside a finally block.
        /// </summary>
        static void RestoreActiveDocument(
            SldWorks.SldWorks application, string title, ICollection<string> warnings)
        {
            if (string.IsNullOrWhiteSpace(title))
            {
                return;
            }
            try
            {
                int errors = 0;
                if (application.ActivateDoc3(title, false,
                    (int)global::SolidWorks.Interop.swconst.swRebuildOnActivation_e.swDontRebuildActiveDoc, ref errors) == null)
                {
                    warnings.Add("[DRAWSCAN-007] Could not restore the active SolidWorks document: "
                        + errors);
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                warnings.Add("[DRAWSCAN-008] Could not restore the active SolidWorks document: "
                    + ex.Message);
            }
        }

        /// <summary>
        /// A blank or missing folder gives an empty list rather than an error. The search pattern
        /// is *.SLDDRW, hidden and read-only files are dropped, and the list is sorted by file
        /// name.
        /// </summary>
        public List<string> GetDrawingFiles(
            string folderPath, SearchOption searchOption, bool excludeBackupCopies)
        {
            if (string.IsNullOrWhiteSpace(folderPath)
                || !Directory.Exists(folderPath))
            {
                return new List<string>();
            }
            return FilePathSortService.SortByFileName(
                FileSearchService.GetFiles(folderPath, "*.SLDDRW", searchOption)
                    .Where(IsWritableVisibleFile)
                    .Where(path => !excludeBackupCopies
                        || !IsBackupCopy(path))
                    .ToList());
        }

        internal static bool IsBackupCopy(string path)
        {
            var value = path ?? "";
            return value.IndexOf("backup", StringComparison.OrdinalIgnoreCase) >= 0
                || value.IndexOf("copy", StringComparison.OrdinalIgnoreCase) >= 0
                || value.IndexOf("езервная копия",
                    StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Only the listed file-access exceptions are turned into false, so an unreadable path is
        /// just left out of the list. Any other exception still propagates.
        /// </summary>
        static bool IsWritableVisibleFile(string path)
        {
            try
            {
                var info = new FileInfo(path);
                return !info.IsReadOnly
                    && !info.Attributes.HasFlag(FileAttributes.Hidden);
            }
            catch (Exception exception) when (IsFileException(exception))
            {
                return false;
            }
        }

        /// <summary>
        /// A null context or null resources give an empty list, and null paths are treated as none.
        /// Progress is reported before each file with the zero-based index, and file numbers are
        /// one-based: the third path is reported as index 2 and numbered 3.
        /// </summary>
        public List<DrawingSheetInspection> Inspect(
            DrawingProcessingContext context,
            IEnumerable<string> drawingPaths,
            DrawingSheetFormatResources resources)
        {
            var result = new List<DrawingSheetInspection>();
            if (context == null || resources == null)
            {
                return result;
            }
            var paths = (drawingPaths ?? Enumerable.Empty<string>()).ToList();
            for (var index = 0; index < paths.Count; index++)
            {
                if (context.IsCancelled())
                {
                    break;
                }
                context.ReportProgress(paths.Count, index);
                InspectDrawing(context, paths[index], index + 1, resources, result);
            }
            return result;
        }

        /// <summary>
        /// A drawing that cannot be opened is skipped with a warning. CloseDocument runs in
        /// finally, and the context closes only documents it opened itself.
        /// </summary>
        void InspectDrawing(
            DrawingProcessingContext context, string path, int fileNumber,
            DrawingSheetFormatResources resources, ICollection<DrawingSheetInspection> inspections)
        {
            var document = context.OpenDocument(path);
            if (document == null)
            {
                context.ReportWarning("[DRAWSCAN-001] Cannot open the drawing: " + path);
                return;
            }
            try
            {
                AddSheetInspections(
                    document, path, fileNumber, resources, inspections, context);
            }
            finally
            {
                context.CloseDocument(path);
            }
        }

        /// <summary>
        /// A document that is not a DrawingDoc adds no inspections. The current sheet's name is
        /// captured first because ReadSheets activates each sheet in turn.
        /// </summary>
        void AddSheetInspections(
            SldWorks.ModelDoc2 document, string path, int fileNumber,
            DrawingSheetFormatResources resources,
            ICollection<DrawingSheetInspection> inspections,
            DrawingProcessingContext context)
        {
            var drawing = document as SldWorks.DrawingDoc;
            if (drawing == null)
            {
                return;
            }
            var activeSheetName = (drawing.GetCurrentSheet()
                as SldWorks.Sheet)?.GetName();
            try
            {
                ReadSheets(document, path, fileNumber, resources,
                    inspections, context);
            }
            finally
            {
                // Failure to restore the sheet is reported and not thrown, so it cannot hide an
                // exception that is already leaving ReadSheets.
                try
                {
                    if (!string.IsNullOrEmpty(activeSheetName)
                        && !drawing.ActivateSheet(activeSheetName))
                    {
                        context.ReportWarning(
                            "[DRAWSCAN-009] Could not restore the active drawing sheet.");
                    }
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    context.ReportWarning(
                        "[DRAWSCAN-010] Could not restore the active drawing sheet: "
                            + ex.Message);
                }
            }
        }

        /// <summary>
        /// The cast cannot fail, because AddSheetInspections already checked for DrawingDoc. The
        /// standard and the property dictionary are read once per document, and the same instances
        /// are shared by every sheet's inspection.
        /// </summary>
        void ReadSheets(
            SldWorks.ModelDoc2 document, string path, int fileNumber,
            DrawingSheetFormatResources resources,
            ICollection<DrawingSheetInspection> inspections,
            DrawingProcessingContext context)
        {
            var drawing = (SldWorks.DrawingDoc)document;
            var standard = GetDraftingStandardName(document);
            var properties = _propertyService.GetDocumentProperties(document);
            var names = drawing.GetSheetNames() as string[] ?? new string[0];
            foreach (string sheetName in names)
            {
                if (context.IsCancelled())
                {
                    break;
                }
                // Each sheet has to be active before GetCurrentSheet returns it and before the
                // preview is captured. A sheet that fails is skipped with a warning.
                if (!drawing.ActivateSheet(sheetName))
                {
                    context.ReportWarning("[DRAWSCAN-011] Could not read a drawing sheet: " + sheetName);
                    continue;
                }
                var sheet = drawing.GetCurrentSheet() as SldWorks.Sheet;
                if (sheet == null)
                {
                    context.ReportWarning("[DRAWSCAN-012] The drawing sheet is unavailable: " + sheetName);
                    continue;
                }
                _filePreviewService.CaptureOpenDrawing(document, path, sheetName);
                inspections.Add(CreateInspection(
                    path, fileNumber, sheetName, standard, sheet, resources, properties));
            }
        }

        /// <summary>
        /// The template path is read once and used both for the stored path and for working out the
        /// template state.
        /// </summary>
        static DrawingSheetInspection CreateInspection(
            string path, int fileNumber, string sheetName,
            string standard, SldWorks.Sheet sheet,
            DrawingSheetFormatResources resources,
            IDictionary<string, string> properties)
        {
            var template = GetTemplateName(sheet);
            return new DrawingSheetInspection
            {
                FileNumber = fileNumber,
                DrawingPath = path,
                SheetName = sheetName,
                DraftingStandard = standard,
                SheetTemplatePath = template,
                TemplateState = GetSheetTemplateState(
                    sheet, resources, template),
                Properties = properties
            };
        }

        static string GetDraftingStandardName(SldWorks.ModelDoc2 document)
        {
            return DrawingDraftingStandardService.GetDraftingStandardName(document);
        }

        /// <summary>
        /// A COM failure while reading the template name gives an empty path instead of aborting
        /// the inspection.
        /// </summary>
        static string GetTemplateName(SldWorks.Sheet sheet)
        {
            try
            {
                return sheet.GetTemplateName() ?? "";
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return "";
            }
        }

        /// <summary>
        /// GetSize returns the paper size type and fills width and height through ref. resources
        /// maps those numbers and the template path to a state, and a COM failure gives Unknown.
        /// </summary>
        static DrawingSheetTemplateState GetSheetTemplateState(
            SldWorks.Sheet sheet, DrawingSheetFormatResources resources,
            string templatePath)
        {
            try
            {
                double width = 0;
                double height = 0;
                int type = sheet.GetSize(ref width, ref height);
                return resources.GetTemplateState(type, templatePath, width, height);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return DrawingSheetTemplateState.Unknown;
            }
        }

        /// <summary>
        /// These are the exception types that path handling and FileInfo attribute reads can throw
        /// for a bad or inaccessible path.
        /// </summary>
        static bool IsFileException(Exception exception)
        {
            return exception is IOException || exception is UnauthorizedAccessException
                || exception is ArgumentException || exception is NotSupportedException
                || exception is System.Security.SecurityException;
        }
        /// <summary>
        /// The preview and property services are created once per service instance and reused for
        /// every sheet and document it inspects.
        /// </summary>
        readonly SolidWorksFilePreviewService _filePreviewService
            = new SolidWorksFilePreviewService();
        readonly DrawingCustomPropertyService _propertyService
            = new DrawingCustomPropertyService();
    }
}
