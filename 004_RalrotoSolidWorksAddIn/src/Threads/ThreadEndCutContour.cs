using System.Collections.Generic;
using System.Linq;

namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Creates the sketched contour removed at one threaded blank end.
    /// </summary>
    internal static class ThreadEndCutContour
    {
        /// <summary>
        /// Creates the closed end-cut side profile of one self-supporting thread.
        /// </summary>
        public static List<ThreadContourSegment> Create(ThreadParameters parameters)
        {
            // The closed rectangle runs from axial 0 to the overhang, and from the tooth reach
            // down to minus the blank reach.
            double toothReach = ThreadStartCutContour.GetToothReach(parameters);
            double blankReach = ThreadStartCutContour.GetBlankReach(parameters, 0);
            double overhangReach = ThreadStartCutContour.GetOverhangReach(parameters, GetProfileFront(parameters));
            return ThreadStartCutContour.GetClosedContour(new[]
            {
                new ThreadProfilePoint(0, toothReach),
                new ThreadProfilePoint(overhangReach, toothReach),
                new ThreadProfilePoint(overhangReach, -blankReach),
                new ThreadProfilePoint(0, -blankReach)
            });
        }

        /// <summary>
        /// Gets the largest start side position of the swept thread contour.
        /// </summary>
        private static double GetProfileFront(ThreadParameters parameters)
        {
            // The profile front depends on the full swept contour. An empty contour makes Max
            // throw.
            return parameters.CreateSweptContour().Max(segment => segment.Start.AlongAxis);
        }
    }
}
