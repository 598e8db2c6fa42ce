/*
 * Holds a sheet rectangle in millimetres, converts it to sketch units by dividing by the sheet
 * scale, and compares two rectangles within a tolerance.
 */
using System;

namespace Ralroto.SolidWorksAddIn.BomPreview
{
    /// <summary>
    /// A printed-sheet rectangle in millimetres with the top-left corner as origin.
    /// </summary>
    internal struct SheetRectangle
    {
        public SheetRectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }

        public SheetRectangle ToSheetSketch(double sheetScale)
        {
            // A zero or negative scale returns the rectangle unchanged instead of dividing; scale
            // 2 turns a 100 mm width into 50.
            if (sheetScale <= 0)
            {
                return this;
            }

            return new SheetRectangle(
                X / sheetScale, Y / sheetScale, Width / sheetScale, Height / sheetScale);
        }

        public bool IsCloseTo(SheetRectangle other, double tolerance)
        {
            // Each of the four values must be within the tolerance, with the boundary itself
            // counting as close.
            return Math.Abs(X - other.X) <= tolerance
                && Math.Abs(Y - other.Y) <= tolerance
                && Math.Abs(Width - other.Width) <= tolerance
                && Math.Abs(Height - other.Height) <= tolerance;
        }
    }
}
