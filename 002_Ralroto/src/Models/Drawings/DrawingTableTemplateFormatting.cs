/*
 * Holds text-format data for drawing tables: a full format for one cell or the whole table, a
 * partial update, a before/after result with a backup path, and a summary of a table's cells. In
 * an update, a field counts as given only when its string is non-empty or its nullable has a
 * value, which is what the Has* and Changes* properties test. DrawingTableTemplateSummary.Create
 * starts from the table-wide format, goes through the cell formats once, and tallies each distinct
 * font name, point height and vertical justification. It then appends the row heights unchanged.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Models.Drawings
{
    internal sealed class DrawingTableTextFormat
    {
        public DrawingTableTextFormat()
        {
            // The string properties start as empty strings, not null, so string comparisons and
            // tallies on them work without a null check.
            FontName = "";
            VerticalJustification = "";
            HorizontalJustification = "";
        }

        public string FontName { get; set; }
        public int FontHeightPt { get; set; }
        /// <summary>
        /// Height is stored both as whole points and as millimetres, with HeightInPoints as a
        /// separate flag; nothing in this class keeps the three consistent.
        /// </summary>
        public double FontHeightMm { get; set; }
        public bool HeightInPoints { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public bool UseDocumentFont { get; set; }
        public string VerticalJustification { get; set; }
        public string HorizontalJustification { get; set; }
    }

    internal sealed class DrawingTableFormatUpdate
    {
        public DrawingTableFormatUpdate()
        {
            // HasFontFields and HasJustification read Length on these strings, so they start empty
            // rather than null, and an empty string means that field is not given.
            FontName = "";
            VerticalJustification = "";
            HorizontalJustification = "";
        }

        public string FontName { get; set; }
        /// <summary>
        /// A null value is not counted by the Has* properties. Any value, including false or 0,
        /// counts as given, so Bold = false is a request and not an omission.
        /// </summary>
        public int? FontHeightPt { get; set; }
        public double? FontHeightMm { get; set; }
        public bool? Bold { get; set; }
        public bool? Italic { get; set; }
        public bool? Underline { get; set; }
        public bool? UseDocumentFont { get; set; }
        public string VerticalJustification { get; set; }
        public string HorizontalJustification { get; set; }
        public bool ApplyToTableFormat { get; set; }

        /// <summary>
        /// True when any font attribute is given. UseDocumentFont is left out here and is counted
        /// separately by HasAnyField and ChangesTextFormat. For example, an update with only Italic
        /// = false still returns true.
        /// </summary>
        public bool HasFontFields
        {
            get
            {
                return FontName.Length > 0
                    || FontHeightPt.HasValue
                    || FontHeightMm.HasValue
                    || Bold.HasValue
                    || Italic.HasValue
                    || Underline.HasValue;
            }
        }

        public bool HasJustification
        {
            // True if either justification string is non-empty. A value containing only whitespace
            // also counts, because only Length is checked.
            get { return VerticalJustification.Length > 0 || HorizontalJustification.Length > 0; }
        }

        public bool HasAnyField
        {
            // False only for an update that gives nothing. In that case no font field is set, both
            // justifications are empty, and UseDocumentFont is null.
            get { return HasFontFields || HasJustification || UseDocumentFont.HasValue; }
        }

        public bool ReturnsToDocumentFont
        {
            // True only when UseDocumentFont is explicitly true. Null and false both give false,
            // although ChangesTextFormat treats an explicit false as a change.
            get { return UseDocumentFont.GetValueOrDefault(); }
        }

        public bool ChangesTextFormat
        {
            // Like HasAnyField but without justification. An update with only
            // VerticalJustification set has HasAnyField true and ChangesTextFormat false.
            get { return HasFontFields || UseDocumentFont.HasValue; }
        }
    }

    internal sealed class DrawingTableTemplateUpdateResult
    {
        public DrawingTableTemplateUpdateResult()
        {
            BackupPath = "";
            // Before and After start as empty summaries, so callers can read their lists and
            // counts without null checks.
            Before = new DrawingTableTemplateSummary();
            After = new DrawingTableTemplateSummary();
        }

        public string BackupPath { get; set; }
        public DrawingTableTemplateSummary Before { get; set; }
        public DrawingTableTemplateSummary After { get; set; }
    }

    /// <summary>
    /// One distinct value seen among the cells, with the number of cells that had it.
    /// </summary>
    internal sealed class DrawingTableTemplateValueCount<T>
    {
        public T Value { get; set; }
        public int Count { get; set; }
    }

    internal sealed class DrawingTableTemplateSummary
    {
        public DrawingTableTemplateSummary()
        {
            TableFormat = new DrawingTableTextFormat();
            Fonts = new List<DrawingTableTemplateValueCount<string>>();
            FontHeightsPt = new List<DrawingTableTemplateValueCount<int>>();
            VerticalJustifications = new List<DrawingTableTemplateValueCount<string>>();
            RowHeightsMm = new List<double>();
        }

        public int RowCount { get; set; }
        public int ColumnCount { get; set; }
        /// <summary>
        /// CellCount is the number of formats passed to Create. It is not derived from RowCount ×
        /// ColumnCount, which are stored exactly as given.
        /// </summary>
        public int CellCount { get; set; }
        public DrawingTableTextFormat TableFormat { get; set; }
        public int UseDocumentFontCount { get; set; }
        public List<DrawingTableTemplateValueCount<string>> Fonts { get; private set; }
        public List<DrawingTableTemplateValueCount<int>> FontHeightsPt { get; private set; }
        public List<double> RowHeightsMm { get; private set; }
        public List<DrawingTableTemplateValueCount<string>> VerticalJustifications { get; private set; }

        public static DrawingTableTemplateSummary Create(int rowCount,
            int columnCount,
            DrawingTableTextFormat tableFormat,
            IEnumerable<DrawingTableTextFormat> cellFormats,
            IEnumerable<double> rowHeightsMm)
        {
            // A null table format is replaced by a default one. cellFormats and rowHeightsMm are
            // each enumerated exactly once, so one-shot sequences are fine.
            var summary = new DrawingTableTemplateSummary
            {
                RowCount = rowCount,
                ColumnCount = columnCount,
                TableFormat = tableFormat ?? new DrawingTableTextFormat()
            };

            foreach (var format in cellFormats)
                summary.AddCell(format);

            // Row heights are copied in order and are not tallied, unlike the cell attributes.
            summary.RowHeightsMm.AddRange(rowHeightsMm);
            return summary;
        }

        /// <summary>
        /// Tallies only the document-font flag, the font name, the point height and the vertical
        /// justification. Horizontal justification, bold, italic, underline and the millimetre
        /// height of each cell are not summarized.
        /// </summary>
        private void AddCell(DrawingTableTextFormat format)
        {
            CellCount++;
            if (format.UseDocumentFont) UseDocumentFontCount++;
            AddCount(Fonts, format.FontName);
            AddCount(FontHeightsPt, format.FontHeightPt);
            AddCount(VerticalJustifications, format.VerticalJustification);
        }

        /// <summary>
        /// Searches the list linearly with default equality, so strings match ordinally and
        /// case-sensitively, and "a" and "A" become separate entries. Entries keep first-seen
        /// order: the values "A", "B", "A" give [(A, 2), (B, 1)].
        /// </summary>
        private static void AddCount<T>(List<DrawingTableTemplateValueCount<T>> counts, T value)
        {
            foreach (var count in counts)
            {
                if (EqualityComparer<T>.Default.Equals(count.Value, value))
                {
                    count.Count++;
                    return;
                }
            }

            counts.Add(new DrawingTableTemplateValueCount<T> { Value = value, Count = 1 });
        }
    }
}
