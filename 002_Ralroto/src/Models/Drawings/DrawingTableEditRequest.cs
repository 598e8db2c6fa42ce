/*
 * Argument types for creating and editing drawing tables: creation options, cell updates, row or
 * column updates, a rectangular cell range, table-wide properties and a description of the
 * templates available for each table type. Apart from the template description, these are plain
 * property bags with no defaults or checks.
 */
using System.Collections.Generic;

namespace ralroto.Models.Drawings
{
    internal sealed class DrawingTableCreateOptions
    {
        public string TableType { get; set; }
        public string TemplatePath { get; set; }
        public int RowCount { get; set; }
        public int ColumnCount { get; set; }
        public string BomType { get; set; }
        public string Configuration { get; set; }
        public string IndentedNumbering { get; set; }
        public bool DetailedCutList { get; set; }
        public string RevisionSymbolShape { get; set; }
        public bool AutoUpdateZoomCells { get; set; }
        public string HoleTagStyle { get; set; }
        public string HoleTagOrder { get; set; }
        public string StartValue { get; set; }
        public bool IncludeAnnotations { get; set; }
        public bool CombineSameType { get; set; }
    }

    internal sealed class DrawingTableCellUpdate
    {
        public int Row { get; set; }
        public int Column { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// HasText is a separate flag from Text, so the type can tell an intended empty string from
        /// no text at all.
        /// </summary>
        public bool HasText { get; set; }
        public string Equation { get; set; }
        public string HorizontalJustification { get; set; }
        public string VerticalJustification { get; set; }
    }

    internal sealed class DrawingTableLineUpdate
    {
        public int Index { get; set; }
        /// <summary>
        /// Nullable members let each setting be left out, which is distinct from false or zero.
        /// </summary>
        public bool? Hidden { get; set; }
        public double? SizeMm { get; set; }
        public bool? Locked { get; set; }
        public string Title { get; set; }
        public string Property { get; set; }
    }

    internal sealed class DrawingTableCellRange
    {
        /// <summary>
        /// Four plain integers with no defaults or range checks.
        /// </summary>
        public int Row { get; set; }
        public int Column { get; set; }
        public int RowEnd { get; set; }
        public int ColumnEnd { get; set; }
    }

    internal sealed class DrawingTableProperties
    {
        public string Title { get; set; }
        /// <summary>
        /// Nullable booleans and numbers can be absent rather than false or zero; the string
        /// members default to null.
        /// </summary>
        public bool? TitleVisible { get; set; }
        public double? PositionXMm { get; set; }
        public double? PositionYMm { get; set; }
        public string AnchorType { get; set; }
        public bool? Anchored { get; set; }
        public string Visibility { get; set; }
        public string HeaderPosition { get; set; }
        public int? HeaderCount { get; set; }
        public string HorizontalJustification { get; set; }
        public string VerticalJustification { get; set; }
        public bool? UpperCase { get; set; }
        public string BorderLineWeight { get; set; }
        public string GridLineWeight { get; set; }
        public bool? StopAutoSplitting { get; set; }
    }

    /// <summary>
    /// The strings start empty and Templates starts as an empty list with a private setter, so
    /// after construction none of them is null unless a public setter assigns null.
    /// </summary>
    internal sealed class DrawingTableTemplateInfo
    {
        public DrawingTableTemplateInfo()
        {
            DefaultTemplate = "";
            DefaultTemplateReason = "";
            Templates = new List<string>();
        }

        public string TableType { get; set; }
        public string DefaultTemplate { get; set; }
        public string DefaultTemplateReason { get; set; }
        public List<string> Templates { get; private set; }
    }
}
