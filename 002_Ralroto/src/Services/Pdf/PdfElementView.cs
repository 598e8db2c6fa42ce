/*
 * Holds one page element as it appears on screen. Its corners and stroke lines are shifted by any
 * pending edit offset and mapped through the page geometry. It also keeps their axis-aligned
 * bounds, which hit testing uses to rank candidates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ralroto.Services.Pdf
{
    internal sealed class PdfElementView
    {
        public PdfElementView(
            PdfPageElement element,
            PdfElementEdit edit,
            PdfPageGeometry geometry)
        {
            Element = element ?? throw new ArgumentNullException(nameof(element));
            if (geometry == null)
            {
                throw new ArgumentNullException(nameof(geometry));
            }

            Edit = edit;
            // The offset is added in page space before mapping to display, so a move is shown
            // rotated and scaled along with the page. No edit means a zero offset.
            Vector offset = edit?.Offset ?? default(Vector);
            Corners = element.Corners
                .Select(corner => geometry.ToDisplay(corner + offset))
                .ToArray();
            Lines = element.Lines
                .Select(line => (IReadOnlyList<Point>)line
                    .Select(point => geometry.ToDisplay(point + offset))
                    .ToArray())
                .ToArray();
            Bounds = GetBounds(Corners);
        }

        public PdfPageElement Element { get; }

        public PdfElementEdit Edit { get; }

        public IReadOnlyList<Point> Corners { get; }

        public IReadOnlyList<IReadOnlyList<Point>> Lines { get; }

        public Rect Bounds { get; }

        /// <summary>
        /// Enumerable.Min and Max throw on an empty sequence, so an element needs at least one
        /// corner.
        /// </summary>
        private static Rect GetBounds(IReadOnlyList<Point> corners)
        {
            return new Rect(
                new Point(corners.Min(point => point.X), corners.Min(point => point.Y)),
                new Point(corners.Max(point => point.X), corners.Max(point => point.Y)));
        }
    }
}
