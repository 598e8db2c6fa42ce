using System.Collections.Generic;

namespace ralroto.Models.Windows
{
    /// <summary>A main-table row handed to a window: its model and its values by column index.</summary>
    internal sealed class WindowTableRow
    {
        public int Index { get; set; }
        public SWModelsData Model { get; set; }
        public bool IsSelected { get; set; }
        public Dictionary<int, string> Values { get; } = new Dictionary<int, string>();

        /// <summary>The value of a column; "" for a column the row does not hold.</summary>
        public string GetValue(int column)
        {
            string value;
            return Values.TryGetValue(column, out value) ? value ?? "" : "";
        }
    }

    /// <summary>A main-table column handed to a window.</summary>
    internal sealed class WindowTableColumn
    {
        public int Index { get; set; }
        public string Name { get; set; } = "";
        public string Title { get; set; } = "";
        public bool IsVisible { get; set; }
        public bool IsEditable { get; set; }

        public override string ToString()
        {
            return Title;
        }
    }

    /// <summary>One custom property of a document: its file, configuration ("" for the document), formula and value.</summary>
    internal sealed class DocumentPropertyRow
    {
        public string FilePath { get; set; } = "";
        public string Configuration { get; set; } = "";
        public string Name { get; set; } = "";
        public string Formula { get; set; } = "";
        public string Value { get; set; } = "";
    }

    /// <summary>One part of a constructed name: text, a column's value, a counter or the configuration.</summary>
    internal sealed class NamePart
    {
        public NamePartKind Kind { get; set; }
        public int Column { get; set; }
        public string Text { get; set; } = "";
        public string CounterStart { get; set; } = "";
        /// <summary>The counter counts files, so configurations of one file share a number.</summary>
        public bool CountByFile { get; set; }
    }
}
