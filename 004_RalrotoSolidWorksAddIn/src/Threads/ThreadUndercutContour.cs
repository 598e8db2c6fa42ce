/*
 * Builds the closed outline of a thread undercut groove as six segments in the order of the index
 * constants: flank line, flank fillet arc, bottom line, wall fillet arc, wall line, and a top line
 * back to the start. Points are a position along the axis and a depth, with the depth negated for
 * internal threads so the groove depth comes out positive. The flank runs at 30 degrees to the
 * axis, the top line lies Margin outside the surface, and IsValid checks that the parameters keep
 * these points in order.
 */
using System;
using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal sealed class ThreadUndercutContour
    {
        public const int FlankIndex = 0;
        public const int FlankFilletIndex = 1;
        public const int BottomIndex = 2;
        public const int WallFilletIndex = 3;
        public const int WallIndex = 4;
        public const int TopIndex = 5;
        public const double Margin = 0.05;
        private const double MinimumLength = 0.001;
        private static readonly double FlankAngle = 30.0 * Math.PI / 180.0;
        private static readonly double FlankSlope = Math.Tan(FlankAngle);
        /// <summary>
        /// Tangent length per unit radius for a fillet between the 30-degree flank and the bottom
        /// line: tan 15° ≈ 0.268.
        /// </summary>
        private static readonly double FlankFilletInset = Math.Tan(FlankAngle / 2.0);

        private ThreadUndercutContour(List<ThreadContourSegment> segments, ThreadProfilePoint surfacePoint, double axisDepth)
        {
            Segments = segments;
            SurfacePoint = surfacePoint;
            AxisDepth = axisDepth;
        }

        public IList<ThreadContourSegment> Segments { get; }
        public ThreadProfilePoint SurfacePoint { get; }
        public double AxisDepth { get; }

        public static ThreadUndercutContour Create(ThreadParameters parameters)
        {
            ThreadUndercut undercut = parameters.Undercut;
            // For an external thread, a surface diameter of 10 and an undercut diameter of 8.4
            // give a depth of 0.8.
            double depth = GetDepth(parameters);
            double flankEnd = parameters.Length - undercut.Width;
            // The flank start lies Margin outside the surface and Margin / tan 30° ≈ 0.087 before
            // flankEnd, which keeps it on the flank line.
            ThreadProfilePoint flankTop = new ThreadProfilePoint(
                flankEnd - Margin / FlankSlope,
                -Margin);
            // Sharp corner where the flank meets the bottom, 0.8 / tan 30° ≈ 1.386 past flankEnd
            // at depth 0.8; the fillets are built around it.
            ThreadProfilePoint corner = new ThreadProfilePoint(
                flankEnd + depth / FlankSlope,
                depth);
            List<ThreadContourSegment> segments = new List<ThreadContourSegment>();

            AddFlankAndFillet(segments, flankTop, corner, undercut.Radius);
            // Must run after AddFlankAndFillet, because it reads the end of the flank fillet by
            // index.
            AddBottomToTop(segments, parameters, depth, flankTop);

            double surfaceRadius = parameters.GetSurfaceDiameter() / 2.0;
            // Places the thread axis in the same depth coordinate, on the opposite side for
            // internal threads.
            double axisDepth = surfaceRadius * (parameters.IsInternal ? -1.0 : 1.0);
            return new ThreadUndercutContour(
                segments,
                new ThreadProfilePoint(flankEnd, 0.0),
                axisDepth);
        }

        private static void AddFlankAndFillet(
            List<ThreadContourSegment> segments,
            ThreadProfilePoint flankTop,
            ThreadProfilePoint corner,
            double radius)
        {
            // A radius of 0.6 gives 0.6 × 0.268 ≈ 0.161, measured back along the flank and forward
            // along the bottom from the corner.
            double filletLength = radius * FlankFilletInset;
            ThreadProfilePoint filletStart = new ThreadProfilePoint(
                corner.AlongAxis - filletLength * Math.Cos(FlankAngle),
                corner.Depth - filletLength * Math.Sin(FlankAngle));
            ThreadProfilePoint tangent = new ThreadProfilePoint(
                corner.AlongAxis + filletLength,
                corner.Depth);
            ThreadProfilePoint center = new ThreadProfilePoint(
                tangent.AlongAxis,
                corner.Depth - radius);
            segments.Add(ThreadContourSegment.CreateLine(flankTop, filletStart));
            segments.Add(ThreadContourSegment.CreateArc(filletStart, tangent, center));
        }

        private static void AddBottomToTop(
            List<ThreadContourSegment> segments,
            ThreadParameters parameters,
            double depth,
            ThreadProfilePoint flankTop)
        {
            double cylinderEnd = parameters.Length;
            double radius = parameters.Undercut.Radius;
            ThreadProfilePoint wallTangent = segments[
                ThreadUndercutContour.FlankFilletIndex].End;
            // The wall fillet is a quarter circle of the undercut radius between the bottom and
            // the wall at Length, centred at (Length - r, depth - r).
            ThreadProfilePoint filletStart = new ThreadProfilePoint(
                cylinderEnd - radius,
                depth);
            ThreadProfilePoint filletEnd = new ThreadProfilePoint(
                cylinderEnd,
                depth - radius);
            ThreadProfilePoint top = new ThreadProfilePoint(
                cylinderEnd,
                -Margin);
            segments.Add(ThreadContourSegment.CreateLine(wallTangent, filletStart));
            segments.Add(ThreadContourSegment.CreateArc(
                filletStart,
                filletEnd,
                new ThreadProfilePoint(filletStart.AlongAxis, filletEnd.Depth)));
            segments.Add(ThreadContourSegment.CreateLine(filletEnd, top));
            segments.Add(ThreadContourSegment.CreateLine(top, flankTop));
        }

        private static double GetDepth(ThreadParameters parameters)
        {
            double diameterDifference = parameters.GetSurfaceDiameter()
                - parameters.UndercutDiameter;
            return (parameters.IsInternal ? -diameterDifference : diameterDifference) / 2.0;
        }

        public static bool IsValid(ThreadParameters parameters, out ThreadValidationError error)
        {
            error = ThreadValidationError.None;
            ThreadUndercut undercut = parameters.Undercut;
            if (undercut == null)
            {
                return true;
            }
            double depth = GetDepth(parameters);
            // The negated comparisons also reject NaN.
            if (!(depth > MinimumLength) || !(parameters.UndercutDiameter > MinimumLength))
            {
                error = ThreadValidationError.UndercutDiameterOutOfRange;
                return false;
            }
            // The width must hold the flank run, the flank fillet's tangent length and the wall
            // fillet's radius; depth 0.8 with radius 0.6 needs more than 1.386 + 0.761 + 0.001 ≈
            // 2.148.
            double minimumWidth = depth / FlankSlope
                + undercut.Radius * (1.0 + FlankFilletInset);
            if (!(undercut.Radius > MinimumLength) || undercut.Radius > depth
                || !(undercut.Width > minimumWidth + MinimumLength))
            {
                error = ThreadValidationError.UndercutShapeInvalid;
                return false;
            }
            // Keeps the flank start, at Length - Width - Margin / tan 30°, at or beyond zero along
            // the axis.
            double remainingLength = parameters.Length - undercut.Width - Margin / FlankSlope;
            if (!(remainingLength >= 0.0))
            {
                error = ThreadValidationError.UndercutLongerThanThread;
                return false;
            }
            return true;
        }
    }
}
