/*
 * Checks where and how big a code may be on a drawing sheet and turns its corner and offsets into
 * a position in millimetres. Validate is the shared rule set that DrawingCodeImageService.Create
 * also calls. GetOriginMm re-validates the code and fits the code's rotated size against the
 * sheet.
 */
using System;
using System.Drawing;
using ralroto.Models.Drawings;

namespace ralroto.Services.Drawings
{
    internal static class DrawingCodeLayoutService
    {
        /// <summary>
        /// Ranges are inclusive, and NaN or infinite numbers fail them. Undefined enum values are
        /// rejected so that later switches on the corner or sheet mode never see them.
        /// </summary>
        public static void Validate(DrawingCodeDefinition code)
        {
            if (code == null || code.Id == Guid.Empty)
                throw new ArgumentException("[CODELAY-001] A code must have a valid identifier.");
            if (string.IsNullOrWhiteSpace(code.Name) || string.IsNullOrWhiteSpace(code.PropertyName))
                throw new ArgumentException("[CODELAY-002] Enter a code name and select a drawing property.");
            if (!DrawingCodeImageService.IsSupported(code.Format))
                throw new ArgumentException("[CODELAY-003] Select a supported QR/barcode format.");
            if (!IsInRange(code.WidthMm, 1, 1000) || !IsInRange(code.HeightMm, 1, 1000))
                throw new ArgumentException("[CODELAY-004] Code width and height must be between 1 and 1000 mm.");
            if (!IsInRange(code.OffsetXMm, 0, 10000) || !IsInRange(code.OffsetYMm, 0, 10000))
                throw new ArgumentException("[CODELAY-005] X/Y offsets must be between 0 and 10000 mm.");
            if (!Enum.IsDefined(typeof(DrawingCodeCorner), code.Corner) || !Enum.IsDefined(typeof(DrawingCodeSheets), code.Sheets))
                throw new ArgumentException("[CODELAY-006] Select a corner and a sheet placement mode.");
            // The tolerance stops rounding noise in millimetre values from rejecting a square
            // code.
            if (DrawingCodeImageService.IsSquare(code.Format) && Math.Abs(code.WidthMm - code.HeightMm) > 0.0001)
                throw new ArgumentException("[CODELAY-007] QR, Data Matrix and Aztec codes require equal width and height.");
        }

        /// <summary>
        /// The sheet index is zero-based, so FromSecond matches every index from 1 upward.
        /// </summary>
        public static bool IsTargetSheet(DrawingCodeSheets sheets, int index)
        {
            if (index < 0) throw new ArgumentOutOfRangeException("index");
            switch (sheets)
            {
                case DrawingCodeSheets.First: return index == 0;
                case DrawingCodeSheets.All: return true;
                case DrawingCodeSheets.FromSecond: return index > 0;
                default: throw new ArgumentOutOfRangeException("sheets");
            }
        }

        /// <summary>
        /// The Y coordinate grows toward the top of the sheet, so top corners are measured down
        /// from the sheet height. For a 25 × 25 mm code on a 297 × 210 mm sheet with 10 mm offsets,
        /// TopRight gives (262, 175) and BottomLeft gives (10, 10).
        /// </summary>
        public static PointF GetOriginMm(DrawingCodeDefinition code, double sheetWidthMm, double sheetHeightMm)
        {
            Validate(code);
            SizeF size = GetSizeMm(code);
            // The fit check uses the size after rotation, and it allows 0.0001 mm of overshoot to
            // absorb floating-point error.
            if (!IsInRange(sheetWidthMm, 1, 100000) || !IsInRange(sheetHeightMm, 1, 100000) ||
                size.Width + code.OffsetXMm > sheetWidthMm + 0.0001 || size.Height + code.OffsetYMm > sheetHeightMm + 0.0001)
                throw new ArgumentException("[CODELAY-008] The code and its offsets do not fit inside this sheet.");
            bool right = code.Corner == DrawingCodeCorner.BottomRight || code.Corner == DrawingCodeCorner.TopRight;
            bool top = code.Corner == DrawingCodeCorner.TopLeft || code.Corner == DrawingCodeCorner.TopRight;
            return new PointF((float)(right ? sheetWidthMm - code.OffsetXMm - size.Width : code.OffsetXMm),
                (float)(top ? sheetHeightMm - code.OffsetYMm - size.Height : code.OffsetYMm));
        }

        public static SizeF GetSizeMm(DrawingCodeDefinition code)
        {
            return code.Rotate90 ? new SizeF((float)code.HeightMm, (float)code.WidthMm) : new SizeF((float)code.WidthMm, (float)code.HeightMm);
        }

        /// <summary>
        /// A null code or a linear format is left unchanged; for square formats the width wins,
        /// which keeps the code valid for the equal-size rule.
        /// </summary>
        public static void SynchronizeSquareSize(DrawingCodeDefinition code)
        {
            if (code != null && DrawingCodeImageService.IsSquare(code.Format)) code.HeightMm = code.WidthMm;
        }

        private static bool IsInRange(double value, double minimum, double maximum)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value) && value >= minimum && value <= maximum;
        }
    }
}
