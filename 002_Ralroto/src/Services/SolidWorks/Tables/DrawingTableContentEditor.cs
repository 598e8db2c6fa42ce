/*
 * Applies a batch of cell updates to a drawing table and returns how many cells changed. Each
 * update is checked first: it must lie inside the table, and if it carries text, that text must be
 * editable. Then text, equation and justification are written in that order. Failures are appended
 * as coded DRAWTABCELL warnings to the caller's list rather than thrown. Merge and unmerge report
 * a prefixed message through an out parameter instead.
 */
using System.Collections.Generic;
using System.Globalization;
using SolidWorks.Interop.sldworks;
using ralroto.Models.Drawings;
using ralroto.Services.SolidWorks.Tables;

namespace ralroto.Services.SolidWorks.Tables
{
    internal static class DrawingTableContentEditor
    {
        /// <summary>
        /// Passed as the third argument to set_Text2 and SetCellEquation on every write.
        /// </summary>
        private const bool IncludeHidden = true;

        public static int SetCells(TableAnnotation table, IEnumerable<DrawingTableCellUpdate> cells, List<string> warnings)
        {
            int changed = 0;
            // A cell counts once even if several of its properties changed; skipped or fully
            // failed updates do not count. For example, three updates with one outside the table
            // give at most 2.
            foreach (DrawingTableCellUpdate cell in cells)
            {
                if (IsCellAvailable(table, cell, warnings) && SetCell(table, cell, warnings))
                {
                    changed++;
                }
            }
            return changed;
        }

        private static bool IsCellAvailable(TableAnnotation table, DrawingTableCellUpdate cell, List<string> warnings)
        {
            if (!IsInsideTable(table, cell))
            {
                warnings.Add("[DRAWTABCELL-001] Cell " + GetCellName(cell) + " is outside the table.");
                return false;
            }
            // Updates without text skip the editability check. If IsCellTextEditable throws, the
            // fallback of true lets the write be tried.
            if (!cell.HasText ||
                DrawingTableComAccess.Read(() => table.IsCellTextEditable(cell.Row, cell.Column), true))
            {
                return true;
            }
            warnings.Add("[DRAWTABCELL-002] Cell " + GetCellName(cell) + " is driven by SolidWorks and its text cannot be changed.");
            return false;
        }

        private static bool IsInsideTable(TableAnnotation table, DrawingTableCellUpdate cell)
        {
            int rows = DrawingTableComAccess.Read(() => table.TotalRowCount, 0);
            int columns = DrawingTableComAccess.Read(() => table.TotalColumnCount, 0);
            // Only upper bounds are compared; if a count read fails it becomes 0, and then every
            // cell is reported as outside.
            return cell.Row < rows && cell.Column < columns;
        }

        private static bool SetCell(TableAnnotation table, DrawingTableCellUpdate cell, List<string> warnings)
        {
            bool changed = false;
            if (cell.HasText)
            {
                changed |= SetCellText(table, cell, warnings);
            }
            // An empty equation is skipped; Equation must not be null, since its Length is read.
            if (cell.Equation.Length > 0)
            {
                changed |= SetCellEquation(table, cell, warnings);
            }
            // The non-short-circuit | makes sure justification is always attempted, even when an
            // earlier step already returned true.
            return changed | SetCellJustification(table, cell, warnings);
        }

        private static bool SetCellText(TableAnnotation table, DrawingTableCellUpdate cell, List<string> warnings)
        {
            string error = DrawingTableComAccess.Change(delegate { table.set_Text2(cell.Row, cell.Column, IncludeHidden, cell.Text ?? ""); });
            return IsApplied(error, "[DRAWTABCELL-003]", cell, warnings);
        }

        private static bool SetCellEquation(TableAnnotation table, DrawingTableCellUpdate cell, List<string> warnings)
        {
            string error = DrawingTableComAccess.Change(delegate { table.SetCellEquation(cell.Row, cell.Column, IncludeHidden, cell.Equation); });
            return IsApplied(error, "[DRAWTABCELL-004]", cell, warnings);
        }

        public static bool SetCellJustification(TableAnnotation table, DrawingTableCellUpdate cell, List<string> warnings)
        {
            bool changed = false;
            int applied;
            string error;
            // When the name does not resolve, horizontal justification is left as it is and no
            // warning is added.
            if (DrawingTableOptionNames.TryGetValue("horizontal_justification", cell.HorizontalJustification, out applied))
            {
                int horizontalValue = applied;
                error = DrawingTableComAccess.Change(delegate { table.set_CellTextHorizontalJustification(cell.Row, cell.Column, horizontalValue); });
                changed |= IsApplied(error, "[DRAWTABCELL-005]", cell, warnings);
            }
            int verticalApplied;
            // This early return still keeps the result of the horizontal step.
            if (!DrawingTableOptionNames.TryGetValue("vertical_justification", cell.VerticalJustification, out verticalApplied))
            {
                return changed;
            }
            int verticalValue = verticalApplied;
            error = DrawingTableComAccess.Change(delegate { table.set_CellTextVerticalJustification(cell.Row, cell.Column, verticalValue); });
            return changed | IsApplied(error, "[DRAWTABCELL-006]", cell, warnings);
        }

        public static bool MergeCells(TableAnnotation table, DrawingTableCellRange range, out string error)
        {
            // A false result from MergeCells becomes the fixed refusal message, and a COMException
            // becomes its own message; either way the text gets the DRAWTABCELL-007 prefix.
            error = DrawingTableComAccess.ChangeChecked(delegate { return table.MergeCells(range.Row, range.Column, range.RowEnd, range.ColumnEnd); }, "SolidWorks refused to merge this cell range.");
            if (error.Length == 0)
            {
                return true;
            }
            error = "[DRAWTABCELL-007] The cells were not merged: " + error;
            return false;
        }

        public static bool UnmergeCells(TableAnnotation table, DrawingTableCellRange range, out string error)
        {
            // Only the range's start cell is passed to UnmergeCells.
            error = DrawingTableComAccess.ChangeChecked(delegate { return table.UnmergeCells(range.Row, range.Column); }, "SolidWorks refused to unmerge this cell.");
            if (error.Length == 0)
            {
                return true;
            }
            error = "[DRAWTABCELL-008] The cell was not unmerged: " + error;
            return false;
        }

        /// <summary>
        /// An empty error means success. Otherwise the warning reads like "[DRAWTABCELL-003] Cell
        /// [2, 1] was not changed: ...".
        /// </summary>
        private static bool IsApplied(string error, string code, DrawingTableCellUpdate cell, List<string> warnings)
        {
            if (error.Length == 0)
            {
                return true;
            }
            warnings.Add(code + " Cell " + GetCellName(cell) + " was not changed: " + error);
            return false;
        }

        private static string GetCellName(DrawingTableCellUpdate cell)
        {
            // Invariant culture makes a cell name such as "[12, 3]" come out the same under any
            // locale.
            return "[" + cell.Row.ToString(CultureInfo.InvariantCulture) + ", " + cell.Column.ToString(CultureInfo.InvariantCulture) + "]";
        }
    }
}
