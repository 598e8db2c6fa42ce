/*
 * Builds the closed outline cut away at the thread start, as straight segments in profile
 * coordinates. Create measures a reach on the tooth side and one on the blank side, each widened
 * by a margin. It adds a back reach behind the start, taken from the swept profile and the pitch.
 * It then joins the corner points in order and closes the last point back to the first. There are
 * four points without a chamfer and five with one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal static class ThreadStartCutContour
    {
        private const double MarginRatio = 0.10;
        private const double MinimumMargin = 0.05;
        private const double OverhangMarginRatio = 0.2;
        private const double AxisGapRatio = 0.5;

        public static List<ThreadContourSegment> Create(ThreadParameters parameters)
        {
            double reach = GetToothReach(parameters);
            double bottom = GetBlankReach(parameters, parameters.ChamferSize);
            return GetClosedContour(GetPoints(parameters, reach, bottom));
        }

        public static double GetToothReach(ThreadParameters parameters)
        {
            bool isOutward = parameters.IsStartCutOutward();
            double toothDepth = parameters.IsCut ? 0 : parameters.Profile.Depth;
            // On the tooth side this uses the full profile depth unless the thread is cut, plus
            // the signed profile offset, clamped at zero before the margin is added. The margin is
            // limited toward the axis only when the start cut is not outward.
            double reach = toothDepth + GetProfileOffset(parameters);
            double margin = GetMargin(parameters.Profile);
            double blankRadius = GetBlankRadius(parameters);
            return GetOffsetWithMargin(Math.Max(0, reach), margin, blankRadius, !isOutward);
        }

        public static double GetBlankReach(ThreadParameters parameters, double chamferSize)
        {
            // The blank side covers at least the chamfer, or the negated profile offset when that
            // is larger.
            double reach = Math.Max(chamferSize, -GetProfileOffset(parameters));
            double margin = GetMargin(parameters.Profile);
            double blankRadius = GetBlankRadius(parameters);
            bool isOutward = parameters.IsStartCutOutward();
            return GetOffsetWithMargin(reach, margin, blankRadius, isOutward);
        }

        private static double GetProfileOffset(ThreadParameters parameters)
        {
            double mateDiameter = parameters.ReferenceDiameter / 2 - GetBlankRadius(parameters);
            // This is the radial gap between half the reference diameter and the blank radius,
            // with its sign flipped when the start cut is not outward.
            return parameters.IsStartCutOutward() ? mateDiameter : -mateDiameter;
        }

        private static double GetBlankRadius(ThreadParameters parameters)
        {
            return parameters.GetPreparedBlankDiameter() / 2;
        }

        private static List<ThreadProfilePoint> GetPoints(
            ThreadParameters parameters,
            double reach,
            double bottom)
        {
            double back = GetBackReach(parameters);
            List<ThreadProfilePoint> points = new List<ThreadProfilePoint>();
            points.AddRange(GetChamferPoints(parameters, reach));
            points.Add(new ThreadProfilePoint(-back, reach));
            points.Add(new ThreadProfilePoint(-back, -bottom));
            points.Add(new ThreadProfilePoint(0, -bottom));
            return points;
        }

        private static IList<ThreadProfilePoint> GetChamferPoints(ThreadParameters parameters, double reach)
        {
            if (!parameters.HasChamfer)
            {
                return new[] { new ThreadProfilePoint(0, reach) };
            }

            // Both coordinates change by ChamferSize + reach between these two points, so the
            // chamfer edge runs at 45 degrees.
            return new[]
            {
                new ThreadProfilePoint(0, -parameters.ChamferSize),
                new ThreadProfilePoint(parameters.ChamferSize + reach, reach)
            };
        }

        public static List<ThreadContourSegment> GetClosedContour(IList<ThreadProfilePoint> points)
        {
            List<ThreadContourSegment> segments = new List<ThreadContourSegment>();
            // n points give n lines, with the last wrapping to the first through the modulo; no
            // points give no segments.
            for (int index = 0; index < points.Count; index++)
            {
                segments.Add(ThreadContourSegment.CreateLine(
                    points[index],
                    points[(index + 1) % points.Count]));
            }

            return segments;
        }

        private static double GetBackReach(ThreadParameters parameters)
        {
            // Only segment starts are measured, and Min throws when the swept contour is empty.
            double profileOverhang = -parameters.CreateSweptContour()
                .Min(segment => segment.Start.AlongAxis);
            return GetOverhangReach(parameters, profileOverhang);
        }

        public static double GetOverhangReach(
            ThreadParameters parameters,
            double profileOverhang)
        {
            double pitch = parameters.Profile.Pitch;
            double clearance = pitch / 2;
            // Example: pitch 2 and profile overhang 0.8 give 1 + max(1, 0.8) + 0.4 = 2.4.
            double overhang = Math.Max(pitch / 2, profileOverhang);
            double margin = pitch * OverhangMarginRatio;
            return clearance + overhang + margin;
        }

        private static double GetMargin(ThreadProfileGeometry profile)
        {
            // Depth 1.5 gives 0.15, while depth 0.3 falls to the floor of 0.05.
            return Math.Max(MinimumMargin, profile.Depth * MarginRatio);
        }

        private static double GetOffsetWithMargin(
            double offset,
            double margin,
            double blankRadius,
            bool isTowardsAxis)
        {
            if (!isTowardsAxis)
            {
                return offset + margin;
            }

            // Toward the axis the margin is capped at half the room left up to the blank radius.
            // Example: blank radius 4, offset 3.9 and margin 0.15 give 3.9 + min(0.15, 0.05) =
            // 3.95.
            return offset + Math.Min(margin, (blankRadius - offset) * AxisGapRatio);
        }
    }
}
