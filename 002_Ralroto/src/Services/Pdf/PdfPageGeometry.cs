/*
 * Converts between PDF page coordinates and display coordinates for a page with a given box and
 * quarter-turn rotation, scaled to fit a target size and centred in it. The page-to-display matrix
 * is the inverse of the rotation mapping followed by the fit. ToPageVector maps offsets back the
 * other way.
 */
using System;
using System.Windows;
using ralroto.Models.Pdf;

namespace ralroto.Services.Pdf
{
    internal sealed class PdfPageGeometry
    {
        private readonly PdfAffineMatrix _displayToPage;
        private readonly PdfAffineMatrix _pageToDisplay;

        public PdfPageGeometry(
            double left,
            double bottom,
            double right,
            double top,
            int rotation,
            PdfPageSize? targetSize)
        {
            _displayToPage = CreateDisplayToPage(
                left,
                bottom,
                right,
                top,
                rotation,
                out PdfPageSize visibleSize);
            // The fit keeps the aspect ratio. A visible size of 600x800 in a 300x300 target gives
            // Scale = min(0.5, 0.375) = 0.375, a 225x300 page and a horizontal margin of (300 -
            // 225) / 2 = 37.5.
            DisplaySize = targetSize ?? visibleSize;
            Scale = Math.Min(DisplaySize.Width / visibleSize.Width, DisplaySize.Height / visibleSize.Height);

            PdfAffineMatrix fit = new PdfAffineMatrix(
                Scale,
                0,
                0,
                Scale,
                (DisplaySize.Width - (visibleSize.Width * Scale)) / 2,
                (DisplaySize.Height - (visibleSize.Height * Scale)) / 2);
            _pageToDisplay = _displayToPage.Invert().Then(fit);
        }

        public PdfPageSize DisplaySize { get; }

        public double Scale { get; }

        public Point ToDisplay(Point pagePoint)
        {
            return _pageToDisplay.Transform(pagePoint);
        }

        public Vector ToPageVector(Vector displayVector)
        {
            // Dividing by Scale undoes the fit before the rotation mapping. The fit's centring
            // offset is not applied here.
            return _displayToPage.TransformVector(displayVector / Scale);
        }

        /// <summary>
        /// Rotation codes 1 and 3 are quarter turns, so width and height swap: a 612x792 box
        /// becomes 792x612. Any code other than 1, 2 or 3 is handled as unrotated and shifts only
        /// by the box's lower-left corner.
        /// </summary>
        public static PdfAffineMatrix CreateDisplayToPage(
            double left,
            double bottom,
            double right,
            double top,
            int rotation,
            out PdfPageSize displaySize)
        {
            double width = right - left;
            double height = top - bottom;
            switch (rotation)
            {
                case 1:
                    displaySize = new PdfPageSize(height, width);
                    return new PdfAffineMatrix(0, 1, -1, 0, right, bottom);
                case 2:
                    displaySize = new PdfPageSize(width, height);
                    return new PdfAffineMatrix(-1, 0, 0, -1, right, top);
                case 3:
                    displaySize = new PdfPageSize(height, width);
                    return new PdfAffineMatrix(0, -1, 1, 0, left, top);
                default:
                    displaySize = new PdfPageSize(width, height);
                    return new PdfAffineMatrix(1, 0, 0, 1, left, bottom);
            }
        }
    }
}
