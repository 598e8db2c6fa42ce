/*
 * Grows each seed link into the longest unbranched run of links around it. From the seed's end it
 * walks forward while exactly one unused, open link of the seed's line type touches the current
 * point. Unless that walk closes back on the seed's start, it then walks backward from the start
 * the same way and puts those links in front. A used set shared by both walks stops either one
 * from reusing a link.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralroto.SolidWorksAddIn.LineChain
{
    internal static class LineChainTracer
    {
        public const double Tolerance = 0.000001;

        public static List<ChainLink> Trace(ChainLinkSet linkSet)
        {
            var result = new List<ChainLink>();
            foreach (var seed in linkSet.Seeds)
            {
                foreach (var link in Trace(seed, linkSet.Links))
                {
                    // When the chains of two seeds overlap, this stops the shared links from being
                    // added again, and the order from the first seed is kept.
                    if (!result.Contains(link))
                    {
                        result.Add(link);
                    }
                }
            }

            return result;
        }

        public static List<ChainLink> Trace(ChainLink seed, IReadOnlyList<ChainLink> links)
        {
            var result = new List<ChainLink> { seed };
            // A seed that IsClosed reports as closed is returned alone, without any walking.
            if (seed.IsClosed(Tolerance))
            {
                return result;
            }

            var used = new HashSet<ChainLink> { seed };
            var forward = Walk(seed, seed.End, links, used);
            result.AddRange(forward);
            if (IsLoopClosed(seed, forward))
            {
                return result;
            }

            var backward = Walk(seed, seed.Start, links, used);
            // The backward walk lists links moving away from the seed, so it is reversed before
            // being inserted in front; the result then runs in path order from one end to the
            // other.
            backward.Reverse();
            result.InsertRange(0, backward);
            return result;
        }

        private static List<ChainLink> Walk(ChainLink seed, ChainPoint from, IReadOnlyList<ChainLink> links, HashSet<ChainLink> used)
        {
            var result = new List<ChainLink>();
            var current = seed;
            var point = from;
            for (;;)
            {
                var next = GetSingleContinuation(seed, current, point, links);
                if (next == null || used.Contains(next))
                {
                    return result;
                }

                used.Add(next);
                result.Add(next);
                current = next;
                point = next.GetOtherEnd(point, Tolerance);
            }
        }

        private static ChainLink GetSingleContinuation(ChainLink seed, ChainLink current, ChainPoint point, IReadOnlyList<ChainLink> links)
        {
            var possibilities = links
                .Where(link => link != current && IsContinuation(seed, link, point))
                .Take(2)
                .ToList();

            // Take(2) is enough to tell one candidate from several. At a junction where two links
            // leave the point, Count is 2 and the walk stops, just as it does when no candidate
            // remains. Excluding current keeps the link just crossed from counting.
            return possibilities.Count == 1 ? possibilities[0] : null;
        }

        private static bool IsContinuation(ChainLink seed, ChainLink link, ChainPoint point)
        {
            return link.Touches(point, Tolerance)
                && !link.IsClosed(Tolerance)
                && link.LineType == seed.LineType;
        }

        private static bool IsLoopClosed(ChainLink seed, List<ChainLink> forward)
        {
            return forward.Count > 0 && forward[forward.Count - 1].Touches(seed.Start, Tolerance);
        }
    }
}
