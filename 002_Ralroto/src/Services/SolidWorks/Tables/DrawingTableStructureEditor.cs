/*
 * Changes the row and column structure of an existing table annotation: it inserts, deletes,
 * moves, and edits rows or columns. The request's Action decides whether rows or columns are
 * affected, and option names such as position and size_behavior are converted through
 * DrawingTableOptionNames with fixed fallbacks. Batch operations keep going after a failed line,
 * record a warning for it, and return how many lines succeeded. MoveLine handles a single line and
 * reports its failure through an out error instead.
 */
using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;
using System.Globalization;
using ralroto.Models.Drawings;
namespace ralroto.Services.SolidWorks.Tables
{
    internal static class DrawingTableStructureEditor
    {
        /// <summary>
        /// Passed to every row and column deletion call.
        /// </summary>
        private const bool IncludeHidden = true;

        /// <summary>
        /// Inserts rows or columns before, after, first, or last in a table.
        /// </summary>
        public static int InsertLines(TableAnnotation table, DrawingTableRequest request,
            List<string> warnings)
        {
            bool isRow = request.Action == DrawingTableAction.InsertRows;
            // A missing or unknown position falls back to 4, which is "last" in the
            // insert-position catalog. A missing Index falls back to 0.
            int position = GetInsertPosition(request.Position);
            int firstIndex = request.Index ?? 0;
            int inserted = 0;
            // Each line is inserted at the next index. Example: Index 2 and Count 3 try indexes 2,
            // 3, and 4. A Count of zero or less inserts nothing and returns 0.
            for (int offset = 0; offset < request.Count; offset++)
            {
                int index = firstIndex + offset;
                string error = isRow
                    ? InsertRow(table, position, index)
                    : InsertColumn(table, request, position, index, inserted);
                // A failure adds a DRAWTABLINE-001 warning and the loop continues with the next
                // line.
                if (error.Length == 0) inserted++;
                else warnings.Add("[DRAWTABLINE-001] A table " +
                    GetLineName(isRow) + " was not inserted: " + error);
            }
            return inserted;
        }

        private static string InsertRow(TableAnnotation table, int position, int index)
        {
            return DrawingTableComAccess.ChangeChecked(
                () => table.InsertRow(position, index),
                "SolidWorks refused to insert the row.");
        }

        private static string InsertColumn(TableAnnotation table,
            DrawingTableRequest request, int position, int index, int inserted)
        {
            // Titles are chosen by the number of successful insertions, not by the loop offset.
            // With titles {"A", "B"}, if the first column fails, the next column still gets "A".
            // Columns beyond the list get an empty title.
            string title = inserted < request.ColumnTitles.Count
                ? request.ColumnTitles[inserted] : "";
            // An empty or unknown width style falls back to 0, which is "default" in the catalog.
            int widthStyle = DrawingTableOptionNames.GetValue(
                "column_width_style", request.ColumnWidthStyle, 0);
            return DrawingTableComAccess.ChangeChecked(
                () => table.InsertColumn2(position, index, title, widthStyle),
                "SolidWorks refused to insert the column.");
        }

        private static int GetInsertPosition(string position)
        {
            return DrawingTableOptionNames.GetValue("position", position, 4);
        }

        /// <summary>
        /// Deletes rows or columns from greatest index to smallest index.
        /// </summary>
        public static int DeleteLines(TableAnnotation table, DrawingTableRequest request,
            List<string> warnings)
        {
            bool isRow = request.Action == DrawingTableAction.DeleteRows;
            // The indexes are copied so that sorting does not reorder the request's own list.
            List<int> indexes = new List<int>(request.Indexes);
            indexes.Sort();
            // Deleting from the highest index down means each removal cannot shift the lines still
            // waiting to be deleted. Example: {1, 3, 2} is processed as 3, 2, 1. Duplicate indexes
            // are not removed, so a repeated index deletes whichever line has moved into that
            // position.
            indexes.Reverse();
            int deleted = 0;
            foreach (int index in indexes)
            {
                string error = isRow
                    ? DrawingTableComAccess.ChangeChecked(
                        () => table.DeleteRow2(index, IncludeHidden),
                        "SolidWorks refused to delete the row.")
                    : DrawingTableComAccess.ChangeChecked(
                        () => table.DeleteColumn2(index, IncludeHidden),
                        "SolidWorks refused to delete the column.");
                // Each failure adds a DRAWTABLINE-002 warning naming the index, and the remaining
                // deletions still run.
                if (error.Length == 0) deleted++;
                else warnings.Add("[DRAWTABLINE-002] " + GetLineName(isRow) +
                    " " + index.ToString(CultureInfo.InvariantCulture) +
                    " was not deleted: " + error);
            }
            return deleted;
        }

        /// <summary>
        /// Moves one table row or column before, after, first, or last.
        /// </summary>
        public static bool MoveLine(TableAnnotation table,
            DrawingTableRequest request, out string error)
        {
            bool isRow = request.Action == DrawingTableAction.MoveRows;
            // Missing source or destination indexes fall back to 0. A missing or unknown position
            // falls back to 2, which is "before" in the catalog.
            int source = request.SourceIndex ?? 0;
            int destination = request.DestinationIndex ?? 0;
            int position = DrawingTableOptionNames.GetValue(
                "position", request.Position, 2);
            error = isRow
                ? DrawingTableComAccess.ChangeChecked(
                    () => table.MoveRow(source, position, destination),
                    "SolidWorks refused to move the row.")
                : DrawingTableComAccess.ChangeChecked(
                    () => table.MoveColumn(source, position, destination),
                    "SolidWorks refused to move the column.");
            // On success the out error is left empty. On failure it is prefixed with
            // DRAWTABLINE-003.
            if (error.Length == 0) return true;
            error = "[DRAWTABLINE-003] The table " + GetLineName(isRow) +
                " was not moved: " + error;
            return false;
        }

