/*
 * Implements undo, restoring original values, clearing marks and pasting clipboard text for the
 * main table. Every cell write goes through GridRenderer.SetValue against the shared models_store.
 * Each undo entry in the shared history list is an object array holding the previous text, the
 * column and the row. Undo removes every trailing entry that shares the newest step key, and
 * RestoreSnapshot records its changes inside RunAsOneStep. Paste collects CellUpdate items and
 * hands them to SetTableValues in one call.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models;
using ralroto.Models.Tables;
namespace ralroto.Services.Tables
{
    internal static class MainTableEditService
    {
        internal static void Undo(TableState table)
        {
            ArrayList history = Forms.Main.AppServices.history.text_thread;
            if (history.Count == 0) return;

            // All consecutive entries at the end with this key are undone together; with keys A,
            // B, B the two B entries are undone and A stays.
            object latestStep = Forms.Main.AppServices.history.GetStepKey(history[history.Count - 1]);
            // EndUpdate sits in finally, so the table leaves update mode even if undoing an entry
            // throws.
            table.BeginUpdate();
            try
            {
                // Clearing first means only the cells touched by this undo end up selected.
                table.ClearSelection();
                while (history.Count > 0 && Equals(Forms.Main.AppServices.history.GetStepKey(history[history.Count - 1]), latestStep))
                    UndoLastChange(table, history);
            }
            finally
            {
                table.EndUpdate();
            }
            // The counter and duplicate marks are refreshed only after all matching entries are
            // gone.
            Forms.Main.AppServices.history.UpdateUndoCounter();
            Forms.Main.AppServices.UpdateSameValueDuplicateMarks(-1);
        }

        private static void UndoLastChange(TableState table, IList history)
        {
            // The casts expect element 0 to be a string, element 1 the column and element 2 the
            // row.
            object[] step = (object[])history[history.Count - 1];
            int column = (int)step[1];
            int row = (int)step[2];
            table[column, row].Selected = true;
            Forms.Main.GridRenderer.SetValue(table, Forms.Main.AppServices.models_store, row, column, (string)step[0]);
            table.InvalidateRow(row);
            // The entry is removed only after its value has been written back, so it stays in the
            // history if SetValue throws.
            history.RemoveAt(history.Count - 1);
        }

        /// <summary>
        /// Writes each model's OriginalSnapshot values back into every cell, or only into selected
        /// cells when onlySelected is true.
        /// </summary>
        internal static void RestoreSnapshot(TableState table, bool onlySelected)
        {
            // The history display flag is switched off during the restore and set again in
            // finally.
            bool saveHistory = Forms.Main.AppServices.history.my_datagridview_history_show;
            Forms.Main.AppServices.history.my_datagridview_history_show = false;
            try
            {
                Forms.Main.AppServices.history.RunAsOneStep(() =>
                {
                    for (int row = 0; row < table.RowCount; row++)
                        RestoreRow(table, row, onlySelected);
                });
                // The store is reindexed once, after all rows have been written.
                Forms.Main.AppServices.models_store.Reindex();
                Forms.Main.AppServices.UpdateSameValueDuplicateMarks(-1);
            }
            finally
            {
                // After a full restore the flag is set to true whatever it was before; after a
                // selected-only restore its earlier value returns.
                Forms.Main.AppServices.history.my_datagridview_history_show = onlySelected ? saveHistory : true;
                table.Invalidate();
            }
        }

        private static void RestoreRow(TableState table, int row, bool onlySelected)
        {
            SWModelsData model = Forms.Main.AppServices.models_store.GetByIndex(row);
            // Rows without a model or without a snapshot are left untouched.
            if (model?.OriginalSnapshot == null)
                return;

            for (int column = 0; column < table.Columns.Count; column++)
            {
                if (!onlySelected || table[column, row].Selected)
                {
                    string value = Forms.Main.GridRenderer.GetModelValue(table, model.OriginalSnapshot, column);
                    string previous = Forms.Main.GridRenderer.GetModelValue(table, model, column);
                    // History records only cells whose text actually changes, while SetValue still
                    // runs for every cell in scope.
                    if (previous != value)
                        Forms.Main.AppServices.history.write_history(previous, column, row);
                    Forms.Main.GridRenderer.SetValue(table, Forms.Main.AppServices.models_store, row, column, value);
                }
            }
        }
        internal static void ClearMarks(TableState table)
        {
            Forms.Main.GridRenderer.ClearAllMarks(Forms.Main.AppServices.models_store);
            Forms.Main.GridRenderer.ClearDuplicates(-1);
            Forms.Main.GridRenderer.ClearHighlightedDuplicates();
            Forms.Main.GridRenderer.ClearSelectedDuplicate();
            table.Invalidate();
        }

        internal static void PasteText(TableState table, string text)
        {
            // A null or read-only table, or empty text, does nothing.
            if (table == null || table.ReadOnly || string.IsNullOrEmpty(text))
                return;
            List<TableCell> selectedCells = table.SelectedCells;
            if (selectedCells.Count == 0)
                return;

            string[] lines = GetClipboardRows(text);
            List<CellUpdate> updates = new List<CellUpdate>();
            // One line without a tab is treated as a single value and written into every selected
            // cell, in row then column order.
            if (lines.Length == 1 && lines[0].IndexOf('\t') < 0)
            {
                foreach (TableCell cell in selectedCells.OrderBy(cell => cell.RowIndex).ThenBy(cell => cell.ColumnIndex))
                    AddPasteUpdate(table, updates, cell.RowIndex, cell.ColumnIndex, lines[0]);
            }
            else
            {
                // Otherwise the text is laid out as a block anchored at the lowest selected row
                // and column; selecting rows 3 to 5 and columns 2 to 4 and pasting two lines of
                // "a<tab>b" targets cells (3,2), (3,3), (4,2) and (4,3).
                for (int rowOffset = 0; rowOffset < lines.Length; rowOffset++)
                {
                    string[] cells = lines[rowOffset].Split('\t');
                    for (int columnOffset = 0; columnOffset < cells.Length; columnOffset++)
                        AddPasteUpdate(table, updates, selectedCells.Min(cell => cell.RowIndex) + rowOffset, selectedCells.Min(cell => cell.ColumnIndex) + columnOffset, cells[columnOffset]);
                }
            }
            Forms.Main.AppServices.SetTableValues(updates);
            table.BeginUpdate();
            try
            {
                // Pasted cells are added to the selection; cells already selected stay selected.
                foreach (CellUpdate update in updates)
                    table[update.Column, update.Row].Selected = true;
            }
            finally
            {
                table.EndUpdate();
            }
        }

        private static string[] GetClipboardRows(string text)
        {
            // Any line ending splits rows, and one empty last item from a trailing line break is
            // dropped, so "a\nb\n" gives two rows.
            string[] rows = text.Split(new[] { "\r\n", "\n", "\r" }, System.StringSplitOptions.None);
            if (rows.Length > 1 && rows[rows.Length - 1].Length == 0)
                System.Array.Resize(ref rows, rows.Length - 1);
            return rows;
        }

        private static void AddPasteUpdate(TableState table, List<CellUpdate> updates, int row, int column, string value)
        {
            // Rows outside the table, columns that are not editable property columns and cells
            // already holding the same text produce no update.
            if (row < 0 || row >= table.RowCount || !Forms.Main.GridRenderer.IsEditablePropertyColumn(table, column) || System.Convert.ToString(table[column, row].Value) == value)
                return;
            updates.Add(new CellUpdate(row, column, value));
        }
    }
}
