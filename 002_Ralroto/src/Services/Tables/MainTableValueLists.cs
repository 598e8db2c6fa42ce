/*
 * Keeps per-owner lists of allowed values for additional-property columns of the table and answers
 * whether a cell value is allowed. Each list is stored under an owner id and a column name;
 * setting a list replaces that owner's list for the column. Lookups take the most recently added
 * list for a column, whichever owner added it. Empty or whitespace values always pass, and a
 * column without any list accepts everything. Current exposes one shared instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ralroto.Models.Tables;
namespace ralroto.Services.Tables
{
    internal sealed class MainTableValueLists
    {
        internal const string ValueNotAllowedReason = "value_not_allowed";

        /// <summary>
        /// Returns false when no additional-property column matches the name; a null owner id is
        /// stored as an empty string.
        /// </summary>
        public bool SetAllowedValues(string ownerId, TableState grid, string columnName, IEnumerable<string> values)
        {
            TableColumn column = FindPropertyColumn(grid, columnName);
            if (column == null)
                return false;

            DeleteList(ownerId, column.Name);
            // The new list goes to the end, so it becomes the one GetAllowedValues finds first for
            // this column.
            lists.Add(new ValueList(ownerId ?? "", column.Name, GetNormalizedValues(values)));
            grid.Invalidate();
            return true;
        }

        public bool ClearAllowedValues(string ownerId, TableState grid, string columnName)
        {
            TableColumn column = FindPropertyColumn(grid, columnName);
            // Returns false when the column is unknown or the owner had no list for it; the grid
            // is redrawn only after an actual removal.
            if (column == null || !DeleteList(ownerId, column.Name))
                return false;

            grid.Invalidate();
            return true;
        }

        public void ClearOwnerRestrictions(string ownerId, TableState grid)
        {
            // Removes the owner's lists for every column and redraws only when something was
            // removed.
            if (lists.RemoveAll(list => string.Equals(list.OwnerId, ownerId ?? "", StringComparison.Ordinal)) > 0 && grid != null)
                grid.Invalidate();
        }

        private bool DeleteList(string ownerId, string columnName)
        {
            return lists.RemoveAll(list => string.Equals(list.OwnerId, ownerId ?? "", StringComparison.Ordinal) && string.Equals(list.ColumnName, columnName, StringComparison.Ordinal)) > 0;
        }

        public IReadOnlyList<string> GetAllowedValues(TableState grid, int columnIndex)
        {
            // A null result means the column has no restriction.
            if (lists.Count == 0 || grid == null || columnIndex < 0 || columnIndex >= grid.Columns.Count)
                return null;

            string columnName = grid.Columns[columnIndex].Name;
            // The search runs from newest to oldest: if owner A and then owner B set lists for the
            // same column, B's list applies, and clearing B brings A's back.
            for (int i = lists.Count - 1; i >= 0; i--)
            {
                if (string.Equals(lists[i].ColumnName, columnName, StringComparison.Ordinal))
                    return lists[i].Values;
            }

            return null;
        }

        public bool IsValueAllowed(TableState grid, int columnIndex, string value)
        {
            IReadOnlyList<string> values = GetAllowedValues(grid, columnIndex);
            return values == null || IsValueInList(values, value);
        }
        internal static bool IsValueInList(IReadOnlyList<string> values, string value)
        {
            string text = (value ?? "").Trim();
            // Values are trimmed and compared ordinally with case; an empty value is always
            // allowed.
            return text.Length == 0 || values.Contains(text, StringComparer.Ordinal);
        }

        internal static IReadOnlyList<string> GetNormalizedValues(IEnumerable<string> values)
        {
            // Trims each value, drops blanks and nulls and removes duplicates in order, so " a",
            // "a", "" and "B" become "a" and "B".
            return new ReadOnlyCollection<string>((values ?? Enumerable.Empty<string>()).Select(value => (value ?? "").Trim()).Where(value => value.Length > 0).Distinct(StringComparer.Ordinal).ToList());
        }

        internal static TableColumn FindPropertyColumn(TableState grid, string columnName)
        {
            if (grid == null || string.IsNullOrWhiteSpace(columnName))
                return null;

            string name = columnName.Trim();
            // The column is looked up by name first; if that column is not an additional-property
            // column, the header text is matched ignoring case.
            TableColumn column = grid.Columns[name];
            if (AdditionalPropertiesService.IsAdditionalPropertyColumn(column))
                return column;

            return grid.Columns.FirstOrDefault(candidate => AdditionalPropertiesService.IsAdditionalPropertyColumn(candidate) && string.Equals(candidate.HeaderText, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Lists are kept in insertion order, which GetAllowedValues relies on to find the newest.
        /// </summary>
        private readonly List<ValueList> lists = new List<ValueList>();
        public static MainTableValueLists Current { get; } = new MainTableValueLists();

        private sealed class ValueList
        {
            public ValueList(string ownerId, string columnName, IReadOnlyList<string> values)
            {
                OwnerId = ownerId;
                ColumnName = columnName;
                Values = values;
            }

            public string OwnerId { get; }
            public string ColumnName { get; }
            public IReadOnlyList<string> Values { get; }
        }
    }
}
