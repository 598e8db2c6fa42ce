/*
 * Builds the temporary .xlsx workbook from a table snapshot with ClosedXML. Write puts the headers
 * in row 1 and the data from row 2 on, then formats the sheet, and places images last so they are
 * sized against the final column widths and row heights. Sizes move between screen pixels and
 * Excel units: one column width unit is taken as DefaultDigitWidth pixels plus ColumnWidthPadding,
 * and row heights are in points at 96 pixels per inch. Text heights are measured with WPF
 * FormattedText so that rows with wrapped cells are made tall enough.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ClosedXML.Excel;
using ralroto.Models.Export;

namespace ralroto.Services.Export
{
    internal static class TableWorkbookWriter
    {
        /// <summary>
        /// 96 pixels per inch over 72 points per inch, about 1.333, so a 48 px row is 36 pt.
        /// </summary>
        private const double PixelsPerPoint = 96.0 / 72.0;
        private const int DefaultDigitWidth = 7;
        private const int ImagePadding = 3;
        private const int DefaultImageRowHeight = 48;
        private const int ColumnWidthPadding = 5;

        internal static bool Write(
            TableExportData data,
            string path,
            Func<bool> reportProgress)
        {
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.Worksheets.Add("Table");
                for (var column = 0; column < data.Headers.Count; column++)
                    sheet.Cell(1, column + 1).SetValue(data.Headers[column] ?? "");
                for (var row = 0; row < data.Rows.Count; row++)
                {
                    // Cancellation is checked before each row, and returning false drops the
                    // workbook without saving it.
                    if (reportProgress != null && !reportProgress()) return false;
                    WriteRow(sheet, data, row);
                }
                FormatSheet(sheet, data);
                WriteImages(sheet, data);
                workbook.SaveAs(path);
            }
            return true;
        }

        private static void WriteRow(IXLWorksheet sheet, TableExportData data, int row)
        {
            for (var column = 0; column < data.Headers.Count; column++)
            {
                var cell = data.Rows[row][column];
                var target = sheet.Cell(row + 2, column + 1);
                // The text format keeps values such as 007 or 1/2 as entered instead of converting
                // them to numbers or dates.
                target.Style.NumberFormat.Format = "@";
                // A cell with an image gets no text, so no text shows under the picture.
                target.SetValue(cell.Image == null || cell.Image.Length == 0 ? cell.Value ?? "" : "");
                if (!cell.Background.IsEmpty)
                    target.Style.Fill.BackgroundColor = XLColor.FromColor(cell.Background);
            }
        }

        private static void FormatSheet(IXLWorksheet sheet, TableExportData data)
        {
            // The range spans the header row plus all data rows and is reused for the filter,
            // wrapping and print area.
            var range = sheet.Range(1, 1, data.Rows.Count + 1, data.Headers.Count);
            range.SetAutoFilter();
            range.Style.Alignment.WrapText = true;
            sheet.Row(1).Style.Font.Bold = true;
            sheet.SheetView.FreezeRows(1);
            // Auto-fit between 8 and 60 width units runs first, and SetColumnWidths then
            // overwrites it when there is a source width for every column.
            sheet.Columns(1, data.Headers.Count).AdjustToContents(
                1,
                data.Rows.Count + 1,
                8,
                60);
            SetColumnWidths(sheet, data);
            // Rows are auto-fitted only after the column widths are final, since wrapping depends
            // on width.
            sheet.Rows(1, data.Rows.Count + 1).AdjustToContents();
            SetRowHeights(sheet, data);
            sheet.PageSetup.PageOrientation = XLPageOrientation.Landscape;
            sheet.PageSetup.PaperSize = XLPaperSize.A4Paper;
            // One page wide and as many pages tall as needed, with the header row repeated on each
            // page.
            sheet.PageSetup.FitToPages(1, 0);
            sheet.PageSetup.SetRowsToRepeatAtTop(1, 1);
            sheet.PageSetup.PrintAreas.Add(1, 1, data.Rows.Count + 1, data.Headers.Count);
        }

        private static void SetColumnWidths(IXLWorksheet sheet, TableExportData data)
        {
            // Widths are applied only when there is one per column; otherwise the auto-fit stays.
            // A 145 px column becomes (145 - 5) / 7 = 20 units, and a width never goes below 1.
            if (data.ColumnWidths.Count != data.Headers.Count) return;
            for (var column = 0; column < data.Headers.Count; column++)
            {
                sheet.Column(column + 1).Width = Math.Max(
                    1,
                    (data.ColumnWidths[column] - ColumnWidthPadding) / (double)DefaultDigitWidth);
            }
        }

        private static void SetRowHeights(IXLWorksheet sheet, TableExportData data)
        {
            sheet.Row(1).Height = Math.Max(
                sheet.Row(1).Height,
                GetRowTextHeight(sheet.Row(1), data.Headers.Count));
            for (var row = 0; row < data.Rows.Count; row++)
            {
                // Source heights are in pixels and are used only when their count matches the
                // rows. A row with an image but no height gets 48 px so the picture has room. The
                // final height is the largest of the auto-fit height, the source height in points
                // and the measured text height.
                var sourceHeight = data.RowHeights.Count == data.Rows.Count ? data.RowHeights[row] : 0;
                if (sourceHeight <= 0 && data.Rows[row].Any(cell =>
                    cell.Image != null && cell.Image.Length > 0))
                {
                    sourceHeight = DefaultImageRowHeight;
                }
                var target = sheet.Row(row + 2);
                target.Height = Math.Max(
                    Math.Max(target.Height, sourceHeight / PixelsPerPoint),
                    GetRowTextHeight(target, data.Headers.Count));
            }
        }

        private static double GetRowTextHeight(IXLRow row, int columns)
        {
            return row.Cells(1, columns).Max(GetWrappedTextHeight);
        }

        private static double GetWrappedTextHeight(IXLCell cell)
        {
            var text = cell.GetString();
            // Empty cells need no height, so they never raise a row.
            if (text.Length == 0) return 0;
            var font = cell.Style.Font;
            var typeface = new Typeface(
                new FontFamily(font.FontName),
                font.Italic ? FontStyles.Italic : FontStyles.Normal,
                font.Bold ? FontWeights.Bold : FontWeights.Normal,
                FontStretches.Normal);
            var formatted = new FormattedText(
                text,
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                typeface,
                font.FontSize * PixelsPerPoint,
                Brushes.Black,
                1)
            {
                MaxTextWidth = Math.Max(1, cell.WorksheetColumn().Width * DefaultDigitWidth + ColumnWidthPadding - 8)
            };
            // 6 px is added to the measured height before it is converted back to points.
            return (formatted.Height + 6) / PixelsPerPoint;
        }

        private static void WriteImages(IXLWorksheet sheet, TableExportData data)
        {
            for (var row = 0; row < data.Rows.Count; row++)
                for (var column = 0; column < data.Headers.Count; column++)
                {
                    var image = data.Rows[row][column].Image;
                    if (image != null && image.Length > 0)
                        WriteImage(sheet, image, row + 2, column + 1);
                }
        }

        private static void WriteImage(IXLWorksheet sheet, byte[] image, int row, int column)
        {
            using (var stream = new MemoryStream(image, false))
            {
                var picture = sheet.AddPicture(stream);
                var cellWidth = sheet.Column(column).Width * DefaultDigitWidth + ColumnWidthPadding;
                var cellHeight = sheet.Row(row).Height * PixelsPerPoint;
                // The image is scaled to fit inside the cell, less 3 px on each side, while
                // keeping its aspect ratio, and is then centred. Example: a 145 x 64 px cell and a
                // 200 x 100 image give a scale of min(139/200, 58/100) = 0.58, a 116 x 58 picture,
                // and offsets of 14 and 3.
                var scale = Math.Min(
                    Math.Max(1, cellWidth - ImagePadding * 2) / picture.OriginalWidth,
                    Math.Max(1, cellHeight - ImagePadding * 2) / picture.OriginalHeight);
                var imageWidth = Math.Max(1, (int)Math.Round(picture.OriginalWidth * scale));
                var imageHeight = Math.Max(1, (int)Math.Round(picture.OriginalHeight * scale));
                picture.MoveTo(
                    sheet.Cell(row, column),
                    Math.Max(0, (int)((cellWidth - imageWidth) / 2)),
                    Math.Max(0, (int)((cellHeight - imageHeight) / 2)))
                    .WithSize(imageWidth, imageHeight);
            }
        }
    }
}
