/*
 * Models a 2D affine transform in the PDF row-vector convention, where a point (x, y) maps to (x·A
 * + y·C + E, x·B + y·D + F). Values are immutable, so every operation returns a new matrix. Then
 * chains transforms in the order they apply to a point. Invert undoes a transform and throws when
 * the transform flattens the plane.
 */
using System;
using System.Windows;

namespace ralroto.Services.Pdf
{
    internal struct PdfAffineMatrix
    {
        public PdfAffineMatrix(double a, double b, double c, double d, double e, double f)
        {
            A = a;
            B = b;
            C = c;
            D = d;
            E = e;
            F = f;
        }

        public static PdfAffineMatrix Identity
        {
            get { return new PdfAffineMatrix(1, 0, 0, 1, 0, 0); }
        }

        public double A { get; }
        public double B { get; }
        public double C { get; }
        public double D { get; }
        public double E { get; }
        public double F { get; }

        /// <summary>
        /// Positive angles turn counterclockwise when y points up. For example, 90 degrees gives
        /// (0, 1, -1, 0, 0, 0), which maps (1, 0) to (0, 1).
        /// </summary>
        public static PdfAffineMatrix CreateRotation(double degrees)
        {
            double radians = degrees * Math.PI / 180;
            double sin = Math.Sin(radians);
            double cos = Math.Cos(radians);
            return new PdfAffineMatrix(cos, sin, -sin, cos, 0, 0);
        }

        /// <summary>
        /// The result applies this matrix first and next second, so result.Transform(p) equals
        /// next.Transform(Transform(p)). For example, scale 2 followed by a translation of (5, 0)
        /// gives E = 5, not 10, because the translation is not scaled.
        /// </summary>
        public PdfAffineMatrix Then(PdfAffineMatrix next)
        {
            return new PdfAffineMatrix(
                A * next.A + B * next.C,
                A * next.B + B * next.D,
                C * next.A + D * next.C,
                C * next.B + D * next.D,
                E * next.A + F * next.C + next.E,
                E * next.B + F * next.D + next.F);
        }

        public Point Transform(Point point)
        {
            return new Point(
                point.X * A + point.Y * C + E,
                point.X * B + point.Y * D + F);
        }

        /// <summary>
        /// E and F are left out because moving a displacement does not change it. Only rotation,
        /// scale and shear apply.
        /// </summary>
        public Vector TransformVector(Vector vector)
        {
            return new Vector(
                vector.X * A + vector.Y * C,
                vector.X * B + vector.Y * D);
        }

        public PdfAffineMatrix Invert()
        {
            double determinant = A * D - B * C;
            // A determinant near zero means the transform collapses area, for example a zero width
            // or height, and then no inverse exists.
            if (Math.Abs(determinant) < 1e-12)
            {
                throw new InvalidOperationException("The matrix cannot be inverted.");
            }
            return new PdfAffineMatrix(
                D / determinant,
                -B / determinant,
                -C / determinant,
                A / determinant,
                (C * F - D * E) / determinant,
                (B * E - A * F) / determinant);
        }
    }
}
