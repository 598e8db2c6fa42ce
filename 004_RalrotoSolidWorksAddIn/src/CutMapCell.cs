/*
 * Immutable value describing one rectangular cell of the cut map grid: its center point and its
 * width and height, in the sheet units that Sheet.GetSize reports.
 */
namespace Ralroto.SolidWorksAddIn {
    internal struct CutMapCell {
        public CutMapCell(double centerX, double centerY, double width, double height) {
            CenterX = centerX;
            CenterY = centerY;
            Width = width;
            Height = height;
        }
        public double CenterX {
            get;
        }

        public double CenterY {
            get;
        }

        public double Width {
            get;
        }

        public double Height {
            get;
        }
    }
}
