/*
 * Data returned by table edit operations. A report holds counts, boolean flags about the document
 * and a list of tables, each described down to its columns, rows and cell text formats. The report
 * and table constructors create their lists up front and give them private setters, so those lists
 * are never null. Other reference members, such as the row cell arrays, TemplateUpdate and
 * TableFormat, start null until assigned.
 */
using System.Collections.Generic;

namespace ralroto.Models.Drawings
{
    internal sealed class DrawingTableEditReport
    {
        public DrawingTableEditReport()
        {
            Tables = new List<DrawingTableInfo>();
            Warnings = new List<string>();
            TemplateTypes = new List<DrawingTableTemplateInfo>();
        }

        public string TemplatesFolder { get; set; }
        public List<DrawingTableTemplateInfo> TemplateTypes { get; private set; }
        public string Action { get; set; }
        public string DrawingName { get; set; }
        public string DrawingPath { get; set; }
        public string ActiveSheetName { get; set; }
        public int ChangedCount { get; set; }
        public int SkippedCount { get; set; }
        public int MatchedCount { get; set; }
        public bool IsTruncated { get; set; }
        public bool OpenedTemporarily { get; set; }
        public bool DocumentClosed { get; set; }
        public bool DocumentSaved { get; set; }
        /// <summary>
        /// Not created by the constructor, so it stays null unless set.
        /// </summary>
        public DrawingTableTemplateUpdateResult TemplateUpdate { get; set; }
        public List<DrawingTableInfo> Tables { get; private set; }
        public List<string> Warnings { get; private set; }
    }

    internal sealed class DrawingTableInfo
    {
        public DrawingTableInfo()
        {
            Columns = new List<DrawingTableColumnInfo>();
            Rows = new List<DrawingTableRowInfo>();
        }

        public string SheetName { get; set; }
        public string ViewName { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Title { get; set; }
        public bool TitleVisible { get; set; }
        public int RowCount { get; set; }
        public int ColumnCount { get; set; }
        public int VisibleRowCount { get; set; }
        public int VisibleColumnCount { get; set; }
        public int HeaderCount { get; set; }
        public string AnchorType { get; set; }
        public bool Anchored { get; set; }
        public string Visibility { get; set; }
        public double PositionXMm { get; set; }
        public double PositionYMm { get; set; }
        public List<DrawingTableColumnInfo> Columns { get; private set; }
        public List<DrawingTableRowInfo> Rows { get; private set; }
        /// <summary>
        /// Also left null unless assigned.
        /// </summary>
        public DrawingTableTextFormat TableFormat { get; set; }
    }

    internal sealed class DrawingTableColumnInfo
    {
        public int Index { get; set; }
        public string Title { get; set; }
        public bool Hidden { get; set; }
        public double WidthMm { get; set; }
        public string Property { get; set; }
    }

    internal sealed class DrawingTableRowInfo
    {
        public int Index { get; set; }
        public bool Hidden { get; set; }
        public double HeightMm { get; set; }
        /// <summary>
        /// Cells, RawCells and CellFormats are arrays with no default, so each is null until a
        /// caller sets it.
        /// </summary>
        public string[] Cells { get; set; }
        public string[] RawCells { get; set; }
        public DrawingTableTextFormat[] CellFormats { get; set; }
    }
}
