/*
 * Mutable container for a table's column descriptions, row values and repeated-row list. Every
 * list starts empty, so a new snapshot is usable before it is filled.
 */
using System.Collections.Generic;

namespace ralroto.Models
{
    public sealed class TableSnapshot
    {
        public List<TableColumnInfo> Columns { get; set; } = new List<TableColumnInfo>();
        public List<List<string>> Rows { get; set; } = new List<List<string>>();
        public List<int> RepeatedRows { get; set; } = new List<int>();
    }

    public sealed class TableColumnInfo
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string ValueType { get; set; }
        public bool Editable { get; set; }
        public bool IsAdditionalProperty { get; set; }
    }
}
