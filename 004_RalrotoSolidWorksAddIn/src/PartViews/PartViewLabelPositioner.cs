/*
 * Moves a label note to the spot under its view geometry that the layout planner computes, using
 * caller-supplied delegates to refresh, read bounds, read the position and write the position. It
 * returns whether the read-back position matched the target.
 */
using System;

namespace Ralroto.SolidWorksAddIn.PartViews
{
    internal static class PartViewLabelPositioner
    {
        private const int MaximumAttempts = 3;

        public static bool TryPlace(
            SheetRegion geometry,
            Func<SheetRegion> getBounds,
            Func<double[]> getPosition,
            Action<double, double> setPosition,
            Action refresh)
        {
            // Refreshes first so the bounds read next reflect the label's current text and size.
            refresh();
            var target = PartViewLayoutPlanner.GetLabelPlacement(geometry, getBounds());
            // Up to three set, refresh and check rounds; false means no round matched within
            // SheetRegion.Tolerance.
            for (var attempt = 0; attempt < MaximumAttempts; attempt++)
            {
                setPosition(target.Left, target.Top);
                refresh();
                if (IsPositionApplied(getPosition(), target))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A null position, one with fewer than two entries, or one with non-finite coordinates
        /// counts as not applied.
        /// </summary>
        private static bool IsPositionApplied(double[] position, SheetRegion target)
        {
            return position != null
                && position.Length >= 2
                && SheetRegion.IsFinite(position[0])
                && SheetRegion.IsFinite(position[1])
                && Math.Abs(position[0] - target.Left) <= SheetRegion.Tolerance
                && Math.Abs(position[1] - target.Top) <= SheetRegion.Tolerance;
        }
    }
}
