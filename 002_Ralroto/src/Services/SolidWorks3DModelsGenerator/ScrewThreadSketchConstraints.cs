/*
 * Fully defines the two thread sketches. The helix circle is tied to the origin and gets a named
 * diameter. The four-sided profile is joined at its corners, has its base and crest kept
 * horizontal, is made symmetric about a vertical construction axis, and gets five named
 * dimensions. The code assumes side i runs from points[i] to points[i+1], wrapping at the end, and
 * finds each corner as the segment end nearest the expected coordinates.
 */
using SolidWorks.Interop.sldworks;
using System;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Adds geometric relations and driven dimensions for thread sketches.
    /// </summary>
    internal static class ScrewThreadSketchConstraints
    {
        /// <summary>
        /// The order matters: AddProfileDimensions uses these by index for the axis position, base
        /// radius, crest radius, base length and crest length.
        /// </summary>
        internal static readonly string[] ProfileDimensionNames = new string[]
        {
            "ThreadStart",
            "BaseRadius",
            "CrestRadius",
            "BaseWidth",
            "CrestFlat"
        };

        public static void ConstrainHelixCircle(
            SldWorks application,
            ModelDoc2 model,
            SketchSegment circle,
            string diameterName)
        {
            SketchConstraintBuilder.AddOriginRelation(
                model,
                SketchDefinitionTools.GetArcCenter(circle));
            // The diameter text is placed on the Y axis at 1.4 times the radius, just outside the
            // circle.
            double radius = ((SketchArc)circle).GetRadius();
            SketchPrimitiveBuilder.AddDimensions(application, () =>
                SketchConstraintBuilder.AddDiameterDimension(
                    model,
                    circle,
                    0.0,
                    radius * 1.4,
                    diameterName));
        }

        public static void ConstrainProfile(
            SldWorks application,
            ModelDoc2 model,
            SketchSegment[] sides,
            double[][] points)
        {
            // Corners are joined before the horizontal relations, so sides[0] (base) and sides[2]
            // (crest) are level as one closed loop.
            ConnectSides(model, sides, points);
            SketchConstraintBuilder.AddSegmentRelation(
                model,
                sides[0],
                "sgHORIZONTAL2D");
            SketchConstraintBuilder.AddSegmentRelation(
                model,
                sides[2],
                "sgHORIZONTAL2D");

            // The axis runs from the base midpoint height to the crest height. Tying its ends to
            // the midpoints of base and crest keeps the trapezoid symmetric about it.
            double midX = (points[0][0] + points[1][0]) / 2.0;
            SketchSegment axis = SketchPrimitiveBuilder.CreateConstructionLine(
                model.SketchManager,
                midX,
                points[0][1],
                midX,
                points[2][1]);
            SketchConstraintBuilder.AddSegmentRelation(model, axis, "sgVERTICAL2D");
            SketchDefinitionTools.AddMidpointRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(axis, true),
                sides[0]);
            SketchDefinitionTools.AddMidpointRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(axis, false),
                sides[2]);
            SketchPrimitiveBuilder.AddDimensions(
                application,
                () => AddProfileDimensions(model, sides, points, axis));
        }

        private static void AddProfileDimensions(
            ModelDoc2 model,
            SketchSegment[] sides,
            double[][] points,
            SketchSegment axis)
        {
            SketchPoint origin = GetOrigin(model);
            // Height is the radial distance from base to crest. The sign of crest Y is +1 for a
            // profile above the axis and -1 for a mirrored one, and it places the dimension text
            // on the outer side either way.
            double height = Math.Abs(points[2][1] - points[0][1]);
            double sign = Math.Sign(points[2][1]);
            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                origin,
                SketchConstraintBuilder.GetSegmentPoint(axis, true),
                true,
                points[0][0] / 2.0,
                -sign * height,
                ProfileDimensionNames[0]);
            // The two radius dimensions are offset by one and two heights to the left of the
            // base-left X, so their texts do not overlap.
            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                origin,
                GetNearestEnd(sides[0], points[0][0], points[0][1]),
                false,
                points[0][0] - height,
                points[0][1] / 2.0,
                ProfileDimensionNames[1]);
            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                origin,
                GetNearestEnd(sides[3], points[3][0], points[3][1]),
                false,
                points[0][0] - (2.0 * height),
                points[3][1] / 2.0,
                ProfileDimensionNames[2]);
            // The base length text sits one height inside the base and the crest length text one
            // height outside the crest.
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                sides[0],
                true,
                points[1][0],
                points[0][1] - (sign * height),
                ProfileDimensionNames[3]);
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                sides[2],
                true,
                points[2][0],
                points[2][1] + (sign * height),
                ProfileDimensionNames[4]);
        }

        /// <summary>
        /// Joins each side to the next at points[next]. For four sides this joins 0-1 at point 1,
        /// 1-2 at point 2, 2-3 at point 3 and 3-0 at point 0, closing the loop.
        /// </summary>
        public static void ConnectSides(
            ModelDoc2 model,
            SketchSegment[] sides,
            double[][] points)
        {
            for (int index = 0; index < sides.Length; index++)
            {
                int next = (index + 1) % sides.Length;
                SketchConstraintBuilder.AddCoincidentRelation(
                    model,
                    GetNearestEnd(sides[index], points[next][0], points[next][1]),
                    GetNearestEnd(sides[next], points[next][0], points[next][1]));
            }
        }

        /// <summary>
        /// When both ends are equally far from (x, y), the start point wins.
        /// </summary>
        public static SketchPoint GetNearestEnd(
            SketchSegment segment,
            double x,
            double y)
        {
            SketchPoint start = SketchConstraintBuilder.GetSegmentPoint(segment, true);
            SketchPoint end = SketchConstraintBuilder.GetSegmentPoint(segment, false);
            return GetDistance(start, x, y) <= GetDistance(end, x, y) ? start : end;
        }

        private static double GetDistance(SketchPoint point, double x, double y)
        {
            return Math.Sqrt(((point.X - x) * (point.X - x)) + ((point.Y - y) * (point.Y - y)));
        }

        /// <summary>
        /// Dimensions are measured from the part origin, so a missing origin stops the build.
        /// </summary>
        public static SketchPoint GetOrigin(ModelDoc2 model)
        {
            SketchPoint origin = SketchOriginSelector.GetOriginPoint(model);
            if (origin == null)
                throw new InvalidOperationException(
                    "[SCREWTHREAD-008] The part origin was not found.");

            return origin;
        }
    }
}
