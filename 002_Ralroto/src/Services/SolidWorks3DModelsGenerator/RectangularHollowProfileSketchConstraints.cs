/*
 * Turns a planned rectangular hollow profile into a constrained SolidWorks sketch by adding
 * geometric relations and then dimensions to segments that are already drawn. AddRelations works
 * through the outer contour, the inner contour, the two centre axes and the wall lines in that
 * order, and the plan decides which relations each step adds. AddDimensions then places the plan's
 * named dimensions and switches reference ones to driven. Every SolidWorks segment is matched to
 * its planned segment by array index, so Segments and Contour.Segments must have the same length
 * and order. Coordinates are compared with a 1e-7 tolerance, and missing corner geometry throws
 * InvalidOperationException with a coded message.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class RectangularHollowProfileSketchConstraints
    {
        /// <summary>
        /// Absolute tolerance in sketch units for treating two coordinates as equal. The
        /// orientation, centre-matching and quadrant tests below all use it.
        /// </summary>
        private const double Tolerance = 1e-07;

        /// <summary>
        /// Outer, Inner, WidthAxis, HeightAxis and every planned wall must already be set on the
        /// sketch, because each step reads them from it.
        /// </summary>
        public static void AddRelations(ModelDoc2 model, RectangularHollowProfileSketch sketch, RectangularHollowProfileSketchPlan plan)
        {
            // The outer contour always gets horizontal and vertical relations on its lines. Equal
            // radii are added only when it is a full rounded rectangle with four arcs.
            AddContourShapeRelations(model, sketch.Outer, true, plan.IsOuterEqualRadiusRequired);
            AddInnerContourRelations(model, sketch, plan);
            AddAxisRelations(model, sketch);
            AddWallRelations(model, sketch, plan);
        }

        private static void AddInnerContourRelations(ModelDoc2 model, RectangularHollowProfileSketch sketch, RectangularHollowProfileSketchPlan plan)
        {
            // A concentric inner contour shares its corner centres with the outer arcs, so it is
            // pinned to those centres.
            if (plan.IsConcentric)
            {
                AnchorToOuterCenters(model, sketch.Inner, sketch.Outer);
            }
            // Sharp inner corners pinned to the four outer arc centres already fix the inner
            // shape. Only the chain is closed, and orientation, tangency and radius relations are
            // skipped.
            if (plan.IsInnerFixedByOuterCenters)
            {
                ConnectChain(model, sketch.Inner);
                return;
            }
            // Orientation is needed only when the section is not concentric, because a concentric
            // inner contour is already located by its arc centres.
            AddContourShapeRelations(model, sketch.Inner, plan.IsInnerOrientationRequired, plan.IsInnerEqualRadiusRequired);
        }

        private static void AddContourShapeRelations(ModelDoc2 model, RoundedRectangleSketch contour, bool isOrientationRequired, bool isEqualRadiusRequired)
        {
            ConnectChain(model, contour);
            if (isOrientationRequired)
            {
                AddOrientationRelations(model, contour);
            }
            AddTangencyRelations(model, contour);
            if (isEqualRadiusRequired)
            {
                AddEqualRadiusRelations(model, contour);
            }
        }

        /// <summary>
        /// Joins each segment's end point (flag false) to the next segment's start point (flag
        /// true), wrapping the last segment back to the first. Four lines give four coincidences,
        /// the last joining segment 3 to segment 0. A single full circle is already closed and is
        /// skipped.
        /// </summary>
        private static void ConnectChain(ModelDoc2 model, RoundedRectangleSketch contour)
        {
            int count = contour.Segments.Length;
            if (count < 2)
            {
                return;
            }
            for (int index = 0; index < count; index += 1)
            {
                SketchConstraintBuilder.AddCoincidentRelation(
                    model,
                    SketchConstraintBuilder.GetSegmentPoint(contour.Segments[index], false),
                    SketchConstraintBuilder.GetSegmentPoint(contour.Segments[(index + 1) % count], true));
            }
        }

        /// <summary>
        /// Loops over the SolidWorks segments but reads the planned segment at the same index to
        /// decide each line's direction. Arcs and circles are left alone.
        /// </summary>
        private static void AddOrientationRelations(ModelDoc2 model, RoundedRectangleSketch contour)
        {
            for (int index = 0; index < contour.Segments.Length; index += 1)
            {
                RoundedRectangleSegment segment = contour.Contour.Segments[index];
                if (segment.Kind != RoundedRectangleSegmentKind.Line)
                {
                    continue;
                }
                // A line whose start and end Y differ by less than the tolerance is made
                // horizontal, and any other line is made vertical. This works because every
                // planned line is axis-aligned.
                SketchConstraintBuilder.AddSegmentRelation(
                    model,
                    contour.Segments[index],
                    Math.Abs(segment.StartY - segment.EndY) < Tolerance ? "sgHORIZONTAL2D" : "sgVERTICAL2D");
            }
        }

        /// <summary>
        /// Adds a tangent relation wherever a line meets an arc, judged by the kinds of the planned
        /// segments. A rounded rectangle alternates line and arc, so all eight joints become
        /// tangent, while a sharp rectangle gets none.
        /// </summary>
        private static void AddTangencyRelations(ModelDoc2 model, RoundedRectangleSketch contour)
        {
            int count = contour.Segments.Length;
            if (count < 2)
            {
                return;
            }
            for (int index = 0; index < count; index += 1)
            {
                int next = (index + 1) % count;
                bool isCurrentLine = contour.Contour.Segments[index].Kind == RoundedRectangleSegmentKind.Line;
                bool isNextLine = contour.Contour.Segments[next].Kind == RoundedRectangleSegmentKind.Line;
                if (isCurrentLine != isNextLine)
                {
                    SketchConstraintBuilder.AddSegmentPairRelation(
                        model,
                        contour.Segments[index],
                        contour.Segments[next],
                        "sgTANGENT");
                }
            }
        }

        /// <summary>
        /// Ties every arc to the first one found, so four corner arcs give three sgSAMELENGTH
        /// relations. With zero or one arc nothing is added.
        /// </summary>
        private static void AddEqualRadiusRelations(ModelDoc2 model, RoundedRectangleSketch contour)
        {
            IList<SketchSegment> arcs = contour.GetArcs();
            for (int index = 1; index < arcs.Count; index += 1)
            {
                SketchConstraintBuilder.AddSegmentPairRelation(model, arcs[index], arcs[0], "sgSAMELENGTH");
            }
        }

        /// <summary>
        /// Each inner arc centre, or each inner line start when the inner corners are sharp, is
        /// made coincident with the outer arc centre at the same planned coordinates. Example: an
        /// outer 100 x 60 contour with radius 8 has arc centres at (±42, ±22), and a sharp 84 x 44
        /// inner contour has its line starts at exactly those points.
        /// </summary>
        private static void AnchorToOuterCenters(ModelDoc2 model, RoundedRectangleSketch inner, RoundedRectangleSketch outer)
        {
            for (int index = 0; index < inner.Segments.Length; index += 1)
            {
                RoundedRectangleSegment segment = inner.Contour.Segments[index];
                bool isLine = segment.Kind == RoundedRectangleSegmentKind.Line;
                if (isLine && inner.Contour.Shape != RoundedRectangleShape.SharpCorners)
                {
                    continue;
                }
                double x = isLine ? segment.StartX : segment.CenterX;
                double y = isLine ? segment.StartY : segment.CenterY;
                SketchPoint point = isLine ? SketchConstraintBuilder.GetSegmentPoint(inner.Segments[index], true) : SketchDefinitionTools.GetArcCenter(inner.Segments[index]);
                SketchConstraintBuilder.AddCoincidentRelation(model, point, GetOuterCenter(outer, x, y));
            }
        }

        /// <summary>
        /// Searches only the outer arcs for a centre within tolerance of (x, y) in both
        /// coordinates. If none matches, it throws RECTSKETCH-001.
        /// </summary>
        private static SketchPoint GetOuterCenter(RoundedRectangleSketch outer, double x, double y)
        {
            for (int index = 0; index < outer.Segments.Length; index += 1)
            {
                RoundedRectangleSegment segment = outer.Contour.Segments[index];
                if (segment.Kind == RoundedRectangleSegmentKind.Line)
                {
                    continue;
                }
                if (Math.Abs(segment.CenterX - x) < Tolerance && Math.Abs(segment.CenterY - y) < Tolerance)
                {
                    return SketchDefinitionTools.GetArcCenter(outer.Segments[index]);
                }
            }
            throw new InvalidOperationException("[RECTSKETCH-001] The outer corner center of a cold-formed profile was not found.");
        }

        /// <summary>
        /// The width axis spans the outer left and right sides, and the height axis spans the outer
        /// bottom and top sides. When the outer contour is a circle, all four sides map to the one
        /// circle segment.
        /// </summary>
        private static void AddAxisRelations(ModelDoc2 model, RectangularHollowProfileSketch sketch)
        {
            AddAxisRelations(model, sketch.WidthAxis, "sgHORIZONTAL2D", sketch.Outer.GetSide(RoundedRectangleSide.Left), sketch.Outer.GetSide(RoundedRectangleSide.Right));
            AddAxisRelations(model, sketch.HeightAxis, "sgVERTICAL2D", sketch.Outer.GetSide(RoundedRectangleSide.Bottom), sketch.Outer.GetSide(RoundedRectangleSide.Top));
        }

        private static void AddAxisRelations(ModelDoc2 model, SketchSegment axis, string orientation, SketchSegment startSide, SketchSegment endSide)
        {
            // Centring the axis on the origin and putting its ends on opposite outer sides makes
            // its length equal the full outer width or height.
            SketchDefinitionTools.AddOriginMidpointRelation(model, axis);
            SketchConstraintBuilder.AddSegmentRelation(model, axis, orientation);
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, SketchConstraintBuilder.GetSegmentPoint(axis, true), startSide);
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, SketchConstraintBuilder.GetSegmentPoint(axis, false), endSide);
        }

        /// <summary>
        /// Each planned wall starts at the axis end on its side and ends on the inner contour's
        /// side of the same name. It is horizontal for left and right walls and vertical for top
        /// and bottom walls. The first wall is kept as the reference, and each later wall gets
        /// sgSAMELENGTH to it, so one T dimension sets every wall. An empty Walls list adds
        /// nothing.
        /// </summary>
        private static void AddWallRelations(ModelDoc2 model, RectangularHollowProfileSketch sketch, RectangularHollowProfileSketchPlan plan)
        {
            SketchSegment commonWall = null;
            foreach (RoundedRectangleSide side in plan.Walls)
            {
                SketchSegment wall = sketch.GetWall(side);
                SketchConstraintBuilder.AddCoincidentRelation(model, SketchConstraintBuilder.GetSegmentPoint(wall, true), sketch.GetAxisEnd(side));
                SketchConstraintBuilder.AddSegmentRelation(model, wall, IsHorizontalSide(side) ? "sgHORIZONTAL2D" : "sgVERTICAL2D");
                SketchConstraintBuilder.AddPointOnSegmentRelation(model, SketchConstraintBuilder.GetSegmentPoint(wall, false), sketch.Inner.GetSide(side));
                if (commonWall == null)
                {
                    commonWall = wall;
                    continue;
                }
                SketchConstraintBuilder.AddSegmentPairRelation(model, wall, commonWall, "sgSAMELENGTH");
            }
        }

        /// <summary>
        /// True for Right and Left, whose walls and axis run horizontally. GetAxisEnd uses the same
        /// split to choose the width axis.
        /// </summary>
        public static bool IsHorizontalSide(RoundedRectangleSide side)
        {
            return side == RoundedRectangleSide.Right || side == RoundedRectangleSide.Left;
        }

        /// <summary>
        /// Dimensions are added in plan order, which puts reference dimensions first. Each
        /// reference is then made driven by its name inside sketchName.
        /// </summary>
        public static void AddDimensions(ModelDoc2 model, RectangularHollowProfileSketch sketch, RectangularHollowProfileSketchPlan plan, string sketchName)
        {
            foreach (ProfileSketchDimension dimension in plan.Dimensions)
            {
                AddDimension(model, sketch, plan, dimension.Name);
                if (dimension.IsReference)
                {
                    SketchDefinitionTools.SetDimensionDriven(model, sketchName, dimension.Name);
                }
            }
        }

        private static void AddDimension(ModelDoc2 model, RectangularHollowProfileSketch sketch, RectangularHollowProfileSketchPlan plan, string name)
        {
            double halfWidth = sketch.Width / 2.0;
            double halfHeight = sketch.Height / 2.0;
            // The label offset is derived from the overall size. B is placed below the bottom
            // edge, H to the left of the left edge, and T above the top-right corner.
            double offset = SketchDefinitionTools.GetLabelOffset(sketch.Width, sketch.Height);
            switch (name)
            {
                case "r_o":
                    AddRadiusDimension(model, sketch.Outer, offset, name);
                    return;
                case "r_i":
                    AddRadiusDimension(model, sketch.Inner, 0.0, name);
                    return;
                case "B":
                    SketchConstraintBuilder.AddSegmentLengthDimension(model, sketch.WidthAxis, true, 0.0, -halfHeight - offset, name);
                    return;
                case "H":
                    SketchConstraintBuilder.AddSegmentLengthDimension(model, sketch.HeightAxis, false, -halfWidth - offset, 0.0, name);
                    return;
                case "T":
                    // T is planned only when Walls is non-empty, so Walls[0] exists here. The
                    // other walls follow it through their equal-length relations.
                    SketchConstraintBuilder.AddSegmentLengthDimension(model, sketch.GetWall(plan.Walls[0]), true, halfWidth, halfHeight + offset, name);
                    return;
                default:
                    throw new InvalidOperationException("[RECTSKETCH-002] Unknown rectangular profile dimension " + name + ".");
            }
        }

        /// <summary>
        /// Dimensions the first arc whose centre coordinates are both at least -tolerance. For a
        /// rounded rectangle with non-tiny straights this is the top-right arc at index 3. For the
        /// shapes without straight width or height it is the arc at index 1, and for a circle it is
        /// the circle itself. The label moves out diagonally by 0.7 of the radius plus the offset,
        /// so radius 8 and offset 5 place it 10.6 right of and above the centre. Sharp contours
        /// never get here, because no radius is planned for them.
        /// </summary>
        private static void AddRadiusDimension(ModelDoc2 model, RoundedRectangleSketch contour, double offset, string name)
        {
            for (int index = 0; index < contour.Segments.Length; index += 1)
            {
                RoundedRectangleSegment segment = contour.Contour.Segments[index];
                if (segment.Kind == RoundedRectangleSegmentKind.Line || segment.CenterX < -Tolerance || segment.CenterY < -Tolerance)
                {
                    continue;
                }
                double radialOffset = (segment.Radius * 0.7) + offset;
                SketchConstraintBuilder.AddRadialDimension(model, contour.Segments[index], segment.CenterX + radialOffset, segment.CenterY + radialOffset, name);
                return;
            }
            throw new InvalidOperationException("[RECTSKETCH-003] The profile corner arc for the radius dimension was not found.");
        }
    }
}
