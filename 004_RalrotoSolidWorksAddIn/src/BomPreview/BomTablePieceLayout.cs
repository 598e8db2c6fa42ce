/*
 * Computes sheet coordinates for the cells of one drawn piece of a BOM table that may be split
 * horizontally. The constructor turns the anchor point and type into a top-left corner using the
 * total column width and the height of the drawn rows only. A cell's bounds are found by adding
 * the widths of the columns before it and subtracting the heights of the drawn rows above it,
 * since Y grows upward. GetDrawnRows decides which table rows a piece shows and in what order,
 * header included.
 */
namespace Ralroto.SolidWorksAddIn.BomPreview
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal sealed class BomTablePieceLayout
    {
        /// <summary>
        /// Any anchor type other than these three is treated as right and bottom.
        /// </summary>
        private const int TopLeftAnchor = 1;
        private const int TopRightAnchor = 2;
        private const int BottomLeftAnchor = 3;

        private readonly double[] _columnWidths;
        private readonly double[] _rowHeights;
        private readonly int[] _drawnRows;
        private readonly double _left;
        private readonly double _top;

        public BomTablePieceLayout(
            double anchorX,
            double anchorY,
            int anchorType,
            double[] columnWidths,
            double[] rowHeights,
            int[] drawnRows)
        {
            this._columnWidths = columnWidths ?? throw new ArgumentNullException(nameof(columnWidths));
            this._rowHeights = rowHeights ?? throw new ArgumentNullException(nameof(rowHeights));
            this._drawnRows = drawnRows ?? throw new ArgumentNullException(nameof(drawnRows));
            double width = this._columnWidths.Sum();
            double height = this._drawnRows.Sum(row => this._rowHeights[row]);
            bool isLeftAnchor = anchorType == TopLeftAnchor || anchorType == BottomLeftAnchor;
            bool isTopAnchor = anchorType == TopLeftAnchor || anchorType == TopRightAnchor;
            // Example: anchor (100, 50), bottom-right, widths [10, 20] and two drawn rows of
            // height 5 give left 70 and top 60.
            this._left = isLeftAnchor ? anchorX : anchorX - width;
            this._top = isTopAnchor ? anchorY : anchorY + height;
        }

        /// <summary>
        /// Row is an index in the full table, not a position within this piece.
        /// </summary>
        public bool ContainsRow(int row)
        {
            return Array.IndexOf(this._drawnRows, row) >= 0;
        }

        /// <summary>
        /// Example: drawn rows [0, 5, 6] all of height 4 and top 60; for row 6 the top is 52 and
        /// the rectangle's bottom is 48. A row outside the piece subtracts every drawn row, so
        /// callers check ContainsRow first.
        /// </summary>
        public SheetRectangle GetCellBounds(int row, int column)
        {
            double left = this._left;
            for (int index = 0; index < column; index++)
            {
                left += this._columnWidths[index];
            }

            double top = this._top;
            foreach (int drawnRow in this._drawnRows)
            {
                if (drawnRow == row)
                {
                    break;
                }

                top -= this._rowHeights[drawnRow];
            }

            double height = this._rowHeights[row];
            return new SheetRectangle(left, top - height, this._columnWidths[column], height);
        }

        /// <summary>
        /// If the table is not split or the range is empty, all rows from 0 to rowCount-1 are
        /// returned, and none when rowCount is negative. Otherwise the range is clamped to the
        /// table and header rows not already in it are added: before the range when the header is
        /// at the top, after it when it is at the bottom. Example: 10 rows, one header at the top,
        /// range 4..6 gives [0, 4, 5, 6].
        /// </summary>
        public static int[] GetDrawnRows(
            int rowCount,
            int headerCount,
            bool isHeaderAtBottom,
            bool isSplitHorizontally,
            int rangeStart,
            int rangeEnd)
        {
            if (!isSplitHorizontally || rangeEnd < rangeStart)
            {
                return Enumerable.Range(0, Math.Max(0, rowCount)).ToArray();
            }

            int start = Math.Max(0, rangeStart);
            int end = Math.Min(rowCount - 1, rangeEnd);
            List<int> range = Enumerable.Range(start, Math.Max(0, end - start + 1)).ToList();
            List<int> header = GetHeaderRows(rowCount, headerCount, isHeaderAtBottom)
                .Where(row => !range.Contains(row))
                .ToList();

            return isHeaderAtBottom
                ? range.Concat(header).ToArray()
                : header.Concat(range).ToArray();
        }

        /// <summary>
        /// The header count is clamped to 0..rowCount. A bottom header takes the last rows, so 10
        /// rows with 2 headers give rows 8 and 9.
        /// </summary>
        private static IEnumerable<int> GetHeaderRows(int rowCount, int headerCount, bool isHeaderAtBottom)
        {
            int count = Math.Max(0, Math.Min(headerCount, rowCount));
            return isHeaderAtBottom
                ? Enumerable.Range(rowCount - count, count)
                : Enumerable.Range(0, count);
        }
    }
}
