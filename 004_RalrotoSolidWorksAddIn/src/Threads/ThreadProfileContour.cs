/*
 * Builds the closed outline of the region that one thread gap removes, as a list of line and arc
 * segments in profile coordinates. In those coordinates x runs along the axis and depth grows into
 * the material from the crest line at zero. The outline starts at the left crest, runs down the
 * left flank, across the root and up the right flank to the right crest, then closes through a
 * band above depth zero whose height is the overshoot. A flat crest without a crest radius takes a
 * separate path in which the flanks themselves are extended above the surface.
 */
using System;
using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Creates the outer contour of one external thread tooth: two rounded crests
    /// meeting above a rounded root.
    /// </summary>
    internal static class ThreadProfileContour
    {
        /// <summary>
        /// Overshoot is 5 % of Depth plus any positive blankOffset; it places the closing edge at
        /// negative depth, beyond the crest line.
        /// </summary>
        private const double OvershootFactor = 0.05;
        /// <summary>
        /// This is the share of CrestFlat by which the two extended flanks may together widen the
        /// gap; see GetFlankExtension.
        /// </summary>
        private const double CrestFlatShare = 0.5;
        private const double MinimumValue = 1E-09;

        public static List<ThreadContourSegment> Create(
            ThreadProfileGeometry profile,
            double blankOffset = 0)
        {
            if (IsFlatCrest(profile))
            {
                return CreateWithFlatCrest(profile, blankOffset);
            }

            // The crests sit at ±(Pitch − CrestFlat)/2. With Pitch 1 and no flat they are at ±0.5,
            // one pitch apart, so copies repeated every pitch meet at their crests.
            var segments = new List<ThreadContourSegment>();
            var sharpHalfWidth = profile.GetSharpHalfWidth();
            var sharpLeft = new ThreadProfilePoint(-sharpHalfWidth, 0);
            var rightTip = new ThreadProfilePoint(sharpHalfWidth, 0);

            var leftFlankStart = AddCrestArc(
                segments,
                profile,
                sharpLeft,
                profile.LeadFlankAngle,
                true);
            // Only the right tangent point is computed here, because AddRoot needs it as the end
            // of the right flank. The right crest arc is appended after the root, keeping the
            // segments in path order.
            var rightFlankEnd = GetCrestTangentPoint(
                profile,
                rightTip,
                profile.TrailFlankAngle,
                false);

            AddRoot(segments, profile, leftFlankStart, rightFlankEnd);
            AddCrestArc(segments, profile, rightTip, profile.TrailFlankAngle, false);
            AddClosingPath(segments, profile, sharpLeft, rightTip, blankOffset);
            return segments;
        }

        private static List<ThreadContourSegment> CreateWithFlatCrest(
            ThreadProfileGeometry profile,
            double blankOffset)
        {
            var overshootDepth = GetFlankExtension(profile, blankOffset);
            // Both top corners lie on the flank lines continued to depth −e, so the top edge is
            // wider than Pitch − CrestFlat by e·(tan lead + tan trail).
            var leftCrest = new ThreadProfilePoint(
                profile.GetLeftFlankOffset(-overshootDepth), -overshootDepth);
            var rightCrest = new ThreadProfilePoint(
                profile.GetRightFlankOffset(-overshootDepth), -overshootDepth);
            var segments = new List<ThreadContourSegment>();

            AddRoot(segments, profile, leftCrest, rightCrest);
            // A single line across the top closes the outline; it replaces the overshoot band of
            // the rounded path because the extended flank ends already lie above depth zero.
            segments.Add(ThreadContourSegment.CreateLine(rightCrest, leftCrest));
            return segments;
        }

        private static bool IsFlatCrest(ThreadProfileGeometry profile)
        {
            // A nonzero crest radius sends the profile down the rounded path even when a flat is
            // also set; IsValid rejects that combination.
            return profile.CrestFlat > MinimumValue &&
                   profile.CrestRadius <= MinimumValue;
        }

        private static double GetFlankExtension(
            ThreadProfileGeometry profile,
            double blankOffset)
        {
            var minimumExtension = GetOvershoot(profile, blankOffset);
            var tangentSum =
                Math.Tan(GetRadians(profile.LeadFlankAngle)) +
                Math.Tan(GetRadians(profile.TrailFlankAngle));
            // Parallel flanks, such as both angles being 0 in a square profile, never converge, so
            // only the overshoot limits the extension.
            if (tangentSum <= MinimumValue)
            {
                return minimumExtension;
            }

            // The cap keeps the top width at or below Pitch − CrestFlat/2, so neighbouring gaps
            // one pitch apart keep half the crest flat between them. For Pitch 1, CrestFlat 0.25,
            // 30° flanks and Depth 0.5413, the overshoot is 0.0271 and the cap is 0.125/1.1547 ≈
            // 0.108, so e is 0.0271.
            var closingExtension = CrestFlatShare * profile.CrestFlat / tangentSum;
            return Math.Min(minimumExtension, closingExtension);
        }

        private static ThreadProfilePoint AddCrestArc(
            List<ThreadContourSegment> segments,
            ThreadProfileGeometry profile,
            ThreadProfilePoint crest,
            double flankAngle,
            bool isLeft)
        {
            var tangentPoint = GetCrestTangentPoint(profile, crest, flankAngle, isLeft);
            // With no crest radius the tangent point is the crest itself and no arc is added, so
            // the flank line starts at the sharp corner.
            if (profile.CrestRadius <= MinimumValue)
            {
                return tangentPoint;
            }

            // The centre lies one CrestRadius below the crest at the same x, making the crest
            // point at depth zero the top of the circle. The left arc runs from crest to tangent
            // point and the right arc from tangent point to crest, so both follow the outline's
            // direction.
            var center = new ThreadProfilePoint(crest.AlongAxis, profile.CrestRadius);
            segments.Add(isLeft
                ? ThreadContourSegment.CreateArc(crest, tangentPoint, center)
                : ThreadContourSegment.CreateArc(tangentPoint, crest, center));
            return tangentPoint;
        }

        private static ThreadProfilePoint GetCrestTangentPoint(
            ThreadProfileGeometry profile,
            ThreadProfilePoint crest,
            double flankAngle,
            bool isLeft)
        {
            if (profile.CrestRadius <= MinimumValue)
            {
                return crest;
            }

            // The variable holds the flank angle in radians. The tangent point is where a flank
            // tilted by this angle from the depth direction touches the circle. For CrestRadius
            // 0.1373, 27.5° and a crest at −0.5, the offset is 0.1218 and the depth is 0.0739,
            // giving the point (−0.378, 0.074).
            var radius = GetRadians(flankAngle);
            var horizontalOffset = profile.CrestRadius * Math.Cos(radius);
            return new ThreadProfilePoint(
                crest.AlongAxis + (isLeft ? horizontalOffset : -horizontalOffset),
                profile.CrestRadius * (1 - Math.Sin(radius)));
        }

        private static void AddRoot(
            List<ThreadContourSegment> segments,
            ThreadProfileGeometry profile,
            ThreadProfilePoint flankStart,
            ThreadProfilePoint flankEnd)
        {
            if (profile.IsRootRounded)
            {
                AddRoundedRoot(segments, profile, flankStart, flankEnd);
                return;
            }

            AddFlatRoot(segments, profile, flankStart, flankEnd);
        }

        private static void AddRoundedRoot(
            List<ThreadContourSegment> segments,
            ThreadProfileGeometry profile,
            ThreadProfilePoint flankStart,
            ThreadProfilePoint flankEnd)
        {
            // The root circle's centre is one RootRadius perpendicular from the left flank and one
            // RootRadius above Depth, so its lowest point touches Depth. Each tangent point is
            // where a flank meets that circle.
            var center = GetRootCenter(profile);
            var leftRootPoint = GetRootTangentPoint(profile, center, profile.LeadFlankAngle, true);
            var rightRootPoint = GetRootTangentPoint(profile, center, profile.TrailFlankAngle, false);

            segments.Add(ThreadContourSegment.CreateLine(flankStart, leftRootPoint));
            segments.Add(ThreadContourSegment.CreateArc(leftRootPoint, rightRootPoint, center));
            segments.Add(ThreadContourSegment.CreateLine(rightRootPoint, flankEnd));
        }

        private static void AddFlatRoot(
            List<ThreadContourSegment> segments,
            ThreadProfileGeometry profile,
            ThreadProfilePoint flankStart,
            ThreadProfilePoint flankEnd)
        {
            // Without rounding, the root floor lies at Depth between the two flanks' offsets at
            // that depth.
            var rootLeft = new ThreadProfilePoint(
                profile.GetLeftFlankOffset(profile.Depth), profile.Depth);
            var hasFlatRootFloor = profile.GetRootFlatWidth() > MinimumValue;
            // When the flank gap at Depth is 1E-09 or less, both root points coincide and the root
            // is a V with no floor line. A sharp triangle whose depth is Pitch/(2·tan 30°) has a
            // width of exactly 0 here.
            var rootRight = hasFlatRootFloor
                ? new ThreadProfilePoint(
                    profile.GetRightFlankOffset(profile.Depth), profile.Depth)
                : rootLeft;

            segments.Add(ThreadContourSegment.CreateLine(flankStart, rootLeft));
            if (hasFlatRootFloor)
            {
                segments.Add(ThreadContourSegment.CreateLine(rootLeft, rootRight));
            }
            segments.Add(ThreadContourSegment.CreateLine(rootRight, flankEnd));
        }

        private static ThreadProfilePoint GetRootCenter(ThreadProfileGeometry profile)
        {
            return new ThreadProfilePoint(
                profile.GetRootCenterOffset(), profile.Depth - profile.RootRadius);
        }

        private static ThreadProfilePoint GetRootTangentPoint(
            ThreadProfileGeometry profile,
            ThreadProfilePoint center,
            double flankAngle,
            bool isLeft)
        {
            var radius = GetRadians(flankAngle);
            // The tangent point lies RootRadius·cos(angle) to the side of the centre and
            // RootRadius·sin(angle) deeper, along the normal of a flank tilted by that angle. For
            // a 0° flank it is level with the centre.
            var horizontalOffset = profile.RootRadius * Math.Cos(radius);
            return new ThreadProfilePoint(
                center.AlongAxis + (isLeft ? -horizontalOffset : horizontalOffset),
                center.Depth + profile.RootRadius * Math.Sin(radius));
        }

        private static void AddClosingPath(
            List<ThreadContourSegment> segments,
            ThreadProfileGeometry profile,
            ThreadProfilePoint leftCrest,
            ThreadProfilePoint rightCrest,
            double blankOffset)
        {
            var overshootDepth = GetOvershoot(profile, blankOffset);
            // The band's corners share the crests' x values, so its sides are vertical and it
            // spans exactly the gap width between the crests.
            var upperLeft = new ThreadProfilePoint(leftCrest.AlongAxis, -overshootDepth);
            var upperRight = new ThreadProfilePoint(rightCrest.AlongAxis, -overshootDepth);

            segments.Add(ThreadContourSegment.CreateLine(rightCrest, upperRight));
            segments.Add(ThreadContourSegment.CreateLine(upperRight, upperLeft));
            segments.Add(ThreadContourSegment.CreateLine(upperLeft, leftCrest));
        }

        private static double GetOvershoot(ThreadProfileGeometry profile, double blankOffset)
        {
            // Negative blank offsets are ignored. For Depth 0.6134 and blankOffset 0.2, the
            // overshoot is 0.0307 + 0.2 = 0.2307.
            return profile.Depth * OvershootFactor + Math.Max(0, blankOffset);
        }

        private static double GetRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }
    }
}
