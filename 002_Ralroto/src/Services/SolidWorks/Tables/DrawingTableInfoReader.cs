/*
 * Builds a DrawingTableInfo for one matched table. Identity comes from the match, counts and flags
 * from the table, and visibility and position from its annotation. It then adds one entry per
 * column and per row, with cell texts, raw texts and formats added only when the request's flags
 * ask for them. The column and row loops use the total counts rather than the visible ones, so
 * hidden rows and columns are included and marked Hidden. Each COM read goes through
 * DrawingTableComAccess with its own default value.
 */
namespace ralroto.Services.SolidWorks.Tables
{
    using global::SolidWorks.Interop.sldworks;
    using ralroto.Models.Drawings;

    /// <summary>
    /// Reads the structure and the content of a drawing table through COM: columns, rows and
    /// the text of each cell.
    /// </summary>
    internal static class DrawingTableInfoReader
    {
        /// <summary>
        /// SetColumns and SetRows loop over the ColumnCount and RowCount set in the initializer, so
        /// they must run after it. The table-wide format is read only when IncludeFormat is set.
        /// </summary>
        public static DrawingTableInfo Read(DrawingTableMatch match, DrawingTableRequest request)
        {
            TableAnnotation table = match.Table;
            DrawingTableInfo info = new DrawingTableInfo
            {
                SheetName = match.SheetName,
                ViewName = match.ViewName,
                Name = match.Name,
                Type = match.Type,
                Title = DrawingTableComAccess.ReadText(delegate { return table.Title; }),
                TitleVisible = DrawingTableComAccess.Read(delegate { return table.TitleVisible; }, false),
                RowCount = DrawingTableComAccess.Read(delegate { return table.TotalRowCount; }, 0),
                ColumnCount = DrawingTableComAccess.Read(delegate { return table.TotalColumnCount; }, 0),
                VisibleRowCount = DrawingTableComAccess.Read(delegate { return table.RowCount; }, 0),
                VisibleColumnCount = DrawingTableComAccess.Read(delegate { return table.ColumnCount; }, 0),
                HeaderCount = DrawingTableComAccess.Read(delegate { return table.GetHeaderCount(); }, 0),
                Anchored = DrawingTableComAccess.Read(delegate { return table.Anchored; }, false),
                AnchorType = DrawingTableOptionNames.GetAnchorTypeName(DrawingTableComAccess.Read(delegate { return table.AnchorType; }, -1)),
            };
            SetAnnotationState(info, table);
            SetColumns(info, table);
            SetRows(info, table, request);
            if (request.IncludeFormat)
            {
                info.TableFormat = DrawingTableFormatReader.ReadTableFormat(table);
            }

            return info;
        }

        /// <summary>
        /// When no annotation can be read, Visibility and both positions keep their initial values.
        /// Position is set only when the array has at least two elements; only the first two are
        /// used, and each is converted by DrawingTableUnits.GetMillimeters.
        /// </summary>
        private static void SetAnnotationState(DrawingTableInfo info, TableAnnotation table)
        {
            Annotation annotation = DrawingTableComAccess.Read(table.GetAnnotation, null);
            if (annotation == null)
            {
                return;
            }

            info.Visibility = DrawingTableOptionNames.GetVisibilityName(DrawingTableComAccess.Read(delegate { return annotation.Visible; }, -1));
            double[] position = DrawingTableComAccess.Read(delegate { return annotation.GetPosition() as double[]; }, null);
            if (position == null || position.Length < 2)
            {
                return;
            }

            info.PositionXMm = DrawingTableUnits.GetMillimeters(position[0]);
            info.PositionYMm = DrawingTableUnits.GetMillimeters(position[1]);
        }

        /// <summary>
        /// The BOM cast is done once per table, and Property stays empty for tables that are not
        /// BOM tables. Columns are listed up to the total column count, so each one, hidden or not,
        /// gets an entry with its index.
        /// </summary>
        private static void SetColumns(DrawingTableInfo info, TableAnnotation table)
        {
            BomTableAnnotation bomTable = table as BomTableAnnotation;
            for (int index = 0; index < info.ColumnCount; index++)
            {
                info.Columns.Add(new DrawingTableColumnInfo
                {
                    Index = index,
                    Title = DrawingTableComAccess.ReadText(delegate { return table.GetColumnTitle2(index, true); }),
                    Hidden = DrawingTableComAccess.Read(delegate { return table.get_ColumnHidden(index); }, false),
                    WidthMm = DrawingTableUnits.GetMillimeters(DrawingTableComAccess.Read(delegate { return table.GetColumnWidth(index); }, 0.0)),
                    Property = GetColumnProperty(bomTable, index),
                });
            }
        }

        private static string GetColumnProperty(BomTableAnnotation bomTable, int index)
        {
            if (bomTable == null)
            {
                return "";
            }

            return DrawingTableComAccess.ReadText(delegate { return bomTable.GetColumnCustomProperty(index); });
        }

        /// <summary>
        /// Hidden is read for every row. Row height and cell texts are read only with IncludeCells,
        /// and cell formats only with IncludeFormat, independently of each other, so a row can
        /// carry formats without texts.
        /// </summary>
        private static void SetRows(DrawingTableInfo info, TableAnnotation table, DrawingTableRequest request)
        {
            for (int index = 0; index < info.RowCount; index++)
            {
                DrawingTableRowInfo line = new DrawingTableRowInfo
                {
                    Index = index,
                    Hidden = DrawingTableComAccess.Read(delegate { return table.get_RowHidden(index); }, false),
                };
                if (request.IncludeCells)
                {
                    line.HeightMm = DrawingTableUnits.GetMillimeters(DrawingTableComAccess.Read(delegate { return table.GetRowHeight(index); }, 0.0));
                    SetCells(line, table, index, info.ColumnCount, request.IncludeRawText);
                }

                if (request.IncludeFormat)
                {
                    line.CellFormats = DrawingTableFormatReader.ReadRowFormats(table, index, info.ColumnCount);
                }

                info.Rows.Add(line);
            }
        }

        /// <summary>
        /// Cells always receives the displayed text. RawCells is filled only when raw text is
        /// requested and is otherwise left as the row was created.
        /// </summary>
        private static void SetCells(DrawingTableRowInfo line, TableAnnotation table, int row, int columnCount, bool includeRawText)
        {
            line.Cells = GetRow(table, row, columnCount, false);
            if (!includeRawText)
            {
                return;
            }

            line.RawCells = GetRow(table, row, columnCount, true);
        }

        /// <summary>
        /// rawText selects get_Text2 instead of get_DisplayedText2; both are called with true as
        /// their third argument. The array always has columnCount entries, one per column.
        /// </summary>
        private static string[] GetRow(TableAnnotation table, int row, int columnCount, bool rawText)
        {
            string[] values = new string[columnCount];
            for (int cellColumn = 0; cellColumn < columnCount; cellColumn++)
            {
                values[cellColumn] = rawText
                    ? DrawingTableComAccess.ReadText(delegate { return table.get_Text2(row, cellColumn, true); })
                    : DrawingTableComAccess.ReadText(delegate { return table.get_DisplayedText2(row, cellColumn, true); });
            }

            return values;
        }
    }
}
