/*
 * Plans where part views and their labels go on a sheet. Regions are given by left, bottom, width
 * and height, and top is bottom plus height. Free space is a list of possibly overlapping
 * rectangles: each obstacle splits every region it touches into strips to its left, right, below
 * and above, and any region contained in another is dropped. GetPlacements picks one preferred
 * free region and tries three greedy orders, putting each footprint at a free rectangle's top-left
 * corner that keeps the growing cluster most compact. It keeps the layout that places the most
 * footprints and, among those, the most compact one. Scale helpers round scales to one-decimal
 * ratios that never exceed the input.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralroto.SolidWorksAddIn.PartViews
{
    internal static class PartViewLayoutPlanner
    {
        /// <summary>
        /// Spacing used between label and geometry, around each footprint, as sheet margin and as
        /// clearance around occupied regions.
        /// </summary>
        public const double Gap = 0.003;
        /// <summary>
        /// Share of the available area that views together are sized to fill in GetAreaScale.
        /// </summary>
        private const double AreaFill = 0.65;

        /// <summary>
        /// Returns the parts of the sheet left after removing each occupied region, inflated by
        /// clearance when it is positive. A null entry throws.
        /// </summary>
        public static List<SheetRegion> GetFreeRegions(SheetRegion sheet, IEnumerable<SheetRegion> occupied, double clearance = 0)
        {
            if (sheet == null) throw new ArgumentNullException("sheet");
            if (occupied == null) throw new ArgumentNullException("occupied");
            var free = new List<SheetRegion> { sheet };
            foreach (var obstacle in occupied)
            {
                if (obstacle == null) throw new ArgumentException("occupied");
                var bounds = clearance > 0 ? obstacle.Inflate(clearance) : obstacle;
                free = free.SelectMany(region => region.Subtract(bounds)).ToList();
            }

            return free;
        }

        /// <summary>
        /// Keeps the current scale when there is no free area or no views. Example: free area 0.1,
        /// 2 views, geometry area 0.01 at scale 0.5 gives a factor of sqrt(3.25) ≈ 1.803, if the
        /// sheet cap allows it. Then 0.5 × 1.803 = 0.9015 rounds to 1:1.2, about 0.833.
        /// </summary>
        public static double GetAreaScale(double freeArea, int count, SheetRegion geometry, double currentScale, SheetRegion sheet)
        {
            if (freeArea <= 0 || count <= 0) return currentScale;
            var targetScale = Math.Sqrt(freeArea * AreaFill / count / geometry.Area);
            // Caps the factor so the geometry alone fits inside the sheet less a Gap on each side.
            targetScale = Math.Min(targetScale, Math.Min((sheet.Width - 2 * Gap) / geometry.Width, (sheet.Height - 2 * Gap) / geometry.Height));
            return GetRoundedScale(currentScale * targetScale);
        }

        public static double[] GetScaleRatio(double scale)
        {
            if (!SheetRegion.IsFinite(scale) || scale <= 0)
            {
                throw new InvalidOperationException("[PARTPLAN-001] The calculated view scale is invalid.");
            }

            // Scales of 1 or more are floored to one decimal over 1, so 2.37 gives 2.3:1. Smaller
            // scales get 1 over the reciprocal rounded up to one decimal, so 0.3 gives 1:3.4. In
            // both cases the ratio is never larger than the input.
            var result = scale >= 1
                ? new[] { Math.Floor(scale * 10) / 10, 1 }
                : new[] { 1, Math.Ceiling(10 / scale) / 10 };
            // Catches overflow from extreme inputs, such as a tiny scale whose reciprocal becomes
            // infinite.
            if (result.Any(value => !SheetRegion.IsFinite(value) || value <= 0))
            {
                throw new InvalidOperationException("[PARTPLAN-002] The view scale ratio is outside the supported numeric range.");
            }

            return result;
        }

        public static double GetRoundedScale(double scale)
        {
            var value = GetScaleRatio(scale);
            return value[0] / value[1];
        }

        /// <summary>
        /// Only the size matters: width is the wider of geometry and label plus a Gap each side,
        /// and height adds three Gaps, above the geometry, between it and the label, and under the
        /// label.
        /// </summary>
        public static SheetRegion GetFootprint(SheetRegion geometry, SheetRegion label)
        {
            return new SheetRegion(0, 0, Math.Max(geometry.Width, label.Width) + 2 * Gap,
                geometry.Height + label.Height + 3 * Gap);
        }

        /// <summary>
        /// Centres the label under the geometry with its top edge one Gap below the geometry's
        /// bottom.
        /// </summary>
        public static SheetRegion GetLabelPlacement(SheetRegion geometry, SheetRegion label)
        {
            return new SheetRegion(
                geometry.CenterX - label.Width / 2,
                geometry.Bottom - Gap - label.Height,
                label.Width,
                label.Height);
        }

        /// <summary>
        /// Centres the geometry in the footprint with its bottom one label height plus two Gaps
        /// above the footprint bottom. The origin is then shifted by the same offset the geometry
        /// needs. Example: origin (0.1, 0.2), geometry left 0.08, bottom 0.15, width 0.05,
        /// footprint centre 0.3, bottom 0.05, label height 0.01 gives (0.295, 0.116).
        /// </summary>
        public static double[] GetViewPosition(double originX, double originY, SheetRegion geometry, SheetRegion footprint, SheetRegion label)
        {
            var left = footprint.CenterX - geometry.Width / 2;
            var bottom = footprint.Bottom + label.Height + 2 * Gap;
            return new[] { originX + left - geometry.Left, originY + bottom - geometry.Bottom };
        }

        /// <summary>
        /// The result is indexed like footprints, with null where a footprint did not fit. Occupied
        /// regions only affect the choice of the single region all footprints share.
        /// </summary>
        public static SheetRegion[] GetPlacements(SheetRegion sheet, IReadOnlyList<SheetRegion> occupied, IReadOnlyList<SheetRegion> footprints)
        {
            var preferred = GetPreferredRegion(sheet, occupied, footprints);
            if (preferred == null) return new SheetRegion[footprints.Count];

            var indexes = Enumerable.Range(0, footprints.Count).ToArray();
            // Each ordering is deferred and runs when PlaceFootprints enumerates it; ties keep
            // index order because OrderBy is stable.
            var orders = new[]
            {
                indexes.OrderByDescending(index => footprints[index].Area),
                indexes.OrderByDescending(index => footprints[index].Height),
                indexes.OrderByDescending(index => footprints[index].Width)
            };
            // Starts as all nulls, so the first candidate that places anything wins.
            var accepted = new SheetRegion[footprints.Count];
            foreach (var order in orders)
            {
                var candidate = PlaceFootprints(new List<SheetRegion> { preferred }, footprints, order);
                if (IsBetterLayout(candidate, accepted)) accepted = candidate;
            }

            return accepted;
        }

        /// <summary>
        /// A footprint that fits no remaining rectangle stays null, and later footprints are still
        /// tried.
        /// </summary>
        private static SheetRegion[] PlaceFootprints(List<SheetRegion> free, IReadOnlyList<SheetRegion> footprints, IEnumerable<int> order)
        {
            var placements = new SheetRegion[footprints.Count];
            var remainingFree = free;
            foreach (var index in order)
            {
                var size = footprints[index];
                var position = GetCompactPosition(remainingFree, size, GetClusterBounds(placements));
                if (position == null) continue;
                placements[index] = position;
                // No extra Gap is added here, because footprints already include their own
                // spacing.
                remainingFree = SubtractPlacementObstacle(remainingFree, position);
            }

            return placements;
        }

        /// <summary>
        /// Chooses the lowest compactness of cluster plus candidate, then the smallest bounding
        /// area, then the highest top, then the leftmost. It returns null when no free rectangle is
        /// large enough within Tolerance. With no cluster yet, the candidate alone is measured.
        /// </summary>
        private static SheetRegion GetCompactPosition(IEnumerable<SheetRegion> free, SheetRegion size, SheetRegion cluster)
        {
            return free.Where(region => region.Width + SheetRegion.Tolerance >= size.Width
                    && region.Height + SheetRegion.Tolerance >= size.Height)
                .Select(region => new SheetRegion(region.Left, region.Top - size.Height, size.Width, size.Height))
                .Select(position => new { Position = position, Bounds = GetCombinedBounds(cluster, position) })
                .OrderBy(item => GetCompactness(item.Bounds))
                .ThenBy(item => item.Bounds.Area)
                .ThenByDescending(item => item.Position.Top)
                .ThenBy(item => item.Position.Left)
                .Select(item => item.Position)
                .FirstOrDefault();
        }

        private static bool IsBetterLayout(SheetRegion[] candidate, SheetRegion[] current)
        {
            var candidateCount = candidate.Count(region => region != null);
            var currentCount = current.Count(region => region != null);
            if (candidateCount != currentCount) return candidateCount > currentCount;
            // Two empty layouts are treated as equal, so an all-null layout never replaces
            // another.
            if (candidateCount == 0) return false;

            var candidateBounds = GetClusterBounds(candidate);
            var currentBounds = GetClusterBounds(current);
            var candidateCompactness = GetCompactness(candidateBounds);
            var currentCompactness = GetCompactness(currentBounds);
            // Differences in compactness too small to matter fall through to comparing bounding
            // area.
            if (Math.Abs(candidateCompactness - currentCompactness) > 9.999999999999998e-15)
                return candidateCompactness < currentCompactness;

            return candidateBounds.Area < currentBounds.Area;
        }

        /// <summary>
        /// Area plus the square of the longest side favours square clusters: 0.2 by 0.05 scores
        /// 0.05, while 0.1 by 0.1 scores 0.02 for the same area.
        /// </summary>
        private static double GetCompactness(SheetRegion bounds)
        {
            var longestSide = Math.Max(bounds.Width, bounds.Height);
            return bounds.Area + longestSide * longestSide;
        }

        /// <summary>
        /// Returns null when nothing is placed.
        /// </summary>
        private static SheetRegion GetClusterBounds(IEnumerable<SheetRegion> placements)
        {
            SheetRegion cluster = null;
            foreach (var placement in placements.Where(item => item != null))
            {
                cluster = GetCombinedBounds(cluster, placement);
            }

            return cluster;
        }

        private static SheetRegion GetCombinedBounds(SheetRegion first, SheetRegion second)
        {
            if (first == null) return second;
            var left = Math.Min(first.Left, second.Left);
            var bottom = Math.Min(first.Bottom, second.Bottom);
            return new SheetRegion(
                left,
                bottom,
                Math.Max(first.Right, second.Right) - left,
                Math.Max(first.Top, second.Top) - bottom);
        }

        /// <summary>
        /// Orders free regions by area, then by higher top, then by lower left. It returns the
        /// first region every minimum size fits in, falls back to the largest region, and gives
        /// null when there is none.
        /// </summary>
        public static SheetRegion GetPreferredRegion(SheetRegion sheet, IEnumerable<SheetRegion> occupied, IReadOnlyList<SheetRegion> minimumSizes)
        {
            var free = GetPlacementRegions(sheet, occupied);
            var preferred = free.OrderByDescending(region => region.Area)
                .ThenByDescending(region => region.Top)
                .ThenBy(region => region.Left)
                .ToList();
            return preferred.FirstOrDefault(region => minimumSizes.All(size =>
                size.Width <= region.Width + SheetRegion.Tolerance && size.Height <= region.Height + SheetRegion.Tolerance))
                ?? preferred.FirstOrDefault();
        }

        private static List<SheetRegion> GetPlacementRegions(SheetRegion sheet, IEnumerable<SheetRegion> occupied)
        {
            var free = new List<SheetRegion> { sheet };
            foreach (var obstacle in occupied)
            {
                // Inflating by Gap keeps that clearance between new views and existing content.
                free = SubtractPlacementObstacle(free, obstacle.Inflate(Gap));
            }
            return free;
        }

        private static List<SheetRegion> SubtractPlacementObstacle(IEnumerable<SheetRegion> free, SheetRegion obstacle)
        {
            var regions = free.SelectMany(region => SplitPlacementRegion(region, obstacle)).ToList();
            // Drops each region contained in another. Of two equal regions, the one with the lower
            // index is kept.
            return regions.Where((region, index) => !regions.Where((other, otherIndex) => otherIndex != index
                && other.Contains(region) && (!region.Contains(other) || otherIndex < index)).Any()).ToList();
        }

        /// <summary>
        /// Region 0–10 by 0–10 minus obstacle 4–6 by 4–6 gives full-height strips 0–4 and 6–10 plus
        /// full-width strips 0–4 and 6–10, which overlap at the corners. Strips thinner than
        /// Tolerance are skipped, so an obstacle covering the whole region leaves nothing.
        /// </summary>
        private static IEnumerable<SheetRegion> SplitPlacementRegion(SheetRegion region, SheetRegion obstacle)
        {
            if (!region.Intersects(obstacle))
            {
                yield return region;
                yield break;
            }
            if (obstacle.Left - region.Left > SheetRegion.Tolerance) yield return new SheetRegion(region.Left, region.Bottom, obstacle.Left - region.Left, region.Height);
            if (region.Right - obstacle.Right > SheetRegion.Tolerance) yield return new SheetRegion(obstacle.Right, region.Bottom, region.Right - obstacle.Right, region.Height);
            if (obstacle.Bottom - region.Bottom > SheetRegion.Tolerance) yield return new SheetRegion(region.Left, region.Bottom, region.Width, obstacle.Bottom - region.Bottom);
            if (region.Top - obstacle.Top > SheetRegion.Tolerance) yield return new SheetRegion(region.Left, obstacle.Top, region.Width, region.Top - obstacle.Top);
        }
    }
}
