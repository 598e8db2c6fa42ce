/*
 * Applies a requested text format and justification to the cells of one drawing table, and
 * optionally to the table as a whole, recording results in the report's counters and warnings.
 * SetFormat first picks the target cells, either from the request's explicit cell list or from a
 * clamped row and column range. It then builds a cell update for each target that carries only
 * position and justification. For each cell it rewrites the text format by reading the current
 * format, changing it in place and writing it back, and then sets justification through
 * DrawingTableContentEditor. When SolidWorks refuses a change, the cell is reported as a coded
 * warning and a skipped count instead of stopping the loop. The table-level step runs after the
 * cells, and only when ApplyToTableFormat is set.
 */
namespace ralroto.Services.SolidWorks.Tables
{
    using System.Collections.Generic;
    using System.Globalization;
    using global::SolidWorks.Interop.sldworks;
    using ralroto.Models.Drawings;

    /// <summary>
    /// Writes text formats and justifications of drawing tables through the ITableAnnotation COM methods.
    /// </summary>
    internal static class DrawingTableFormatEditor
    {
        public static void SetFormat(TableAnnotation table, DrawingTableRequest request, DrawingTableEditReport report)
        {
            DrawingTableFormatUpdate update = request.Format;
            // The ignored-font warning is added before any write, so it appears even when no cell
            // is in scope.
            AddIgnoredFontFieldsWarning(update, report.Warnings);

            // Each cell in scope adds exactly one to either ChangedCount or SkippedCount. Listed
            // cells outside the table were already counted as skipped in GetListedCells and never
            // reach this loop.
            foreach (DrawingTableCellUpdate cell in GetScopeCells(table, request, report))
            {
                if (SetCellFormat(table, cell, update, report.Warnings))
                {
                    report.ChangedCount++;
                }
                else
                {
                    report.SkippedCount++;
                }
            }

            // Table-level formatting is applied after all cell changes and is independent of how
            // many cells succeeded.
            if (update.ApplyToTableFormat)
            {
                SetTableFormat(table, update, report.Warnings);
            }
        }

        /// <summary>
        /// The warning is raised only when the request both returns to the document font and
        /// carries font fields; either condition alone adds nothing.
        /// </summary>
        private static void AddIgnoredFontFieldsWarning(DrawingTableFormatUpdate update, List<string> warnings)
        {
            if (!update.ReturnsToDocumentFont || !update.HasFontFields)
            {
                return;
            }

            warnings.Add("[DRAWTABFMT-001] 'use_document_font' is true, so 'font_name', 'font_height_pt', "
                + "'font_height_mm', 'bold', 'italic' and 'underline' were ignored: the cells use the document font.");
        }

        /// <summary>
        /// Uses the total row and column counts, with 0 passed as Read's default. An explicit cell
        /// list takes priority, and the range is ignored whenever at least one cell is listed.
        /// </summary>
        private static List<DrawingTableCellUpdate> GetScopeCells(TableAnnotation table, DrawingTableRequest request, DrawingTableEditReport report)
        {
            int rows = DrawingTableComAccess.Read(delegate { return table.TotalRowCount; }, 0);
            int columns = DrawingTableComAccess.Read(delegate { return table.TotalColumnCount; }, 0);
            if (request.Cells.Count > 0)
            {
                return GetListedCells(request, rows, columns, report);
            }

            return GetRangeCells(request, rows, columns, report.Warnings);
        }

        /// <summary>
        /// A listed cell is kept when its row and column are below the table's total counts;
        /// otherwise it is counted as skipped at once and gets warning DRAWTABFMT-002. Duplicates
        /// are not merged, so a cell listed twice is written and counted twice.
        /// </summary>
        private static List<DrawingTableCellUpdate> GetListedCells(DrawingTableRequest request, int rows, int columns, DrawingTableEditReport report)
        {
            List<DrawingTableCellUpdate> cells = new List<DrawingTableCellUpdate>();
            foreach (DrawingTableCellUpdate cell in request.Cells)
            {
                if (cell.Row < rows && cell.Column < columns)
                {
                    // Only the row and column of the listed cell carry over. The rest of the
                    // update is rebuilt from request.Format, so the same justification applies to
                    // every listed cell.
                    cells.Add(CreateCell(cell.Row, cell.Column, request.Format));
                }
                else
                {
                    report.SkippedCount++;
                    report.Warnings.Add("[DRAWTABFMT-002] Cell " + GetCellName(cell.Row, cell.Column) + " is outside the table.");
                }
            }

            return cells;
        }

