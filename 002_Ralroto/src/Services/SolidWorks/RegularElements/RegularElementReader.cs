/*
 * Collects supported annotations and general tables from a drawing's views as candidate regular
 * elements, with positions in millimetres. Read walks every sheet, and ReadSheet reads one sheet
 * found by exact name. Both build a per-sheet read context, holding the source path, sheet name
 * and size, template folder and an error list, then visit each view's annotations and tables.
 * Notes and surface finishes go to their access classes and tables go to RegularTableAccess, and
 * these call back into CreateCandidate for the shared element fields. A COM failure while reading
 * one annotation is recorded as an error, and reading continues.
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
    /// Per-sheet values passed to the access classes while reading. Errors is the caller's list, so
    /// every sheet of one Read adds to the same list.
    /// </summary>
    internal sealed class RegularElementReadContext
    {

        public string DrawingPath { get; set; }
        public string SheetName { get; set; }
        public double SheetWidthMm { get; set; }
        public double SheetHeightMm { get; set; }
        public string TemplateFolder { get; set; }
        public List<string> Errors { get; set; }
    }

    /// <summary>
    /// Reads supported fixed drawing annotations into shared regular-element models.
    /// </summary>
    internal static class RegularElementReader
    {
        /// <summary>
        /// SolidWorks reports positions and sheet sizes in metres, while the models keep
        /// millimetres.
        /// </summary>
        public const double MetersToMillimeters = 1000.0;
        /// <summary>
        /// Annotations with this owner type are not read.
        /// </summary>
        private const int SkippedAnnotationOwnerType = 2;
        private const int NoteAnnotationType = 6;
        private const int SurfaceFinishAnnotationType = 7;
        /// <summary>
        /// Only tables of this type are read as general tables.
        /// </summary>
        private const int GeneralTableType = 0;

        public static List<RegularElementCandidate> Read(DrawingDoc drawing, string drawingPath,
            string templateFolder, List<string> errors) {
            var candidates = new List<RegularElementCandidate>();
            foreach (DrawingSheetViews sheet in DrawingSheetViewReader.GetSheets(drawing)) {
                var context = CreateContext(sheet, drawingPath, templateFolder, errors);
                AddSheetCandidates(sheet, context, candidates);
            }
            return candidates;
        }

        /// <summary>
        /// Reads supported regular elements from one drawing sheet.
        /// </summary>
        public static List<RegularElementCandidate> ReadSheet(DrawingDoc drawing, string sheetName) {
            var candidates = new List<RegularElementCandidate>();
            // The sheet name must match exactly, including letter case. An unknown name returns an
            // empty list.
            DrawingSheetViews sheet = DrawingSheetViewReader.GetSheets(drawing)
                .FirstOrDefault(item => string.Equals(item.Name, sheetName, StringComparison.Ordinal));
            if (sheet == null) return candidates;

            // No path or template folder is set, and errors go to a list that is discarded, so
            // read problems on this path are not reported.
            var context = CreateContext(sheet, "", "", new List<string>());
            AddSheetCandidates(sheet, context, candidates);
            return candidates;
        }

        private static RegularElementReadContext CreateContext(DrawingSheetViews sheet,
            string drawingPath, string templateFolder, List<string> errors) {
            double widthMm; double heightMm;
            // Sheet size is read once per sheet and then copied into every candidate of that sheet
            // by CreateCandidate.
            GetSheetSizeMm(sheet.Sheet, out widthMm, out heightMm);
            return new RegularElementReadContext {
                DrawingPath = drawingPath ?? "",
                SheetName = sheet.Name ?? "",
                SheetWidthMm = widthMm,
                SheetHeightMm = heightMm,
                TemplateFolder = templateFolder ?? "",
                Errors = errors ?? new List<string>()
            };
        }

        private static void AddSheetCandidates(DrawingSheetViews sheet,
            RegularElementReadContext context, List<RegularElementCandidate> candidates) {
            for (int viewIndex = 0; viewIndex < sheet.Views.Count; viewIndex++) {
                View view = sheet.Views[viewIndex];
                // The view at index 0 gets an empty view name; every other view gets its own name.
                string viewName = viewIndex == 0 ? "" : DrawingSheetViewReader.GetViewName(view);
                AddAnnotations(view, viewName, context, candidates);
                AddTables(view, viewName, context, candidates);
            }
        }

        private static void AddAnnotations(View view, string viewName,
            RegularElementReadContext context, List<RegularElementCandidate> candidates) {
            foreach (Annotation annotation in GetAnnotations(view)) {
                RegularElementCandidate candidate = CreateAnnotationCandidate(annotation, context);
                if (candidate == null) continue;
                candidate.ViewName = viewName;
                candidates.Add(candidate);
            }
        }

        private static RegularElementCandidate CreateAnnotationCandidate(Annotation annotation, RegularElementReadContext context) {
            try {
                // Skipped owner types, and any annotation type other than note or surface finish,
                // return null and are left out.
                if (annotation.OwnerType == SkippedAnnotationOwnerType) return null;
                int annotationType = ((IAnnotation)annotation).GetType();
                if (annotationType == NoteAnnotationType)
                    return RegularNoteAccess.Read(annotation, context);
                if (annotationType == SurfaceFinishAnnotationType)
                    return RegularSurfaceFinishAccess.Read(annotation, context);
                return null;
            } catch (COMException ex) {
                // The error names the sheet, and reading continues with the next annotation.
                context.Errors.Add("[REGREAD-001] Could not read an annotation on sheet '" + context.SheetName + "': " + ex.Message);
                return null;
            }
        }

        private static List<Annotation> GetAnnotations(View view) {
            try {
                // If the view's annotations cannot be fetched, the view contributes no annotations
                // and no error is recorded.
                var values = view.GetAnnotations() as object[];
                return values == null ? new List<Annotation>() : values.OfType<Annotation>().ToList();
            } catch (COMException) {
                return new List<Annotation>();
            }
        }

        private static void AddTables(View view, string viewName, RegularElementReadContext context,
            List<RegularElementCandidate> candidates) {
            foreach (TableAnnotation table in GetGeneralTables(view)) {
                RegularElementCandidate candidate = RegularTableAccess.Read(table, context);
                if (candidate == null) continue;
                candidate.ViewName = viewName;
                candidates.Add(candidate);
            }
        }

        private static IEnumerable<TableAnnotation> GetGeneralTables(View view) {
            try {
                var values = view.GetTableAnnotations() as object[];
                if (values == null) return Enumerable.Empty<TableAnnotation>();
                // Tables of other types are dropped here. A COM error while listing returns no
                // tables and records no error.
                return values.OfType<TableAnnotation>()
                    .Where(table => table.Type == GeneralTableType)
                    .ToList();
            } catch (COMException) {
                return Enumerable.Empty<TableAnnotation>();
            }
        }

        public static RegularElementCandidate CreateCandidate(RegularElementKind kind,
            Annotation annotation, RegularElementReadContext context) {
            // A position needs at least two values; otherwise both coordinates are 0. For example,
            // a position of 0.1234567 m by 0.05 m gives 123.4567 mm by 50 mm.
            var position = annotation.GetPosition() as double[];
            double tx = position != null && position.Length > 1 ? position[0] * MetersToMillimeters : 0;
            double ty = position != null && position.Length > 1 ? position[1] * MetersToMillimeters : 0;

            var element = new RegularElement {
                Kind = kind,
                SourceDrawingPath = context.DrawingPath,
                SourceSheetName = context.SheetName,
                SourceSheetWidthMm = context.SheetWidthMm,
                SourceSheetHeightMm = context.SheetHeightMm,
                Layer = Convert.ToString(annotation.Layer) ?? ""
            };
            // The placement offsets take the absolute position rounded to two decimals, 123.46 in
            // the example. The candidate keeps the unrounded value.
            element.Placement.OffsetXMm = Math.Round(tx, 2);
            element.Placement.OffsetYMm = Math.Round(ty, 2);

            return new RegularElementCandidate {
                Element = element,
                PositionXMm = tx,
                PositionYMm = ty
            };
        }

        public static void GetSheetSizeMm(Sheet sheet, out double widthMm, out double heightMm) {
            double widthM = 0, heightM = 0;
            // A null sheet or a COM error leaves both sizes at 0.
            try { if (sheet != null) sheet.GetSize(ref widthM, ref heightM); } catch (COMException) { }
            widthMm = widthM * MetersToMillimeters;
            heightMm = heightM * MetersToMillimeters;
        }
    }
}
