/*
 * Drives two jobs on the main grid: exporting it or selected SolidWorks documents to files, and
 * automatically filling empty cells from rules. Export menus are rebuilt each time the context
 * menu opens. A table export snapshots the grid, adds preview images for non-CSV formats, then
 * hands the data to exportService. A document export connects to SolidWorks, checks the chosen
 * format, asks for output options, then runs on the SolidWorks background worker, whose progress
 * callback is marshalled to the UI thread. An automatic fill gathers target cells, reads the fill
 * settings once, confirms hidden columns or rows, computes updates, then writes values and refusal
 * marks back to the table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using SolidWorks.Interop.sldworks;
using ralroto.Forms.Common;
using ralroto.Models;
using ralroto.Models.Export;
using ralroto.Models.SolidWorks;
using ralroto.Models.Tables;
using ralroto.Models.Windows;
using ralroto.Services;
using ralroto.Services.Export;
using ralroto.Services.SolidWorks;
using ralroto.Services.Windows;
using ralroto.Services.Tables;

namespace ralroto.Forms.Main
{
    public partial class MainForm
    {
        // Builds main table export menu items for every table export format.
        private IEnumerable<MainMenuCommand> CreateTableExportCommands(bool selectedOnly)
        {
            // Every value of the enum becomes one menu item, so adding a format adds an item; its
            // text comes from GetTableExportFormatName.
            foreach (TableExportFormat format in Enum.GetValues(typeof(TableExportFormat)))
            {
                // Each Action lambda captures this per-iteration copy, so each item exports the
                // format it was built for.
                TableExportFormat selectedFormat = format;
                // Items are produced lazily; callers materialize them with ToList each time the
                // menu opens.
                yield return new MainMenuCommand
                {
                    Text = GetTableExportFormatName(format),
                    Action = async (sender, args) =>
                        await ExportMainTableAsync(selectedFormat, selectedOnly)
                };
            }
        }
        // Returns display name for a main table export format.
        private static string GetTableExportFormatName(TableExportFormat format)
        {
            switch (format)
            {
                case TableExportFormat.Excel:
                    return "Excel";
                case TableExportFormat.LibreOfficeCalc:
                    return "LibreOffice Calc";
                case TableExportFormat.Csv:
                    return "CSV";
                // Any value other than the three named ones, PDF included, is labelled PDF.
                default:
                    return "PDF";
            }
        }
        // Recalculates context menu availability and document export lists before user sees them.
        private void UpdateExportContextMenu(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The selected-only export is enabled only when at least one selected cell lies in
            // both a visible row and a visible column.
            tableExportContextMenu.ItemsSource = CreateTableExportCommands(true).ToList();
            SetExportMenuItemState(tableExportContextMenu, System.Linq.Enumerable.Any(dataGridView_main.SelectedCells, cell => cell.OwningRow.Visible && cell.OwningColumn.Visible));

            tableExportAllContextMenu.ItemsSource = CreateTableExportCommands(false).ToList();
            // The export-all variant needs at least one visible column and at least one visible
            // row.
            SetExportMenuItemState(tableExportAllContextMenu, System.Linq.Enumerable.Any(dataGridView_main.Columns.Cast<TableColumn>(), column => column.Visible) && System.Linq.Enumerable.Any(System.Linq.Enumerable.Cast<TableRow>(dataGridView_main.Rows), row => row.Visible));

            // Each document menu is enabled from the selected files of its own type, and its
            // format list is rebuilt.
            SetDocumentExportMenu(assemblyExportContextMenu, ExportFileType.Assembly);
            SetDocumentExportMenu(modelExportContextMenu, ExportFileType.Part);
            SetDocumentExportMenu(drawingExportContextMenu, ExportFileType.Drawing);
        }
        // Enables an export menu item when the table is idle and has data to export.
        private void SetExportMenuItemState(DesktopMenuItem item, bool hasDataToExport)
        {
            // A disabled grid is treated as a running table operation, so the hint explains that
            // instead of the item-specific hint looked up by Name plus "UnavailableHint".
            bool mainTableIdle = dataGridView_main.Enabled;
            string disabledHint = GetMenuText(mainTableIdle ? item.Name + "UnavailableHint" : "tableOperationRunningHint");
            MenuItemAvailability.Set(item, mainTableIdle && hasDataToExport, disabledHint);
        }
        // Updates one document export menu from selected rows and the export format catalog.
        private void SetDocumentExportMenu(DesktopMenuItem menu, ExportFileType fileType)
        {
            // The menu is enabled only when the selection contains at least one file of this type.
            SetExportMenuItemState(menu, GetSelectedExportFiles(fileType).Count > 0);

            // Items are recreated on every open, so old items and their Click handlers are
            // dropped.
            menu.Items.Clear();
            // FileType is tested as a flag set: a format is listed when it shares any bit with the
            // requested type.
            foreach (ExportFormatDefinition format in ExportFormatCatalog.GetFormats().Where(item => (item.FileType & fileType) != 0))
            {
                DesktopMenuItem item = new DesktopMenuItem(format.DisplayName)
                {
                    Tag = format
                };
                // The handler ignores clicks while the window is disabled and discards the task;
                // ExportSelectedDocumentsAsync shows its own result or error.
                item.Click += (sender, args) =>
                {
                    if (IsEnabled)
                        _ = ExportSelectedDocumentsAsync(fileType, format.Name);
                };
                menu.Items.Add(item);
            }
        }
        // Collects selected table files of one document type for export.
        private List<ExportFileItem> GetSelectedExportFiles(ExportFileType fileType)
        {
            return MainTableExportSelectionService.GetFiles(dataGridView_main.SelectedCells, AppServices.models_store, fileType);
        }
        // Disables formats the running SolidWorks does not support when the submenu opens.
        private void UpdateDocumentExportFormats(object sender, RoutedEventArgs e)
        {
            // Submenu-open events bubble up from nested items, so only the event raised by this
            // menu itself is handled.
            DesktopMenuItem menu = (DesktopMenuItem)sender;
            if (e.OriginalSource != menu)
                return;

            // The menu Tag is converted to text and parsed back as an ExportFileType name.
            ExportFileType fileType = (ExportFileType)Enum.Parse(typeof(ExportFileType), Convert.ToString(menu.Tag));
            // Only an already running SolidWorks is used; if none is reachable, items keep their
            // current availability.
            SolidWorksConnectionResult connection = SolidWorksConnectionService.ConnectToRunning();
            if (!connection.IsSuccessful)
                return;

            // Items whose format name is not reported by this SolidWorks session are disabled with
            // the shared hint.
            HashSet<string> availableNames = new HashSet<string>(GetDocumentExportFormats(connection.Application, fileType).Formats.Select(format => format.Name));
            string disabledHint = GetMenuText("exportFormatUnavailable");
            foreach (DesktopMenuItem item in menu.Items)
                MenuItemAvailability.Set(item, availableNames.Contains(((ExportFormatDefinition)item.Tag).Name), disabledHint);
        }
        // Exports selected visible main table rows or all visible main table rows to the selected table file format.
        private async Task ExportMainTableAsync(TableExportFormat format, bool selectedOnly)
        {
            // EndEdit commits any pending cell edit first; if it cannot be committed, or another
            // operation has disabled the grid, nothing is exported.
            if (!dataGridView_main.Enabled || !dataGridView_main.EndEdit())
                return;

            // The snapshot captures cell backgrounds through GetTableExportBackground and marks
            // repeated rows using the model store.
            TableExportData data = TableExportSnapshotService.Create(dataGridView_main, selectedOnly, GetTableExportBackground, AppServices.models_store.IsRepeatedRow);

            // Stops when no visible column or no visible row is left to export.
            if (data.Headers.Count == 0 || data.Rows.Count == 0)
                return;

            // Null means the save dialog was cancelled; Excel and LibreOffice get an empty string
            // and continue.
            string path = GetTableExportPath(format);
            if (path == null)
                return;

            // The progress total is one step per row for CSV and two per row otherwise, one for
            // images and one for writing; for example, 50 rows to PDF give 100 steps.
            AppServices.progress_bar_start(data.Rows.Count * (format == TableExportFormat.Csv ? 1 : 2), progressBar_main);
            AppServices.UpdateProgressMessage(GetMenuText("exportProgress"));
            ExportResult result;
            try
            {
                using (MainTablePreviewService previews = new MainTablePreviewService(null, null))
                {
                    // CSV carries no images, so this flag stays true for CSV and the write step
                    // always runs.
                    bool shareImages = true;
                    // When image collection returns false, the export is skipped and an empty
                    // result is passed on.
                    if (format != TableExportFormat.Csv)
                        shareImages = await TableExportSnapshotService.SetImagesAsync(data, (row, column) => GetTableExportImageAsync(previews, row, column), AdvanceExportProgress);

                    result = shareImages ? exportService.ExportTable(data, format, path, AdvanceExportProgress) : new ExportResult();
                }
            }
            catch (Exception ex)
            {
                // Preparation exceptions become a failed entry, so they reach the user through the
                // same result display as export failures.
                result = new ExportResult();
                result.FailedFiles.Add("[MAINEXPORT-001] Could not prepare table export: " + ex.Message);
            }
            finally
            {
                // The progress bar is closed whether the export succeeded, stopped or threw.
                AppServices.progress_bar_close(progressBar_main);
            }
            ShowMainExportResult(result);
        }
        // Returns a PNG preview of a model or its drawing for table export.
        private Task<byte[]> GetTableExportImageAsync(MainTablePreviewService previews, int row, int column)
        {
            // Only the drawing and model-preview columns carry images; every other cell gets a
            // null image.
            if (column != AppServices.columns.has_drawing && column != AppServices.columns.model_preview)
                return Task.FromResult<byte[]>(null);

            SWModelsData model = AppServices.models_store.GetByIndex(row);
            // A missing model yields a null path for the drawing column through the
            // null-conditional call.
            string path = column == AppServices.columns.has_drawing ? model?.GetDrawingPath() : MainTablePreviewService.GetModelPath(model);
            return previews.GetPngImageAsync(path);
        }
        // Uses the same background cell color as the grid.
        private Color GetTableExportBackground(int row, int column)
        {
            // The colour is worked out the same way the grid paints the cell, including history
            // highlighting.
            Color background = GridRenderer.GetEffectiveBackColor(dataGridView_main, AppServices.models_store.GetByIndex(row), row, column, AppServices.history.my_datagridview_history_show, false);
            // An empty colour on an odd row becomes the alternating-row colour; for example, row 3
            // with no own colour uses the alternating colour, while row 2 keeps the empty one.
            return !background.IsEmpty || row % 2 == 0 ? background : dataGridView_main.AlternatingRowsDefaultCellStyle.BackColor;
        }
        // Asks user for export file path and extension.
        private string GetTableExportPath(TableExportFormat format)
        {
            // Spreadsheet formats skip the dialog and return an empty string, which the caller
            // treats as a valid path.
            if (format == TableExportFormat.Excel || format == TableExportFormat.LibreOfficeCalc)
                return "";

            string extension = format == TableExportFormat.Csv ? ".csv" : ".pdf";
            SaveFileDialog dialog = new SaveFileDialog
            {
                Title = GetMenuText("exportContextMenu"),
                FileName = TableRibbonTabTag + extension,
                DefaultExt = extension,
                AddExtension = true,
                OverwritePrompt = true,
                Filter = GetTableExportFormatName(format) + " (*" + extension + ")|*" + extension
            };
            // ShowDialog returns a nullable bool, so both cancel and null give a null path.
            return dialog.ShowDialog(this) == true ? dialog.FileName : null;
        }
        // Exports selected model-table files as assemblies or models using one SolidWorks application session.
        private async Task ExportSelectedDocumentsAsync(ExportFileType fileType, string formatName)
        {
            // Like the table export, this bails out while the window or grid is busy or a pending
            // edit cannot be committed.
            if (!IsEnabled || !dataGridView_main.Enabled || !dataGridView_main.EndEdit())
                return;

            List<ExportFileItem> files = GetSelectedExportFiles(fileType);
            if (files.Count == 0)
                return;

            // Without a SolidWorks connection the export ends silently.
            SldWorks application = AppServices.solid_connect();
            if (application == null)
                return;

            // The formats are read again from this session so a name chosen from a stale menu is
            // checked before use.
            ExportFormatCatalogResult formats = GetDocumentExportFormats(application, fileType);

            ExportFormatDefinition selectedFormat = formats.Formats.FirstOrDefault(item => item.Name == formatName);
            if (selectedFormat == null)
            {
                // The catalog's own error text is preferred; an empty one falls back to the
                // generic unavailable hint.
                ShowMainExportError(formats.ErrorMessage.Length > 0 ? formats.ErrorMessage : GetMenuText("exportFormatUnavailable"));
                return;
            }

            ExportOptions options = new ExportOptions();
            options.Formats.Add(selectedFormat);
            // Options hold exactly the chosen format; the prompt can ask exportService which
            // target paths already exist for its current options, and false means the user
            // cancelled.
            if (!ExportFilePrompt.Ask(this, GetMenuText("exportContextMenu"), options, current => exportService.GetConflictingExportPaths(files, current)))
                return;

            try
            {
                ExportResult result = await RunDocumentExportAsync(application, files, options);
                ShowMainExportResult(result);
            }
            catch (Exception ex)
            {
                ShowMainExportError("[MAINEXPORT-002] Export failed: " + ex.Message);
            }
        }
        // Runs export on the SolidWorks background worker while reporting progress.
        private async Task<ExportResult> RunDocumentExportAsync(SldWorks application, List<ExportFileItem> files, ExportOptions options)
        {
            // The progress scope is sized to the file count and disposed after the await, also
            // when the export throws.
            using (new WindowProgressScope(this, files.Count))
            {
                AppServices.SetProgressMessage(GetMenuText("exportProgress"));
                // The callback pre-increments this counter, so the first report passes 1 and
                // files[current - 1] names the file just reached; the third report shows files[2].
                int current = 0;
                // No cancellation token is used; stopping happens when the progress callback
                // returns false.
                ExportResult result = await SolidWorksBackgroundWorker.ExecuteAsync(() =>
                    exportService.ExportFiles(
                        application,
                        OpenExportDocument,
                        files,
                        options,
                        () => ReportDocumentExportProgress(++current, files), null), CancellationToken.None);
                return result;
            }
        }
        // Opens one model-table row before format-specific SolidWorks export.
        private ModelDoc2 OpenExportDocument(SldWorks application, string path)
        {
            // This runs on the worker thread, so load errors are shown through Dispatcher.Invoke
            // on the UI thread.
            return SolidWorksConnectionService.GetModelDocument(application, path, AppServices.file_open_loading_error,
                message => Dispatcher.Invoke(() => ShowMainExportError(message)));
        }
        // Updates UI from export background work; false aborts remaining files.
        private bool ReportDocumentExportProgress(int current, IList<ExportFileItem> files)
        {
            // Off the UI thread, the call re-enters itself through Invoke, and the worker waits
            // for its true or false answer.
            if (!Dispatcher.CheckAccess())
                return Dispatcher.Invoke(() => ReportDocumentExportProgress(current, files));

            // A set cancel flag returns false, which aborts the remaining files.
            if (AppServices.load_process.cancel)
                return false;

            AppServices.SetProgressValue(files.Count, current);
            AppServices.SetProgressMessage(GetMenuText("exportProgress") + Environment.NewLine + files[current - 1].FileName);
            return true;
        }
        // Reads SolidWorks-supported document export formats allowed for one document type.
        private static ExportFormatCatalogResult GetDocumentExportFormats(SldWorks application, ExportFileType type)
        {
            // Each Include flag is true only when type equals that single value, so exactly one
            // document kind is requested for Part, Assembly or Drawing.
            return new ExportFormatCatalogService().GetFormatsForApplication(new ExportSelectionOptions
            {
                IncludeParts = type == ExportFileType.Part,
                IncludeAssemblies = type == ExportFileType.Assembly,
                IncludeDrawings = type == ExportFileType.Drawing
            }, application);
        }
        // Advances main table export progress bar.
        private bool AdvanceExportProgress()
        {
            // The progress bar's return value is passed back unchanged to the image and table
            // export callbacks.
            return AppServices.progress_bar_next_value(progressBar_main, 0);
        }
        // Shows export failures or the completion message.
        private void ShowMainExportResult(ExportResult result)
        {
            if (result.FailedFiles.Count > 0)
            {
                // At most the first 10 failure messages are shown, one per line.
                ShowMainExportError(string.Join(Environment.NewLine, result.FailedFiles.Take(10)));
            }
            else
            {
                // With no failures, IsCompleted picks the end-of-export text over the
                // action-stopped text.
                System.Windows.MessageBox.Show(this, result.IsCompleted ? ralroto.Resources.Globalization.EndOfExport : ralroto.Resources.Globalization.ActionStoped, GetMenuText("exportContextMenu"));
            }
        }
        // Shows one export error using main window messages.
        private void ShowMainExportError(string message)
        {
            System.Windows.MessageBox.Show(this, message, GetMenuText("exportContextMenu"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
        #region Automatic fill
        // Fills all eligible empty visible cells for all visible model rows.
        private void FillAllPropertiesAutomatically(object sender, EventArgs e)
        {
            // A null column index means every column, which goes through hidden-column
            // confirmation.
            FillPropertiesAutomatically(new int?());
        }
        // Fills selected eligible empty cells in visible columns.
        private void FillSelectedCellsAutomatically(object sender, EventArgs e)
        {
            // The selection fill asks no confirmation: it takes only selected cells in visible
            // columns within the selected rows.
            ApplyAutomaticFill(() => CreateAutomaticFillCells(GetAutomaticFillTargetCells(IsSelectedVisibleCell)));
        }
        // Fills all eligible empty cells in the focused visible column.
        private void FillColumnAutomatically(object sender, EventArgs e)
        {
            FillPropertiesAutomatically(GetAutomaticFillColumnIndex());
        }
        // Fills all eligible empty cells in the right-clicked visible column.
        private void FillHeaderColumnAutomatically(object sender, EventArgs e)
        {
            // Uses the column index stored by the context menu helper for the header that was
            // right-clicked.
            FillPropertiesAutomatically(AppServices.context_menu_class.column_index);
        }
        // Reads calculation rules for all visible columns or one selected visible column.
        private void FillPropertiesAutomatically(int? columnIndex)
        {
            // A single column asks about hidden rows, while a whole-table fill asks about hidden
            // columns; the lambda delays both until ApplyAutomaticFill has committed edits.
            ApplyAutomaticFill(() => columnIndex.HasValue
                ? GetConfirmedColumnFillCells(columnIndex.Value, ConfirmHiddenAutomaticFillRows)
                : GetConfirmedAutomaticFillCells(ConfirmHiddenAutomaticFillColumns));
        }
        // Calculates values for the given cells and writes them to the table.
        private void ApplyAutomaticFill(Func<IEnumerable<AutomaticFillCell>> getCells)
        {
            // A pending edit is committed first so the current values read below include it; if it
            // cannot be committed, nothing is filled.
            if (!dataGridView_main.EndEdit())
                return;

            try
            {
                // Materializing here runs any confirmation dialog and the settings reads inside
                // the try block.
                List<AutomaticFillCell> cells = getCells().ToList();
                if (cells.Count == 0)
                    return;

                UseWaitCursor = true;
                // One DateTime.Now value serves every cell of the run; dimension and
                // calculated-property lookups are passed in as delegates.
                AutomaticFillResult result = MainTableAutomaticFillService.GetUpdates(cells, DateTime.Now, ModelDimensionsService.GetDimensions, ModelDimensionsService.GetCalculatedProperty);
                // Values are written first, then refusal marks, then the grid is repainted to show
                // both.
                AppServices.SetTableValues(result.Updates);
                AppServices.SetAutomaticFillRefusalMarks(result);
                dataGridView_main.Invalidate();
                ShowAutomaticFillResult(result);
            }
            catch (FormatException ex)
            {
                // Only FormatException is turned into a details dialog; other exceptions propagate
                // after the cursor is reset.
                ShowErrorDetails(ex.Message);
            }
            finally
            {
                // Also runs after the early return for no cells, before the wait cursor was set.
                UseWaitCursor = false;
            }
        }
        // Shows diagnostic details in a dialog.
        private void ShowErrorDetails(string diagnostic)
        {
            using (ralroto.Forms.Dialogs.ErrorDetailsDialog dialog = ralroto.Forms.Dialogs.ErrorDetailsDialog.CreateFromDiagnostic(diagnostic))
                WpfWindowService.ShowDialog(dialog, this);
        }
        // Reads all automatic fill cells or only one selected column.
        private List<AutomaticFillCell> GetAutomaticFillCells(int? columnIndex)
        {
            // A column index restricts targets to that column; null takes every editable cell of
            // the selected rows.
            return CreateAutomaticFillCells(columnIndex.HasValue
                ? GetColumnAutomaticFillTargetCells(columnIndex.Value)
                : GetAutomaticFillTargetCells(cell => true));
        }
        // One settings read serves the whole visible fill operation.
        private List<AutomaticFillCell> CreateAutomaticFillCells(IEnumerable<TableCell> targets)
        {
            // The rules and additional-property definitions are read once and shared by every cell
            // built below.
            IDictionary<string, string> rules = PropertyAutomaticFillSettingsService.GetRules();
            IList<AdditionalPropertyDefinition> additional = AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows();

            // No rule override is passed, so each cell also gets its column formula applied.
            return targets.Select(cell => CreateAutomaticFillCell(cell, null, rules, additional)).ToList();
        }
        // Accepts selected cells in visible columns.
        private bool IsSelectedVisibleCell(TableCell cell)
        {
            // Target rows come from the selection, so this also rejects unselected cells in those
            // rows.
            return cell.Selected && dataGridView_main.Columns[cell.ColumnIndex].Visible;
        }
        // Reads fill cells for all columns and asks before filling hidden columns with rules.
        private List<AutomaticFillCell> GetConfirmedAutomaticFillCells(Func<IList<string>, bool> confirmHiddenColumns)
        {
            List<AutomaticFillCell> cells = GetAutomaticFillCells(new int?());
            // Lists each hidden column that has an enabled, non-empty rule once, in display order,
            // for the prompt.
            List<TableColumn> hiddenColumns = cells
                .Where(IsConfiguredAutomaticFillCell)
                .Select(cell => dataGridView_main.Columns[cell.Column])
                .Where(column => !column.Visible)
                .Distinct()
                .OrderBy(column => column.DisplayIndex)
                .ToList();
            if (hiddenColumns.Count == 0)
                return cells;

            if (confirmHiddenColumns(hiddenColumns.Select(column => column.HeaderText).ToList()))
                return cells;

            // On No, only cells in visible columns with a non-empty rule are kept, which also
            // drops visible cells whose rule is empty.
            return cells.Where(cell => dataGridView_main.Columns[cell.Column].Visible && !string.IsNullOrEmpty(cell.Rule)).ToList();
        }
        // Confirms collapsed visible row groups before a single column fill.
        private List<AutomaticFillCell> GetConfirmedColumnFillCells(int columnIndex, Func<int, bool> confirmHiddenRows)
        {
            List<AutomaticFillCell> cells = GetAutomaticFillCells(columnIndex);
            // Counts only hidden rows that would actually be filled, meaning enabled calculation
            // and a non-empty rule.
            int hiddenRows = cells.Count(cell => IsConfiguredAutomaticFillCell(cell) && !dataGridView_main.Rows[cell.Row].Visible);
            // Skips the prompt when nothing is hidden; on No, keeps only cells in visible rows.
            return hiddenRows == 0 || confirmHiddenRows(hiddenRows) ? cells : cells.Where(cell => dataGridView_main.Rows[cell.Row].Visible).ToList();
        }
        // Filters blank rules before hidden-column or hidden-row confirmation.
        private static bool IsConfiguredAutomaticFillCell(AutomaticFillCell cell)
        {
            // A cell counts as configured only with calculation enabled and a non-empty rule.
            return cell.IsCalculationEnabled && !string.IsNullOrEmpty(cell.Rule);
        }
        // Confirms hidden-row fill for the focused column only.
        private bool ConfirmHiddenAutomaticFillRows(int hiddenRowCount)
        {
            // The fallback English text is used when no localized text exists; No is the default
            // button, so Enter fills only visible rows.
            string message = string.Format(GetCommonText("AutomaticFillHiddenRowsQuestion", "Rows hidden in collapsed sub-assemblies: {0}.\n\nFill this column in the hidden rows too?\nChoose No to fill only visible rows."), hiddenRowCount);
            return System.Windows.Forms.MessageBox.Show(this, message, GetCommonText("AutomaticFillHiddenRowsTitle", "Hidden rows"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes;
        }
        // Confirms processing hidden columns with configured fill rules.
        private bool ConfirmHiddenAutomaticFillColumns(IList<string> columnNames)
        {
            // At most 12 names are listed; with 15 hidden columns the message shows 12 names plus
            // "... and 3 more hidden columns."
            string text = string.Join(Environment.NewLine, columnNames.Take(12));
            if (columnNames.Count > 12)
                text += Environment.NewLine + string.Format(GetCommonText("AutomaticFillHiddenColumnsMore", "... and {0} more hidden columns."), columnNames.Count - 12);

            string message = string.Format(GetCommonText("AutomaticFillHiddenColumnsQuestion", "These columns have automatic fill rules but are hidden:\n{0}\n\nFill the hidden columns too?\nChoose No to fill only visible columns."), text);
            return System.Windows.Forms.MessageBox.Show(this, message, GetCommonText("AutomaticFillHiddenColumnsTitle", "Hidden columns"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes;
        }
        // Builds one fill cell with its rule, current value and model, then applies the column formula.
        private AutomaticFillCell CreateAutomaticFillCell(TableCell cell, string ruleOverride, IDictionary<string, string> rules, IList<AdditionalPropertyDefinition> additional)
        {
            // A null key marks a column without a built-in property, whose rule comes from the
            // additional definitions.
            string propertyKey = MainTableColumnsService.GetPropertyKey(cell.ColumnIndex);
            AdditionalPropertyDefinition definition = GetAutomaticFillProperty(cell.ColumnIndex, additional);
            // The file_name column takes its overwrite setting from the rules, other columns from
            // their additional definition, and true when none exists.
            AutomaticFillCell item = new AutomaticFillCell
            {
                Row = cell.RowIndex,
                Column = cell.ColumnIndex,
                Rule = ruleOverride ?? GetColumnRule(cell.ColumnIndex, rules, additional),
                IsCalculationEnabled = IsColumnCalculationEnabled(cell.ColumnIndex, additional),
                OverwriteExisting = propertyKey == "file_name" ? PropertyAutomaticFillSettingsService.GetFileNameOverwriteExisting(rules) : definition?.OverwriteExisting ?? true,
                CurrentValue = GridRenderer.GetCellValue(dataGridView_main, AppServices.models_store, cell.RowIndex, cell.ColumnIndex),
                Model = GridRenderer.GetModel(AppServices.models_store, cell.OwningRow)
            };
            // The column formula is applied only when no rule override was given.
            if (ruleOverride == null)
                MainTableCellFormulaService.ApplyToCell(item, MainTableCellFormulaService.GetColumnKey(dataGridView_main, cell.ColumnIndex));
            return item;
        }
        // Uses stored operational rules for built-in columns and shared settings for additional columns.
        private string GetColumnRule(int columnIndex, IDictionary<string, string> rules, IList<AdditionalPropertyDefinition> additional)
        {
            string key = MainTableColumnsService.GetPropertyKey(columnIndex);
            // A built-in key reads the stored rule; otherwise the additional definition's rule is
            // used, or an empty string when there is none.
            return key != null
                ? PropertyAutomaticFillSettingsService.GetRule(key, rules)
                : GetAutomaticFillProperty(columnIndex, additional)?.AutomaticFillRule ?? "";
        }
        // Collects target cells from the rows of the current selection, ordered from top to bottom.
        private IEnumerable<TableCell> GetAutomaticFillTargetCells(Func<TableCell, bool> isTarget)
        {
            // Distinct, ascending row indexes make the fill run from top to bottom, once per row.
            IOrderedEnumerable<int> rowIndexes = dataGridView_main.SelectedCells.Cast<TableCell>().Select(cell => cell.RowIndex).Distinct().OrderBy(index => index);

            // Every cell of those rows is checked against the caller's predicate and must also be
            // editable.
            return GetAutomaticFillRows(rowIndexes).SelectMany(row => row.Cells).Where(cell => isTarget(cell) && IsEditableMainTableCell(cell));
        }
        #endregion
    }
}
