using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Defines radial sides and tangent root arcs shared by full and blank contours.
    /// </summary>
    internal static class ThreadContourShape
    {
        /// <summary>
        /// Defines the distance treated as coincident in millimetres.
        /// </summary>
        private const double Tolerance = 0.000001;

        /// <summary>
        /// Detects a line between two side positions with one depth.
        /// </summary>
        /// <param name="segment">The contour segment to inspect.</param>
        /// <returns><see langword="true"/> for an axial contour line.</returns>
        public static bool IsAxialLine(ThreadContourSegment segment)
        {
            // Coordinates are in millimetres, so the fixed tolerance of 0.000001 is an absolute
            // distance and is not scaled by the contour size.
            return !segment.IsArc && IsSame(segment.Start.Depth, segment.End.Depth);
        }

        /// <summary>
        /// Detects a line advancing at one side position.
        /// </summary>
        /// <param name="segment">The contour segment to inspect.</param>
        /// <returns><see langword="true"/> for a radial contour line.</returns>
        public static bool IsRadialLine(ThreadContourSegment segment)
        {
            return !segment.IsArc && IsSame(segment.Start.AlongAxis, segment.End.AlongAxis);
        }

        /// <summary>
        /// Detects a point on the cylindrical surface.
        /// </summary>
        /// <param name="point">The contour point to inspect.</param>
        /// <returns><see langword="true"/> for a surface point.</returns>
        public static bool IsOnSurface(ThreadProfilePoint point)
        {
            // Depth 0 is the cylindrical surface; positive and negative depths lie on opposite
            // sides of it.
            return IsSame(point.Depth, 0);
        }

        /// <summary>
        /// Detects a segment with a surface point.
        /// </summary>
        /// <param name="segment">The contour segment to inspect.</param>
        /// <returns><see langword="true"/> for a segment with a surface point.</returns>
        public static bool IsTouchingSurface(ThreadContourSegment segment)
        {
            return IsOnSurface(segment.Start) || IsOnSurface(segment.End);
        }

        /// <summary>
        /// Detects a root arc tangent to its neighbour.
        /// </summary>
        /// <param name="arc">The arc to inspect.</param>
        /// <param name="neighbour">The connected contour segment.</param>
        /// <param name="point">The shared arc end point.</param>
        /// <returns><see langword="true"/> for a tangent arc end.</returns>
        public static bool IsTangent(ThreadContourSegment arc, ThreadContourSegment neighbour, ThreadProfilePoint point)
        {
            ThreadProfilePoint radial = GetDifference(point, arc.Center);
            if (neighbour.IsArc)
            {
                // Two arcs meet tangentially when the shared point and both centres are collinear,
                // so the cross product of the two radius vectors is near zero.
                return IsSame(GetCross(radial, GetDifference(point, neighbour.Center)), 0);
            }

            // For a line neighbour, only the direction is used, so it does not matter which end of
            // the neighbour is the shared point.
            ThreadProfilePoint tangent = GetDifference(neighbour.End, neighbour.Start);
            // The tolerance is scaled by both vector lengths, so this tests the cosine of the
            // angle between radius and line rather than a raw dot product. For example, radius 0.5
            // and a line of length 2 give an allowed dot of 0.000001.
            return Math.Abs(GetDot(radial, tangent)) <= Tolerance * GetLength(radial) * GetLength(tangent);
        }

        /// <summary>
        /// Creates the line on the circular surface.
        /// </summary>
        /// <param name="contour">The contour containing the surface points.</param>
        /// <returns>The surface line between its side positions.</returns>
        public static ThreadContourSegment CreateSurfaceLine(IList<ThreadContourSegment> contour)
        {
            // These start as the opposite extremes so that any surface point replaces them. If no
            // segment touches or crosses the surface, the result runs from double.MaxValue to
            // double.MinValue.
            double start = double.MaxValue;
            double end = double.MinValue;
            foreach (ThreadContourSegment segment in contour)
            {
                double? point = GetSurfacePoint(segment);
                if (point.HasValue)
                {
                    start = Math.Min(start, point.Value);
                    end = Math.Max(end, point.Value);
                }

                if (IsOnSurface(segment.End))
                {
                    start = Math.Min(start, segment.End.AlongAxis);
                    end = Math.Max(end, segment.End.AlongAxis);
                }
            }

            // The result ignores segment order and spans the outermost surface points at depth 0.
            return ThreadContourSegment.CreateLine(new ThreadProfilePoint(start, 0), new ThreadProfilePoint(end, 0));
        }

        /// <summary>
        /// Detects a line crossing the cylindrical surface.
        /// </summary>
        /// <param name="segment">The contour segment to inspect.</param>
        /// <returns><see langword="true"/> for a crossing segment.</returns>
        public static bool IsCrossingSurface(ThreadContourSegment segment)
        {
            if (segment.IsArc)
            {
                return false;
            }

            // Both ends must be strictly beyond the tolerance on opposite sides. A line that only
            // touches the surface is handled by the IsOnSurface checks instead.
            return segment.Start.Depth < -Tolerance && segment.End.Depth > Tolerance ||
                segment.Start.Depth > Tolerance && segment.End.Depth < -Tolerance;
        }

        /// <summary>
        /// Gets the segment point on the cylindrical surface.
        /// </summary>
        /// <param name="segment">The contour segment to inspect.</param>
        /// <returns>The side position of its surface point.</returns>
        public static double? GetSurfacePoint(ThreadContourSegment segment)
        {
            // Only the start point is checked here, so a segment ending on the surface gives null
            // unless the next segment starts there.
            if (IsOnSurface(segment.Start))
            {
                return segment.Start.AlongAxis;
            }

            if (!IsCrossingSurface(segment))
            {
                return null;
            }

            // This is linear interpolation to depth 0. For example, start depth -1 and end depth 3
            // give a ratio of 0.25, the point a quarter of the way along the axial span.
            double ratio = segment.Start.Depth / (segment.Start.Depth - segment.End.Depth);
            return segment.Start.AlongAxis + ratio * (segment.End.AlongAxis - segment.Start.AlongAxis);
        }

        /// <summary>
        /// Detects a line symmetric about the side origin.
        /// </summary>
        /// <param name="segment">The contour segment to inspect.</param>
        /// <returns><see langword="true"/> for an origin-centred line.</returns>
        public static bool IsCenteredOnOrigin(ThreadContourSegment segment)
        {
            // The line is symmetric when its two axial ends are opposite values, for example -0.7
            // and 0.7.
            return IsSame(segment.Start.AlongAxis + segment.End.AlongAxis, 0);
        }

        /// <summary>
        /// Detects a radial line at the side origin.
        /// </summary>
        /// <param name="segment">The contour segment to inspect.</param>
        /// <returns><see langword="true"/> for a line through the origin.</returns>
        public static bool IsRadialLineThroughOrigin(ThreadContourSegment segment)
        {
            return IsRadialLine(segment) && IsSame(segment.Start.AlongAxis, 0);
        }

        /// <summary>
        /// Gets the text position of the thread angle beside one flank.
        /// </summary>
        /// <param name="line">The radial flank segment.</param>
        /// <returns>The text point offset from the flank middle.</returns>
        public static ThreadProfilePoint GetAngleTextPoint(ThreadContourSegment line)
        {
            // The direction is made to point towards positive depth, so the offset sign depends
            // only on the flank side and the direction's axial lean.
            ThreadProfilePoint radialDirection = GetDifference(line.End, line.Start);
            if (radialDirection.Depth < 0)
            {
                radialDirection = GetScaled(radialDirection, -1);
            }

            ThreadProfilePoint middle = GetMiddle(line);
            // When the midpoint side and the flank lean agree in sign, the text moves half the
            // flank length deeper; otherwise it moves half a length shallower.
            double offset = middle.AlongAxis * radialDirection.AlongAxis >= 0 ? 0.5 : -0.5;
            return new ThreadProfilePoint(middle.AlongAxis, middle.Depth + offset * GetLength(radialDirection));
        }

        /// <summary>
        /// Gets the midpoint of a section segment.
        /// </summary>
        /// <param name="segment">The contour segment to inspect.</param>
        /// <returns>The side midpoint of the segment.</returns>
        public static ThreadProfilePoint GetMiddle(ThreadContourSegment segment)
        {
            return new ThreadProfilePoint(
                (segment.Start.AlongAxis + segment.End.AlongAxis) / 2,
                (segment.Start.Depth + segment.End.Depth) / 2);
        }

        /// <summary>
        /// Gets the difference between two points.
        /// </summary>
        /// <param name="first">The first point.</param>
        /// <param name="second">The second point.</param>
        /// <returns>The difference vector.</returns>
        private static ThreadProfilePoint GetDifference(ThreadProfilePoint first, ThreadProfilePoint second)
        {
            return new ThreadProfilePoint(first.AlongAxis - second.AlongAxis, first.Depth - second.Depth);
        }

        /// <summary>
        /// Gets a scaled vector.
        /// </summary>
        /// <param name="vector">The vector to scale.</param>
        /// <param name="factor">The scale factor.</param>
        /// <returns>The scaled vector.</returns>
        private static ThreadProfilePoint GetScaled(ThreadProfilePoint vector, double factor)
        {
            return new ThreadProfilePoint(vector.AlongAxis * factor, vector.Depth * factor);
        }

        /// <summary>
        /// Gets the dot product of two side vectors.
        /// </summary>
        /// <param name="first">The first vector.</param>
        /// <param name="second">The second vector.</param>
        /// <returns>The side dot product.</returns>
        private static double GetDot(ThreadProfilePoint first, ThreadProfilePoint second)
        {
            return first.AlongAxis * second.AlongAxis + first.Depth * second.Depth;
        }

        /// <summary>
        /// Gets the cross product of two side vectors.
        /// </summary>
        /// <param name="first">The first vector.</param>
        /// <param name="second">The second vector.</param>
        /// <returns>The side cross product.</returns>
        private static double GetCross(ThreadProfilePoint first, ThreadProfilePoint second)
        {
            return first.AlongAxis * second.Depth - first.Depth * second.AlongAxis;
        }

        /// <summary>
        /// Gets the Euclidean length of a side vector.
        /// </summary>
        /// <param name="vector">The side vector.</param>
        /// <returns>The vector length in millimetres.</returns>
        private static double GetLength(ThreadProfilePoint vector)
        {
            return Math.Sqrt(GetDot(vector, vector));
        }

        /// <summary>
        /// Detects values within the shape tolerance.
        /// </summary>
        /// <param name="first">The first value.</param>
        /// <param name="second">The second value.</param>
        /// <returns><see langword="true"/> for nearly equal values.</returns>
        private static bool IsSame(double first, double second)
        {
            // Values whose difference equals the tolerance exactly still count as the same.
            return Math.Abs(first - second) <= Tolerance;
        }
    }
}
