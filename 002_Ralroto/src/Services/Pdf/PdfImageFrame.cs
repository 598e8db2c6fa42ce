/*
 * Describes an image placed on a page in absolute units: an origin X, Y, a width and height, and a
 * rotation about that origin. GetImageMatrix maps the unit square onto the page. GetCorners uses
 * that matrix to find the rotated outline. Contains reverses the translation and rotation to
 * hit-test a point.
 */
using System.Collections.Generic;
using System.Windows;

namespace ralroto.Services.Pdf
{
    internal struct PdfImageFrame
    {
        public PdfImageFrame(double x, double y, double width, double height, double rotationDegrees)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            RotationDegrees = rotationDegrees;
        }

        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }
        public double RotationDegrees { get; }

        /// <summary>
        /// The order is scale, then rotate, then translate, so the image pivots around its (X, Y)
        /// corner rather than its center. For example, with width 2, height 1 and 90 degrees, unit
        /// corner (1, 0) becomes (2, 0), then (0, 2), then (X, Y + 2).
        /// </summary>
        public PdfAffineMatrix GetImageMatrix()
        {
            var matrix = new PdfAffineMatrix(Width, 0, 0, Height, 0, 0);
            matrix = matrix.Then(PdfAffineMatrix.CreateRotation(RotationDegrees));
            return matrix.Then(new PdfAffineMatrix(1, 0, 0, 1, X, Y));
        }

        public IReadOnlyList<Point> GetCorners()
        {
            PdfAffineMatrix matrix = GetImageMatrix();
            return new[]
            {
                matrix.Transform(new Point(0, 0)),
                matrix.Transform(new Point(0, 1)),
                matrix.Transform(new Point(1, 1)),
                matrix.Transform(new Point(1, 0))
            };
        }

        public bool Contains(Point point)
        {
            // The inverse leaves out the scaling step. The local point therefore stays in page
            // units and is compared against Width and Height rather than against 0..1.
            PdfAffineMatrix inverse = new PdfAffineMatrix(1, 0, 0, 1, -X, -Y)
                .Then(PdfAffineMatrix.CreateRotation(-RotationDegrees));
            Point local = inverse.Transform(point);
            return local.X >= 0 && local.X <= Width && local.Y >= 0 && local.Y <= Height;
        }
    }
}
