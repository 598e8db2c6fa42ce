/*
 * Keeps a grid's model apart from its drawing: rows hold cells that are made on demand, and the
 * column collection keeps each column's Index and DisplayIndex in step with the row cells and the
 * selection. Structural edits end in Invalidate, which raises Changed at once, or once after the
 * outermost EndUpdate when inside a BeginUpdate/EndUpdate batch. Column additions and removals
 * raise ColumnsChanged, and selection edits raise SelectionChanged. Selection is held both in
 * SelectedCells and in each cell's flag, and SetSelection and the Selected setter update both.
 * After Dispose no event is raised.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace ralroto.Models.Tables
{
    /// <summary>
    /// Rows, columns, selection and edit state of a table. MainTableView renders it; the program
    /// changes it. With ReadValue and WriteValue set, cells read and write through them (virtual
    /// mode), otherwise each cell holds its own value.
    /// </summary>
    public sealed class TableState : IDisposable
    {
        /// <summary>
        /// Counts nested BeginUpdate calls; Invalidate defers only while this is above zero.
        /// </summary>
        private int updateDepth;
        /// <summary>
        /// Records that Invalidate ran during a batch, so EndUpdate raises Changed once, and not at
        /// all if nothing was invalidated.
        /// </summary>
        private bool changedWhileUpdating;

        public TableState()
        {
            // The collection needs this table so it can set each added column's Table and reach
            // the rows when a column is removed.
            Columns = new TableColumnCollection(this);
        }

        public TableColumnCollection Columns { get; }
        public ObservableCollection<TableRow> Rows { get; } = new ObservableCollection<TableRow>();
        /// <summary>
        /// SetSelection replaces this list rather than clearing it, so code holding the old list
        /// still sees the old cells.
        /// </summary>
        public List<TableCell> SelectedCells { get; private set; } = new List<TableCell>();
        public TableCell CurrentCell { get; set; }
        public TableCellStyle RowsDefaultCellStyle { get; } = new TableCellStyle();
        public TableCellStyle AlternatingRowsDefaultCellStyle { get; } = new TableCellStyle();
        /// <summary>
        /// Called with the row index first and then the column index, which is the reverse of this
        /// table's indexer.
        /// </summary>
        public Func<int, int, string> ReadValue { get; set; }
        /// <summary>
        /// Receives the row index, the column index and the value converted to text with
        /// Convert.ToString.
        /// </summary>
        public Action<int, int, string> WriteValue { get; set; }
        /// <summary>Set by the view: queues work after the pending refresh.</summary>
        public Action<Action> Schedule { get; set; }
        /// <summary>Set by the view: commits the cell being edited; false keeps the edit open.</summary>
        public Func<bool> CommitEdit { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool ReadOnly { get; set; }
        public bool IsCurrentCellInEditMode { get; set; }
        public bool IsDisposed { get; private set; }
        public int FrozenColumnCount { get; set; }
        public int RowHeight { get; set; }

        /// <summary>The cell at this column and row, as a grid addresses it.</summary>
        public TableCell this[int columnIndex, int rowIndex] => Rows[rowIndex].Cells[columnIndex];

        public event EventHandler Changed;
        public event EventHandler ColumnsChanged;
        public event EventHandler SelectionChanged;

        public int RowCount
        {
            get { return Rows.Count; }
            set
            {
                // Negative counts become zero. Rows are removed from or added at the end, so the
                // remaining rows keep their indexes; for example, setting 5 rows to 3 drops rows 3
                // and 4.
                int count = Math.Max(0, value);
                while (Rows.Count > count) Rows.RemoveAt(Rows.Count - 1);
                while (Rows.Count < count) Rows.Add(new TableRow(this));
                SelectedCells.RemoveAll(cell => cell.RowIndex >= count);
                if (CurrentCell != null && CurrentCell.RowIndex >= count) CurrentCell = null;
                // Raises one Changed per set, however many rows moved, or defers it inside an
                // update batch.
                Invalidate();
            }
        }

        public void BeginUpdate()
        {
            updateDepth++;
        }

        public void EndUpdate()
        {
            // EndUpdate calls without a matching BeginUpdate are ignored, and inner calls only
            // decrement. For example, two BeginUpdate calls then two EndUpdate calls raise Changed
            // once, at the second EndUpdate, and only if something was invalidated in between.
            if (updateDepth == 0 || --updateDepth > 0 || !changedWhileUpdating) return;
            changedWhileUpdating = false;
            Invalidate();
        }

        public void Invalidate()
        {
            // A disposed table neither raises Changed nor marks a pending batch.
            if (IsDisposed) return;
            if (updateDepth > 0)
            {
                changedWhileUpdating = true;
                return;
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void InvalidateRow(int rowIndex)
        {
            Invalidate();
        }

        public void NotifyColumnsChanged()
        {
            if (IsDisposed) return;
            ColumnsChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool EndEdit()
        {
            // When no view is attached, CommitEdit is null and the edit counts as committed.
            return CommitEdit == null || CommitEdit();
        }

        public void ClearSelection()
        {
            SetSelection(Enumerable.Empty<TableCell>());
        }

        public void SetSelection(IEnumerable<TableCell> cells)
        {
            // Null input means an empty selection. Null entries and repeated cells are dropped, so
            // each cell appears once.
            List<TableCell> selected = (cells ?? Enumerable.Empty<TableCell>()).Where(cell => cell != null).Distinct().ToList();
            // Uses SetSelected instead of the Selected setter, so the cells neither edit
            // SelectedCells themselves nor raise an event each; a single SelectionChanged follows.
            foreach (TableCell cell in SelectedCells) cell.SetSelected(false);
            SelectedCells = selected;
            foreach (TableCell cell in SelectedCells) cell.SetSelected(true);
            OnSelectionChanged();
        }

        internal void OnSelectionChanged()
        {
            if (!IsDisposed) SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            // Only sets the flag and drops the handlers; rows, columns and cells are left in
            // place.
            IsDisposed = true;
            Changed = null;
            ColumnsChanged = null;
            SelectionChanged = null;
        }
    }

    /// <summary>
    /// Keeps columns in the order they were added; Index is the position in this list, while
    /// DisplayIndex is a separate on-screen order.
    /// </summary>
    public sealed class TableColumnCollection : IEnumerable<TableColumn>
    {
        private readonly TableState table;
        private readonly List<TableColumn> columns = new List<TableColumn>();

        internal TableColumnCollection(TableState table)
        {
            this.table = table;
        }

        public int Count => columns.Count;

        public TableColumn this[int index] => columns[index];

        /// <summary>The column with this Name, or null.</summary>
        public TableColumn this[string name] => columns.FirstOrDefault(column => column.Name == name);

        public void Add(TableColumn column)
        {
            if (column == null) throw new ArgumentNullException(nameof(column));
            // Gives the column its table and places it last by Index. A column that already has a
            // DisplayIndex keeps it, and the other columns are not shifted.
            column.Table = table;
            column.Index = columns.Count;
            if (column.DisplayIndex < 0) column.SetDisplayIndex(columns.Count);
            columns.Add(column);
            table.NotifyColumnsChanged();
        }

        public bool Remove(TableColumn column)
        {
            int index = columns.IndexOf(column);
            if (index < 0) return false;
            columns.RemoveAt(index);
            // Each row drops the cell at this index and renumbers the cells after it, so cells
            // still match columns by position.
            foreach (TableRow row in table.Rows) row.Cells.RemoveColumn(index);
            table.SelectedCells.RemoveAll(cell => cell.OwningColumn == column);
            // Later columns move down one Index; for example, removing index 1 of four columns
            // turns indexes 2 and 3 into 1 and 2.
            for (int i = 0; i < columns.Count; i++) columns[i].Index = i;
            // Display indexes stay a sequence without gaps.
            List<TableColumn> ordered = columns.OrderBy(item => item.DisplayIndex).ToList();
            // For example, display indexes 0, 2 and 3 left after a removal become 0, 1 and 2,
            // keeping their relative order.
            for (int i = 0; i < ordered.Count; i++) ordered[i].SetDisplayIndex(i);
            // Detaches the removed column, so a later DisplayIndex set on it is a plain
            // assignment.
            column.Table = null;
            column.Index = -1;
            table.NotifyColumnsChanged();
            return true;
        }

        public void RemoveAt(int index)
        {
            Remove(columns[index]);
        }

        public bool Contains(string name) => this[name] != null;

        public IEnumerator<TableColumn> GetEnumerator() => columns.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class TableColumn
    {
        /// <summary>
        /// Stays -1 until the column is added; while it is negative, the DisplayIndex setter
        /// assigns without shifting other columns.
        /// </summary>
        private int displayIndex = -1;
        private string headerText = "";

        public TableState Table { get; internal set; }
        public int Index { get; internal set; } = -1;
        public string Name { get; set; } = "";
        public string HeaderText
        {
            get { return headerText; }
            set { headerText = value ?? ""; }
        }
        public string DisplayTitle => HeaderText;
        public string ToolTipText { get; set; } = "";
        public bool ReadOnly { get; set; }
        public bool Visible { get; set; } = true;
        public int Width { get; set; } = 100;
        public object Tag { get; set; }
        public TableColumnHeader Header { get; } = new TableColumnHeader();

        /// <summary>
        /// Moves the column to this display position; the columns between shift by one.
        /// </summary>
        public int DisplayIndex
        {
            get { return displayIndex; }
            set
            {
                // A detached column, or one with no position yet, takes the value as given,
                // without clamping.
                if (Table == null || displayIndex < 0)
                {
                    displayIndex = value;
                    return;
                }
                // The value is clamped to 0..Count-1; for example, 10 with four columns becomes 3.
                int target = Math.Max(0, Math.Min(value, Table.Columns.Count - 1));
                if (target == displayIndex) return;
                // Moving left pushes the columns from the target up to the old slot one place
                // right, and moving right pulls the columns after the old slot through the target
                // one place left. For example, with positions 0 to 3, moving the column at 3 to 1
                // turns positions 1 and 2 into 2 and 3.
                foreach (TableColumn other in Table.Columns)
                {
                    if (ReferenceEquals(other, this)) continue;
                    if (target < displayIndex && other.displayIndex >= target && other.displayIndex < displayIndex) other.displayIndex++;
                    else if (target > displayIndex && other.displayIndex <= target && other.displayIndex > displayIndex) other.displayIndex--;
                }
                displayIndex = target;
            }
        }

        /// <summary>Sets the position alone; the caller orders the other columns.</summary>
        public void SetDisplayIndex(int index)
        {
            displayIndex = index;
        }
    }

    public sealed class TableColumnHeader
    {
        public TableCellStyle Style { get; } = new TableCellStyle();
        public bool HasAutomaticFillRule { get; set; }
        public bool IsCalculationEnabled { get; set; } = true;
        public bool OverwriteExisting { get; set; } = true;
        public bool IsWrittenToSolidWorks { get; set; } = true;
    }

    public sealed class TableRow
    {
        public TableRow(TableState table)
        {
            Table = table;
            Cells = new TableCellCollection(this);
        }

        public TableState Table { get; }
        public TableCellCollection Cells { get; }
        /// <summary>
        /// Found by searching the table's rows, so every read scans the rows, and the result is -1
        /// once the row is no longer in the table.
        /// </summary>
        public int Index => Table == null ? -1 : Table.Rows.IndexOf(this);
        public bool Visible { get; set; } = true;
        /// <summary>The table adds no row for new input.</summary>
        public bool IsNewRow => false;
        /// <summary>A row's own height; null uses the table's RowHeight.</summary>
        public int? Height { get; set; }
        public bool Selected => Cells.Any(cell => cell.Selected);
    }

    /// <summary>
    /// One cell for each column of the row's table, made when first asked for.
    /// </summary>
    public sealed class TableCellCollection : IEnumerable<TableCell>
    {
        private readonly TableRow row;
        private readonly List<TableCell> cells = new List<TableCell>();

        internal TableCellCollection(TableRow row)
        {
            this.row = row;
        }

        /// <summary>
        /// Follows the table's column count rather than the cells made so far, so a new column
        /// appears in every row without touching the rows.
        /// </summary>
        public int Count => row.Table == null ? cells.Count : row.Table.Columns.Count;

        public TableCell this[int columnIndex]
        {
            get
            {
                // Cells up to the requested index are made on demand with their column index; for
                // example, asking for index 2 in an empty row makes cells 0, 1 and 2.
                if (columnIndex < 0 || columnIndex >= Count) throw new ArgumentOutOfRangeException(nameof(columnIndex));
                while (cells.Count <= columnIndex) cells.Add(new TableCell(row, cells.Count));
                return cells[columnIndex];
            }
        }

        internal void RemoveColumn(int columnIndex)
        {
            // A row that never made a cell for that column has nothing to remove.
            if (columnIndex >= cells.Count) return;
            cells.RemoveAt(columnIndex);
            for (int i = columnIndex; i < cells.Count; i++) cells[i].ColumnIndex = i;
        }

        public IEnumerator<TableCell> GetEnumerator()
        {
            for (int i = 0; i < Count; i++) yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class TableCell
    {
        private object value;

        internal TableCell(TableRow row, int columnIndex)
        {
            OwningRow = row;
            ColumnIndex = columnIndex;
        }

        public TableRow OwningRow { get; }
        public int ColumnIndex { get; internal set; }
        public int RowIndex => OwningRow.Index;
        /// <summary>
        /// Looked up by position on each read, so it follows the renumbering after a column
        /// removal.
        /// </summary>
        public TableColumn OwningColumn => OwningRow.Table?.Columns[ColumnIndex];
        public TableCellStyle Style { get; } = new TableCellStyle();
        public string ToolTipText { get; set; } = "";
        private bool selected;

        /// <summary>Setting it adds the cell to, or takes it from, the table's SelectedCells.</summary>
        public bool Selected
        {
            get { return selected; }
            set
            {
                TableState table = OwningRow.Table;
                // If the value is unchanged, or the cell's row has no table, neither the list nor
                // the event is touched.
                if (selected == value || table == null) return;
                selected = value;
                if (value) table.SelectedCells.Add(this);
                else table.SelectedCells.Remove(this);
                table.OnSelectionChanged();
            }
        }
        /// <summary>
        /// True when the whole table or the cell's column is read-only; a cell of a row with no
        /// table is never read-only.
        /// </summary>
        public bool ReadOnly => OwningRow.Table != null && (OwningRow.Table.ReadOnly || OwningColumn.ReadOnly);

        public object Value
        {
            get
            {
                TableState table = OwningRow.Table;
                // In virtual mode the table's delegates hold the data, and the cell's own field is
                // bypassed.
                return table?.ReadValue != null ? table.ReadValue(RowIndex, ColumnIndex) : value;
            }
            set
            {
                TableState table = OwningRow.Table;
                if (table?.WriteValue != null) table.WriteValue(RowIndex, ColumnIndex, Convert.ToString(value));
                else this.value = value;
            }
        }

        internal void SetSelected(bool value)
        {
            // Changes only the flag, for SetSelection, which manages SelectedCells itself.
            selected = value;
        }
    }

    public sealed class TableCellStyle
    {
        public Color BackColor { get; set; } = Color.Empty;
        public Color ForeColor { get; set; } = Color.Empty;
        public Color SelectionBackColor { get; set; } = Color.Empty;
        public Color SelectionForeColor { get; set; } = Color.Empty;
        public Font Font { get; set; }
    }

    /// <summary>A colour and note the user or a check put on one cell of a model.</summary>
    public sealed class CellMark
    {
        public CellMark(Color backColor, string toolTip)
            : this(backColor, toolTip, Color.Empty)
        {
        }

        public CellMark(Color backColor, string toolTip, Color cornerColor)
        {
            BackColor = backColor;
            ToolTip = toolTip ?? "";
            CornerColor = cornerColor;
        }

        public Color BackColor { get; }
        public string ToolTip { get; }
        public Color CornerColor { get; }
    }
}
