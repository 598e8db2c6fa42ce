/*
 * Moves cell blocks between ClosedXML ranges and plain object arrays. Read returns row-major
 * jagged arrays of serialized values and A1 formulas. Write checks and converts the whole incoming
 * matrix before touching any cell, turning formula descriptors into formula text and decoding
 * everything else through the injected ExcelClosedXmlValues. Both cap a transfer at 20,000 cells.
 */
using System.Collections.Generic;
using System.Threading;
using ClosedXML.Excel;
using ralroto.Models.Excel;

namespace ralroto.Services.Excel
{
    internal sealed class ExcelClosedXmlRanges
    {
        const int MaxCells = 20000; readonly ExcelClosedXmlValues values;
        public ExcelClosedXmlRanges(ExcelClosedXmlValues values) { this.values = values; }
        public Dictionary<string, object> Read(IXLRange range, bool cached, CancellationToken cancellationToken)
        {
            // Range cells are 1-based, so array index 0 maps to Cell(1, 1). With cached true the
            // stored CachedValue is read rather than Value; formulas holds null for cells without
            // one.
            ValidateSize(range); var rowValues = new object[range.RowCount()]; var rowFormulas = new object[rowValues.Length];
            for (int row = 0; row < rowValues.Length; row++) {
                cancellationToken.ThrowIfCancellationRequested(); var columnValues = new object[range.ColumnCount()]; var columnFormulas = new object[columnValues.Length];
                for (int column = 0; column < columnValues.Length; column++) {
                    var cell = range.Cell(row + 1, column + 1);
                    columnValues[column] = ExcelClosedXmlValues.SerializeCell(cached ? cell.CachedValue : cell.Value); columnFormulas[column] = cell.HasFormula ? cell.FormulaA1 : null;
                }
                rowValues[row] = columnValues; rowFormulas[row] = columnFormulas;
            }
            return new Dictionary<string, object> { { "values", rowValues }, { "formulas", rowFormulas }, { "row_count", rowValues.Length }, { "column_count", range.ColumnCount() }, { "cached", cached } };
        }

        public int Write(IXLRange range, object[] rows, CancellationToken cancellationToken)
        {
            // Converting first means a ragged matrix or a bad value throws before any cell is
            // modified.
            ValidateSize(range); object[,] converted = ConvertRows(range, rows);
            for (int row = 0; row < converted.GetLength(0); row++) {
                cancellationToken.ThrowIfCancellationRequested();
                for (int column = 0; column < converted.GetLength(1); column++) {
                    IXLCell cell = range.Cell(row + 1, column + 1);
                    // ConvertCell yields a string only for formula descriptors; any other entry is
                    // the boxed XLCellValue from ToCellValue.
                    string formula = converted[row, column] as string;
                    if (formula != null) cell.FormulaA1 = formula; else cell.Value = (XLCellValue)converted[row, column];
                }
            }
            // Number of cells written, e.g. 12 for a 3 x 4 range.
            return converted.Length;
        }

        object[,] ConvertRows(IXLRange range, object[] rows)
        {
            int columns = range.ColumnCount(); if (rows.Length != range.RowCount()) throw new ExcelClosedXmlException("The value matrix must match the exact range dimensions.");
            var converted = new object[rows.Length, columns];
            for (int row = 0; row < rows.Length; row++) {
                // Each row must be an object[] of exactly the column count; for a 2 x 3 range,
                // [[1,2,3],[4,5]] fails on the second row.
                var column = rows[row] as object[]; if (column == null || column.Length != columns) throw new ExcelClosedXmlException("The value matrix must be rectangular and match the range.");
                for (int index = 0; index < columns; index++) converted[row, index] = ConvertCell(column[index]);
            }
            return converted;
        }

        object ConvertCell(object value)
        {
            var descriptor = value as Dictionary<string, object>; object kind;
            // Only a dictionary whose $xl_kind is "formula" is taken as a formula; other
            // dictionaries go through Decode like any other value.
            if (descriptor != null && descriptor.TryGetValue("$xl_kind", out kind) && object.Equals(kind, "formula")) {
                ExcelClosedXmlJson.ValidateFields(descriptor, "$xl_kind", "value"); return ExcelClosedXmlJson.GetString(descriptor, "value", null);
            }
            return ExcelClosedXmlValues.ToCellValue(values.Decode(value));
        }

        /// <summary>
        /// The product is computed in long to avoid int overflow; 200 x 100 = 20,000 passes, while
        /// 201 x 100 fails.
        /// </summary>
        static void ValidateSize(IXLRange range) { if ((long)range.RowCount() * range.ColumnCount() > MaxCells) throw new ExcelClosedXmlException("Range transfers are limited to 20,000 cells. Split the range into smaller blocks."); }
    }
}
