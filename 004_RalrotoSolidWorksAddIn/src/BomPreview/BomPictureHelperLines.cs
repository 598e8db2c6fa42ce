/*
 * Finds and deletes a particular kind of construction line in the sketches of every sheet view.
 * The lines are horizontal, lie at positive coordinates, and have one end at five times the X of
 * the other. Find walks the views from BomTableReader.GetSheetViews. The private IsHelperLine
 * reads each line's endpoints, and the public IsHelperLine does the numeric test. Delete selects
 * all matches and removes them in a single DeleteSelection2 call, returning the count removed, or
 * 0 when nothing was found, selected or deleted.
 */
using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn.BomPreview
{
    /// <summary>
    /// SOLIDWORKS の BOM 画像が作る補助線を判定します。
    /// </summary>
    internal static class BomPictureHelperLines
    {
        /// <summary>
        /// Relative tolerance: it is multiplied by startY for the horizontal check and by endX for
        /// the ratio check, so it scales with the coordinates.
        /// </summary>
        private const double RatioTolerance = 0.000001d;
        private const double EndToStartRatio = 5.0d;

        /// <summary>水平で、終点の X が始点の X の 5 倍になる作図線かを判定します。</summary>
        public static bool IsHelperLine(
            bool isConstruction,
            double startX,
            double startY,
            double endX,
            double endY)
        {
            // Zero or negative start coordinates are rejected, which also keeps both relative
            // tolerances positive.
            if (!isConstruction || startX <= 0.0d || startY <= 0.0d)
            {
                return false;
            }
            // Horizontal check, for example: startY 0.1 allows an end Y difference of up to 1e-7.
            if (Math.Abs(startY - endY) > startY * RatioTolerance)
            {
                return false;
            }
            // Example: startX 0.01 and endX 0.05 give a difference of 0, so the line matches. With
            // endX 0.0500001 the difference is 1e-7, which exceeds the allowed 5.00001e-8, so it
            // does not.
            return Math.Abs(endX - startX * EndToStartRatio) <= endX * RatioTolerance;
        }

        /// <summary>BOM 画像に属する補助線を選択して削除します。</summary>
        public static int Delete(ModelDoc2 document)
        {
            List<SketchSegment> segments = Find((DrawingDoc)document);
            if (segments.Count == 0)
            {
                return 0;
            }
            // Clearing the selection first means DeleteSelection2 removes only these segments and
            // nothing the user had selected.
            document.ClearSelection2(true);
            int selected = 0;
            foreach (SketchSegment segment in segments)
            {
                if (segment.Select4(true, null))
                {
                    selected++;
                }
            }
            // No delete call is made when none of the segments could be selected.
            if (selected == 0)
            {
                return 0;
            }
            // On a failed delete the method logs and returns 0, even though segments were
            // selected.
            if (!document.Extension.DeleteSelection2(0))
            {
                AddInDiagnosticsLog.WriteWarning(
                    "BOMLINES-001",
                    "Picture helper lines were not deleted. Selected: " + selected);
                return 0;
            }
            return selected;
        }

        private static List<SketchSegment> Find(DrawingDoc drawing)
        {
            List<SketchSegment> segments = new List<SketchSegment>();
            foreach (View view in BomTableReader.GetSheetViews(drawing))
            {
                Sketch sketch = view.GetSketch() as Sketch;
                // The pattern match skips views with no sketch or no segment array.
                if ((sketch?.GetSketchSegments()) is object[] raw)
                {
                    foreach (object item in raw)
                    {
                        // Segments that are not lines become null through the as cast and are
                        // rejected.
                        if (IsHelperLine(item as SketchLine))
                        {
                            segments.Add((SketchSegment)item);
                        }
                    }
                }
            }
            return segments;
        }

        private static bool IsHelperLine(SketchLine line)
        {
            if (line == null)
            {
                return false;
            }
            SketchPoint start = line.GetStartPoint2() as SketchPoint;
            SketchPoint end = line.GetEndPoint2() as SketchPoint;
            if (start == null || end == null)
            {
                return false;
            }
            bool isConstruction = ((SketchSegment)line).ConstructionGeometry;
            // Both orientations are tried because the line may be stored from its far end. Either
            // endpoint can be the one at one fifth of the other's X.
            return IsHelperLine(isConstruction, start.X, start.Y, end.X, end.Y)
                || IsHelperLine(isConstruction, end.X, end.Y, start.X, start.Y);
        }
    }
}
