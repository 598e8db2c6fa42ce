/*
 * Turns a page's elements plus pending edits into display-space views and picks the view under a
 * pointer. GetViews hides deleted elements and shifts the others by their edit offsets. FindAt
 * measures each view's distance to the point and prefers the smallest element within tolerance, so
 * a small shape lying inside a larger one stays selectable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ralroto.Services.Pdf
{
    internal static class PdfElementHitTest
    {
        public static IReadOnlyList<PdfElementView> GetViews(
            PdfPageContent content,
            PdfPageGeometry geometry,
            IEnumerable<PdfElementEdit> edits)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            // Edits are keyed by element key. ToDictionary throws if two edits share a key, and a
            // null edit list counts as no edits.
            Dictionary<string, PdfElementEdit> changes = (edits ?? Enumerable.Empty<PdfElementEdit>())
                .ToDictionary(edit => edit.Element.Key);
            List<PdfElementView> views = new List<PdfElementView>();
            foreach (PdfPageElement element in content.Elements)
            {
                changes.TryGetValue(element.Key, out PdfElementEdit edit);
                if (edit == null || !edit.IsDeleted)
                {
                    views.Add(new PdfElementView(element, edit, geometry));
                }
            }

            return views;
        }

        /// <summary>
        /// Views are ranked by the area of their bounds, and a tie goes to the later view because
        /// of &lt;=. Returns null when no view is within tolerance.
        /// </summary>
        public static PdfElementView FindAt(
            IEnumerable<PdfElementView> views,
            Point point,
            double tolerance)
        {
            PdfElementView result = null;
            double area = double.MaxValue;
            foreach (PdfElementView view in views ?? Enumerable.Empty<PdfElementView>())
            {
                if (GetDistance(view, point) > tolerance)
                {
                    continue;
                }

                double candidateArea = view.Bounds.Width * view.Bounds.Height;
                if (candidateArea <= area)
                {
                    result = view;
                    area = candidateArea;
                }
            }

            return result;
        }

        /// <summary>
        /// An unfilled path is hit only near its strokes, so a point inside an empty outline misses
        /// it. Any other view scores 0 when the point lies within its corners; otherwise it scores
        /// the distance to its path strokes or to its closed corner outline.
        /// </summary>
        private static double GetDistance(PdfElementView view, Point point)
        {
            bool isVectorPath = view.Element.Type == PdfPageElementType.Path && view.Lines.Count > 0;
            if (isVectorPath && !view.Element.IsFilled)
            {
                return GetDistanceToLines(view.Lines, point);
            }

            if (IsInside(view.Corners, point))
            {
                return 0;
            }

            return isVectorPath
                ? GetDistanceToLines(view.Lines, point)
                : GetDistanceToLines(new[] { Close(view.Corners) }, point);
        }

        /// <summary>
        /// A single-point line counts as a dot, and an empty line adds nothing. With no usable
        /// lines the result stays double.MaxValue, which no finite tolerance accepts.
        /// </summary>
        private static double GetDistanceToLines(
            IEnumerable<IReadOnlyList<Point>> lines,
            Point point)
        {
            double result = double.MaxValue;
            foreach (IReadOnlyList<Point> line in lines)
            {
                if (line.Count == 1)
                {
                    result = Math.Min(result, (line[0] - point).Length);
                }

                for (int index = 1; index < line.Count; index++)
                {
                    result = Math.Min(result, GetDistanceToSegment(line[index - 1], line[index], point));
                }
            }

            return result;
        }

        /// <summary>
        /// Projects the point onto the segment and clamps the projection to the segment's ends. For
        /// segment (0,0)-(10,0) and point (15,3), 15*10/100 = 1.5 clamps to 1, giving a distance to
        /// (10,0) of about 5.83. A near-zero-length segment is measured as a single point so there
        /// is no division by zero.
        /// </summary>
        private static double GetDistanceToSegment(Point start, Point end, Point point)
        {
            Vector direction = end - start;
            double lengthSquared = direction.LengthSquared;
            if (lengthSquared < 0.000000000001)
            {
                return (point - start).Length;
            }

            double position = Math.Max(0, Math.Min(1, Vector.Multiply(point - start, direction) / lengthSquared));
            return (point - (start + (direction * position))).Length;
        }

        /// <summary>
        /// Tests whether the point is inside a convex outline of either winding: the cross product
        /// for every edge must share one sign. A near-zero product, where the point lies on an
        /// edge's line, casts no vote, so border points count as inside. The test relies on convex
        /// outlines, such as the four-corner boxes the reader produces.
        /// </summary>
        private static bool IsInside(IReadOnlyList<Point> corners, Point point)
        {
            int sign = 0;
            for (int index = 0; index < corners.Count; index++)
            {
                Point start = corners[index];
                double cross = Vector.CrossProduct(corners[(index + 1) % corners.Count] - start, point - start);
                if (Math.Abs(cross) < 0.000000001)
                {
                    continue;
                }

                int direction = Math.Sign(cross);
                if (sign != 0 && direction != sign)
                {
                    return false;
                }

                sign = direction;
            }

            return true;
        }

        /// <summary>
        /// Repeats the first corner so the outline runs back to its start.
        /// </summary>
        private static IReadOnlyList<Point> Close(IReadOnlyList<Point> corners)
        {
            return corners.Concat(new[] { corners[0] }).ToArray();
        }
    }
}
