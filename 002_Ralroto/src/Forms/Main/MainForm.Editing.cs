/*
 * Wires the main table grid to the model store and reacts to its events: cell edits, series fills,
 * pointer clicks, selection changes, layout changes and dropped files. Grid reads and writes are
 * routed through GridRenderer against AppServices.models_store. Edits either go through the
 * formula path or are written as plain values. Clicks open the row, column or cell menus or a cell
 * link. Dropped paths are filtered to model files and then loaded, after the user confirms
 * replacing the table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Input;
using ralroto.Forms.Common;
using ralroto.Models;
using ralroto.Models.Tables;
using ralroto.Resources;
using ralroto.Services;
using ralroto.Services.Files;
using ralroto.Services.Tables;
using ralroto.Services.Windows;

namespace ralroto.Forms.Main
{
    public partial class MainForm
    {
        private void InitializeMainTableViews()
        {
            // The grid holds no values of its own: every read and write goes through GridRenderer
            // against the model store, and written values are turned into strings first.
            dataGridView_main.ReadValue = (r, c) => GridRenderer.GetCellValue(
                dataGridView_main, AppServices.models_store, r, c);
            dataGridView_main.WriteValue = (r, c, value) => GridRenderer.SetCellValue(
                dataGridView_main, AppServices.models_store, r, c, Convert.ToString(value));
            dataGridView_main.RowsDefaultCellStyle.Font = ralroto.Properties.Settings.Default.table_font;
            MainGridAppearanceService.ApplySavedAlternatingRowStyle(dataGridView_main);
            dataGridView_main.SelectionChanged += UpdateSelectionStatus;
            // MainGrid is initialized before its events are subscribed and before
            // InitializeCursorPreview uses it.
            MainGrid.Initialize(dataGridView_main);
            MainGrid.CellPointer += OnMainCellPointer;
            InitializeCursorPreview();
            MainGrid.EditCommitted += OnMainCellEdit;
            MainGrid.SeriesFillRequested += OnMainSeriesFill;
            MainGrid.LayoutChanged += SaveMainColumnLayout;
            MainGrid.FilesDropped += OnMainFilesDropped;
            InitializeMainSearch();
        }

        private void OnMainCellEdit(object sender, TableEditEventArgs e)
        {
            // Read-only cells are dropped first, so neither formulas nor plain values reach them.
            List<TableCell> cells = e.Cells.Where(cell => !cell.ReadOnly).ToList();
            if (MainTableExpressionService.IsExpression(e.Text))
            {
                // Formula edits are queued on the dispatcher, so they run after this edit handler
                // returns. They use the filtered cell list captured here.
                Dispatcher.BeginInvoke(new Action(() => ApplyCellFormulaEdit(cells,
                    e.Text)));
                return;
            }

            // A plain-text edit first removes any formula from the edited cells, so the new value
            // is not replaced by a recalculated one.
            MainTableCellFormulaService.Delete(dataGridView_main,
                AppServices.models_store, cells);
            AppServices.SetTableValues(cells.Select(cell =>
                new CellUpdate(cell.RowIndex, cell.ColumnIndex, e.Text)).ToList());
        }

        private void OnMainSeriesFill(object sender, TableSeriesFillEventArgs e)
        {
            // If the sample cells hold formulas, the user picks an action from the fill-handle
            // menu. Otherwise a plain series fill runs directly.
            if (MainTableCellFormulaService.HasSampleFormulas(dataGridView_main,
                AppServices.models_store, e.Request))
            {
                ShowFillHandleMenu(e.Request);
                return;
            }
            MainTableSeriesFillService.Fill(dataGridView_main, e.Request);
        }

        private void OnMainCellPointer(object sender, TablePointerEventArgs e)
        {
            // A right click closes the cursor preview before any context menu opens.
            if (e.Button == MouseButton.Right)
                MainGrid.CloseCursorPreview();

            // A negative row means the column header was hit, and a negative column means the row
            // header. The row is checked first, so a point where both are negative opens the
            // column menu.
            if (e.Row < 0)
            {
                ShowColumnContextMenu(e.Column);
                return;
            }

            if (e.Column < 0)
            {
                ShowRowContextMenu(e.Row);
                return;
            }

            // The clicked cell is stored for the cell context menu on every cell click, whatever
            // the button.
            AppServices.context_menu_class.cell_param = new object[] { e.Row, e.Column };

            if (e.Button == MouseButton.Right)
                ShowCellContextMenu(e.Row, e.Column);

            // Requires Ctrl alone. Ctrl+Shift+click does not open the link.
            if (e.Button == MouseButton.Left && Keyboard.Modifiers == ModifierKeys.Control)
                OpenCellLink(e.Row, e.Column);
        }

        private void UpdateSelectionStatus(object sender, System.EventArgs e)
        {
            var selectedCells = dataGridView_main.SelectedCells;
            // For example, a 10-row, 5-column grid with 3 cells selected across 2 rows gives
            // totals of 50 cells, 3 selected, 10 rows and 2 selected rows, followed by any sum and
            // average.
            SelectionText.Text = Globalization.TotalCells + " "
                + dataGridView_main.RowCount * dataGridView_main.Columns.Count
                + ", " + Globalization.SelectedCells + " " + selectedCells.Count
                + ", " + Globalization.TotalRows + " " + dataGridView_main.RowCount
                + ", " + Globalization.SelectedRows + " "
                + selectedCells.Select(c => c.RowIndex).Distinct().Count()
                + GetSelectionSummaryText(selectedCells.Select(c => c.Value));
            AppServices.UpdateSelectedValueHighlight();
        }

        private static string GetSelectionSummaryText(IEnumerable<object> values)
        {
            SelectionNumberSummary summary = MainTableSelectionSummaryService.GetSummary(values);
            // A null summary means no sum or average is shown, and the status text ends after the
            // row counts.
            if (summary == null)
                return string.Empty;

            CultureInfo culture = CultureInfo.CurrentCulture;
            return ", " + Globalization.Sum + " "
                + MainTableSelectionSummaryService.FormatNumber(summary.Sum, culture)
                + ", " + Globalization.Average + " "
                + MainTableSelectionSummaryService.FormatNumber(summary.Average, culture);
        }

        private void SaveMainColumnLayout(object sender, System.EventArgs e)
        {
            // Layout changes raised before _isColumnWidthLoaded is set are ignored, so they do not
            // overwrite the saved layout.
            if (!_isColumnWidthLoaded)
                return;

            MainTableLayoutService.SaveLayout(dataGridView_main);
        }

        internal bool TryHandleSaveShortcut(Key key, ModifierKeys modifiers)
        {
            // Exactly Ctrl+S. Any extra modifier leaves the key unhandled here.
            if (key != Key.S || modifiers != ModifierKeys.Control)
                return false;

            SaveSelectedFileProperties();
            return true;
        }

        private void OnMainFilesDropped(object sender, TableDropEventArgs e)
        {
            bool isTopLevelOnly = true;
            // The subfolder question is asked only when at least one dropped path is a directory.
            // Yes includes subfolders and No keeps the search at the top level.
            if (e.Paths.Any(Directory.Exists))
            {
                isTopLevelOnly = System.Windows.Forms.MessageBox.Show(this,
                    Globalization.TopLevelOrSubfolderInclude,
                    Globalization.TopLevelOnly,
                    System.Windows.Forms.MessageBoxButtons.YesNo)
                    != System.Windows.Forms.DialogResult.Yes;
            }

            string[] files = MainTableFileDropService.GetModelFiles(e.Paths, isTopLevelOnly);
            // An empty result shows a message and stops before the replace confirmation is asked.
            if (files.Length == 0)
            {
                System.Windows.Forms.MessageBox.Show(this,
                    Globalization.CanNotFindAnySolidWorksFile);
                return;
            }
            if (!IsTableReplaceConfirmed())
                return;
            // A single assembly file with a No answer to the single-file question is loaded
            // through LoadFromAssembly. A Yes answer, or any other drop, falls through to
            // LoadFiles.
            if (files.Length == 1 && Path.GetExtension(files[0]).Equals(
                SolidWorksAssemblyExtension, StringComparison.OrdinalIgnoreCase)
                && System.Windows.Forms.MessageBox.Show(this,
                    Globalization.LoadAsASingleFile, Text,
                    System.Windows.Forms.MessageBoxButtons.YesNo)
                    != System.Windows.Forms.DialogResult.Yes)
            {
                AppServices.load.LoadFromAssembly(files[0]);
                return;
            }

            AppServices.load.LoadFiles(files, progressBar_main);
        }

        private void OnStatusBarMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the middle button opens the service dialog. Each press creates a new instance
            // and stores it in AppServices.ServiceForm.
            if (e.ChangedButton != MouseButton.Middle)
                return;

            AppServices.ServiceForm = new Dialogs.ServiceForm();
            WpfWindowService.Show(AppServices.ServiceForm, this);
        }
    }
}
