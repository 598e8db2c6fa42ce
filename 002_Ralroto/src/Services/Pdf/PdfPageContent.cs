/*
 * Snapshot of one page as read by PdfPageElementReader. It holds the page's bounding box in page
 * units, its rotation code and its flattened element list.
 */
using System;
using System.Collections.Generic;
using ralroto.Models.Pdf;

namespace ralroto.Services.Pdf
{
    internal sealed class PdfPageContent
    {
        public PdfPageContent(
            double left,
            double bottom,
            double right,
            double top,
            int rotation,
            IReadOnlyList<PdfPageElement> elements)
        {
            Left = left;
            Bottom = bottom;
            Right = right;
            Top = top;
            Rotation = rotation;
            Elements = elements ?? throw new ArgumentNullException(nameof(elements));
        }

        public double Left { get; }

        public double Bottom { get; }

        public double Right { get; }

        public double Top { get; }

        public int Rotation { get; }

        public IReadOnlyList<PdfPageElement> Elements { get; }

        /// <summary>
        /// Builds a new geometry on each call. A null target size shows the page at its visible
        /// size with a scale of 1.
        /// </summary>
        public PdfPageGeometry GetGeometry(PdfPageSize? targetSize)
        {
            return new PdfPageGeometry(Left, Bottom, Right, Top, Rotation, targetSize);
        }
    }
}
