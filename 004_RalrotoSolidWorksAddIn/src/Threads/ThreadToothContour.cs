/*
 * Builds the closed outline of one thread tooth as line and arc segments in the profile's 2D
 * frame. AlongAxis runs along the thread, the second coordinate is the height above the root line,
 * the crest sits at Depth and the tooth is centred on AlongAxis 0. The path climbs from below the
 * left base up to it, passes the optional left root fillet and the left flank, crosses the crest,
 * then runs down the right flank and the optional right fillet to below the right base. It closes
 * back along the sunken line. Each segment starts where the previous one ended, so the helper
 * calls must keep this order for the loop to close.
 */
using System;
using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal static class ThreadToothContour
    {
        // Every root reaches this share of Depth below its base line, so the cut overlaps the
        // material it starts from.
        private const double OvershootFactor = 0.05;
        /// <summary>
        /// Radii and flats at or below this value count as zero. A crest with neither a radius nor
        /// a flat gets two coincident crest points, which makes a sharp tip with no crest segment.
        /// </summary>
        private const double MinimumValue = 1e-9;

        public static List<ThreadContourSegment> Create(ThreadProfileGeometry profile, double blankOffset = 0)
        {
            var segments = new List<ThreadContourSegment>();
            ThreadProfilePoint leftBase = GetBasePoint(profile, true);
            ThreadProfilePoint rightBase = GetBasePoint(profile, false);

            // A positive blank offset deepens the overshoot, so the overcut starts on the blank
            // surface itself rather than somewhere in the air above it.
            double overshoot = profile.Depth * OvershootFactor + Math.Max(0, blankOffset);
            segments.Add(ThreadContourSegment.CreateLine(GetSunkenPoint(leftBase, overshoot), leftBase));
            ThreadProfilePoint leftSide = AddRootFillet(segments, profile, leftBase, true);
            AddSides(segments, profile, leftSide);
            AddRootFillet(segments, profile, rightBase, false);
            segments.Add(ThreadContourSegment.CreateLine(rightBase, GetSunkenPoint(rightBase, overshoot)));
            AddClosingPath(segments, leftBase, rightBase, overshoot);

            return segments;
        }

        private static void AddSides(List<ThreadContourSegment> segments, ThreadProfileGeometry profile,
            ThreadProfilePoint leftFlankStart)
        {
            ThreadProfilePoint leftCrest = GetCrestPoint(profile, profile.TrailFlankAngle, true);
            ThreadProfilePoint rightCrest = GetCrestPoint(profile, profile.LeadFlankAngle, false);
            segments.Add(ThreadContourSegment.CreateLine(leftFlankStart, leftCrest));
            AddCrest(segments, profile, leftCrest, rightCrest);
            segments.Add(ThreadContourSegment.CreateLine(rightCrest, GetFlankEnd(profile, false)));
        }

        private static void AddCrest(List<ThreadContourSegment> segments, ThreadProfileGeometry profile,
            ThreadProfilePoint leftCrest, ThreadProfilePoint rightCrest)
        {
            // A crest radius takes precedence over any crest flat. The arc's center lies on the
            // tooth's middle line, one radius below Depth.
            if (profile.CrestRadius > MinimumValue)
            {
                var center = new ThreadProfilePoint(0, profile.Depth - profile.CrestRadius);
                segments.Add(ThreadContourSegment.CreateArc(leftCrest, rightCrest, center));
                return;
            }

            if (profile.CrestFlat <= MinimumValue)
                return;

            segments.Add(ThreadContourSegment.CreateLine(leftCrest, rightCrest));
        }

        private static ThreadProfilePoint GetCrestPoint(ThreadProfileGeometry profile, double flankAngle, bool isLeft)
        {
            double side = isLeft ? -1 : 1;
            if (profile.CrestRadius > MinimumValue)
            {
                // Each crest point is where the crest circle meets a flank. For radius 0.1 and a
                // 30 degree flank, the point sits 0.1 x cos 30 = 0.0866 off center and 0.1 x (1 -
                // sin 30) = 0.05 below Depth.
                double radians = flankAngle * Math.PI / 180;
                double offset = profile.CrestRadius * Math.Cos(radians);
                double depth = profile.Depth - profile.CrestRadius * (1 - Math.Sin(radians));
                return new ThreadProfilePoint(side * offset, depth);
            }

            return new ThreadProfilePoint(side * profile.CrestFlat / 2, profile.Depth);
        }

        private static ThreadProfilePoint AddRootFillet(List<ThreadContourSegment> segments,
            ThreadProfileGeometry profile, ThreadProfilePoint basePoint, bool isLeft)
        {
            ThreadProfilePoint sideEnd = GetFlankEnd(profile, isLeft);
            if (!profile.IsRootRounded)
                return sideEnd;

            // The fillet center sits one root radius above the base point. Left arcs run from base
            // to flank and right arcs run from flank to base, so the path keeps a single
            // direction.
            var center = new ThreadProfilePoint(basePoint.AlongAxis, profile.RootRadius);
            segments.Add(isLeft
                ? ThreadContourSegment.CreateArc(basePoint, sideEnd, center)
                : ThreadContourSegment.CreateArc(sideEnd, basePoint, center));
            return sideEnd;
        }

        private static ThreadProfilePoint GetFlankEnd(ThreadProfileGeometry profile, bool isLeft)
        {
            if (!profile.IsRootRounded)
                return new ThreadProfilePoint(GetBaseOffset(profile, isLeft), 0);

            double angle = (isLeft ? profile.TrailFlankAngle : profile.LeadFlankAngle) * Math.PI / 180;
            double side = isLeft ? 1 : -1;
            // The flank end is the fillet's tangent point. For root radius 0.2 and a 30 degree
            // flank, it lies 0.2 x cos 30 = 0.173 inward from the base and 0.2 x (1 - sin 30) =
            // 0.1 up.
            double offset = GetBaseOffset(profile, isLeft) +
                side * profile.RootRadius * Math.Cos(angle);
            double depth = profile.RootRadius * (1 - Math.Sin(angle));
            return new ThreadProfilePoint(offset, depth);
        }

        private static ThreadProfilePoint GetBasePoint(ThreadProfileGeometry profile, bool isLeft)
        {
            return new ThreadProfilePoint(GetBaseOffset(profile, isLeft), 0);
        }

        private static double GetBaseOffset(ThreadProfileGeometry profile, bool isLeft)
        {
            // The bases sit half a pitch either side of the tooth center before the profile's
            // offset is added, so pitch 2 puts them at -1 and +1.
            double axialSpacing = isLeft ? -profile.Pitch / 2 : profile.Pitch / 2;
            return profile.IsRootRounded
                ? axialSpacing + profile.GetRootCenterOffset()
                : axialSpacing + (isLeft
                    ? profile.GetRightFlankOffset(profile.Depth)
                    : profile.GetLeftFlankOffset(profile.Depth));
        }

        private static ThreadProfilePoint GetSunkenPoint(ThreadProfilePoint point, double overshoot)
        {
            return new ThreadProfilePoint(point.AlongAxis, -overshoot);
        }

        private static void AddClosingPath(List<ThreadContourSegment> segments,
            ThreadProfilePoint leftBase, ThreadProfilePoint rightBase, double overshoot)
        {
            ThreadProfilePoint rightFuture = GetSunkenPoint(rightBase, overshoot);
            ThreadProfilePoint leftFuture = GetSunkenPoint(leftBase, overshoot);
            // Closes the loop along the sunken line from right back to left, lying below the root
            // line by the overshoot.
            segments.Add(ThreadContourSegment.CreateLine(rightFuture, leftFuture));
        }
    }
}