        /// <summary>
        /// A negative start is clamped to 0, a negative end means the last row or column, and an
        /// end past the table is clamped to it. For example, with 5 rows: Row -1 and RowEnd -1 give
        /// rows 0 to 4; Row 3 and RowEnd 10 give rows 3 to 4; Row 6 gives 6 &gt; 4, so the result
        /// is warning 003 and an empty list. A table with 0 rows gives lastRow -1, so every range
        /// is empty.
        /// </summary>
        private static List<DrawingTableCellUpdate> GetRangeCells(DrawingTableRequest request, int rows, int columns, List<string> warnings)
        {
            DrawingTableCellRange range = request.Range;
            int firstRow = System.Math.Max(range.Row, 0);
            int lastRow = GetLastIndex(range.RowEnd, rows);
            int firstColumn = System.Math.Max(range.Column, 0);
            int lastColumn = GetLastIndex(range.ColumnEnd, columns);
            List<DrawingTableCellUpdate> cells = new List<DrawingTableCellUpdate>();

            if (firstRow > lastRow || firstColumn > lastColumn)
            {
                warnings.Add("[DRAWTABFMT-003] The requested cell range is outside the table (" + rows.ToString(CultureInfo.InvariantCulture)
                    + " rows, " + columns.ToString(CultureInfo.InvariantCulture) + " columns).");
                return cells;
            }

            for (int row = firstRow; row <= lastRow; row++)
            {
                for (int column = firstColumn; column <= lastColumn; column++)
                {
                    cells.Add(CreateCell(row, column, request.Format));
                }
            }

            return cells;
        }

        /// <summary>
        /// With count 4: requestedEnd -1 gives 3, 9 gives 3, and 2 gives 2.
        /// </summary>
        private static int GetLastIndex(int requestedEnd, int count)
        {
            return requestedEnd < 0 ? count - 1 : System.Math.Min(requestedEnd, count - 1);
        }

        /// <summary>
        /// Text and Equation are set to empty strings, and the two justifications come from the
        /// format update.
        /// </summary>
        private static DrawingTableCellUpdate CreateCell(int row, int column, DrawingTableFormatUpdate update)
        {
            return new DrawingTableCellUpdate
            {
                Row = row,
                Column = column,
                Text = "",
                Equation = "",
                HorizontalJustification = update.HorizontalJustification,
                VerticalJustification = update.VerticalJustification,
            };
        }

        /// <summary>
        /// Returns true when either the text format or the justification was applied.
        /// SetCellJustification is the left operand of ||, so it always runs, even when the text
        /// format failed. Putting formatChanged first would short-circuit and skip justification
        /// for cells whose format had already changed.
        /// </summary>
        private static bool SetCellFormat(TableAnnotation table, DrawingTableCellUpdate cell, DrawingTableFormatUpdate update, List<string> warnings)
        {
            bool formatChanged = false;
            if (update.ChangesTextFormat)
            {
                string error = SetCellTextFormat(table, cell, update);
                formatChanged = error.Length == 0;
                if (!formatChanged)
                {
                    warnings.Add("[DRAWTABFMT-004] Cell " + GetCellName(cell.Row, cell.Column) + " kept its text format: " + error);
                }
            }

            return DrawingTableContentEditor.SetCellJustification(table, cell, warnings) || formatChanged;
        }

        /// <summary>
        /// Starts from the cell's current format, so fields the request leaves unset keep their
        /// values. Returns an empty string on success and a message otherwise.
        /// </summary>
        private static string SetCellTextFormat(TableAnnotation table, DrawingTableCellUpdate cell, DrawingTableFormatUpdate update)
        {
            TextFormat format = DrawingTableComAccess.Read(delegate { return table.GetCellTextFormat(cell.Row, cell.Column); }, null);
            if (format == null)
            {
                return "SolidWorks returned no text format for the cell.";
            }

            // The flag is copied to a local captured by the delegate. Font fields are applied only
            // when not returning to the document font, and the same flag is passed to
            // SetCellTextFormat as its first boolean argument.
            bool use = update.ReturnsToDocumentFont;
            return DrawingTableComAccess.ChangeChecked(delegate
            {
                if (!use)
                {
                    ApplyFontFields(format, update);
                }

                return table.SetCellTextFormat(cell.Row, cell.Column, use, format);
            }, "SolidWorks refused the cell text format.");
        }

