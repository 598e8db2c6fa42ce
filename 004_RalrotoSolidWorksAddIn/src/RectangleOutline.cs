/*
 * Builds an axis-aligned rectangle from sketch corner coordinates and answers whether a coordinate
 * lies at its center, right edge or top edge. TryCreate takes the min/max bounds of the points. It
 * accepts them only if the box is at least 1e-7 wide and tall and every point sits on one of its
 * four corners, with each corner hit at least once.
 */
namespace Ralroto.SolidWorksAddIn
{
    using System;

    internal sealed class RectangleOutline
    {
        /// <summary>
        /// MinimumSize rejects flat boxes; Tolerance is the absolute distance within which two
        /// values count as equal.
        /// </summary>
        private const double MinimumSize = 1e-7;
        private const double Tolerance = 1e-9;

        /// <summary>
        /// Instances come only from TryCreate; the center is computed once from the bounds, so left
        /// 0 and right 0.04 give CenterX 0.02.
        /// </summary>
        private RectangleOutline(double left, double bottom, double right, double top)
        {
            Left = left;
            Bottom = bottom;
            Right = right;
            Top = top;
            CenterX = (left + right) / 2d;
            CenterY = (bottom + top) / 2d;
        }

        public double Bottom { get; private set; }

        public double CenterX { get; private set; }

        public double CenterY { get; private set; }

        public double Left { get; private set; }

        public double Right { get; private set; }

        public double Top { get; private set; }

        public static bool TryCreate(SketchCoordinate[] points,
            out RectangleOutline outline)
        {
            outline = null;
            // Fewer than four points cannot cover four corners.
            if (points == null || points.Length < 4)
            {
                return false;
            }

            var bounds = GetBoundingOutline(points);
            if (bounds.Right - bounds.Left < MinimumSize)
            {
                return false;
            }
            if (bounds.Top - bounds.Bottom < MinimumSize)
            {
                return false;
            }
            if (!AreAllPointsAtCorners(bounds, points))
            {
                return false;
            }
            outline = bounds;
            return true;
        }

        public bool IsAtCenter(double x, double y)
        {
            return IsSame(x, CenterX) && IsSame(y, CenterY);
        }

        public bool IsAtRight(double x)
        {
            return IsSame(x, Right);
        }

        public bool IsAtTop(double y)
        {
            return IsSame(y, Top);
        }

        private static RectangleOutline GetBoundingOutline(SketchCoordinate[] points)
        {
            // Seeds from the first point, which TryCreate has already ensured exists.
            double left = points[0].X;
            double right = points[0].X;
            double bottom = points[0].Y;
            double top = points[0].Y;
            foreach (var point in points)
            {
                left = Math.Min(left, point.X);
                right = Math.Max(right, point.X);
                bottom = Math.Min(bottom, point.Y);
                top = Math.Max(top, point.Y);
            }
            return new RectangleOutline(left, bottom, right, top);
        }

        private static bool AreAllPointsAtCorners(RectangleOutline outline,
            SketchCoordinate[] points)
        {
            var covered = new bool[4];
            foreach (var point in points)
            {
                var atSide = IsSame(point.X, outline.Left) || IsSame(point.X, outline.Right);
                var atVertical = IsSame(point.Y, outline.Bottom) || IsSame(point.Y, outline.Top);
                if (!atSide || !atVertical)
                {
                    return false;
                }
                // Right adds 1 and top adds 2, so left-bottom is 0, right-bottom 1, left-top 2 and
                // right-top 3. Repeated corners are allowed, so five points pass if all four
                // corners appear.
                covered[(IsSame(point.X, outline.Left) ? 0 : 1) + (IsSame(point.Y, outline.Bottom) ? 0 : 2)] = true;
            }
            return covered[0] && covered[1] && covered[2] && covered[3];
        }

        private static bool IsSame(double first, double second)
        {
            // The comparison is absolute and strict, so a difference of exactly 1e-9 does not
            // count as equal.
            return Math.Abs(first - second) < Tolerance;
        }
    }
}
