/*
 * Turns SolidWorks text formats and justification codes into DrawingTableTextFormat values for a
 * single cell, a row of cells or the whole table. Cell and table reads follow the same path:
 * CreateFormat copies the font fields, and then the use-document-font flag and both justifications
 * are read separately. Each property goes through DrawingTableComAccess.Read with its own default.
 * Justification codes use -1 as that default before DrawingTableOptionNames turns them into names.
 */
namespace ralroto.Services.SolidWorks.Tables
{
    using global::SolidWorks.Interop.sldworks;
    using ralroto.Models.Drawings;

    /// <summary>
    /// Reads text formats and justifications of drawing tables and of their cells through the ITableAnnotation COM methods.
    /// </summary>
    internal static class DrawingTableFormatReader
    {
        /// <summary>
        /// Produces one entry per column index from 0 to columnCount - 1. A columnCount of 0 gives
        /// an empty array, and a negative count makes the array creation throw.
        /// </summary>
        public static DrawingTableTextFormat[] ReadRowFormats(TableAnnotation table, int row, int columnCount)
        {
            DrawingTableTextFormat[] formats = new DrawingTableTextFormat[columnCount];
            for (int column = 0; column < columnCount; column++)
            {
                formats[column] = ReadCellFormat(table, row, column);
            }

            return formats;
        }

        /// <summary>
        /// The font fields come from CreateFormat, and the document-font flag and per-cell
        /// justifications are then read on top of them. A -1 default code is handed to the name
        /// lookups.
        /// </summary>
        public static DrawingTableTextFormat ReadCellFormat(TableAnnotation table, int row, int column)
        {
            DrawingTableTextFormat format = CreateFormat(
                DrawingTableComAccess.Read(delegate { return table.GetCellTextFormat(row, column); }, null));
            format.UseDocumentFont = DrawingTableComAccess.Read(delegate { return table.GetCellUseDocTextFormat(row, column); }, false);
            format.VerticalJustification = DrawingTableOptionNames.GetVerticalJustificationName(
                DrawingTableComAccess.Read(delegate { return table.get_CellTextVerticalJustification(row, column); }, -1));
            format.HorizontalJustification = DrawingTableOptionNames.GetHorizontalJustificationName(
                DrawingTableComAccess.Read(delegate { return table.get_CellTextHorizontalJustification(row, column); }, -1));
            return format;
        }

        /// <summary>
        /// Same sequence as ReadCellFormat, but it reads the table-wide format, flag and
        /// justifications.
        /// </summary>
        public static DrawingTableTextFormat ReadTableFormat(TableAnnotation table)
        {
            DrawingTableTextFormat format = CreateFormat(
                DrawingTableComAccess.Read(delegate { return table.GetTextFormat(); }, null));
            format.UseDocumentFont = DrawingTableComAccess.Read(delegate { return table.GetUseDocTextFormat(); }, false);
            format.VerticalJustification = DrawingTableOptionNames.GetVerticalJustificationName(
                DrawingTableComAccess.Read(delegate { return table.TextVerticalJustification; }, -1));
            format.HorizontalJustification = DrawingTableOptionNames.GetHorizontalJustificationName(
                DrawingTableComAccess.Read(delegate { return table.TextHorizontalJustification; }, -1));
            return format;
        }

        /// <summary>
        /// A null source yields a new DrawingTableTextFormat with only its own initial values.
        /// FontHeightMm is converted from CharHeight by DrawingTableUnits.GetMillimeters, which
        /// mirrors the GetMeters conversion the editor uses when writing. HeightInPoints records
        /// which of the two heights the source reports as specified.
        /// </summary>
        public static DrawingTableTextFormat CreateFormat(TextFormat source)
        {
            DrawingTableTextFormat format = new DrawingTableTextFormat();
            if (source == null)
            {
                return format;
            }

            format.FontName = DrawingTableComAccess.ReadText(delegate { return source.TypeFaceName; });
            format.FontHeightPt = DrawingTableComAccess.Read(delegate { return source.CharHeightInPts; }, 0);
            format.FontHeightMm = DrawingTableUnits.GetMillimeters(DrawingTableComAccess.Read(delegate { return source.CharHeight; }, 0.0));
            format.HeightInPoints = DrawingTableComAccess.Read(delegate { return source.IsHeightSpecifiedInPts(); }, false);
            format.Bold = DrawingTableComAccess.Read(delegate { return source.Bold; }, false);
            format.Italic = DrawingTableComAccess.Read(delegate { return source.Italic; }, false);
            format.Underline = DrawingTableComAccess.Read(delegate { return source.Underline; }, false);
            return format;
        }
    }
}