        /// <summary>
        /// The text format is written first, then the vertical and the horizontal justification.
        /// Each step reports its own warning, so one failure does not stop the others.
        /// </summary>
        private static void SetTableFormat(TableAnnotation table, DrawingTableFormatUpdate update, List<string> warnings)
        {
            if (update.ChangesTextFormat)
            {
                string error = SetTableTextFormat(table, update);
                if (error.Length > 0)
                {
                    warnings.Add("[DRAWTABFMT-005] The table text format was not changed: " + error);
                }
            }

            SetTableJustification("vertical_justification", update.VerticalJustification,
                delegate(int value) { table.TextVerticalJustification = value; }, warnings);
            SetTableJustification("horizontal_justification", update.HorizontalJustification,
                delegate(int value) { table.TextHorizontalJustification = value; }, warnings);
        }

        /// <summary>
        /// Table-level counterpart of SetCellTextFormat, with the same read-modify-write order and
        /// the same empty-string-on-success result.
        /// </summary>
        private static string SetTableTextFormat(TableAnnotation table, DrawingTableFormatUpdate update)
        {
            TextFormat format = DrawingTableComAccess.Read(delegate { return table.GetTextFormat(); }, null);
            if (format == null)
            {
                return "SolidWorks returned no table text format.";
            }

            bool use = update.ReturnsToDocumentFont;
            return DrawingTableComAccess.ChangeChecked(delegate
            {
                if (!use)
                {
                    ApplyFontFields(format, update);
                }

                return table.SetTextFormat(use, format);
            }, "SolidWorks refused the table text format.");
        }

        /// <summary>
        /// argumentName serves both as the key for DrawingTableOptionNames and as the label in
        /// warning DRAWTABFMT-006. When TryGetValue does not resolve the name, nothing is written
        /// and no warning is added here.
        /// </summary>
        private static void SetTableJustification(string argumentName, string name, System.Action<int> change, List<string> warnings)
        {
            int value;
            if (!DrawingTableOptionNames.TryGetValue(argumentName, name, out value))
            {
                return;
            }

            string error = DrawingTableComAccess.Change(delegate { change(value); });
            if (error.Length == 0)
            {
                return;
            }

            warnings.Add("[DRAWTABFMT-006] Table '" + argumentName + "' was not changed: " + error);
        }

        /// <summary>
        /// Changes the given format in place, field by field. An empty font name or a null nullable
        /// leaves that field as it was. When both heights are supplied, the millimeter height is
        /// written after the point height and is converted to meters by
        /// DrawingTableUnits.GetMeters.
        /// </summary>
        public static void ApplyFontFields(TextFormat format, DrawingTableFormatUpdate update)
        {
            if (update.FontName.Length > 0)
            {
                format.TypeFaceName = update.FontName;
            }

            if (update.FontHeightPt.HasValue)
            {
                format.CharHeightInPts = update.FontHeightPt.Value;
            }

            if (update.FontHeightMm.HasValue)
            {
                format.CharHeight = DrawingTableUnits.GetMeters(update.FontHeightMm.Value);
            }

            if (update.Bold.HasValue)
            {
                format.Bold = update.Bold.Value;
            }

            if (update.Italic.HasValue)
            {
                format.Italic = update.Italic.Value;
            }

            if (update.Underline.HasValue)
            {
                format.Underline = update.Underline.Value;
            }
        }

        /// <summary>
        /// Formats a cell position as "[row, column]" with invariant digits; for example, row 2 and
        /// column 3 give "[2, 3]".
        /// </summary>
        private static string GetCellName(int row, int column)
        {
            return "[" + row.ToString(CultureInfo.InvariantCulture) + ", " + column.ToString(CultureInfo.InvariantCulture) + "]";
        }
    }
}
