/*
 * Reads table annotations from drawing views and turns each one into a DrawingTableContent record.
 * Read walks sheets, then views, then tables, and filters each level with the request's sheet,
 * view and type matchers. Every match raises matchedCount, but only the first request.Limit
 * matches are turned into records with cells, so the count can be larger than the returned list.
 * GetSummaries lists every table on one sheet without cells. All reads from the table object go
 * through GetText and GetInt, so a failing property leaves one blank field instead of stopping the
 * whole read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using ralroto.Models.Drawings;

namespace ralroto.Services.SolidWorks
{
    internal static class DrawingTableContentReader
    {
        /// <summary>
        /// matchedCount is the number of all matching tables, while the list is capped by
        /// request.Limit. For example, with Limit 2 and five matching tables, matchedCount is 5 and
        /// the list holds 2. With a Limit of zero or less, the list stays empty but the count is
        /// still reported.
        /// </summary>
        public static List<DrawingTableContent> Read(IEnumerable<DrawingSheetViews> sheets, DrawingContentRequest request, out int matchedCount)
        {
            List<DrawingTableContent> results = new List<DrawingTableContent>();
            matchedCount = 0;
            foreach (DrawingSheetViews sheet in sheets)
            {
                // A sheet that fails the filter skips all of its views, so no view or type check
                // runs for it.
                if (!request.IsSheetMatched(sheet.Name))
                {
                    continue;
                }
                foreach (View view in sheet.Views)
                {
                    // The same list and counter are passed through every call, so the limit
                    // applies across all sheets and views rather than once per view.
                    AddViewTables(view, sheet.Name, request, results, ref matchedCount);
                }
            }
            return results;
        }

        private static void AddViewTables(View view, string sheetName, DrawingContentRequest request, List<DrawingTableContent> results, ref int matchedCount)
        {
            string viewName = DrawingSheetViewReader.GetViewName(view);
            if (!request.IsViewMatched(viewName))
            {
                return;
            }
            foreach (TableAnnotation table in GetTables(view))
            {
                // When reading the table type throws a COMException, GetInt yields 0 and that
                // value is what gets named and matched.
                string type = DrawingElementTypeNames.GetTableTypeName(GetTableType(table));
                if (!request.IsTypeMatched(type))
                {
                    continue;
                }
                // The counter rises before the limit check, so it keeps counting after the list is
                // full.
                matchedCount++;
                if (results.Count < request.Limit)
                {
                    results.Add(CreateContent(table, sheetName, viewName, type, true, request.IncludeRawText));
                }
            }
        }

        /// <summary>
        /// Unlike Read, this applies no filters, reads no cells and no raw text; column titles are
        /// still read.
        /// </summary>
        public static List<DrawingTableContent> GetSummaries(DrawingSheetViews sheet)
        {
            List<DrawingTableContent> summaries = new List<DrawingTableContent>();
            foreach (View view in sheet.Views)
            {
                string viewName = DrawingSheetViewReader.GetViewName(view);
                foreach (TableAnnotation table in GetTables(view))
                {
                    summaries.Add(CreateContent(table, sheet.Name, viewName, DrawingElementTypeNames.GetTableTypeName(GetTableType(table)), false, false));
                }
            }
            return summaries;
        }

        /// <summary>
        /// Returns an empty list when GetTableAnnotations yields something other than an object
        /// array. Items that are not TableAnnotation are skipped. A COMException partway through
        /// keeps the tables already collected.
        /// </summary>
        public static List<TableAnnotation> GetTables(View view)
        {
            List<TableAnnotation> tables = new List<TableAnnotation>();
            try
            {
                object[] items = view.GetTableAnnotations() as object[];
                if (items == null)
                {
                    return tables;
                }
                foreach (object item in items)
                {
                    TableAnnotation table = item as TableAnnotation;
                    if (table != null)
                    {
                        tables.Add(table);
                    }
                }
            }
            catch (COMException)
            {
            }
            return tables;
        }

        private static DrawingTableContent CreateContent(TableAnnotation table, string sheetName, string viewName, string type, bool withCells, bool includeRawText)
        {
            // Each property is read on its own. A failed RowCount or ColumnCount becomes 0, which
            // makes the title and cell loops below read nothing.
            DrawingTableContent content = new DrawingTableContent
            {
                SheetName = sheetName,
                ViewName = viewName,
                Name = GetTableName(table),
                Type = type,
                Title = GetText(() => table.Title),
                RowCount = GetInt(() => table.RowCount),
                ColumnCount = GetInt(() => table.ColumnCount),
                HeaderCount = GetInt(table.GetHeaderCount)
            };
            // This must follow the initializer, because the loop is bounded by the ColumnCount set
            // there.
            SetColumnTitles(content, table);
            if (withCells)
            {
                SetCells(content, table, includeRawText);
            }
            return content;
        }

        private static void SetColumnTitles(DrawingTableContent content, TableAnnotation table)
        {
            for (int column = 0; column < content.ColumnCount; column++)
            {
                int index = column;
                // Each title is read separately, so a failure in one column leaves "" for that
                // column only.
                content.ColumnTitles.Add(GetText(() => table.GetColumnTitle(index)));
            }
        }

        private static void SetCells(DrawingTableContent content, TableAnnotation table, bool includeRawText)
        {
            for (int row = 0; row < content.RowCount; row++)
            {
                // Rows and RawRows are added in step, so RawRows[i] is the raw form of Rows[i]
                // whenever raw text is requested.
                content.Rows.Add(GetRow(table, row, content.ColumnCount, false));
                if (includeRawText)
                {
                    content.RawRows.Add(GetRow(table, row, content.ColumnCount, true));
                }
            }
        }

        private static string[] GetRow(TableAnnotation table, int row, int columnCount, bool rawText)
        {
            // The array has ColumnCount slots, and any cell whose read fails stays "". For
            // example, a 3-row by 4-column table with raw text costs 12 displayed reads plus 12
            // raw reads.
            string[] cells = new string[columnCount];
            for (int column = 0; column < columnCount; column++)
            {
                int cellRow = row;
                int cellColumn = column;
                // get_Text gives the stored cell text and get_DisplayedText the shown text, so
                // the two can differ in cells whose content is computed.
                cells[column] = rawText
                    ? GetText(() => table.get_Text(cellRow, cellColumn))
                    : GetText(() => table.get_DisplayedText(cellRow, cellColumn));
            }
            return cells;
        }

        /// <summary>
        /// Returns "" when the table has no annotation, when the name converts to null, or when
        /// either call throws a COMException.
        /// </summary>
        public static string GetTableName(TableAnnotation table)
        {
            try
            {
                Annotation annotation = table.GetAnnotation();
                return annotation != null ? Convert.ToString(annotation.GetName()) ?? "" : "";
            }
            catch (COMException)
            {
                return "";
            }
        }

        private static int GetTableType(TableAnnotation table)
        {
            return GetInt(() => table.Type);
        }

        /// <summary>
        /// Both helpers turn a COMException into a neutral value: "" for text (null text too), 0
        /// for numbers.
        /// </summary>
        private static string GetText(Func<string> read)
        {
            try { return read() ?? ""; }
            catch (COMException) { return ""; }
        }

        private static int GetInt(Func<int> read)
        {
            try { return read(); }
            catch (COMException) { return 0; }
        }
    }
}
