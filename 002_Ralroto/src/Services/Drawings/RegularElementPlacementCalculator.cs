/*
 * Converts between a placement stored as offsets from a chosen sheet corner and an absolute point
 * in millimetres measured from the sheet's bottom-left. Right corners measure X from the right
 * edge, and top corners measure Y from the top edge. Both directions of the conversion use the
 * same two corner tests, so they stay consistent.
 */
using ralroto.Models.Drawings;

namespace ralroto.Services.Drawings
{
    internal static class RegularElementPlacementCalculator
    {
        public static void GetSheetPoint(RegularElementPlacement placement, double sheetWidthMm, double sheetHeightMm,
            out double xMm, out double yMm)
        {
            xMm = IsRightCorner(placement.Corner) ? sheetWidthMm - placement.OffsetXMm : placement.OffsetXMm;
            yMm = IsTopCorner(placement.Corner) ? sheetHeightMm - placement.OffsetYMm : placement.OffsetYMm;
        }

        public static RegularElementPlacement CreateFromSheetPoint(
            RegularElementPlacement template, RegularElementCorner corner, double xMm, double yMm,
            double sheetWidthMm, double sheetHeightMm)
        {
            var result = template.Clone();
            result.Corner = corner;
            result.OffsetXMm = IsRightCorner(corner) ? sheetWidthMm - xMm : xMm;
            result.OffsetYMm = IsTopCorner(corner) ? sheetHeightMm - yMm : yMm;
            return result;
        }

        /// <summary>
        /// The element keeps the same sheet point when its corner changes. Example on a 420 × 297
        /// sheet: an offset of (20, 10) from BottomRight is the point (400, 10), which becomes an
        /// offset of (400, 287) from TopLeft.
        /// </summary>
        public static RegularElementPlacement ChangeCorner(RegularElement element, RegularElementCorner corner)
        {
            double xMm, yMm;
            GetSheetPoint(element.Placement, element.SourceSheetWidthMm, element.SourceSheetHeightMm, out xMm, out yMm);
            return CreateFromSheetPoint(element.Placement, corner, xMm, yMm,
                element.SourceSheetWidthMm, element.SourceSheetHeightMm);
        }

        private static bool IsRightCorner(RegularElementCorner corner)
        {
            return corner == RegularElementCorner.BottomRight || corner == RegularElementCorner.TopRight;
        }

        private static bool IsTopCorner(RegularElementCorner corner)
        {
            return corner == RegularElementCorner.TopLeft || corner == RegularElementCorner.TopRight;
        }
    }
}
