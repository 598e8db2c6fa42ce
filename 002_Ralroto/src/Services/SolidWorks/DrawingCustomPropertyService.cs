/*
 * Reads and writes SolidWorks custom properties through the COM interop API. Reading returns the
 * document's property names and values, or, for a drawing, the property links that
 * DrawingTitleBlockPropertyParser finds in the notes of the active sheet. COM failures during
 * reads are traced as warnings and lead to empty results. Writing and deleting share one pipeline:
 * ApplyToDrawings walks the requests with cancellation and progress, ApplyToDrawing opens each
 * drawing through the context and closes it in a finally block, and a DocumentPropertyChange
 * delegate makes the change and saves it through the document's custom property manager. Each
 * processed request yields one DrawingPropertyWriteResult, and failed ones are also reported to
 * the context.
 */
namespace ralroto.Services.SolidWorks
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.InteropServices;
    using ralroto.Models.Drawings;
    internal sealed class DrawingCustomPropertyService
    {
        /// <summary>
        /// This signature is shared by the set and delete operations, so ApplyToDrawings and
        /// ApplyToDrawing can run either one against an already opened document and its property
        /// manager.
        /// </summary>
        private delegate DrawingPropertyWriteResult DocumentPropertyChange(global::SolidWorks.Interop.sldworks.ModelDoc2 document, global::SolidWorks.Interop.sldworks.CustomPropertyManager manager, DrawingPropertyWriteRequest request);
        public Dictionary<string, string> GetDocumentProperties(global::SolidWorks.Interop.sldworks.ModelDoc2 document)
        {
            // Keys ignore case, so names that differ only in case collapse into one entry holding
            // the value read last.
            var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var name in GetPropertyNames(document))
            {
                properties[name] = GetPropertyValue(document, name);
            }
            return properties;
        }
        public List<string> GetPropertyNames(global::SolidWorks.Interop.sldworks.ModelDoc2 document)
        {
            if (document == null)
            {
                return new List<string>();
            }
            try
            {
                // GetCustomInfoNames returns a loosely typed object, which GetNameItems turns into
                // a list.
                return GetNameItems(document.GetCustomInfoNames());
            }
            catch (COMException exception)
            {
                ReportWarning("[DRAWPROP-001] Could not read the document property names: " + exception.Message);
                return new List<string>();
            }
        }
        private static string GetPropertyValue(global::SolidWorks.Interop.sldworks.ModelDoc2 document, string name)
        {
            try
            {
                // A null value from COM becomes an empty string, as does a read failure, so the
                // dictionary holds no null values.
                return document.GetCustomInfoValue("", name) ?? "";
            }
            catch (COMException exception)
            {
                ReportWarning("[DRAWPROP-002] Could not read the property " + name + ": " + exception.Message);
                return "";
            }
        }
        /// <summary>
        /// Turns a COM name result into a list. A single string gives one entry, any enumerable
        /// gives its non-empty items converted to text, and null or any other object gives an empty
        /// list.
        /// </summary>
        private static List<string> GetNameItems(object source)
        {
            var result = new List<string>();
            // The string check must come first, because a string is itself IEnumerable and would
            // otherwise be split into single characters.
            if (source is string text)
            {
                if (text.Length > 0)
                {
                    result.Add(text);
                }
                return result;
            }
            var items = source as IEnumerable;
            if (items == null)
            {
                return result;
            }
            foreach (var item in items)
            {
                var name = Convert.ToString(item) ?? "";
                if (name.Length > 0)
                {
                    result.Add(name);
                }
            }
            return result;
        }

        public List<DrawingTitleBlockLink> GetTitleBlockLinks(global::SolidWorks.Interop.sldworks.ModelDoc2 document)
        {
            // Any document that is not a DrawingDoc, including null, gives an empty list.
            var drawing = document as global::SolidWorks.Interop.sldworks.DrawingDoc;
            if (drawing == null)
            {
                return new List<DrawingTitleBlockLink>();
            }
            return DrawingTitleBlockPropertyParser.GetPropertyLinks(GetActiveSheetNoteTexts(drawing));
        }

        private static List<string> GetActiveSheetNoteTexts(global::SolidWorks.Interop.sldworks.DrawingDoc drawing)
        {
            var texts = new List<string>();
            var activeSheetName = GetActiveSheetName(drawing);
            // If the active sheet name could not be read, it is empty, and IsActiveSheet then lets
            // every sheet through.
            foreach (var sheet in DrawingSheetViewReader.GetSheets(drawing).Where(item => IsActiveSheet(item, activeSheetName)))
            {
                foreach (var view in sheet.Views)
                {
                    AddNoteTexts(view, texts);
                }
            }
            return texts;
        }

        private static bool IsActiveSheet(DrawingSheetViews sheet, string activeSheetName)
        {
            return activeSheetName.Length == 0
                || string.Equals(sheet.Name, activeSheetName, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetActiveSheetName(global::SolidWorks.Interop.sldworks.DrawingDoc drawing)
        {
            try
            {
                // If GetCurrentSheet does not return a Sheet, the name is empty, which widens the
                // search to all sheets.
                return drawing.GetCurrentSheet() is global::SolidWorks.Interop.sldworks.Sheet sheet
                    ? Convert.ToString(sheet.GetName()) ?? ""
                    : "";
            }
            catch (COMException exception)
            {
                ReportWarning("[DRAWPROP-003] Could not read the active sheet name: " + exception.Message);
                return "";
            }
        }

        private static void AddNoteTexts(global::SolidWorks.Interop.sldworks.View view, ICollection<string> texts)
        {
            foreach (var note in GetNotes(view))
            {
                var text = GetLinkedText(note);
                if (text.Length > 0)
                {
                    texts.Add(text);
                }
            }
        }

        private static List<global::SolidWorks.Interop.sldworks.Note> GetNotes(global::SolidWorks.Interop.sldworks.View view)
        {
            try
            {
                // Anything other than an object array, including null, counts as no notes, and
                // elements that are not Note objects are dropped.
                return view.GetNotes() is object[] notes
                    ? notes.OfType<global::SolidWorks.Interop.sldworks.Note>().ToList()
                    : new List<global::SolidWorks.Interop.sldworks.Note>();
            }
            catch (COMException exception)
            {
                ReportWarning("[DRAWPROP-004] Could not read the sheet notes: " + exception.Message);
                return new List<global::SolidWorks.Interop.sldworks.Note>();
            }
        }

        private static string GetLinkedText(global::SolidWorks.Interop.sldworks.Note note)
        {
            try
            {
                // The linked text is tried first because the parser looks for $PRP property links
                // in it. GetText is used when that text is empty.
                var linkedText = note.PropertyLinkedText ?? "";
                return linkedText.Length > 0 ? linkedText : note.GetText() ?? "";
            }
            catch (COMException exception)
            {
                ReportWarning("[DRAWPROP-005] Could not read a note text: " + exception.Message);
                return "";
            }
        }
        public List<DrawingPropertyWriteResult> SetProperties(DrawingProcessingContext context, IEnumerable<DrawingPropertyWriteRequest> requests)
        {
            return ApplyToDrawings(context, requests, SetOpenDocumentProperties);
        }
        /// <summary>
        /// Requests are materialized once so that the total count is known for progress.
        /// Cancellation is checked before each drawing, so a cancelled run returns results only for
        /// the drawings already handled. Progress is reported as total and index before each item,
        /// and as total and total at the end even after a cancel. For three requests that is 3,0
        /// then 3,1 then 3,2 then 3,3. Failed results are reported to the context and also kept in
        /// the returned list.
        /// </summary>
        private static List<DrawingPropertyWriteResult> ApplyToDrawings(DrawingProcessingContext context, IEnumerable<DrawingPropertyWriteRequest> requests, DocumentPropertyChange change)
        {
            var results = new List<DrawingPropertyWriteResult>();
            // A null context or request sequence yields an empty list without touching SolidWorks.
            if (context == null || requests == null)
            {
                return results;
            }
            var items = requests.ToList();
            for (var index = 0; index < items.Count; index++)
            {
                if (context.IsCancelled())
                {
                    break;
                }
                context.ReportProgress(items.Count, index);
                var result = ApplyToDrawing(context, items[index], change);
                if (!result.IsSaved)
                {
                    context.ReportFailure(result.DrawingPath, result.Message);
                }
                results.Add(result);
            }
            context.ReportProgress(items.Count, items.Count);
            return results;
        }
        private static DrawingPropertyWriteResult ApplyToDrawing(DrawingProcessingContext context, DrawingPropertyWriteRequest request, DocumentPropertyChange change)
        {
            // When opening fails, the method returns before the try block, so CloseDocument is not
            // called for that path.
            var document = context.OpenDocument(request.DrawingPath);
            if (document == null)
            {
                return CreateFailure(request, "[DRAWPROP-006] SolidWorks could not open the drawing.");
            }
            try
            {
                return ApplyToOpenDocument(document, request, change);
            }
            catch (COMException exception)
            {
                return CreateFailure(request, "[DRAWPROP-007] SolidWorks could not write the properties: " + exception.Message);
            }
            finally
            {
                // This runs after success, after a failed result and after a COM exception, so
                // every drawing opened here is closed. Exceptions other than COMException still
                // propagate once this has run.
                context.CloseDocument(request.DrawingPath);
            }
        }
        private static DrawingPropertyWriteResult ApplyToOpenDocument(global::SolidWorks.Interop.sldworks.ModelDoc2 document, DrawingPropertyWriteRequest request, DocumentPropertyChange change)
        {
            var manager = document.Extension.get_CustomPropertyManager("");
            // Without a property manager the change delegate is not invoked, and nothing is saved.
            if (manager == null)
            {
                return CreateFailure(request, "[DRAWPROP-008] The document has no custom property manager.");
            }
            return change(document, manager, request);
        }
        private static DrawingPropertyWriteResult SetOpenDocumentProperties(global::SolidWorks.Interop.sldworks.ModelDoc2 document, global::SolidWorks.Interop.sldworks.CustomPropertyManager manager, DrawingPropertyWriteRequest request)
        {
            // Properties are written in order, and the first rejection stops the loop. Earlier
            // writes are not saved by this method, because SaveDocument is reached only when every
            // write succeeds.
            foreach (var property in request.Values)
            {
                var error = SetProperty(manager, property);
                if (error.Length > 0)
                {
                    return CreateFailure(request, error);
                }
            }
            return SaveDocument(document, request);
        }
        private static string SetProperty(global::SolidWorks.Interop.sldworks.CustomPropertyManager manager, KeyValuePair<string, string> property)
        {
            const int TextType = 30;
            const int ReplaceOrAdd = 2;
            // Add3 signals success with zero, as checked below, and any other return code is
            // placed in the message. A null value is written as an empty string.
            var result = manager.Add3(property.Key, TextType, property.Value ?? "", ReplaceOrAdd);
            return result == 0 ? "" : "[DRAWPROP-009] SolidWorks rejected the property " + property.Key + " with code " + result.ToString() + ".";
        }
        private static DrawingPropertyWriteResult SaveDocument(global::SolidWorks.Interop.sldworks.ModelDoc2 document, DrawingPropertyWriteRequest request)
        {
            var warning = 0;
            var error = 0;
            // The save runs silently. Only the error code reaches the failure message; the warning
            // code is collected but not reported.
            return document.Save3((int)global::SolidWorks.Interop.swconst.swSaveAsOptions_e.swSaveAsOptions_Silent, ref error, ref warning)
                ? CreateSuccess(request)
                : CreateFailure(request, "[DRAWPROP-010] SolidWorks could not save the drawing, error code " + error.ToString() + ".");
        }
        private static DrawingPropertyWriteResult CreateSuccess(DrawingPropertyWriteRequest request)
        {
            return new DrawingPropertyWriteResult(request.DrawingPath, true, "");
        }
        private static DrawingPropertyWriteResult CreateFailure(DrawingPropertyWriteRequest request, string message)
        {
            return new DrawingPropertyWriteResult(request.DrawingPath, false, message);
        }
        public List<DrawingPropertyWriteResult> DeleteAllProperties(DrawingProcessingContext context, IEnumerable<string> drawingPaths)
        {
            // Requests carry null values because the delete change reads only the drawing path. A
            // null path sequence leaves requests null, which ApplyToDrawings turns into an empty
            // result. The lazy Select is materialized by ToList in ApplyToDrawings.
            var requests = drawingPaths?.Select(path => new DrawingPropertyWriteRequest(path, null));
            return ApplyToDrawings(context, requests, DeleteOpenDocumentProperties);
        }
        private static DrawingPropertyWriteResult DeleteOpenDocumentProperties(global::SolidWorks.Interop.sldworks.ModelDoc2 document, global::SolidWorks.Interop.sldworks.CustomPropertyManager manager, DrawingPropertyWriteRequest request)
        {
            var names = GetNameItems(manager.GetNames());
            // A document without properties counts as a success and is not saved.
            if (names.Count == 0)
            {
                return CreateSuccess(request);
            }
            foreach (var name in names)
            {
                // The return value of Delete is not inspected. Success is checked instead by
                // reading the names again afterwards.
                manager.Delete(name);
            }
            var failures = GetNameItems(manager.GetNames());
            // Any names that remain after deleting are listed in the failure, and the document is
            // saved only when none remain. For example, if properties A and B survive, the message
            // ends with "A, B."
            return failures.Count == 0
                ? SaveDocument(document, request)
                : CreateFailure(request, "[DRAWPROP-011] SolidWorks did not delete the properties: " + string.Join(", ", failures) + ".");
        }
        private static void ReportWarning(string message)
        {
            // Read failures go only to the trace listeners, and the callers go on with empty
            // values.
            Trace.TraceWarning(message);
        }
    }
}
