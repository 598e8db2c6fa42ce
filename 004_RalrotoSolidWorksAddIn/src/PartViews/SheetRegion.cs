/*
 * Models an axis-aligned rectangle on a drawing sheet by its lower-left corner and its positive,
 * finite size. Every operation returns a new region rather than changing this one. Comparisons
 * allow a slack of Tolerance. Any operation that produces a non-finite or non-positive size throws
 * through the constructor.
 */
using System;
using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn.PartViews
{
    internal sealed class SheetRegion
    {
        public const double Tolerance = 1e-7;

        public SheetRegion(double left, double bottom, double width, double height)
        {
            if (!IsFinite(left) || !IsFinite(bottom) || !IsFinite(width) || !IsFinite(height) || width <= 0 || height <= 0)
            {
                throw new ArgumentException("[PARTAREA-001] Sheet bounds must be finite and positive.");
            }
            Left = left;
            Bottom = bottom;
            Width = width;
            Height = height;
        }

        public double Left { get; }
        public double Bottom { get; }
        public double Width { get; }
        public double Height { get; }
        public double Right => Left + Width;
        public double Top => Bottom + Height;
        public double Area => Width * Height;
        public double CenterX => Left + Width / 2;
        public double CenterY => Bottom + Height / 2;
        /// <summary>
        /// Inclusive: a region sharing an edge, or overhanging by up to Tolerance, still counts as
        /// contained.
        /// </summary>
        public bool Contains(SheetRegion other) => other != null &&
            other.Left >= Left - Tolerance && other.Bottom >= Bottom - Tolerance &&
            other.Right <= Right + Tolerance && other.Top <= Top + Tolerance;
        /// <summary>
        /// Regions must overlap by more than Tolerance on both axes, so touching edges do not
        /// intersect.
        /// </summary>
        public bool Intersects(SheetRegion other) => other != null &&
            other.Left < Right - Tolerance && other.Right > Left + Tolerance &&
            other.Bottom < Top - Tolerance && other.Top > Bottom + Tolerance;

        public IEnumerable<SheetRegion> Subtract(SheetRegion obstacle)
        {
            // The remainder is split into non-overlapping pieces: full-height strips left and
            // right of the overlap, then strips below and above it limited to the overlap's width.
            // A 0..10 square minus a 4..6 square gives (0,0,4,10), (6,0,4,10), (4,0,2,4) and
            // (4,6,2,4). Slivers no wider than Tolerance are dropped.
            if (!Intersects(obstacle)) { yield return this; yield break; }
            var left = Math.Max(Left, obstacle.Left);
            var right = Math.Min(Right, obstacle.Right);
            var bottom = Math.Max(Bottom, obstacle.Bottom);
            var top = Math.Min(Top, obstacle.Top);
            if (left - Left > Tolerance) yield return new SheetRegion(Left, Bottom, left - Left, Height);
            if (Right - right > Tolerance) yield return new SheetRegion(right, Bottom, Right - right, Height);
            if (bottom - Bottom > Tolerance) yield return new SheetRegion(left, Bottom, right - left, bottom - Bottom);
            if (Top - top > Tolerance) yield return new SheetRegion(left, top, right - left, Top - top);
        }

        public SheetRegion Inflate(double distance) =>
            new SheetRegion(Left - distance, Bottom - distance, Width + 2 * distance, Height + 2 * distance);

        /// <summary>
        /// Swaps the x and y axes.
        /// </summary>
        public SheetRegion Transpose() => new SheetRegion(Bottom, Left, Height, Width);

        public SheetRegion Translate(double x, double y) => new SheetRegion(Left + x, Bottom + y, Width, Height);

        /// <summary>
        /// The origin stays fixed: left 3, origin 1 and factor 2 give left 5.
        /// </summary>
        public SheetRegion ScaleAround(double originX, double originY, double factor) =>
            new SheetRegion(originX + (Left - originX) * factor, originY + (Bottom - originY) * factor,
                Width * factor, Height * factor);

        public static SheetRegion FromOutline(object outline, bool isThreeDimensional = false)
        {
            var values = outline as double[];
            // Two-dimensional outlines are x1, y1, x2, y2, and three-dimensional ones are x1, y1,
            // z1, x2, y2, z2, so the far corner starts at index 3.
            int maxIndex = isThreeDimensional ? 3 : 2;
            if (values == null || values.Length < maxIndex + 2)
            {
                throw new InvalidOperationException("[PARTAREA-002] Drawing bounds are unavailable.");
            }
            return new SheetRegion(values[0], values[1], values[maxIndex] - values[0], values[maxIndex + 1] - values[1]);
        }

        public static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);
    }
}
