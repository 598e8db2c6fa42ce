/*
 * Plain result types for writing table cells: CellUpdate carries one target cell and its text, and
 * TableWriteResult collects a count of written cells plus a CellWriteIssue for each skipped one.
 */
using System.Collections.Generic;

namespace ralroto.Models
{
    /// <summary>Describes one prepared cell value before it is written through ClosedXML.</summary>
    public sealed class CellUpdate
    {
        public CellUpdate(int row, int column, string value)
        {
            Row = row;
            Column = column;
            // Null is stored as empty text, so Value never needs a null check.
            Value = value ?? "";
        }

        public int Row { get; }
        public int Column { get; }
        public string Value { get; }
    }

    /// <summary>Summarizes a binding-driven write without exposing ClosedXML to callers.</summary>
    public sealed class TableWriteResult
    {
        public int UpdatedCells { get; private set; }
        /// <summary>
        /// The count rises by one per call and nothing else in the class changes it.
        /// </summary>
        public void MarkUpdated() { UpdatedCells += 1; }

        public void AddSkipped(int row, int column, string reason)
        {
            Skipped.Add(new CellWriteIssue(row, column, reason));
        }

        public List<CellWriteIssue> Skipped { get; } = new List<CellWriteIssue>();
    }

    public sealed class CellWriteIssue
    {
        public CellWriteIssue(int row, int column, string reason)
        {
            Row = row;
            Column = column;
            // A null reason is stored as empty text.
            Reason = reason ?? "";
        }

        public int Row { get; }
        public int Column { get; }
        public string Reason { get; }
    }
}
