/*
 * Sketch-relation helpers for the bore ring profile builders, each delegating to
 * SketchConstraintBuilder. One ties a line through the sketch origin, one makes two segments
 * perpendicular, and one places a length dimension beside a line.
 */
using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator;

internal static class BoreRetainingRingSketchTools
{
    private const string PerpendicularRelation = "sgPERPENDICULAR";

    /// <summary>
    /// Makes the line pass through the sketch origin.
    /// </summary>
    public static void AddRadialRelation(ModelDoc2 model, SketchSegment line)
    {
        SketchConstraintBuilder.AddPointOnSegmentRelation(
            model,
            SketchOriginSelector.GetOriginPoint(model),
            line);
    }

    public static void AddPerpendicular(ModelDoc2 model, SketchSegment first, SketchSegment second)
    {
        SketchConstraintBuilder.AddSegmentPairRelation(model, first, second, PerpendicularRelation);
    }

    /// <summary>
    /// The label sits on the segment's normal at its midpoint, offset by the
    /// given distance.
    /// </summary>
    public static void AddAlignedLengthDimension(
        ModelDoc2 model,
        SketchSegment line,
        double[] start,
        double[] end,
        double offset,
        string name)
    {
        double dx = end[0] - start[0];
        double dy = end[1] - start[1];
        double length = Math.Sqrt(dx * dx + dy * dy);
        // The label follows the left-hand normal (-dy, dx)/length of the direction from start to
        // end. For example, start (0,0), end (4,0) and offset 1 give (2, 1, 0). Start and end must
        // differ, or length becomes zero.
        double[] textPoint =
        {
            (start[0] + end[0]) / 2 - dy / length * offset,
            (start[1] + end[1]) / 2 + dx / length * offset,
            0
        };

        // Clearing the selection first leaves only this line selected when the dimension is added.
        model.ClearSelection2(true);
        SketchConstraintBuilder.SelectSegment(line, false);
        SketchConstraintBuilder.AddSelectionDimension(model, textPoint, name);
    }
}
