/*
 * Copies the visible part of a table into a TableExportData snapshot that the exporters can use
 * without touching the live table. Create picks the visible columns in display order and the
 * visible rows, optionally limited to the selection and filtered by isRowExcluded. It fills one
 * TableExportCell per row and column. SetImagesAsync runs afterwards and adds images to the cells
 * that CreateRow marked as exported.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using ralroto.Models.Export;
using ralroto.Models.Tables;

namespace ralroto.Services.Export
{
    internal static class TableExportSnapshotService
    {
        internal static TableExportData Create(
            TableState table,
            bool selectedOnly,
            Func<int, int, Color> getBackground,
            Func<int, bool> isRowExcluded = null)
        {
            if (table == null) throw new ArgumentNullException("table");
            var selected = new System.Collections.Generic.HashSet<TableCell>(
                table.SelectedCells.Where(cell => cell.OwningRow.Visible && cell.OwningColumn.Visible));
            var selectedColumns = new System.Collections.Generic.HashSet<int>(
                selected.Select(cell => cell.ColumnIndex));
            var selectedRows = new System.Collections.Generic.HashSet<int>(
                selected.Select(cell => cell.RowIndex));
            // With selectedOnly, the export covers every row and column that holds at least one
            // selected cell. Example: selecting row 2 column A and row 5 column C exports rows 2
            // and 5 with columns A and C, and the cells at row 2 column C and row 5 column A come
            // out blank.
            var columns = table.Columns
                .Where(column => column.Visible && (!selectedOnly || selectedColumns.Contains(column.Index)))
                .OrderBy(column => column.DisplayIndex)
                .ToArray();
            var rows = table.Rows.Where(row => row.Visible &&
                (!selectedOnly || selectedRows.Contains(row.Index)) &&
                (isRowExcluded == null || !isRowExcluded(row.Index)));
            var data = new TableExportData();
            data.Headers.AddRange(columns.Select(column => column.HeaderText));
            data.ColumnWidths.AddRange(columns.Select(column => column.Width));
            foreach (var row in rows)
            {
                data.Rows.Add(CreateRow(row, columns, selectedOnly, selected, getBackground));
                // A row without its own height takes the table's default, keeping RowHeights
                // one-to-one with Rows.
                data.RowHeights.Add(row.Height ?? table.RowHeight);
            }
            return data;
        }

        private static System.Collections.Generic.List<TableExportCell> CreateRow(
            TableRow row,
            TableColumn[] columns,
            bool selectedOnly,
            System.Collections.Generic.HashSet<TableCell> selected,
            Func<int, int, Color> getBackground)
        {
            var values = new System.Collections.Generic.List<TableExportCell>();
            foreach (var column in columns)
            {
                var cell = row.Cells[column.Index];
                // Unselected cells in a selectedOnly export keep their place but get empty text,
                // no background and source indices of -1, which SetImagesAsync uses to skip them.
                var isExported = !selectedOnly || selected.Contains(cell);
                values.Add(new TableExportCell
                {
                    Value = isExported ? Convert.ToString(cell.Value) : "",
                    SourceRowIndex = isExported ? row.Index : -1,
                    SourceColumnIndex = isExported ? column.Index : -1,
                    Background = isExported && getBackground != null
                        ? getBackground(row.Index, column.Index)
                        : Color.Empty
                });
            }
            return values;
        }

        internal static async Task<bool> SetImagesAsync(
            TableExportData data,
            Func<int, int, Task<byte[]>> getImage,
            Func<bool> reportProgress)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (getImage == null) throw new ArgumentNullException("getImage");
            foreach (var row in data.Rows)
            {
                // Cancellation is checked once per row, so returning false leaves earlier rows
                // with images and later rows without them.
                if (reportProgress != null && !reportProgress()) return false;
                foreach (var cell in row)
                {
                    if (cell.SourceRowIndex < 0 || cell.SourceColumnIndex < 0) continue;
                    // Images are fetched one at a time, and each is awaited before the next one is
                    // requested.
                    cell.Image = await getImage(cell.SourceRowIndex, cell.SourceColumnIndex);
                }
            }
            return true;
        }
    }
}
