/*
 * Builds ModelPropertySource objects from the custom-property links found in drawing title-block
 * notes, either from the drawing active in SolidWorks or from a sheet-format file. The active
 * drawing's links come from DrawingCustomPropertyService. For a sheet-format file, the code works
 * out a sheet size, builds a list request, opens a DrawingTemplateSession and parses the texts of
 * the sheet's notes. Problems are reported as InvalidOperationException with a TITLEBLOCKSRC code.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Runtime.InteropServices;
using ralroto.Models.Drawings;
using ralroto.Models.Windows;
using ralroto.Services.SolidWorks.Tables;
using ralroto.Services.SolidWorks.Templates;

namespace ralroto.Services.SolidWorks
{
    internal static class TitleBlockPropertySourceService
    {
        // Reads custom properties linked in the drawing-sheet title-block notes.
        internal static ModelPropertySource GetActiveDrawingSource(SldWorks application)
        {
            if (application == null) throw new InvalidOperationException("[TITLEBLOCKSRC-001] SolidWorks is not available.");
            // Only a COMException from these calls is wrapped as TITLEBLOCKSRC-003, keeping the
            // original as inner exception; the drawing check's own exception passes through
            // unchanged.
            try
            {
                var drawing = application.ActiveDoc as ModelDoc2;
                // The cast to IModelDoc2 calls the COM method that returns the document type as an
                // int; no active document, or anything but a drawing, is refused.
                if (drawing == null || ((IModelDoc2)drawing).GetType() != (int)swDocumentTypes_e.swDocDRAWING)
                    throw new InvalidOperationException("[TITLEBLOCKSRC-002] Open a drawing in SolidWorks.");
                return ModelPropertySource.CreateFromTitleBlockLinks(ModelPropertySourceKind.ActiveDrawing,
                    DrawingTableComAccess.ReadText(drawing.GetPathName),
                    DrawingTableComAccess.ReadText(drawing.GetTitle),
                    new DrawingCustomPropertyService().GetTitleBlockLinks(drawing));
            }
            catch (COMException exception) { throw new InvalidOperationException("[TITLEBLOCKSRC-003] Could not read the active drawing.", exception); }
        }

        // Reads custom properties linked in notes of a drawing sheet format.
        internal static ModelPropertySource GetSheetFormatSource(SldWorks application, string filePath)
        {
            string error;
            DrawingTemplateRequest request = CreateListRequest(filePath, out error);
            // A null request carries its reason in the out parameter, which is appended to the
            // code.
            if (request == null) throw new InvalidOperationException("[TITLEBLOCKSRC-004] " + error);
            // The notes are read and parsed before the using block ends and disposes the session.
            using (DrawingTemplateSession session = DrawingTemplateSession.Open(application, request, out error))
            {
                if (session == null) throw new InvalidOperationException("[TITLEBLOCKSRC-005] " + error);
                return ModelPropertySource.CreateFromTitleBlockLinks(ModelPropertySourceKind.SheetFormat,
                    filePath, System.IO.Path.GetFileName(filePath),
                    DrawingTitleBlockPropertyParser.GetPropertyLinks(GetNoteTexts(session.SheetView)));
            }
        }

        // Builds a sheet-format list request for the file.
        private static DrawingTemplateRequest CreateListRequest(string filePath, out string error)
        {
            double width, height;
            // The size is needed first because the request takes width and height in millimeters.
            SetSheetSize(filePath, out width, out height);
            return DrawingTemplateRequest.CreateSheetFormatListRequest(filePath, width, height, out error);
        }

        // Reads the sheet size from the template, then from the drawing resources, falling back to A3.
        private static void SetSheetSize(string filePath, out double widthMm, out double heightMm)
        {
            string error;
            // Only when the template loader can't report a size is the format taken from the
            // resource folders.
            if (DrawingTemplateSheetLoader.TryGetSize(filePath, null, null, out widthMm, out heightMm, out error)) return;
            DrawingSheetFormat format;
            if (!DrawingResourceFolderDiscoveryService.TryGetFormat(filePath, out format))
                format = DrawingSheetFormat.A3;
            double[] size = DrawingSheetFormatGeometry.GetSize(format);
            // GetSize's values are multiplied by 1000 into millimeters, so 0.42 by 0.297 becomes
            // 420 by 297.
            widthMm = size[0] * 1000d; heightMm = size[1] * 1000d;
        }

        // Collects the texts of the sheet-format notes.
        private static System.Collections.Generic.List<string> GetNoteTexts(View sheetView)
        {
            var result = new System.Collections.Generic.List<string>();
            foreach (Note note in DrawingTemplateNoteEditor.GetNotes(sheetView))
            {
                // The property-linked text is preferred; the displayed text is used when it is empty.
                string raw = DrawingTableComAccess.ReadText(() => note.PropertyLinkedText);
                string text = raw.Length > 0 ? raw : DrawingTableComAccess.ReadText(note.GetText);
                // Notes with neither linked nor displayed text are left out.
                if (text.Length > 0) result.Add(text);
            }
            return result;
        }
    }
}
