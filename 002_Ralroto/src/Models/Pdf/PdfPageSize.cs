using System;

namespace ralroto.Models.Pdf
{
    /// <summary>A page size in PDF points (1/72 inch).</summary>
    public readonly struct PdfPageSize
    {
        private const double PointsPerMillimeter = 72.0 / 25.4;
        /// <summary>Sizes closer than half a millimetre are taken as the same paper size.</summary>
        private const double SameSizeTolerance = 0.5 * PointsPerMillimeter;

        public PdfPageSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
        public double WidthMillimeters => Width / PointsPerMillimeter;
        public double HeightMillimeters => Height / PointsPerMillimeter;
        public bool IsLandscape => Width > Height;

        public static PdfPageSize FromMillimeters(double widthMillimeters, double heightMillimeters)
        {
            return new PdfPageSize(widthMillimeters * PointsPerMillimeter, heightMillimeters * PointsPerMillimeter);
        }

        /// <summary>The same sheet turned so that its longer side lies as asked.</summary>
        public PdfPageSize WithOrientation(bool isLandscape)
        {
            double shorter = Math.Min(Width, Height);
            double longer = Math.Max(Width, Height);
            return isLandscape ? new PdfPageSize(longer, shorter) : new PdfPageSize(shorter, longer);
        }

        public bool IsSameSize(PdfPageSize other)
        {
            return Math.Abs(Width - other.Width) <= SameSizeTolerance &&
                Math.Abs(Height - other.Height) <= SameSizeTolerance;
        }
    }
}
