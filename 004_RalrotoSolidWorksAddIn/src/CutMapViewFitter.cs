/*
 * Scales and positions a drawing view so it fits inside its cell, above the space reserved for the
 * label. The view is taken off sheet scale and its current outline is measured. The current scale
 * is multiplied by whichever factor is smaller: the one that makes the outline fill 82% of the
 * cell width, or the one that fills 82% of the usable height. The result is clamped between 0.002
 * and 1, and the view is centered in the part of the cell above the label. A COM error only logs a
 * warning.
 */
using System.Runtime.InteropServices;

namespace Ralroto.SolidWorksAddIn {
    internal static class CutMapViewFitter {
        private const double ViewFill = 0.82;
        private const double MinimumUsableHeightRatio = 0.3;
        private const double MaximumScaleDecimal = 1.0;
        private const double MinimumScaleDecimal = 0.002;
        private const double MinimumOutlineSize = 1e-10;

        public static void SetFitToCell(
            SolidWorks.Interop.sldworks.View view,
            CutMapCell cell,
            double reservedLabelHeight) {
            try {
                view.UseSheetScale = 0;
                SetScale(view, cell, reservedLabelHeight);
                // The position is set after scaling. Shifting up by half the reservation centers
                // the view in the space left above the label.
                view.Position = new double[] { cell.CenterX, cell.CenterY + reservedLabelHeight * 0.5 };
            } catch (COMException error) {
                AddInDiagnosticsLog.WriteWarning(
                    "VIEWFIT-001",
                    "Drawing view was not fitted into its cell. " + error.Message);
            }
        }

        private static void SetScale(
            SolidWorks.Interop.sldworks.View view,
            CutMapCell cell,
            double reservedLabelHeight) {
            double width;
            double height;

            if (!TryGetOutlineSize(view, out width, out height)) {
                return;
            }

            // The outline was measured at the current scale, so multiplying that scale by the
            // ratio of target size to measured size gives the fitting scale. A non-positive scale
            // is treated as 1.
            double currentScale = view.ScaleDecimal;

            if (currentScale <= 0) {
                currentScale = 1.0;
            }

            // Example: an outline of 0.2 × 0.05 in a 0.1 × 0.06 cell with 0.021 reserved gives a
            // width factor of 0.082 / 0.2 = 0.41 and a height factor of 0.039 × 0.82 / 0.05 ≈
            // 0.64, so the scale is multiplied by 0.41.
            double fitFactor = System.Math.Min(
                cell.Width * ViewFill / width,
                GetUsableHeight(cell, reservedLabelHeight) * ViewFill / height);

            view.ScaleDecimal = System.Math.Max(
                MinimumScaleDecimal,
                System.Math.Min(MaximumScaleDecimal, currentScale * fitFactor));
        }

        private static double GetUsableHeight(CutMapCell cell, double reservedLabelHeight) {
            // At least 30% of the cell height stays available to the view, however large the label
            // reservation is.
            return System.Math.Max(cell.Height * MinimumUsableHeightRatio, cell.Height - reservedLabelHeight);
        }

        private static bool TryGetOutlineSize(SolidWorks.Interop.sldworks.View view, out double width, out double height) {
            width = 0;
            height = 0;
            System.Array outline = view.GetOutline() as System.Array;

            // The outline holds two corners as x1, y1, x2, y2. Rejecting near-zero sizes keeps
            // SetScale from dividing by zero.
            if (outline == null || outline.Length < 4) {
                return false;
            }

            width = System.Math.Abs(System.Convert.ToDouble(outline.GetValue(2)) - System.Convert.ToDouble(outline.GetValue(0)));
            height = System.Math.Abs(System.Convert.ToDouble(outline.GetValue(3)) - System.Convert.ToDouble(outline.GetValue(1)));
            return width > MinimumOutlineSize && height > MinimumOutlineSize;
        }
    }
}
