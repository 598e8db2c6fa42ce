/*
 * Static bridge between the WPF windows and the main table held in AppServices. It copies rows and
 * columns out as WindowTableRow and WindowTableColumn snapshots, and writes edited values back
 * through GridRenderer after the allowed-value lists accept them. Every method reads
 * AppServices.my_dataGridView_main afresh on each call, and most return early or empty when it is
 * null. SetValue records the old value in history before writing, while SetValueWithoutHistory and
 * AddModels write without history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Forms.Main;
using ralroto.Models;
using ralroto.Models.Tables;
using ralroto.Models.Windows;
using ralroto.Services;
using ralroto.Services.Tables;
using ralroto.Services.Windows;

namespace ralroto.Forms.Common
{
    internal static class MainTableWindowAdapter
    {
        public static List<WindowTableRow> GetRows()
        {
            var result = new List<WindowTableRow>();
            TableState table = AppServices.my_dataGridView_main;
            if (table == null)
            {
                return result;
            }

            // Rows with no model behind them are skipped. Each snapshot keeps the table row Index,
            // so a snapshot's position in the result may differ from its Index.
            foreach (TableRow row in table.Rows)
            {
                SWModelsData model = GridRenderer.GetModel(AppServices.models_store, row);
                if (model == null)
                {
                    continue;
                }

                var windowRow = new WindowTableRow
                {
                    Index = row.Index,
                    Model = model,
                    IsSelected = row.Cells.Cast<TableCell>().Any(cell => cell.Selected)
                };
                foreach (TableColumn column in table.Columns)
                {
                    // Values is keyed by the column Index, not DisplayIndex, matching the column
                    // argument of SetValue.
                    windowRow.Values[column.Index] = GridRenderer.GetModelValue(table, model, column.Index);
                }

                result.Add(windowRow);
            }

            return result;
        }

        public static List<WindowTableColumn> GetColumns()
        {
            TableState table = AppServices.my_dataGridView_main;
            // Columns come out in on-screen order (DisplayIndex), with internal columns removed.
            // Index is still kept so edits address the underlying column.
            return table == null ? new List<WindowTableColumn>() : table.Columns
                .Cast<TableColumn>()
                .OrderBy(column => column.DisplayIndex)
                .Where(column => !MainTableColumnsService.IsInternalColumn(column))
                .Select(column => new WindowTableColumn
                {
                    Index = column.Index,
                    Name = column.Name,
                    Title = column.HeaderText,
                    IsVisible = column.Visible,
                    IsEditable = IsEditableColumn(column)
                })
                .ToList();
        }

        private static bool IsEditableColumn(TableColumn column)
        {
            // Only additional-property columns and the file-name column are editable.
            return AdditionalPropertiesService.IsAdditionalPropertyColumn(column)
                || column.Index == AppServices.columns.file_name;
        }

        public static void SetValue(int row, int column, string value)
        {
            TableState table = AppServices.my_dataGridView_main;
            // A missing table or out-of-range coordinates are ignored without any message.
            if (table == null || row < 0 || row >= table.Rows.Count || column < 0 || column >= table.Columns.Count)
            {
                return;
            }

            if (!MainTableValueLists.Current.IsValueAllowed(table, column, value))
            {
                return;
            }

            // Values are compared as strings, and Convert.ToString turns a null cell into an empty
            // string. So writing "" into an empty cell changes nothing and adds no history entry.
            string oldValue = Convert.ToString(table[column, row].Value);
            if (oldValue == value)
            {
                return;
            }

            AppServices.history.write_history(oldValue, column, row);
            GridRenderer.SetValue(table, AppServices.models_store, row, column, value);
        }

        public static void SetValueWithoutHistory(int row, int column, string value)
        {
            // Unlike SetValue, this method has no table, bounds or unchanged-value checks; only
            // the allowed-value check applies.
            if (!MainTableValueLists.Current.IsValueAllowed(AppServices.my_dataGridView_main, column, value))
            {
                return;
            }

            GridRenderer.SetValue(AppServices.my_dataGridView_main, AppServices.models_store, row, column, value);
        }

        public static void AddModels(IEnumerable<SWModelsData> models)
        {
            foreach (SWModelsData model in models)
            {
                AppServices.models_store.Add(model);
            }

            // The row count is refreshed once, after all models have been added to the store.
            GridRenderer.SetRowCount(AppServices.my_dataGridView_main, AppServices.models_store);
        }

        public static List<string> GetSelectedColumnValueTypes()
        {
            TableState table = AppServices.my_dataGridView_main;
            if (table == null || table.SelectedCells.Count == 0)
            {
                return new List<string>();
            }

            // Only the column of the first selected cell is examined. The result has one type name
            // per table row, with "null" for cells without a value.
            int column = table.SelectedCells[0].ColumnIndex;
            return table.Rows.Cast<TableRow>()
                .Select(row => row.Cells[column].Value?.GetType().ToString() ?? "null")
                .ToList();
        }

        public static void SetDictionaryEntries(string[] entries)
        {
            AppServices.main_form?.SetDictionaryEntries(entries);
        }

        public static void SetColumnVisibility(int index, bool visible)
        {
            TableState table = AppServices.my_dataGridView_main;
            if (table == null || index < 0 || index >= table.Columns.Count)
            {
                return;
            }

            // Visibility is changed by column name through MainTableColumnsService, not by setting
            // the column's Visible flag here.
            MainTableColumnsService.SetVisibility(new List<ColumnVisibilityUpdate>
            {
                new ColumnVisibilityUpdate(table.Columns[index].Name, visible)
            });
        }

        public static void SynchronizeAdditionalProperties()
        {
            TableState table = AppServices.my_dataGridView_main;
            if (table == null)
            {
                return;
            }

            // Columns are synchronized before visibility is saved, so the saved state covers the
            // synchronized column set.
            AdditionalPropertiesService.SynchronizeColumns(table);
            MainTableColumnsService.SaveVisibility(table);
        }

        internal static void RefreshColumnHeaders()
        {
            var table = AppServices.my_dataGridView_main;
            MainTableHeaderService.UpdateHeaders(table);
        }

        internal static void InvalidateTable()
        {
            var table = AppServices.my_dataGridView_main;
            table?.Invalidate();
        }
    }
}
