/*
 * Builds the closed rectangle used to cut the thread blank, in profile coordinates of axial
 * position and radial offset spanning the thread length. The four side constants match the order
 * in which Create adds the segments. GetPreparedSideIndex picks the outer side for internal
 * threads and the inner side for external threads.
 */
using System;
using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal static class ThreadBlankCutContour
    {
        public const int StartSideIndex = 0;
        public const int OuterSideIndex = 1;
        public const int EndSideIndex = 2;
        public const int InnerSideIndex = 3;

        private const double MinimumMargin = 0.05;

        public static int GetPreparedSideIndex(bool isInternal)
        {
            return isInternal ? OuterSideIndex : InnerSideIndex;
        }

        public static List<ThreadContourSegment> Create(ThreadParameters parameters)
        {
            var radialAllowance = (parameters.BlankDiameter - parameters.ReferenceDiameter) / 2.0;
            // The margin is 0.05 unless the blank diameter is under 0.2, in which case it is a
            // quarter of that diameter.
            var margin = Math.Min(MinimumMargin, parameters.BlankDiameter / 4.0);
            // Example: blank 10.2 and reference 10 give an allowance of 0.1. An external thread
            // gets an outer radius of 0.15 and an inner radius of 0. An internal thread gets an
            // inner radius of 0.05 and an outer radius of 0.
            var roughRadius = parameters.IsInternal
                ? radialAllowance - margin
                : 0.0;
            var outerRadius = parameters.IsInternal
                ? 0.0
                : radialAllowance + margin;

            var corners = new[]
            {
                new ThreadProfilePoint(0.0, roughRadius),
                new ThreadProfilePoint(0.0, outerRadius),
                new ThreadProfilePoint(parameters.Length, outerRadius),
                new ThreadProfilePoint(parameters.Length, roughRadius)
            };
            var segments = new List<ThreadContourSegment>();
            // The modulo closes the loop, so the fourth segment runs from the last corner back to
            // the first. This gives the order start, outer, end, inner.
            for (var index = 0; index < corners.Length; index++)
            {
                segments.Add(ThreadContourSegment.CreateLine(
                    corners[index],
                    corners[(index + 1) % corners.Length]));
            }

            return segments;
        }
    }
}
