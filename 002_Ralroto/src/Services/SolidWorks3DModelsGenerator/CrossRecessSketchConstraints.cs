/*
 * Adds the relations and named dimensions that fix a cross recess outline within its sketch. For a
 * trapezoid, it joins the sides and makes sides 1 and 3 vertical. It then adds a horizontal
 * construction axis through the origin that joins the midpoints of those two sides, and a vertical
 * construction line through the origin that spans from side 0 to side 2. Both are then
 * dimensioned. For a cone, side 0 is horizontal and passes through the origin, side 2 is vertical,
 * and two distances and one angle are dimensioned. Dimension placement positions are derived from
 * the outline coordinates.
 */
using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class CrossRecessSketchConstraints
    {
        public static void ConstrainTrapezoid(
            SldWorks application,
            ModelDoc2 model,
            SketchSegment[] sides,
            double[][] points,
            string[] names)
        {
            ScrewThreadSketchConstraints.ConnectSides(model, sides, points);
            SketchConstraintBuilder.AddSegmentRelation(model, sides[1], "sgVERTICAL2D");
            SketchConstraintBuilder.AddSegmentRelation(model, sides[3], "sgVERTICAL2D");

            SketchPoint origin = ScrewThreadSketchConstraints.GetOrigin(model);
            SketchSegment axis = CreateTrapezoidAxis(model, sides, points, origin);
            SketchSegment spanLine = CreateApexSpanLine(model, sides, points, origin);
            const double Ratio = 0.6;
            // The offset only positions the dimension text. Example: points[0] = (-3, 2) gives an
            // offset of 2 × 0.6 = 1.2.
            double offset = Math.Abs(points[0][1]) * Ratio;
            SketchPrimitiveBuilder.AddDimensions(
                application,
                () =>
                {
                    // Distance from the origin to the end point of the axis, which sits at the
                    // midpoint of sides[1].
                    SketchConstraintBuilder.AddPointDistanceDimension(
                        model,
                        origin,
                        SketchConstraintBuilder.GetSegmentPoint(axis, false),
                        true,
                        points[1][0] / 2,
                        -offset,
                        names[0]);
                    // Distance from the origin to the start point of the axis, which sits at the
                    // midpoint of sides[3].
                    SketchConstraintBuilder.AddPointDistanceDimension(
                        model,
                        origin,
                        SketchConstraintBuilder.GetSegmentPoint(axis, true),
                        true,
                        points[0][0] / 2,
                        offset,
                        names[1]);
                    SketchConstraintBuilder.AddSegmentLengthDimension(
                        model,
                        sides[1],
                        false,
                        points[1][0] + offset,
                        0,
                        names[2]);
                    // The span line measures the outline's width along the vertical line x = 0.
                    SketchConstraintBuilder.AddSegmentLengthDimension(
                        model,
                        spanLine,
                        false,
                        points[0][0] - offset,
                        0,
                        names[3]);
                });
        }

        private static SketchSegment CreateTrapezoidAxis(
            ModelDoc2 model,
            SketchSegment[] sides,
            double[][] points,
            SketchPoint origin)
        {
            // Drawn along y = 0, from the x of points[0] to the x of points[1].
            SketchSegment axis = SketchPrimitiveBuilder.CreateConstructionLine(
                model.SketchManager,
                points[0][0],
                0,
                points[1][0],
                0);
            SketchConstraintBuilder.AddSegmentRelation(model, axis, "sgHORIZONTAL2D");
            // The axis is horizontal, passes through the origin and joins both side midpoints, so
            // the trapezoid is centred vertically on the origin.
            SketchDefinitionTools.AddMidpointRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(axis, true),
                sides[3]);
            SketchDefinitionTools.AddMidpointRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(axis, false),
                sides[1]);
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, origin, axis);
            return axis;
        }

        private static SketchSegment CreateApexSpanLine(
            ModelDoc2 model,
            SketchSegment[] sides,
            double[][] points,
            SketchPoint origin)
        {
            // The line starts at the height where the line through points[0] and points[1] crosses
            // x = 0, so it begins close to its constrained position.
            double halfSpanAtApexPlane = GetHalfSpanAtApexPlane(points);
            SketchSegment spanLine = SketchPrimitiveBuilder.CreateConstructionLine(
                model.SketchManager,
                0,
                -halfSpanAtApexPlane,
                0,
                halfSpanAtApexPlane);
            SketchConstraintBuilder.AddSegmentRelation(model, spanLine, "sgVERTICAL2D");
            // The start lies on sides[2], the end lies on sides[0] and the origin lies on the
            // line, so its length is the outline's width through the origin.
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(spanLine, true),
                sides[2]);
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(spanLine, false),
                sides[0]);
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, origin, spanLine);
            return spanLine;
        }

        /// <summary>
        /// Linear interpolation of y at x = 0. Example: points (-4, 3) and (2, 1) give 3 + (1 − 3)
        /// × 4 / 6 ≈ 1.667. The two points must have different x values.
        /// </summary>
        internal static double GetHalfSpanAtApexPlane(double[][] points)
        {
            double[] outerPoint = points[0];
            double[] innerPoint = points[1];
            return outerPoint[1] + (innerPoint[1] - outerPoint[1]) * (0 - outerPoint[0])
                / (innerPoint[0] - outerPoint[0]);
        }

        public static void ConstrainCone(
            SldWorks application,
            ModelDoc2 model,
            SketchSegment[] sides,
            double[][] points,
            string[] names)
        {
            ScrewThreadSketchConstraints.ConnectSides(model, sides, points);
            // Side 0 is horizontal and contains the origin, so it lies along the sketch's
            // horizontal line through the origin.
            SketchConstraintBuilder.AddSegmentRelation(model, sides[0], "sgHORIZONTAL2D");
            SketchConstraintBuilder.AddSegmentRelation(model, sides[2], "sgVERTICAL2D");

            SketchPoint origin = ScrewThreadSketchConstraints.GetOrigin(model);
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, origin, sides[0]);
            // The tip and the top are the ends of sides[0], looked up by the coordinates of
            // points[1] and points[0].
            SketchPoint coneTip = ScrewThreadSketchConstraints.GetNearestEnd(
                sides[0],
                points[1][0],
                points[1][1]);
            SketchPoint coneTop = ScrewThreadSketchConstraints.GetNearestEnd(
                sides[0],
                points[0][0],
                points[0][1]);
            const double Ratio = 0.6;
            // Unlike the trapezoid, this offset takes no absolute value, so a negative y at
            // points[2] flips where the dimensions are placed.
            double offset = points[2][1] * Ratio;
            SketchPrimitiveBuilder.AddDimensions(
                application,
                () =>
                {
                    SketchConstraintBuilder.AddPointDistanceDimension(
                        model,
                        origin,
                        coneTip,
                        true,
                        points[1][0] / 2,
                        -offset,
                        names[0]);
                    SketchConstraintBuilder.AddPointDistanceDimension(
                        model,
                        origin,
                        coneTop,
                        true,
                        points[0][0] / 2,
                        -2 * offset,
                        names[1]);
                    const double AngleRatio = 0.1;
                    // Angle between sides[0] and sides[1], stored under names[2].
                    SketchConstraintBuilder.AddAngleDimension(
                        model,
                        sides[0],
                        sides[1],
                        points[1][0] * 0.7,
                        points[2][1] * AngleRatio,
                        names[2]);
                });
        }
    }
}
