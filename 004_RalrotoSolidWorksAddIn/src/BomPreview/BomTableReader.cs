/*
 * Finds BOM tables in an open drawing and turns one of them into a snapshot of picture slots.
 * GetSelectedTable resolves the current selection to a BOM table, and GetTables returns one table
 * per BOM feature name across all sheets. Read collects every drawn piece of the BOM with its
 * sheet, sheet scale and row layout, then reads the component rows. It derives row keys and slot
 * ids through BomPictureName and pairs each row with the piece that draws it, which gives a cell
 * rectangle in sheet sketch space. GetFingerprint joins the geometry of every piece with the row
 * text, so the result changes when the layout or the rows change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Ralroto.SolidWorksAddIn.BomPreview
{
    /// <summary>
    /// Reads BOM tables inserted on drawing sheets.
    /// </summary>
    internal static class BomTableReader
    {
        public static BomTableAnnotation GetSelectedTable(ModelDoc2 document)
        {
            // When the selection manager is not available, no table can be resolved and the caller
            // gets null.
            if (!(document.SelectionManager is SelectionMgr selection))
            {
                return null;
            }

            // A mark of -1 counts selections regardless of mark. Selection indices start at 1, so
            // the loop runs from 1 to count inclusive, and the first selected object that resolves
            // to a BOM table wins.
            var count = selection.GetSelectedObjectCount2(-1);
            for (var index = 1; index <= count; index++)
            {
                BomTableAnnotation table = GetBomTable(selection.GetSelectedObjectType3(index, -1), selection.GetSelectedObject6(index, -1));
                if (table != null)
                {
                    return table;
                }
            }

            return null;
        }

        static BomTableAnnotation GetBomTable(int selectionType, object selected)
        {
            // A selected table annotation counts only if it is a BOM table. A selected BOM feature
            // resolves to the first table annotation it reports, and any other selection type
            // gives null.
            if (selectionType == (int)swSelectType_e.swSelTABLEANNOTATIONS)
            {
                return selected as BomTableAnnotation;
            }
            if (selectionType != (int)swSelectType_e.swSelBOMFEATURES)
            {
                return null;
            }

            var tables = (selected as BomFeature)?.GetTableAnnotations() as object[];
            return tables == null || tables.Length == 0 ? null : tables[0] as BomTableAnnotation;
        }

        /// <summary>
        /// One selectable BOM can be repeated on several sheets and split into several pieces.
        /// Only one table per BOM feature name is returned.
        /// </summary>
        public static List<BomTableAnnotation> GetTables(DrawingDoc drawing)
        {
            var tables = new List<BomTableAnnotation>();
            // The first piece seen for a feature name wins, in sheet order and then in each view's
            // table order. Ordinal comparison makes names that differ only in case count as
            // distinct BOMs.
            var seenBoms = new HashSet<string>(StringComparer.Ordinal);
            foreach (var piece in GetAllPieces(drawing))
            {
                if (seenBoms.Add(piece.Key.BomFeature.Name))
                {
                    tables.Add(piece.Key);
                }
            }

            return tables;
        }

        /// <summary>
        /// Each pair holds a BOM table piece and the name of the view it was found on. Because
        /// GetSheetViews yields the first entry of each sheet, that name is later passed to
        /// get_Sheet as a sheet name.
        /// </summary>
        static List<KeyValuePair<BomTableAnnotation, string>> GetAllPieces(DrawingDoc drawing)
        {
            var pieces = new List<KeyValuePair<BomTableAnnotation, string>>();
            foreach (var view in GetSheetViews(drawing))
            {
                if (!(view.GetTableAnnotations() is object[] tables))
                {
                    continue;
                }

                foreach (var annotation in tables)
                {
                    if (annotation is BomTableAnnotation table)
                    {
                        pieces.Add(new KeyValuePair<BomTableAnnotation, string>(table, view.GetName2()));
                    }
                }
            }

            return pieces;
        }

        public static IEnumerable<View> GetSheetViews(DrawingDoc drawing)
        {
            if (!(drawing.GetViews() is object[] sheets))
            {
                yield break;
            }

            foreach (var sheetViews in sheets)
            {
                // Only the first entry of each per-sheet array is yielded, and sheets with an
                // empty array are skipped.
                if (sheetViews is object[] views && views.Length > 0 && views[0] is View view)
                {
                    yield return view;
                }
            }
        }

        public static BomTableSnapshot Read(
            DrawingDoc drawing,
            BomTableAnnotation table,
            int previewColumn)
        {
            var bomName = table.BomFeature.Name;
            var tableId = BomPictureName.GetTableId(bomName);
            // All pieces of the same BOM are gathered, including those on other sheets, because a
            // row may be drawn only on a later split piece.
            var pieces = GetPieces(drawing, bomName);
            var rows = ReadRows(table);
            // Row keys and slot ids are built as parallel lists, so slotIds[index] belongs to
            // rows[index]. This alignment requires CreateSlotIds to return one id per key, in the
            // same order.
            var rowKeys = rows.Select(row => GetRowKey(table, row.Component)).ToList();
            var slotIds = BomPictureName.CreateSlotIds(tableId, rowKeys);
            var slots = new List<BomPreviewSlot>();
            for (var index = 0; index < rows.Count; index++)
            {
                // A row that no piece draws produces no slot, for example when a split range
                // leaves it out. If several pieces contain the row, the first one is used.
                var piece = pieces.FirstOrDefault(item => item.Layout.ContainsRow(rows[index].Index));
                if (piece != null)
                {
                    slots.Add(CreateSlot(slotIds[index], piece, rows[index], previewColumn));
                }
            }
            return new BomTableSnapshot { TableId = tableId, Slots = slots };
        }

        static BomPreviewSlot CreateSlot(
            string slotId,
            TablePiece piece,
            BomRow row,
            int column)
        {
            // The cell bounds come from the piece layout in table row numbering and are converted
            // to sheet sketch coordinates with that piece's sheet scale.
            return new BomPreviewSlot
            {
                SlotId = slotId,
                SheetName = piece.SheetName,
                Cell = piece.Layout.GetCellBounds(row.Index, column).ToSheetSketch(piece.SheetScale),
                ModelPath = row.Component.GetPathName(),
                Configuration = row.Component.ReferencedConfiguration
            };
        }

        static List<TablePiece> GetPieces(DrawingDoc drawing, string bomName)
        {
            return GetAllPieces(drawing)
                .Where(piece => piece.Key.BomFeature.Name == bomName)
                .Select(piece => new TablePiece
                {
                    SheetName = piece.Value,
                    SheetScale = GetSheetScale(drawing, piece.Value),
                    Layout = ReadLayout((TableAnnotation)piece.Key)
                })
                .ToList();
        }

        static double GetSheetScale(DrawingDoc drawing, string sheetName)
        {
            var sheet = drawing.get_Sheet(sheetName);
            // The third and fourth property entries are used as the numerator and denominator of
            // the sheet scale, so a 1:2 sheet gives 0.5. If the array is missing or short, or
            // either entry is not positive, the code logs a warning and falls back to 1.
            if (!(sheet?.GetProperties2() is double[] properties) ||
                properties.Length < 4 ||
                properties[2] <= 0 ||
                properties[3] <= 0)
            {
                AddInDiagnosticsLog.WriteWarning(
                    "BOMREAD-001",
                    "The scale of sheet " + sheetName + " was not read; 1:1 is used.");
                return 1;
            }

            return properties[2] / properties[3];
        }

        /// <summary>
        /// The layout is built from the annotation's anchor position, every column width and row
        /// height, and the set of rows this piece actually draws.
        /// </summary>
        static BomTablePieceLayout ReadLayout(TableAnnotation table)
        {
            double[] position = (double[])table.GetAnnotation().GetPosition();
            var widths = Enumerable.Range(0, table.ColumnCount).Select(table.GetColumnWidth).ToArray();
            var heights = Enumerable.Range(0, table.RowCount).Select(table.GetRowHeight).ToArray();
            var index = 0;
            var count = 0;
            var rangeStart = 0;
            var rangeEnd = 0;
            // The ref arguments start at zero because C# needs them assigned. The call fills in
            // the row range of this split piece, and its return value is the split direction.
            var splitDirection = table.GetSplitInformation(ref index, ref count, ref rangeStart, ref rangeEnd);
            // The drawn rows depend on the header count, on whether the header sits at the bottom,
            // and on whether a horizontal split limits the piece to rangeStart through rangeEnd.
            var drawnRows = BomTablePieceLayout.GetDrawnRows(
                table.RowCount,
                table.GetHeaderCount(),
                table.GetHeaderStyle() == (int)swTableHeaderStyles_e.swTableHeader_Bottom,
                splitDirection == (int)swTableSplitDirection_e.swTableSplit_Horizontal,
                rangeStart,
                rangeEnd);
            return new BomTablePieceLayout(
                position[0],
                position[1],
                table.AnchorType,
                widths,
                heights,
                drawnRows);
        }

        public static string GetFingerprint(DrawingDoc drawing, BomTableAnnotation bom)
        {
            var builder = new System.Text.StringBuilder();
            // Geometry is appended for every piece of the BOM, but row text is read only from the
            // table that was passed in.
            foreach (var piece in GetAllPieces(drawing).Where(item => item.Key.BomFeature.Name == bom.BomFeature.Name))
            {
                AppendGeometry(builder, (TableAnnotation)piece.Key, piece.Value);
            }

            var table = (TableAnnotation)bom;
            var textColumn = GetRowTextColumn(bom);
            for (var row = 0; row < table.RowCount; row++)
            {
                // Each row contributes "|" plus the text of one column, including header rows
                // because the loop starts at row 0.
                builder.Append('|').Append(table.get_Text(row, textColumn));
            }

            return builder.ToString();
        }

        static void AppendGeometry(System.Text.StringBuilder builder, TableAnnotation table, string sheetName)
        {
            double[] position = (double[])table.GetAnnotation().GetPosition();
            int index = 0, count = 0, rangeStart = 0, rangeEnd = 0;
            var split = table.GetSplitInformation(ref index, ref count, ref rangeStart, ref rangeEnd);
            builder.Append(sheetName).Append(';')
                .Append(FormatLength(position[0])).Append(';')
                .Append(FormatLength(position[1])).Append(';')
                .Append(table.AnchorType).Append(';')
                .Append(table.GetHeaderStyle()).Append(';')
                .Append(split).Append(';')
                .Append(rangeStart).Append(';')
                .Append(rangeEnd).Append(';');
            for (var column = 0; column < table.ColumnCount; column++)
            {
                builder.Append(FormatLength(table.GetColumnWidth(column))).Append(',');
            }

            for (var rowIndex = 0; rowIndex < table.RowCount; rowIndex++)
            {
                builder.Append(FormatLength(table.GetRowHeight(rowIndex))).Append(',');
            }
        }

        /// <summary>
        /// Prefers the row text column; otherwise the first column that is neither a number
        /// column nor the preview column.
        /// </summary>
        static int GetRowTextColumn(BomTableAnnotation bom)
        {
            var table = (TableAnnotation)bom;
            var fallback = -1;
            for (var column = 0; column < table.ColumnCount; column++)
            {
                // A row-text column is returned at once, wherever it sits. Otherwise the first
                // column that passes the filter is kept. For example, the columns [item number,
                // preview marker, part number] give 2.
                var type = table.GetColumnType2(column, false);
                if (type == (int)swBomColumnTypes_e.swBomColumnTypeRowText)
                {
                    return column;
                }

                if (fallback < 0 && !IsNumberColumn(type) &&
                    bom.GetColumnCustomProperty(column) != BomPreviewColumn.MarkerProperty)
                {
                    fallback = column;
                }
            }

            // When no column qualifies, the fallback stays -1 and the method returns column 0.
            return Math.Max(0, fallback);
        }

        static bool IsNumberColumn(int columnType)
        {
            return columnType == (int)swBomColumnTypes_e.swBomColumnTypeItemNumber ||
                   columnType == (int)swBomColumnTypes_e.swBomColumnTypeFileRowNumber;
        }

        static string FormatLength(double meters)
        {
            // Lengths are written in invariant culture with at most seven decimals, so 0.12345678
            // becomes "0.1234568". This keeps the fingerprint the same across locales and hides
            // noise below that precision.
            return meters.ToString("0.#######", System.Globalization.CultureInfo.InvariantCulture);
        }

        sealed class TablePiece
        {
            public string SheetName { get; set; }
            public double SheetScale { get; set; }
            public BomTablePieceLayout Layout { get; set; }
        }

        sealed class BomRow
        {
            public int Index { get; set; }
            public Component2 Component { get; set; }
        }

        static List<BomRow> ReadRows(BomTableAnnotation bom)
        {
            var table = (TableAnnotation)bom;
            var definitionConfiguration = GetComponentConfiguration(bom.BomFeature);
            var rows = new List<BomRow>();
            for (var index = 0; index < table.RowCount; index++)
            {
                // Rows without a component, or whose first component has an empty path, are
                // skipped, and header rows usually fall into this group. Index keeps the table row
                // number so that ContainsRow and GetCellBounds can use it.
                var row = bom.GetComponents2(index, definitionConfiguration) as object[];
                var component = row?.OfType<Component2>().FirstOrDefault();
                if (component != null && !string.IsNullOrEmpty(component.GetPathName()))
                {
                    rows.Add(new BomRow { Index = index, Component = component });
                }
            }

            return rows;
        }

        static string GetComponentConfiguration(BomFeature feature)
        {
            // Only a parts-only BOM passes a configuration name to GetComponents2, namely the
            // first one GetConfigurations reports. Every other BOM type, and a missing list, gives
            // an empty string.
            if (feature.TableType != (int)swBomType_e.swBomType_PartsOnly)
            {
                return string.Empty;
            }

            object names = null;
            return !(feature.GetConfigurations(true, ref names) is object[] list) ||
                   list.Length == 0
                ? string.Empty
                : list[0] as string ?? string.Empty;
        }

        static string GetRowKey(BomTableAnnotation bom, Component2 component)
        {
            // An indented BOM adds the parent path to the key, so the same part in two
            // subassemblies yields two different keys.
            var isIndented = bom.BomFeature.TableType == (int)swBomType_e.swBomType_Indented;
            return BomPictureName.CreateRowKey(
                component.GetPathName(),
                component.ReferencedConfiguration,
                isIndented ? GetParentPath(component.Name2) : string.Empty);
        }

        static string GetParentPath(string componentName)
        {
            // "A-1/B-1/C-2" gives "A-1/B-1". A name without a slash, or a null name, gives an
            // empty string.
            var slash = (componentName ?? string.Empty).LastIndexOf('/');
            return slash < 0 ? string.Empty : componentName.Substring(0, slash);
        }
    }
}
