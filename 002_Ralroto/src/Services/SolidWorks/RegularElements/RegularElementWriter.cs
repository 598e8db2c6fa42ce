/*
 * Holds the per-drawing state of one insertion run and writes single elements into the active
 * sheet of a drawing. DrawingInsertion carries the open document, the result list and a per-sheet
 * cache of existing elements, which grows as elements are inserted. RegularElementWriter activates
 * sheets and places one element at a millimetre point: it converts the point to metres, dispatches
 * by element kind and sets the layer. The writer reports a failure as a message string; an empty
 * string means success.
 */
using System;
using System.Runtime.InteropServices;
using ralroto.Models.Drawings;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks.RegularElements
{
    internal sealed class DrawingInsertion
    {
        private readonly Func<RegularElement, string> _getTemplatePath;
        /// <summary>
        /// Keys are sheet names compared exactly. Each list starts as the sheet's elements read
        /// from the drawing and then gains the elements inserted there.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<RegularElementCandidate>> _sheetElements =
            new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<RegularElementCandidate>>(StringComparer.Ordinal);

        public DrawingInsertion(string path, System.Collections.Generic.IReadOnlyList<RegularElement> elements,
            Func<RegularElement, string> getTemplatePath) {
            Path = path ?? "";
            Elements = elements ?? new System.Collections.Generic.List<RegularElement>();
            _getTemplatePath = getTemplatePath;
            Results = new System.Collections.Generic.List<RegularElementInsertResult>();
        }

        public string Path { get; private set; }
        public System.Collections.Generic.IReadOnlyList<RegularElement> Elements { get; private set; }
        /// <summary>
        /// Document and Drawing stay null until the drawing is opened and checked. GetSheetElements
        /// needs Drawing to be set.
        /// </summary>
        public ModelDoc2 Document { get; set; }
        public DrawingDoc Drawing { get; set; }
        public System.Collections.Generic.List<RegularElementInsertResult> Results { get; private set; }
        /// <summary>
        /// Recomputed from Results on every call, so when MarkUnsaved turns results into failures
        /// this becomes false.
        /// </summary>
        public bool HasInsertedElements { get { return System.Linq.Enumerable.Any(Results, result => result.Status == RegularElementInsertStatus.Inserted); } }

        public System.Collections.Generic.List<RegularElementCandidate> GetSheetElements(string sheetName) {
            System.Collections.Generic.List<RegularElementCandidate> existing;
            // The first request for a sheet reads it from the drawing. Later requests return the
            // same list, which RememberInserted extends.
            if (_sheetElements.TryGetValue(sheetName, out existing)) return existing;
            existing = RegularElementReader.ReadSheet(Drawing, sheetName);
            _sheetElements[sheetName] = existing;
            return existing;
        }

        public void RememberInserted(string sheetName, RegularElement element, double xMm, double yMm) {
            GetSheetElements(sheetName).Add(new RegularElementCandidate { Element = element, PositionXMm = xMm, PositionYMm = yMm });
        }

        public string GetTemplatePath(RegularElement element) {
            // A missing delegate or a null return gives an empty template path.
            return _getTemplatePath == null ? "" : _getTemplatePath(element) ?? "";
        }

        public void AddResult(string sheetName, RegularElement element, RegularElementInsertStatus status, string message) {
            Results.Add(new RegularElementInsertResult {
                DrawingPath = Path,
                SheetName = sheetName ?? "",
                ElementName = element == null ? "" : element.Name,
                Status = status,
                Message = message ?? ""
            });
        }

        public void AddFailure(string sheetName, RegularElement element, string message) {
            AddResult(sheetName, element, RegularElementInsertStatus.Failed, message);
        }

        public void MarkUnsaved(string message) {
            // Copied to a list, so the loop changes a fixed set of items and the count below shows
            // whether any were found.
            var inserted = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(Results,
                item => item.Status == RegularElementInsertStatus.Inserted));
            foreach (RegularElementInsertResult result in inserted) {
                result.Status = RegularElementInsertStatus.Failed;
                result.Message = message;
            }
            // When nothing was inserted, one drawing-level failure, with empty sheet and element
            // names, carries the message.
            if (inserted.Count == 0) AddFailure("", null, message);
        }
    }

    internal static class RegularElementWriter
    {
        private const double MetersToMillimeters = 1000.0;

        public static bool ActivateSheet(ModelDoc2 document, DrawingDoc drawing, string sheetName) {
            // A sheet that cannot be activated stops here, before edit mode or view activation is
            // touched.
            if (!drawing.ActivateSheet(sheetName)) return false;
            // Switches to sheet editing only when the drawing is not already in it.
            if (!drawing.GetEditSheet()) drawing.EditSheet();
            drawing.ActivateView(sheetName);
            // Clears the selection, so the following insert starts with nothing selected.
            document.ClearSelection2(true);
            return true;
        }

        public static string Insert(ModelDoc2 document, DrawingDoc drawing, RegularElement element,
            string templatePath, double xMm, double yMm) {
            // SolidWorks takes metres, so 210 mm becomes 0.21.
            double x = xMm / MetersToMillimeters;
            double y = yMm / MetersToMillimeters;
            try {
                Annotation annotation = InsertByKind(document, drawing, element, templatePath, x, y);
                // A null annotation covers two cases: a SolidWorks insert that returned nothing,
                // and an element whose kind lacks its matching data.
                if (annotation == null) return "[REGWRITE-001] SolidWorks did not insert the element.";
                SetLayer(annotation, element.Layer);
                return "";
            } catch (COMException ex) {
                return "[REGWRITE-002] SolidWorks could not insert the element: " + ex.Message;
            }
        }

        private static Annotation InsertByKind(ModelDoc2 document, DrawingDoc drawing,
            RegularElement element, string templatePath, double x, double y) {
            // Each kind needs its own data object. A Note kind with null Note data, for example,
            // falls through to null.
            if (element.Kind == RegularElementKind.Note && element.Note != null)
                return RegularNoteAccess.Insert(document, element.Note, x, y);
            if (element.Kind == RegularElementKind.SurfaceFinish && element.SurfaceFinish != null)
                return RegularSurfaceFinishAccess.Insert(document, element.SurfaceFinish, x, y);
            if (element.Kind == RegularElementKind.Table && element.Table != null)
                return RegularTableAccess.Insert(drawing, element.Table, templatePath,
                    element.Placement.AttachToTableAnchor, x, y);
            return null;
        }

        private static void SetLayer(Annotation annotation, string layer) {
            // An empty layer leaves the inserted annotation on whatever layer it received, and a
            // layer that already matches is not set again.
            if (string.IsNullOrEmpty(layer)) return;
            if (string.Equals(Convert.ToString(annotation.Layer), layer, StringComparison.Ordinal)) return;
            annotation.Layer = layer;
        }
    }
}
