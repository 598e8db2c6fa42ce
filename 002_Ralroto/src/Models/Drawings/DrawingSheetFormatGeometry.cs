/*
 * Maps a sheet size to a two-element array of its long and short sides, in meters, matching the
 * ISO 216 A sizes. Any value that is not A0 to A3 gets the A4 size.
 */
namespace ralroto.Models.Drawings
{
    internal static class DrawingSheetFormatGeometry
    {
        public static double[] GetSize(DrawingSheetFormat format)
        {
            switch (format)
            {
                case DrawingSheetFormat.A0: return new[] { 1.189, 0.841 };
                case DrawingSheetFormat.A1: return new[] { 0.841, 0.594 };
                case DrawingSheetFormat.A2: return new[] { 0.594, 0.420 };
                case DrawingSheetFormat.A3: return new[] { 0.420, 0.297 };
                default: return new[] { 0.297, 0.210 };
            }
        }
    }
}
