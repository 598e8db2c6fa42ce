/*
 * Inserts a fixed list of regular elements into each drawing of a batch and returns the results of
 * all drawings together. Insert deduplicates the paths. For each drawing it builds a
 * DrawingInsertion, which carries the open document, a per-sheet cache of existing elements and
 * the result list through OpenDrawing, InsertElements and SaveDrawing. On each target sheet a
 * point is computed and checked against existing and already inserted elements, and the element is
 * written only when no duplicate is found. After each drawing, failed results are reported to the
 * context once per distinct message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ralroto.Models.Drawings;
using ralroto.Services.Drawings;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks.RegularElements
{
    /// <summary>
    /// Applies one regular-element source to a batch of drawings.
    /// </summary>
    internal sealed class RegularElementInsertService
    {

        /// <summary>
        /// Inserts regular elements into the selected drawings.
        /// </summary>
        public List<RegularElementInsertResult> Insert(DrawingProcessingContext context,
            IEnumerable<string> drawingPaths,
            IReadOnlyList<RegularElement> elements,
            Func<RegularElement, string> getTemplatePath) {
            var results = new List<RegularElementInsertResult>();
            // A null context or an empty element list returns an empty result without opening any
            // drawing. A null getTemplatePath is allowed, because DrawingInsertion turns it into
            // an empty template path.
            if (context == null || elements == null || elements.Count == 0) return results;

            // Blank paths are dropped. Paths that differ only in letter case, such as "a.SLDDRW"
            // and "A.slddrw", are processed once, keeping the first spelling.
            var paths = (drawingPaths ?? Enumerable.Empty<string>())
                .Where(path => !string.IsNullOrWhiteSpace(path))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            for (int i = 0; i < paths.Count; i++) {
                // Cancellation is checked before each drawing, so a drawing already started
                // finishes and the results gathered so far are returned.
                if (context.IsCancelled()) break;
                // Progress is reported before the drawing is processed: for three paths the calls
                // are (3, 0), (3, 1) and (3, 2).
                context.ReportProgress(paths.Count, i);
                var insertion = new DrawingInsertion(paths[i], elements, getTemplatePath);
                InsertIntoDrawing(context, insertion);
                // Runs after InsertIntoDrawing so that failures created by MarkUnsaved are
                // included.
                ReportFailures(context, insertion);
                results.AddRange(insertion.Results);
            }
            return results;
        }

        /// <summary>
        /// Reports each distinct failure message once per drawing. Three elements that all failed
        /// with the same unsaved-drawing message give a single report.
        /// </summary>
        private static void ReportFailures(DrawingProcessingContext context, DrawingInsertion insertion) {
            foreach (string message in insertion.Results
                .Where(result => result.Status == RegularElementInsertStatus.Failed)
                .Select(result => result.Message)
                .Distinct(StringComparer.Ordinal)) context.ReportFailure(insertion.Path, message);
        }

        private static void InsertIntoDrawing(DrawingProcessingContext context, DrawingInsertion insertion) {
            // Opening, inserting and saving share one try block, so the finally block calls
            // CloseDocument for every drawing, including drawings that failed to open.
            try {
                if (!OpenDrawing(context, insertion)) return;
                InsertElements(insertion);
                SaveDrawing(context, insertion);
            } catch (COMException ex) {
                // A COM error at any point after opening turns every Inserted result of this
                // drawing into a failure. KeepDocumentOpen is called before the finally block's
                // CloseDocument runs.
                insertion.MarkUnsaved("[REGINSERT-003] SolidWorks stopped the insertion: " + ex.Message + " The drawing was not saved.");
                context.KeepDocumentOpen(insertion.Path);
            } finally {
                context.CloseDocument(insertion.Path);
            }
        }

        private static bool OpenDrawing(DrawingProcessingContext context, DrawingInsertion insertion) {
            ModelDoc2 preopened = context.OpenDocument(insertion.Path);
            if (preopened == null) {
                insertion.AddFailure("", null, "[REGINSERT-001] Cannot open the drawing.");
                return false;
            }

            // The document returned by ActivateDocument, not the one from OpenDocument, is the one
            // kept and cast to DrawingDoc. The writable check decides whether anything is inserted
            // at all.
            ModelDoc2 document = context.ActivateDocument(preopened, insertion.Path);
            if (!DrawingProcessingContext.IsWritableDrawing(document)) {
                insertion.AddFailure("", null, "[REGINSERT-002] The drawing is unavailable, read-only, or unsaved.");
                return false;
            }
            insertion.Document = document;
            insertion.Drawing = (DrawingDoc)document;
            return true;
        }

        private static void SaveDrawing(DrawingProcessingContext context, DrawingInsertion insertion) {
            // A drawing where every element was skipped or failed is not saved.
            if (!insertion.HasInsertedElements) return;
            int saveErrors;
            if (DrawingProcessingContext.SaveDocument(insertion.Document, out saveErrors)) return;

            // On a failed save, the Inserted results become failures that carry the SolidWorks
            // save error code.
            insertion.MarkUnsaved("[REGINSERT-004] SolidWorks could not save the drawing (error " + saveErrors +
                "). The drawing remains open with unsaved changes.");
            context.KeepDocumentOpen(insertion.Path);
        }

        private static void InsertElements(DrawingInsertion insertion) {
            string activeSheet = GetActiveSheetName(insertion.Drawing);
            // A null sheet-name list becomes an empty array, so no element is inserted and nothing
            // is saved.
            string[] sheetNames = insertion.Drawing.GetSheetNames() as string[] ?? new string[0];
            foreach (RegularElement element in insertion.Elements) {
                // Elements scoped to all sheets go on every sheet. Any other scope uses only the
                // first name GetSheetNames returns, not the sheet that was active.
                IEnumerable<string> targetSheets = element.Placement.SheetScope == RegularElementSheetScope.AllSheets
                    ? (IEnumerable<string>)sheetNames
                    : sheetNames.Take(1);
                foreach (string sheetName in targetSheets) InsertIntoSheet(insertion, element, sheetName);
            }
            // Inserting activates each target sheet in turn, so the previously active sheet is
            // restored here, but only when its name could be read.
            if (activeSheet.Length > 0) insertion.Drawing.ActivateSheet(activeSheet);
        }

        private static void InsertIntoSheet(DrawingInsertion insertion, RegularElement element, string sheetName) {
            // The sheet is activated before its elements are read, so both the duplicate cache and
            // the insertion work on this sheet.
            if (!RegularElementWriter.ActivateSheet(insertion.Document, insertion.Drawing, sheetName)) {
                insertion.AddFailure(sheetName, element, "[REGINSERT-005] The drawing sheet could not be activated.");
                return;
            }

            var sheet = insertion.Drawing.GetCurrentSheet() as Sheet;
            double xMm; double yMm; string error;
            if (!TryGetInsertionPoint(element, sheet, out xMm, out yMm, out error)) {
                insertion.AddFailure(sheetName, element, error);
                return;
            }
            // A duplicate gives a Skipped result with an empty message, and nothing is inserted.
            if (IsDuplicate(insertion, element, sheetName, xMm, yMm)) {
                insertion.AddResult(sheetName, element, RegularElementInsertStatus.Skipped, "");
                return;
            }

            // An empty string from the writer means success; any other text is the failure
            // message.
            error = RegularElementWriter.Insert(insertion.Document, insertion.Drawing, element, insertion.GetTemplatePath(element), xMm, yMm);
            if (error.Length > 0) {
                insertion.AddFailure(sheetName, element, error);
                return;
            }
            // The inserted element joins the sheet cache, so a later element that matches it on
            // the same sheet is skipped.
            insertion.RememberInserted(sheetName, element, xMm, yMm);
            insertion.AddResult(sheetName, element, RegularElementInsertStatus.Inserted, "");
        }

        private static bool TryGetInsertionPoint(RegularElement element, Sheet sheet, out double xMm, out double yMm, out string error) {
            xMm = 0; yMm = 0; error = "";
            if (sheet == null) {
                error = "[REGINSERT-006] The drawing sheet is unavailable.";
                return false;
            }
            // Tables attached to the table anchor take the sheet format's anchor point and ignore
            // the placement offsets. If the format has no anchor, the element fails instead of
            // falling back to the offsets.
            if (element.Kind == RegularElementKind.Table && element.Placement.AttachToTableAnchor) {
                if (RegularTableAccess.TryGetGeneralTableAnchor(sheet, out xMm, out yMm)) return true;
                error = "[REGINSERT-007] The sheet format has no anchor for general tables.";
                return false;
            }

            double sheetWidthMm, sheetHeightMm;
            // Other elements are positioned from their placement and the sheet size in
            // millimetres. A sheet whose size cannot be read counts as 0 by 0.
            RegularElementReader.GetSheetSizeMm(sheet, out sheetWidthMm, out sheetHeightMm);
            RegularElementPlacementCalculator.GetSheetPoint(element.Placement, sheetWidthMm, sheetHeightMm, out xMm, out yMm);
            return true;
        }

        /// <summary>
        /// A sheet's existing elements are read only on the first check for that sheet, then cached
        /// in the DrawingInsertion.
        /// </summary>
        private static bool IsDuplicate(DrawingInsertion insertion, RegularElement element, string sheetName, double xMm, double yMm) {
            List<RegularElementCandidate> existing = insertion.GetSheetElements(sheetName);
            return RegularElementDuplicateMatcher.FindDuplicate(element, xMm, yMm, existing) != null;
        }

        private static string GetActiveSheetName(DrawingDoc drawing) {
            var sheet = drawing.GetCurrentSheet() as Sheet;
            // An empty name means the active sheet could not be read, and InsertElements then
            // restores no sheet.
            return sheet == null ? "" : Convert.ToString(sheet.GetName()) ?? "";
        }
    }
}
