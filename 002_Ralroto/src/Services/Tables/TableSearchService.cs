using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.Tables;

namespace ralroto.Services.Tables
{
    // A searchable cell: the matched cell paired with its display text.
    public struct TableSearchCell<TCell>
    {
        public TableSearchCell(TCell cell, string text)
        {
            Cell = cell;
            Text = text ?? "";
        }

        public TCell Cell { get; }

        public string Text { get; }
    }

    // The outcome of a search: the matching cells in their given order plus an index so the
    // host can highlight a match and step through them (#135).
    public sealed class TableSearchResult<TCell>
    {
        /// <summary>
        /// If the same cell appears twice, the later position wins.
        /// </summary>
        private readonly Dictionary<TCell, int> positions = new Dictionary<TCell, int>();

        internal TableSearchResult(List<TCell> matches)
        {
            Matches = matches;

            for (int i = 0; i < matches.Count; i++)
                positions[matches[i]] = i;
        }

        public IReadOnlyList<TCell> Matches { get; }

        public int Count { get { return Matches.Count; } }

        public bool Contains(TCell cell)
        {
            return IndexOf(cell) >= 0;
        }

        public int IndexOf(TCell cell)
        {
            int index;

            // The null check avoids the exception the dictionary throws for a null key.
            if (cell == null || !positions.TryGetValue(cell, out index))
                return -1;

            return index;
        }
    }

    // Pure text search over the cells a table shows (#135): the host supplies each cell with
    // its display text, in display order.
    public static class TableSearchService
    {
        public static TableSearchResult<TCell> Find<TCell>(string query, IEnumerable<TableSearchCell<TCell>> cells)
        {
            List<TCell> matches = new List<TCell>();

            if (string.IsNullOrEmpty(query) || cells == null)
                return new TableSearchResult<TCell>(matches);

            foreach (TableSearchCell<TCell> cell in cells)
            {
                if (IsMatch(cell.Text, query))
                    matches.Add(cell.Cell);
            }

            return new TableSearchResult<TCell>(matches);
        }

        public static bool IsMatch(string text, string query)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(query))
                return false;

            // Matching is a substring test ignoring case under the current culture, so an empty
            // query matches nothing.
            return text.IndexOf(query, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        public static int GetNextIndex<TCell>(TableSearchResult<TCell> result, TCell current, bool forward)
        {
            if (result == null || result.Count == 0)
                return -1;

            int index = result.IndexOf(current);

            // With no current match, forward starts at the first match and backward at the last.
            if (index < 0)
                return forward ? 0 : result.Count - 1;

            // Adding Count-1 steps back one without a negative value; both directions wrap, so
            // from the last of 3 forward gives 0.
            return (index + (forward ? 1 : result.Count - 1)) % result.Count;
        }

        // Every cell the table shows, in display order: visible columns by display order,
        // visible rows top to bottom.
        public static IEnumerable<TableSearchCell<TableCell>> GetCells(TableState table)
        {
            if (table == null)
                yield break;

            List<TableColumn> columns = table.Columns
                .Where(column => column.Visible)
                .OrderBy(column => column.DisplayIndex)
                .ToList();

            foreach (TableRow row in table.Rows.Where(candidate => candidate.Visible))
            {
                foreach (TableColumn column in columns)
                {
                    // Cells are looked up by column Index, not display position, so reordered
                    // columns still read the right cell.
                    TableCell cell = row.Cells[column.Index];

                    yield return new TableSearchCell<TableCell>(cell, Convert.ToString(cell.Value));
                }
            }
        }
    }
}