        /// <summary>
        /// Applies table-line properties to existing rows or existing columns.
        /// </summary>
        public static int SetLines(TableAnnotation table, DrawingTableRequest request,
            List<string> warnings)
        {
            bool isRow = request.Action == DrawingTableAction.SetRows;
            // The size behavior is resolved once and used for every line in the request. An empty
            // or unknown value gives 0, which is "table_can_change".
            int behavior = DrawingTableOptionNames.GetValue(
                "size_behavior", request.SizeBehavior, 0);
            int updated = 0;
            IEnumerable<DrawingTableLineUpdate> updates = isRow ? request.Rows : request.Columns;
            foreach (DrawingTableLineUpdate update in updates)
                if (SetLine(table, update, isRow, behavior, warnings)) updated++;
            return updated;
        }

        private static bool SetLine(TableAnnotation table, DrawingTableLineUpdate update,
            bool isRow, int behavior, List<string> warnings)
        {
            bool wasUpdated = false;
            // The non-short-circuit |= runs all five setters even after one succeeds, so every
            // requested property is attempted and each failure gets its own warning.
            wasUpdated |= AddResult(SetHidden(table, update, isRow), update, isRow, warnings);
            wasUpdated |= AddResult(SetSize(table, update, isRow, behavior), update, isRow, warnings);
            wasUpdated |= AddResult(SetLock(table, update, isRow), update, isRow, warnings);
            wasUpdated |= AddResult(SetTitle(table, update, isRow), update, isRow, warnings);
            wasUpdated |= AddResult(SetColumnProperty(table, update, isRow), update, isRow, warnings);
            return wasUpdated;
        }

        private static string SetHidden(TableAnnotation table,
            DrawingTableLineUpdate update, bool isRow)
        {
            if (!update.Hidden.HasValue) return null;
            bool hidden = update.Hidden.Value;
            return isRow
                ? DrawingTableComAccess.Change(() => table.set_RowHidden(update.Index, hidden))
                : DrawingTableComAccess.Change(() => table.set_ColumnHidden(update.Index, hidden));
        }

        private static string SetSize(TableAnnotation table, DrawingTableLineUpdate update,
            bool isRow, int behavior)
        {
            if (!update.SizeMm.HasValue) return null;
            // The size is converted by DrawingTableUnits.GetMeters before it is passed to the
            // height or width call, together with the shared behavior code.
            double size = DrawingTableUnits.GetMeters(update.SizeMm.Value);
            return isRow
                ? DrawingTableComAccess.Change(
                    () => table.SetRowHeight(update.Index, size, behavior))
                : DrawingTableComAccess.Change(
                    () => table.SetColumnWidth(update.Index, size, behavior));
        }

        private static string SetLock(TableAnnotation table,
            DrawingTableLineUpdate update, bool isRow)
        {
            if (!update.Locked.HasValue) return null;
            bool locked = update.Locked.Value;
            return isRow
                ? DrawingTableComAccess.ChangeChecked(
                    () => table.SetLockRowHeight(update.Index, locked),
                    "SolidWorks refused to lock the row height.")
                : DrawingTableComAccess.ChangeChecked(
                    () => table.SetLockColumnWidth(update.Index, locked),
                    "SolidWorks refused to lock the column width.");
        }

        private static string SetTitle(TableAnnotation table,
            DrawingTableLineUpdate update, bool isRow)
        {
            // Rows have no title, so a row title in the request is skipped without a warning.
            if (isRow || update.Title == null) return null;
            return DrawingTableComAccess.ChangeChecked(
                () => table.SetColumnTitle2(update.Index, update.Title, true),
                "SolidWorks refused to change the column title.");
        }

        private static string SetColumnProperty(TableAnnotation table,
            DrawingTableLineUpdate update, bool isRow)
        {
            if (isRow || update.Property == null) return null;
            BomTableAnnotation bomTable = table as BomTableAnnotation;
            // Any other kind of table turns a column property into a warning instead of a silent
            // skip, because this message is non-empty.
            if (bomTable == null)
                return "the column property exists only in a bill of materials";
            return DrawingTableComAccess.ChangeChecked(
                () => bomTable.SetColumnCustomProperty(update.Index, update.Property),
                "SolidWorks refused to bind the column to this model property.");
        }

        /// <summary>
        /// Follows the same null, empty, and error-text convention as the property editor. A
        /// failure adds a DRAWTABLINE-004 warning with the line's index.
        /// </summary>
        private static bool AddResult(string error, DrawingTableLineUpdate update,
            bool isRow, List<string> warnings)
        {
            if (error == null) return false;
            if (error.Length == 0) return true;
            warnings.Add("[DRAWTABLINE-004] " + GetLineName(isRow) + " " +
                update.Index.ToString(CultureInfo.InvariantCulture) +
                " was not changed: " + error);
            return false;
        }

        private static string GetLineName(bool isRow)
        {
            return isRow ? "row" : "column";
        }
    }
}
