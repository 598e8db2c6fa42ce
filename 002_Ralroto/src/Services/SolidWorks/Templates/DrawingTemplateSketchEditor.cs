/*
 * Draws requested sketch geometry into a document's sketch space and reads existing segments back
 * as millimetre info records. On the write side, each request is dispatched by its exact Type
 * text: a rectangle yields several segments, while center lines, circles and arcs have their own
 * calls and anything else becomes a straight line. Creation and styling failures become warnings
 * instead of exceptions. On the read side, GetSegments takes either the sheet's template sketch or
 * the sheet view's sketch, and Read turns each segment into coordinates, length, layer and type
 * name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.Drawings;
using ralroto.Services.SolidWorks.Tables;

namespace ralroto.Services.SolidWorks.Templates
{
    /// <summary>
    /// Creates and reads SolidWorks drawing primitives.
    /// </summary>
    static class DrawingTemplateSketchEditor
    {
        /// <summary>
        /// Saves AddToDB and DisplayWhenAdded, sets them for the whole batch, and restores them in
        /// finally, so the caller's settings survive an exception. Returns the number of segments
        /// created, not the number of requests.
        /// </summary>
        public static int AddLines(ModelDoc2 document, IEnumerable<DrawingTemplateLineRequest> lines, List<string> warnings)
        {
            SketchManager sketchManager = document.SketchManager;
            bool addToDb = sketchManager.AddToDB;
            bool displayWhenAdded = sketchManager.DisplayWhenAdded;
            try
            {
                sketchManager.AddToDB = true;
                sketchManager.DisplayWhenAdded = false;
                return AddLines(sketchManager, lines, warnings);
            }
            finally
            {
                sketchManager.AddToDB = addToDb;
                sketchManager.DisplayWhenAdded = displayWhenAdded;
            }
        }

        static int AddLines(SketchManager sketchManager, IEnumerable<DrawingTemplateLineRequest> lines,
            List<string> warnings)
        {
            // A rectangle adds all of its segments to the count. Requests that produce nothing are
            // skipped without styling.
            int added = 0;
            foreach (DrawingTemplateLineRequest line in lines)
            {
                List<SketchSegment> segments = CreateSegments(sketchManager, line, warnings);
                if (segments.Count == 0) continue;
                ApplyStyle(segments, line, warnings);
                added += segments.Count;
            }
            return added;
        }

        /// <summary>
        /// A COMException becomes a warning and an empty list, dropping any segments already
        /// collected for this request. An empty result without an exception gets its own warning.
        /// </summary>
        static List<SketchSegment> CreateSegments(SketchManager sketchManager, DrawingTemplateLineRequest line,
            List<string> warnings)
        {
            List<SketchSegment> segments = new List<SketchSegment>();
            try
            {
                AddCreatedSegments(segments, sketchManager, line);
            }
            catch (COMException ex)
            {
                warnings.Add("[DRAWTPLSKETCH-001] SolidWorks could not create '" + line.Type + "': " + ex.Message);
                return new List<SketchSegment>();
            }
            if (segments.Count == 0)
                warnings.Add("[DRAWTPLSKETCH-002] SolidWorks did not create '" + line.Type + "'.");
            return segments;
        }

        static void AddCreatedSegments(List<SketchSegment> segments, SketchManager sketchManager,
            DrawingTemplateLineRequest line)
        {
            // Type names are compared exactly, so "Rectangle" with a capital letter falls through
            // to the single-segment branches.
            if (string.Equals(line.Type, "rectangle", StringComparison.Ordinal))
            {
                AddRectangle(segments, sketchManager, line);
                return;
            }

            SketchSegment segment = CreateSingleSegment(sketchManager, line);
            if (segment != null) segments.Add(segment);
        }

        static void AddRectangle(List<SketchSegment> segments, SketchManager sketchManager, DrawingTemplateLineRequest line)
        {
            // Corner rectangle from (X1,Y1) to (X2,Y2) at z = 0. Only SketchSegment items of the
            // returned array are kept, and a result that is not an array adds nothing.
            object created = sketchManager.CreateCornerRectangle(
                GetMeters(line.X1Mm), GetMeters(line.Y1Mm), 0,
                GetMeters(line.X2Mm), GetMeters(line.Y2Mm), 0);
            object[] raw = created as object[];
            if (raw == null) return;

            foreach (object item in raw)
            {
                SketchSegment segment = item as SketchSegment;
                if (segment != null) segments.Add(segment);
            }
        }

        /// <summary>
        /// Any type other than "center_line", "circle" or "arc", including empty or misspelled
        /// types, is drawn as a straight line from (X1,Y1) to (X2,Y2). Circles use only the centre
        /// and radius fields.
        /// </summary>
        static SketchSegment CreateSingleSegment(SketchManager sketchManager, DrawingTemplateLineRequest line)
        {
            if (string.Equals(line.Type, "center_line", StringComparison.Ordinal))
            {
                return sketchManager.CreateCenterLine(
                    GetMeters(line.X1Mm), GetMeters(line.Y1Mm), 0,
                    GetMeters(line.X2Mm), GetMeters(line.Y2Mm), 0);
            }
            if (string.Equals(line.Type, "circle", StringComparison.Ordinal))
            {
                return sketchManager.CreateCircleByRadius(
                    GetMeters(line.CenterXMm), GetMeters(line.CenterYMm), 0, GetMeters(line.RadiusMm));
            }
            if (string.Equals(line.Type, "arc", StringComparison.Ordinal))
                return CreateArc(sketchManager, line);
            return sketchManager.CreateLine(
                GetMeters(line.X1Mm), GetMeters(line.Y1Mm), 0,
                GetMeters(line.X2Mm), GetMeters(line.Y2Mm), 0);
        }

        static SketchSegment CreateArc(SketchManager sketchManager, DrawingTemplateLineRequest line)
        {
            // Only the exact text "clockwise" gives -1; anything else, including an empty
            // direction, gives 1. The arc runs from (X1,Y1) to (X2,Y2) around the given centre.
            short direction = string.Equals(line.Direction, "clockwise", StringComparison.Ordinal) ? (short)-1 : (short)1;
            return sketchManager.CreateArc(
                GetMeters(line.CenterXMm), GetMeters(line.CenterYMm), 0,
                GetMeters(line.X1Mm), GetMeters(line.Y1Mm), 0,
                GetMeters(line.X2Mm), GetMeters(line.Y2Mm), 0, direction);
        }

        /// <summary>
        /// Each segment is styled in its own Change call, so one failure adds a warning and the
        /// rest still run. Construction is only ever turned on, and an empty layer leaves the layer
        /// unchanged. Segments whose styling fails are still counted by AddLines.
        /// </summary>
        static void ApplyStyle(IEnumerable<SketchSegment> segments, DrawingTemplateLineRequest line, List<string> warnings)
        {
            foreach (SketchSegment segment in segments)
            {
                string error = DrawingTableComAccess.Change(() =>
                {
                    if (line.Construction) segment.ConstructionGeometry = true;
                    if (line.Layer.Length > 0) segment.Layer = line.Layer;
                });
                if (error.Length > 0)
                    warnings.Add("[DRAWTPLSKETCH-003] SolidWorks could not apply the style of '" + line.Type + "': " + error);
            }
        }

        /// <summary>
        /// A missing sketch or a missing segment array gives an empty list, and items that are not
        /// SketchSegment are dropped.
        /// </summary>
        public static List<SketchSegment> GetSegments(Sheet sheet, View sheetView, bool isFormat)
        {
            var sketch = isFormat
                ? DrawingTableComAccess.Read(() => sheet.GetTemplateSketch(), null)
                : GetSheetSketch(sheetView);
            List<SketchSegment> result = new List<SketchSegment>();
            if (sketch == null) return result;

            var raw = DrawingTableComAccess.Read(() => sketch.GetSketchSegments() as object[], null);
            if (raw == null) return result;
            foreach (object item in raw)
            {
                SketchSegment segment = item as SketchSegment;
                if (segment != null) result.Add(segment);
            }
            return result;
        }

        static Sketch GetSheetSketch(View sheetView)
        {
            if (sheetView == null) return null;
            return DrawingTableComAccess.Read(() => sheetView.GetSketch(), null);
        }

        /// <summary>
        /// Each property is read separately with its own fallback, so one failed read leaves a
        /// default instead of aborting. A failed type read gives -1, which maps to "unknown".
        /// </summary>
        public static DrawingTemplateSegmentInfo Read(SketchSegment segment)
        {
            DrawingTemplateSegmentInfo info = new DrawingTemplateSegmentInfo
            {
                Name = DrawingTableComAccess.ReadText(segment.GetName),
                Type = GetTypeName(DrawingTableComAccess.Read(() => segment.GetType(), -1)),
                Layer = DrawingTableComAccess.ReadText(() => segment.Layer),
                Construction = DrawingTableComAccess.Read(() => segment.ConstructionGeometry, false),
                LengthMm = DrawingTableUnits.GetMillimeters(DrawingTableComAccess.Read(
                    () => segment.GetLength(), 0))
            };

            SetGeometry(info, segment);
            return info;
        }

        /// <summary>
        /// Only lines and arcs get coordinates, and arcs also get centre and radius. Other segment
        /// types keep only the common fields set by Read.
        /// </summary>
        static void SetGeometry(DrawingTemplateSegmentInfo info, SketchSegment segment)
        {
            if (segment is SketchLine line)
            {
                SetPoints(info, () => line.GetStartPoint2(), () => line.GetEndPoint2());
                return;
            }

            if (!(segment is SketchArc arc)) return;
            SetPoints(info, () => arc.GetStartPoint2(), () => arc.GetEndPoint2());

            SketchPoint center = DrawingTableComAccess.Read(
                () => arc.GetCenterPoint2() as SketchPoint, null);
            if (center != null)
            {
                info.CenterXMm = GetMillimeters(() => center.X);
                info.CenterYMm = GetMillimeters(() => center.Y);
            }
            info.RadiusMm = GetMillimeters(arc.GetRadius);
        }

        /// <summary>
        /// Start and end are read independently, so a null point leaves only its own coordinates
        /// unset.
        /// </summary>
        static void SetPoints(DrawingTemplateSegmentInfo info, Func<object> readStart, Func<object> readEnd)
        {
            SketchPoint start = DrawingTableComAccess.Read(() => readStart() as SketchPoint, null);
            SketchPoint end = DrawingTableComAccess.Read(() => readEnd() as SketchPoint, null);
            if (start != null)
            {
                info.X1Mm = GetMillimeters(() => start.X);
                info.Y1Mm = GetMillimeters(() => start.Y);
            }
            if (end == null) return;
            info.X2Mm = GetMillimeters(() => end.X);
            info.Y2Mm = GetMillimeters(() => end.Y);
        }

        /// <summary>
        /// Codes not listed here give "unknown".
        /// </summary>
        static string GetTypeName(int segmentType)
        {
            if (segmentType == (int)swSketchSegments_e.swSketchLINE) return "line";
            if (segmentType == (int)swSketchSegments_e.swSketchARC) return "arc";
            if (segmentType == (int)swSketchSegments_e.swSketchELLIPSE) return "ellipse";
            if (segmentType == (int)swSketchSegments_e.swSketchSPLINE) return "spline";
            if (segmentType == (int)swSketchSegments_e.swSketchTEXT) return "text";
            if (segmentType == (int)swSketchSegments_e.swSketchPARABOLA) return "parabola";
            return "unknown";
        }

        static double GetMeters(double millimeters) => DrawingTableUnits.GetMeters(millimeters);
        /// <summary>
        /// A failed read falls back to 0 before conversion, so the millimetre value is whatever 0
        /// converts to.
        /// </summary>
        static double GetMillimeters(Func<double> read) =>
            DrawingTableUnits.GetMillimeters(DrawingTableComAccess.Read(read, 0));
    }
}
