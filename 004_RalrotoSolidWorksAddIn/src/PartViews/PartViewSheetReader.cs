/*
 * Builds a snapshot of the active drawing sheet for placing views: the sheet's full rectangle, a
 * list of rectangles already taken by views, notes and tables, and the total free area left over.
 * Read walks the views of the current sheet in order and passes each one's annotations to
 * ReadAnnotations, which turns tables into rectangles through GetTableBounds and GetColumnRange.
 * The free area is the summed area of the regions PartViewLayoutPlanner.GetFreeRegions finds
 * around the occupied list, so Occupied must be complete before that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Ralroto.SolidWorksAddIn.BomPreview;

namespace Ralroto.SolidWorksAddIn.PartViews
{
    internal static class PartViewSheetReader
    {
        public static PartViewSheetSnapshot Read(DrawingDoc drawing)
        {
            var sheet = drawing.GetCurrentSheet() as Sheet;
            if (sheet == null)
                throw new InvalidOperationException("[PARTSHEET-001] The active sheet is unavailable.");
            double width = 0, height = 0;
            sheet.GetSize(ref width, ref height);
            // The sheet rectangle runs from the origin to the width and height that GetSize wrote
            // back.
            var result = new PartViewSheetSnapshot { Sheet = new SheetRegion(0, 0, width, height) };
            // In SolidWorks the first view is the sheet itself, so only its sheet-level notes and
            // tables are recorded, never its outline, which would cover the whole sheet and leave
            // no free area.
            var mainView = drawing.GetFirstView() as View;
            if (mainView == null)
                throw new InvalidOperationException("[PARTSHEET-002] The drawing sheet could not be inspected.");
            ReadAnnotations(mainView, result.Occupied);
            for (var view = mainView.GetNextView() as View; view != null; view = view.GetNextView() as View)
            {
                result.Occupied.Add(SheetRegion.FromOutline(view.GetOutline()));
                ReadAnnotations(view, result.Occupied);
            }
            // Runs only after every view and annotation has been added, since the free regions are
            // derived from the complete Occupied list.
            result.FreeArea = PartViewLayoutPlanner.GetFreeRegions(result.Sheet, result.Occupied, 0d).Sum(region => region.Area);
            return result;
        }

        private static void ReadAnnotations(View view, List<SheetRegion> occupied)
        {
            // Entries that are not notes, and notes whose text is empty or only whitespace, are
            // skipped and take no space.
            if (view.GetNotes() is Array notes)
            {
                foreach (var item in notes)
                {
                    var note = item as Note;
                    if (note != null && !string.IsNullOrWhiteSpace(note.GetText()))
                        occupied.Add(SheetRegion.FromOutline(note.GetExtent(), true));
                }
            }

            if (!(view.GetTableAnnotations() is Array tables))
                return;
            foreach (var item in tables)
            {
                var table = item as TableAnnotation;
                // Entries that are not tables, and tables whose visible size comes out as zero,
                // yield null and add nothing.
                var bounds = table == null ? null : GetTableBounds(table);
                if (bounds != null)
                    occupied.Add(bounds);
            }
        }

        private static SheetRegion GetTableBounds(TableAnnotation table)
        {
            var position = table.GetAnnotation().GetPosition() as double[];
            if (position == null || position.Length < 2)
                throw new InvalidOperationException("[PARTSHEET-003] A table position is unavailable.");
            int index = 0, count = 0, start = 0, end = 0;
            // The split result decides how the table is divided: a value of 1 is handed on to the
            // row selection, while only a value of 2 narrows the columns in GetColumnRange; start
            // and end give the piece's range.
            int split = table.GetSplitInformation(ref index, ref count, ref start, ref end);
            var drawnRows = BomTablePieceLayout.GetDrawnRows(
                table.TotalRowCount,
                table.GetHeaderCount(),
                table.GetHeaderStyle() == (int)swTableHeaderStyles_e.swTableHeader_Bottom,
                split == 1,
                start,
                end);
            var width = GetColumnRange(table.TotalColumnCount, split, start, end)
                .Where(column => !table.get_ColumnHidden(column)).Sum(column => table.GetColumnWidth(column));
            // Hidden rows and columns are left out, so a table with every row hidden has height 0
            // and is dropped below.
            var height = drawnRows.Where(row => !table.get_RowHidden(row)).Sum(row => table.GetRowHeight(row));
            if (width <= 0 || height <= 0)
                return null;
            // The anchor decides which corner the position gives: types 1 and 3 anchor the left
            // edge, and types 1 and 2 the top. A table 100 wide anchored on the right at X 300
            // therefore starts at X 200.
            bool isLeftAnchor = table.AnchorType == (int)swBOMConfigurationAnchorType_e.swBOMConfigurationAnchor_TopLeft
                || table.AnchorType == (int)swBOMConfigurationAnchorType_e.swBOMConfigurationAnchor_BottomLeft;
            bool isTopAnchor = table.AnchorType == (int)swBOMConfigurationAnchorType_e.swBOMConfigurationAnchor_TopLeft
                || table.AnchorType == (int)swBOMConfigurationAnchorType_e.swBOMConfigurationAnchor_TopRight;
            // A top anchor gives the top edge, so Y is the position minus the height: a table 40
            // high anchored at the top at Y 250 gets Y 210.
            return new SheetRegion(isLeftAnchor ? position[0] : position[0] - width, isTopAnchor ? position[1] - height : position[1], width, height);
        }

        private static IEnumerable<int> GetColumnRange(int count, int direction, int start, int end)
        {
            // Only a column split whose end is at or after its start narrows the range; start is
            // clamped to 0 and end to the last column. For 5 columns, start 1 and end 10 give
            // Range(1, 4), which is columns 1 to 4.
            return direction != 2 || end < start
                ? Enumerable.Range(0, count)
                : Enumerable.Range(Math.Max(0, start), Math.Max(0, Math.Min(count - 1, end) - Math.Max(0, start) + 1));
        }
    }
}
