/*
 * Works out where to place a new sketch dimension's text, as a 2D point in sketch millimetres.
 * GetPosition picks a rule from the dimension type. Angle dimensions sit on the bisector near
 * where the two lines cross. Radius and diameter dimensions sit outside the arc. Linear dimensions
 * are pushed away from the midpoint of two points, which are either one line's endpoints or an
 * anchor taken from each of two targets. All coordinates come from PartSketchReader.GetPointMm,
 * and offsets grow with the geometry but never drop below MinimumOffsetMm.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using ralroto.Models.SolidWorks.Modeling;

namespace ralroto.Services.SolidWorks.Modeling
{
    internal static class PartSketchDimensionPlacement
    {
        /// <summary>
        /// Floor for every offset, so very short geometry still gets text placed clearly away from
        /// it.
        /// </summary>
        private const double MinimumOffsetMm = 5;
        /// <summary>
        /// Share of the measured length used as the offset: a 100 mm span gives 15 mm, while a 20
        /// mm span gives 3 mm, which the floor lifts to 5 mm.
        /// </summary>
        private const double OffsetRatio = 0.15;
        /// <summary>
        /// Serves both as the parallel-lines test for angle placement and as the zero-length test
        /// for vectors and spans.
        /// </summary>
        private const double ParallelTolerance = 1e-9;

        /// <summary>
        /// Expects at least two targets for angles and at least one for other types; radius and
        /// diameter need the first target's segment to be a SketchArc. The angle rule can return
        /// null when the two lines are parallel.
        /// </summary>
        public static double[] GetPosition(
            PartSketchDimensionType type,
            List<PartSketchTarget> targets)
        {
            if (type == PartSketchDimensionType.Angle)
                return GetAnglePosition(targets[0].Segment, targets[1].Segment);
            if (type == PartSketchDimensionType.Radius)
                return GetRadialPosition(targets[0].Segment as SketchArc);
            if (type == PartSketchDimensionType.Diameter)
                return GetRadialPosition(targets[0].Segment as SketchArc);

            // One target measures the line itself; two targets measure between anchors, each a
            // point, an arc centre or a line midpoint.
            double[][] ends = targets.Count == 1
                ? GetLineEnds(targets[0].Segment)
                : new[] { GetAnchor(targets[0]), GetAnchor(targets[1]) };
            return GetLinearPosition(type, ends[0], ends[1]);
        }

        private static double[] GetLinearPosition(
            PartSketchDimensionType type,
            double[] first,
            double[] second)
        {
            double dx = second[0] - first[0];
            double dy = second[1] - first[1];
            double length = Math.Sqrt(dx * dx + dy * dy);
            // Offset grows with the span between the two points and is never below the 5 mm floor.
            double offset = Math.Max(MinimumOffsetMm, OffsetRatio * length);
            double[] middle = new[] { (first[0] + second[0]) / 2, (first[1] + second[1]) / 2 };

            // Horizontal text goes above the higher point: (0,0) to (40,10) has length 41.23 and
            // offset 6.18, which gives (20, 16.18).
            if (type == PartSketchDimensionType.HorizontalDistance)
                return new[] { middle[0], Math.Max(first[1], second[1]) + offset };
            // Vertical text goes right of the rightmost point, at the middle height.
            if (type == PartSketchDimensionType.VerticalDistance)
                return new[] { Math.Max(first[0], second[0]) + offset, middle[1] };
            // Coincident points have no direction to follow, so the text shifts diagonally instead
            // of dividing by zero.
            if (length <= ParallelTolerance)
                return new[] { middle[0] + offset, middle[1] + offset };

            // Moves along the left-hand normal (-dy, dx) of the first-to-second direction: (0,0)
            // to (10,0) has offset 5 and lands at (5, 5).
            return new[]
            {
                middle[0] - dy / length * offset,
                middle[1] + dx / length * offset,
            };
        }

        /// <summary>
        /// Puts the text 1.3 radii from the centre. Full circles use 45 degrees; open arcs use the
        /// angle halfway along their sweep, so the text sits beside the drawn part. A circle of
        /// radius 10 at the origin gives (9.19, 9.19).
        /// </summary>
        private static double[] GetRadialPosition(SketchArc arc)
        {
            double[] center = PartSketchReader.GetPointMm(arc.GetCenterPoint2() as SketchPoint);
            double radius = ModelingArgumentReader.ToMillimeters(arc.GetRadius());
            double angle = Math.PI / 4;
            if (arc.IsCircle() != 1)
            {
                double[] start = PartSketchReader.GetPointMm(arc.GetStartPoint2() as SketchPoint);
                double[] end = PartSketchReader.GetPointMm(arc.GetEndPoint2() as SketchPoint);
                angle = GetArcMiddleAngle(center, start, end, arc.GetRotationDir() < 0);
            }

            double distance = radius * 1.3;
            return new[]
            {
                center[0] + distance * Math.Cos(angle),
                center[1] + distance * Math.Sin(angle),
            };
        }

        /// <summary>
        /// Sweep is measured in the arc's own travel direction and the loop pushes it into (0, 2π],
        /// so equal start and end angles count as a full turn. Counterclockwise from 0 to π/2 gives
        /// π/4. Clockwise from 0 to π/2 gives a sweep of 3π/2 and a result of -3π/4.
        /// </summary>
        private static double GetArcMiddleAngle(
            double[] center,
            double[] start,
            double[] end,
            bool isClockwise)
        {
            double startAngle = Math.Atan2(start[1] - center[1], start[0] - center[0]);
            double sweep = Math.Atan2(end[1] - center[1], end[0] - center[0]) - startAngle;
            if (isClockwise)
                sweep = -sweep;
            while (sweep <= 0)
                sweep += Math.PI * 2;
            return startAngle + (isClockwise ? -sweep : sweep) / 2;
        }

        /// <summary>
        /// Crosses the infinite lines through both segments with 2D cross products, then steps from
        /// the corner along the bisector of the two segment directions.
        /// </summary>
        private static double[] GetAnglePosition(SketchSegment firstLine, SketchSegment secondLine)
        {
            double[][] first = GetLineEnds(firstLine);
            double[][] second = GetLineEnds(secondLine);
            double[] firstVector = new[]
            {
                first[1][0] - first[0][0],
                first[1][1] - first[0][1],
            };
            double[] secondVector = new[]
            {
                second[1][0] - second[0][0],
                second[1][1] - second[0][1],
            };
            double denominator = firstVector[0] * secondVector[1] - firstVector[1] * secondVector[0];
            if (Math.Abs(denominator) <= ParallelTolerance)
                return null;

            // Parameter t along the first line at the crossing, from cross(second start - first
            // start, second direction) / cross(first direction, second direction).
            double parameter =
                ((second[0][0] - first[0][0]) * secondVector[1] -
                 (second[0][1] - first[0][1]) * secondVector[0]) / denominator;
            double[] corner = new[]
            {
                first[0][0] + parameter * firstVector[0],
                first[0][1] + parameter * firstVector[1],
            };
            // Each unit vector points from the corner toward its segment's middle, so the bisector
            // opens into the angle the drawn segments actually form.
            double[] firstUnit = GetUnitToward(corner, GetMiddle(first), firstVector);
            double[] secondUnit = GetUnitToward(corner, GetMiddle(second), secondVector);
            // Sum of two unit vectors along non-parallel lines is never zero, so sideLength below
            // is safe to divide by.
            double[] side = new[]
            {
                firstUnit[0] + secondUnit[0],
                firstUnit[1] + secondUnit[1],
            };
            double sideLength = Math.Sqrt(side[0] * side[0] + side[1] * side[1]);
            // Lines of 30 and 50 mm meeting at the origin along +x and +y give distance max(5, 12)
            // = 12 and a result of (8.49, 8.49).
            double distance = Math.Max(
                MinimumOffsetMm,
                0.4 * Math.Min(GetLength(firstVector), GetLength(secondVector)));
            return new[]
            {
                corner[0] + side[0] / sideLength * distance,
                corner[1] + side[1] / sideLength * distance,
            };
        }

        /// <summary>
        /// When the segment's middle sits on the corner, falls back to the line's own direction.
        /// That direction is nonzero here, because a zero-length line would already have failed the
        /// parallel test.
        /// </summary>
        private static double[] GetUnitToward(
            double[] corner,
            double[] middle,
            double[] direction)
        {
            double[] vector = new[]
            {
                middle[0] - corner[0],
                middle[1] - corner[1],
            };
            if (GetLength(vector) <= ParallelTolerance)
                vector = direction;
            double length = GetLength(vector);
            return new[] { vector[0] / length, vector[1] / length };
        }

        private static double[] GetAnchor(PartSketchTarget target)
        {
            if (target.IsPoint)
                return PartSketchReader.GetPointMm(target.Point);
            if (target.Segment is SketchArc arc)
                return PartSketchReader.GetPointMm(arc.GetCenterPoint2() as SketchPoint);
            return GetMiddle(GetLineEnds(target.Segment));
        }

        /// <summary>
        /// Any segment that is not a SketchLine yields two (0,0) points, so its span is zero.
        /// </summary>
        private static double[][] GetLineEnds(SketchSegment segment)
        {
            if (!(segment is SketchLine line))
                return new[] { new double[2], new double[2] };
            return new[]
            {
                PartSketchReader.GetPointMm(line.GetStartPoint2() as SketchPoint),
                PartSketchReader.GetPointMm(line.GetEndPoint2() as SketchPoint),
            };
        }

        private static double[] GetMiddle(double[][] ends)
        {
            return new[] { (ends[0][0] + ends[1][0]) / 2, (ends[0][1] + ends[1][1]) / 2 };
        }

        private static double GetLength(double[] vector)
        {
            return Math.Sqrt(vector[0] * vector[0] + vector[1] * vector[1]);
        }
    }
}
