/*
 * Divides a sheet into a grid of equal cells inside a fixed margin on every side. The column and
 * row counts are the number of whole target-size cells that fit, with at least one of each. The
 * cells are then stretched to fill the usable area exactly, and they are numbered row by row
 * starting at the top-left.
 */
namespace Ralroto.SolidWorksAddIn {
    internal sealed class CutMapLayout {
        private const double MarginX = 0.015;
        private const double MarginY = 0.015;
        private const double TargetCellWidth = 0.1;
        private const double TargetCellHeight = 0.055;

        private readonly double _sheetHeight;
        private readonly double _cellWidth;
        private readonly double _cellHeight;
        private readonly int _columns;

        public CutMapLayout(double sheetWidth, double sheetHeight) {
            _sheetHeight = sheetHeight;
            _columns = GetCellCount(sheetWidth, MarginX, TargetCellWidth);
            int rows = GetCellCount(sheetHeight, MarginY, TargetCellHeight);
            _cellWidth = GetUsableSize(sheetWidth, MarginX) / _columns;
            _cellHeight = GetUsableSize(sheetHeight, MarginY) / rows;
            CellCount = _columns * rows;
        }

        public int CellCount { get; }

        /// <summary>
        /// Y is counted down from the top edge of the sheet. Example: a 0.297 × 0.21 sheet gives 2
        /// columns 0.1335 wide and 3 rows 0.06 high, so index 3 is column 1, row 1, centered at
        /// (0.21525, 0.105).
        /// </summary>
        public CutMapCell GetCell(int index) {
            int column = index % _columns;
            int row = index / _columns;

            return new CutMapCell(
                MarginX + _cellWidth * (column + 0.5),
                _sheetHeight - MarginY - _cellHeight * (row + 0.5),
                _cellWidth,
                _cellHeight);
        }

        private static int GetCellCount(double sheetSize, double margin, double targetCellSize) {
            // At least one cell per axis, even when the margins leave less than one target size.
            return System.Math.Max(1, (int)(GetUsableSize(sheetSize, margin) / targetCellSize));
        }

        private static double GetUsableSize(double sheetSize, double margin) {
            return sheetSize - margin * 2;
        }
    }
}
