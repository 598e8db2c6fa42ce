/*
 * Writes custom properties and QR/barcode pictures into a batch of SolidWorks drawings. Apply
 * remembers the active document and reactivates it after the batch. ApplyBatch processes requests
 * in order, reports progress and failures, and stops when cancelled. Each drawing is opened,
 * activated, updated and saved, and any exception turns into a failed result for that drawing.
 * ApplyToDocument renders code images into a temporary folder and checks every code position on
 * every target sheet before writing anything. It then sets the properties, places the pictures
 * sheet by sheet, and restores the original sheet and edit mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ralroto.Models.Drawings;
using ralroto.Services.Drawings;

namespace ralroto.Services.SolidWorks
{
    internal sealed class DrawingCodeApplyService
    {
        public List<DrawingPropertyWriteResult> Apply(DrawingProcessingContext context,
            IReadOnlyList<DrawingPropertyWriteRequest> requests,
            IReadOnlyList<DrawingCodeDefinition> codes)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            // Captured before any drawing is opened, so the user's document can be brought back
            // even if the batch throws.
            var originalDocument = context.Application?.ActiveDoc
                as global::SolidWorks.Interop.sldworks.ModelDoc2;
            try
            {
                return ApplyBatch(context, requests, codes);
            }
            finally
            {
                // Runs after success, cancellation or an exception; restore problems are only
                // reported as warnings and never replace the batch result.
                RestoreActiveDocument(context, originalDocument);
            }
        }

        private static List<DrawingPropertyWriteResult> ApplyBatch(DrawingProcessingContext context,
            IReadOnlyList<DrawingPropertyWriteRequest> requests,
            IReadOnlyList<DrawingCodeDefinition> codes)
        {
            var results = new List<DrawingPropertyWriteResult>();
            for (int index = 0; index < requests.Count; index++)
            {
                // Cancellation is checked before each drawing, so a drawing already started is
                // finished, and results hold only the processed requests.
                if (context.IsCancelled())
                    break;
                // Progress is reported as (total, done) before the drawing is processed, e.g. (5,
                // 0) for the first of five.
                context.ReportProgress(requests.Count, index);
                var result = ApplyToDrawing(context, requests[index], codes);
                results.Add(result);
                if (!result.IsSaved)
                    context.ReportFailure(result.DrawingPath, result.Message);
            }
            // The final report uses the processed count, so a run cancelled after two of five
            // drawings reports (5, 2).
            context.ReportProgress(requests.Count, results.Count);
            return results;
        }

        private static void RestoreActiveDocument(DrawingProcessingContext context,
            global::SolidWorks.Interop.sldworks.ModelDoc2 original)
        {
            if (original == null)
                return;
            try
            {
                // A null activation result counts as failure, the same check ApplyToDrawing uses.
                if (context.ActivateDocument(original, original.GetPathName()) == null)
                    context.ReportWarning("[CODEAPPLY-013] Cannot restore the previously active SolidWorks document.");
            }
            catch (COMException exception)
            {
                context.ReportWarning("[CODEAPPLY-014] Cannot restore the previous document: " + exception.GetType().Name);
            }
        }

        private static DrawingPropertyWriteResult ApplyToDrawing(DrawingProcessingContext context,
            DrawingPropertyWriteRequest request,
            IReadOnlyList<DrawingCodeDefinition> codes)
        {
            try
            {
                var document = context.OpenDocument(request.DrawingPath);
                // Checked before activation and editing, so an unsuitable document fails early
                // with its own coded message.
                if (!DrawingProcessingContext.IsWritableDrawing(document))
                    throw new InvalidOperationException("[CODEAPPLY-001] Open a writable drawing to apply QR/barcodes.");
                // The activated document returned here replaces the opened reference for all later
                // calls.
                document = context.ActivateDocument(document, request.DrawingPath)
                    ?? throw new InvalidOperationException("[CODEAPPLY-002] Cannot activate the drawing.");
                ApplyToDocument(document, request, codes);
                int saveError;
                // saveError holds the SolidWorks error code and only goes into the message when
                // saving fails.
                if (!DrawingProcessingContext.SaveDocument(document, out saveError))
                    throw new InvalidOperationException("[CODEAPPLY-003] Cannot save the drawing. SolidWorks error: " + saveError);
                return new DrawingPropertyWriteResult(request.DrawingPath, true, "");
            }
            catch (Exception exception)
            {
                // Called before the finally block's CloseDocument; the result message tells the
                // user that the failed drawing was not saved and stays open.
                context.KeepDocumentOpen(request.DrawingPath);
                string message = GetSafeError(exception);
                return new DrawingPropertyWriteResult(request.DrawingPath, false,
                    "[CODEAPPLY-004] " + message + " The drawing was not saved and is kept open for review.");
            }
            finally
            {
                // Runs for both saved and failed drawings; which documents are actually closed is
                // left to the context.
                context.CloseDocument(request.DrawingPath);
            }
        }

        private static string GetSafeError(Exception exception)
        {
            // Messages that carry this module's own coded prefix, such as CODEAPPLY or CODEPIC,
            // pass through unchanged; any other exception is reduced to its type name.
            return exception.Message.StartsWith("[CODE", StringComparison.Ordinal)
                ? exception.Message
                : "SolidWorks could not apply the codes (" + exception.GetType().Name + ").";
        }

        internal static void ApplyToDocument(global::SolidWorks.Interop.sldworks.ModelDoc2 document,
            DrawingPropertyWriteRequest request, IReadOnlyList<DrawingCodeDefinition> codes)
        {
            var drawing = (global::SolidWorks.Interop.sldworks.DrawingDoc)document;
            // The current sheet name and edit mode are saved first, so the finally block can
            // return the drawing to the state the user left it in.
            var originalSheet = drawing.GetCurrentSheet() as global::SolidWorks.Interop.sldworks.Sheet
                ?? throw new InvalidOperationException("[CODEAPPLY-012] Cannot read the current drawing sheet.");
            string originalSheetName = originalSheet.GetName();
            bool wasEditingSheet = drawing.GetEditSheet();
            try
            {
                var sheets = drawing.GetSheetNames() as string[];
                if (sheets == null || sheets.Length == 0)
                    throw new InvalidOperationException("[CODEAPPLY-005] The drawing has no available sheets.");
                using (var images = new DrawingCodeImageFiles())
                {
                    // Codes whose image could not be created are dropped here and are neither
                    // validated nor placed.
                    var normalCodes = PrepareImages(document, request, codes, sheets.Length, images);
                    // Positions are validated on all sheets before SetProperties or any picture
                    // change, so a layout that does not fit fails without partly editing this
                    // drawing.
                    if (normalCodes.Count > 0)
                        ValidateSheetPositions(document, normalCodes, sheets);
                    // Properties are written even when no code picture will be placed.
                    SetProperties(document, request.Values);
                    // This early return still passes through both the using block, which deletes
                    // the temporary images, and the finally block.
                    if (normalCodes.Count == 0)
                        return;
                    // Every normal code is passed to every sheet; ApplyToSheet decides per sheet
                    // whether to place the code or remove it.
                    for (int index = 0; index < sheets.Length; index++)
                        ApplyToSheet(document, normalCodes, images, sheets[index], index);
                }
            }
            finally
            {
                // Clears the selection, reactivates the original sheet, and switches back to
                // template editing only if sheet editing was off at the start. A failed sheet
                // restore throws from here and replaces any earlier exception.
                document.ClearSelection2(true);
                if (!drawing.ActivateSheet(originalSheetName))
                    throw new InvalidOperationException("[CODEAPPLY-006] Cannot restore the original drawing sheet.");
                if (!wasEditingSheet)
                    drawing.EditTemplate();
            }
        }

        private static List<DrawingCodeDefinition> PrepareImages(
            global::SolidWorks.Interop.sldworks.ModelDoc2 document,
            DrawingPropertyWriteRequest request, IReadOnlyList<DrawingCodeDefinition> codes,
            int sheetCount, DrawingCodeImageFiles images)
        {
            var normalCodes = new List<DrawingCodeDefinition>();
            foreach (var code in codes)
            {
                DrawingCodeLayoutService.Validate(code);
                // On a one-sheet drawing, a code meant for the second sheet onwards gets no image
                // but is kept. It therefore still reaches DrawingCodePictureService, which removes
                // existing pictures of the code when the sheet is not a target.
                if (sheetCount == 1 && code.Sheets == DrawingCodeSheets.FromSecond)
                {
                    normalCodes.Add(code);
                    continue;
                }
                string value;
                // A value in the request takes precedence over the property stored in the drawing,
                // so codes show the values about to be written.
                if (!request.Values.TryGetValue(code.PropertyName, out value))
                    value = document.GetCustomInfoValue("", code.PropertyName);
                // When TryAdd fails, the code is left out entirely, so any existing pictures of it
                // in the drawing stay untouched.
                if (images.TryAdd(code, value))
                    normalCodes.Add(code);
            }
            return normalCodes;
        }

        private static void SetProperties(
            global::SolidWorks.Interop.sldworks.ModelDoc2 document,
            IDictionary<string, string> values)
        {
            if (values.Count == 0)
                return;
            var properties = document.Extension.CustomPropertyManager[""];
            foreach (var pair in values)
            {
                // Add2 creates the property if it is missing, and Set overwrites an existing one;
                // the value is then read back to confirm the write.
                properties.Add2(pair.Key, 30, pair.Value ?? "");
                properties.Set(pair.Key, pair.Value ?? "");
                // Null values are written and compared as empty strings; an ordinal mismatch on
                // read-back aborts this drawing with CODEAPPLY-008.
                if (!string.Equals(document.GetCustomInfoValue("", pair.Key),
                    pair.Value ?? "", StringComparison.Ordinal))
                {
                    throw new InvalidOperationException("[CODEAPPLY-008] Cannot write drawing property: " + pair.Key);
                }
            }
        }

        private static void ValidateSheetPositions(
            global::SolidWorks.Interop.sldworks.ModelDoc2 document,
            IReadOnlyList<DrawingCodeDefinition> codes, string[] sheets)
        {
            for (int index = 0; index < sheets.Length; index++)
            {
                // Each sheet is activated in turn so GetOrigin can read that sheet's size; the
                // computed origin is discarded and only its exceptions matter.
                var sheet = ActivateSheet(document, sheets[index]);
                foreach (var code in codes)
                    if (DrawingCodeLayoutService.IsTargetSheet(code.Sheets, index))
                        GetOrigin(code, sheet);
            }
        }

        private static void ApplyToSheet(global::SolidWorks.Interop.sldworks.ModelDoc2 document,
            IReadOnlyList<DrawingCodeDefinition> codes, DrawingCodeImageFiles images,
            string sheetName, int index)
        {
            // Codes that do not target this sheet get a null path and an empty point, which
            // DrawingCodePictureService treats as a request to delete earlier pictures of that
            // code.
            var sheet = ActivateSheet(document, sheetName);
            foreach (var code in codes)
            {
                bool applies = DrawingCodeLayoutService.IsTargetSheet(code.Sheets, index);
                DrawingCodePictureService.Apply(document, code,
                    applies ? images.GetPath(code.Id) : null,
                    applies ? GetOrigin(code, sheet) : System.Drawing.PointF.Empty);
            }
        }

        private static global::SolidWorks.Interop.sldworks.Sheet ActivateSheet(
            global::SolidWorks.Interop.sldworks.ModelDoc2 document, string name)
        {
            var drawing = (global::SolidWorks.Interop.sldworks.DrawingDoc)document;
            if (!drawing.ActivateSheet(name))
                throw new InvalidOperationException("[CODEAPPLY-009] Cannot activate sheet: " + name);
            // Switches into sheet editing when needed; ApplyToDocument's finally block restores
            // the original mode.
            if (!drawing.GetEditSheet())
                drawing.EditSheet();
            if (!drawing.ActivateView(""))
                throw new InvalidOperationException("[CODEAPPLY-010] Cannot activate the sheet view: " + name);
            document.ClearSelection2(true);
            return drawing.GetCurrentSheet() as global::SolidWorks.Interop.sldworks.Sheet;
        }

        private static System.Drawing.PointF GetOrigin(DrawingCodeDefinition code,
            global::SolidWorks.Interop.sldworks.Sheet sheet)
        {
            double width = 0;
            double height = 0;
            // GetSize yields metres, which are scaled to millimetres for the layout service, e.g.
            // 0.297 x 0.21 becomes 297 x 210.
            sheet.GetSize(ref width, ref height);
            try
            {
                return DrawingCodeLayoutService.GetOriginMm(code, width * 1000, height * 1000);
            }
            catch (ArgumentException exception)
            {
                // Rewraps the layout error with the code and sheet names; the CODEAPPLY prefix
                // lets GetSafeError pass the message through to the user.
                throw new ArgumentException("[CODEAPPLY-011] " + code.Name + " / " + sheet.GetName()
                    + ": " + exception.Message);
            }
        }
    }
}
