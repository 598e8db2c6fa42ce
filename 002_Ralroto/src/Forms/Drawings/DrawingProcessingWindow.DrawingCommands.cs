/*
 * Gives the drawing processing window its table layout behaviour and its drawing commands. Column
 * widths and a shared row height are loaded from and saved to the layout settings service, and
 * fonts and heights are pushed into rows the DataGrid has created, both when settings change and
 * in LoadingRow. Batch commands confirm with the user, pass the selected rows and a CommandOptions
 * object to the drawing table service, and turn the returned result into one message.
 * Single-drawing commands first resolve a drawing through TryGetActiveDrawing, edit it inside
 * try/finally and always call CloseDocument on the processing context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Ralroto.AddIn;
using ralroto.Forms.Export;
using ralroto.Forms.Common;
using ralroto.Forms.Main;
using ralroto.Models.Drawings;
using ralroto.Models.Export;
using ralroto.Properties;
using ralroto.Services;
using ralroto.Services.Localization;
using ralroto.Services.Drawings;
using ralroto.Services.SolidWorks;
using ralroto.Resources;

namespace ralroto.Forms.Drawings
{
    using Settings = ralroto.Properties.Settings;
    public partial class DrawingProcessingWindow
    {
        private static List<DrawingProcessingTableItem> GetCommandRows(IEnumerable<DrawingProcessingTableItem> rows)
        {
            // Keeps only rows that are ready and not hidden and maps each to its Primary row.
            // Distinct stops a primary from appearing twice: a primary A with two visible children
            // whose Primary is A gives a single A.
            return rows.Where(row => row.IsReady && !row.IsHidden).Select(row => row.Primary).Distinct().ToList();
        }

        private void InitializeTableFonts()
        {
            ApplyTableFonts();
            // The handler is attached to the static Settings.Default, so it checks _isDisposed
            // itself instead of relying on the window still being shown.
            Settings.Default.PropertyChanged += OnTableFontSettingChanged;
        }

        private void OnTableFontSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores every setting that is not a table font setting, and stops once the window is
            // disposed.
            if (GridRenderer.IsTableFontSetting(e.PropertyName) == false || _isDisposed)
            {
                return;
            }

            // PropertyChanged can be raised on any thread. Work already on the UI thread runs at
            // once, and other threads queue ApplyTableFonts on the dispatcher without waiting for
            // it.
            if (Dispatcher.CheckAccess())
            {
                ApplyTableFonts();
                return;
            }

            Dispatcher.BeginInvoke(new Action(ApplyTableFonts));
        }

        private void ApplyTableFonts()
        {
            // Checked again because a call queued by BeginInvoke can run after the window was
            // disposed.
            if (_isDisposed)
            {
                return;
            }

            // The grid gets the non-assembly font as its base. Rows that already exist are then
            // reset one by one, because a row keeps its own font value; rows created later get
            // theirs in LoadingRow.
            GridRenderer.ApplyTableFont(DrawingTable, GridRenderer.GetTableFont(false));
            ForEachRealizedRow(ApplyRowFont);
        }

        private void DrawingTable_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // LoadingRow runs each time a container is created or reused for an item, so font and
            // height are set again for the item the row now shows.
            ApplyRowFont(e.Row);
            ApplyRowHeight(e.Row);
        }

        private static void ApplyRowFont(DataGridRow row)
        {
            DrawingProcessingTableItem item = row.Item as DrawingProcessingTableItem;
            // A row whose item is not a table item gets the non-assembly font.
            bool isAssembly = item != null && item.IsAssembly;
            GridRenderer.ApplyTableFont(row, GridRenderer.GetTableFont(isAssembly));
        }

        private void LoadTableLayout()
        {
            ApplySavedColumnWidths();
        }

        private void LoadRowHeight()
        {
            _sharedRowHeight = _layoutSettingsService.GetRowHeight();
        }

        private void ApplySavedColumnWidths()
        {
            // Widths are matched by column id. A column with no saved entry keeps the width it
            // already has.
            IReadOnlyDictionary<string, double> savedWidths = _layoutSettingsService.GetColumnWidths();
            foreach (DataGridColumn column in DrawingTable.Columns)
            {
                double width;
                if (savedWidths.TryGetValue(GetColumnId(column), out width))
                {
                    // The saved width is capped at the column's MaxWidth and then raised to at
                    // least 1: a saved 5000 with MaxWidth 800 becomes 800, and a saved 0 becomes
                    // 1.
                    SetColumnWidth(column, Math.Max(1, Math.Min(column.MaxWidth, width)));
                }
            }
        }

        private static void SetColumnWidth(DataGridColumn column, double width)
        {
            // MinWidth is lowered when it is above the new width, so the grid does not push the
            // width back up; MinWidth 40 with width 20 becomes 20. MinWidth is never raised here.
            column.MinWidth = Math.Min(column.MinWidth, width);
            column.Width = new DataGridLength(width, DataGridLengthUnitType.Pixel);
        }

        private void SaveColumnWidths()
        {
            Dictionary<string, double> widths = new Dictionary<string, double>();
            foreach (DataGridColumn column in DrawingTable.Columns)
            {
                // Columns whose id is empty are not saved, because they have no key to store
                // under.
                if (GetColumnId(column).Length > 0)
                {
                    widths[GetColumnId(column)] = GetLayoutWidth(column);
                }
            }

            // The whole dictionary of current widths is handed to the service in one call.
            _layoutSettingsService.SaveColumnWidths(widths);
        }

        private void ForEachRealizedRow(Action<DataGridRow> action)
        {
            foreach (DrawingProcessingTableItem item in _rows)
            {
                // ContainerFromItem returns null for items that have no row container yet, for
                // example rows scrolled out of a virtualized grid. Those are skipped here and
                // handled in LoadingRow.
                DataGridRow row = DrawingTable.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (row != null)
                {
                    action(row);
                }
            }
        }

        private void ApplyRowHeight(DataGridRow row)
        {
            DrawingProcessingTableItem item = row.Item as DrawingProcessingTableItem;
            // Order of choice: the item's own RowHeight, then the shared height if it is positive,
            // then NaN, which leaves the row to size itself. With RowHeight null and a shared
            // height of 32 the row gets 32; with a shared height of 0 it gets NaN.
            row.Height = item == null ? double.NaN : item.RowHeight ?? (_sharedRowHeight > 0 ? _sharedRowHeight : double.NaN);
        }

        private void SetRowHeight(DrawingProcessingTableItem item, int rowHeight)
        {
            // The height is stored on the item so a reused container picks it up in LoadingRow.
            // This method does not write it to the layout settings.
            item.RowHeight = rowHeight;
            DataGridRow row = DrawingTable.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
            if (row != null)
            {
                ApplyRowHeight(row);
            }
        }

        private void SetAllRowsHeight(int rowHeight)
        {
            // Per-item heights are cleared first; otherwise they would win over the new shared
            // height in ApplyRowHeight.
            foreach (DrawingProcessingTableItem item in _rows)
            {
                item.RowHeight = null;
            }

            _sharedRowHeight = rowHeight;
            ForEachRealizedRow(ApplyRowHeight);
            // Only the shared height is saved. Per-row heights stay in memory.
            _layoutSettingsService.SaveRowHeight(rowHeight);
        }

        private void ApplyRowHeightContextMenu()
        {
            // The target row is captured when the menu opens and used later by
            // SetRowHeightFromInput. The row height item is hidden when the grid has no current
            // item.
            _rowHeightTarget = DrawingTable.CurrentItem as DrawingProcessingTableItem;
            RowHeightMenuItem.Visibility = GetMenuVisibility(_rowHeightTarget != null);
            // The single-row box shows the row's own height if it has one, and the shared height
            // otherwise.
            int value = _rowHeightTarget == null || _rowHeightTarget.RowHeight == null
                ? _sharedRowHeight
                : _rowHeightTarget.RowHeight.Value;
            RowHeightInput.Text = value.ToString(CultureInfo.CurrentCulture);
            AllRowsHeightInput.Text = _sharedRowHeight.ToString(CultureInfo.CurrentCulture);
            // Resets the hint colour from a failed earlier attempt.
            RowHeightHint.Foreground = Brushes.DimGray;
        }

        private void ApplyRowHeightButton_Click(object sender, RoutedEventArgs e)
        {
            // Both apply buttons share this handler. The sender decides whether the single-row box
            // or the all-rows box is read.
            SetRowHeightFromInput(IsAllRowsInput(sender));
            e.Handled = true;
        }

        private void RowHeightInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter applies the value; every other key reaches the text box as usual.
            if (e.Key != Key.Return)
            {
                return;
            }

            SetRowHeightFromInput(IsAllRowsInput(sender));
            e.Handled = true;
        }

        private void SetRowHeightFromInput(bool allRows)
        {
            TextBox input = allRows ? AllRowsHeightInput : RowHeightInput;
            int rowHeight;
            // Accepts whole numbers in the current culture, so "30.5" fails. A value that parses
            // must also pass the service's row height check.
            if (!int.TryParse(input.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out rowHeight)
                || DrawingProcessingLayoutSettingsService.IsValidRowHeight(rowHeight) == false)
            {
                // On bad input the hint turns red and the text is selected so it can be typed
                // over. The menu stays open.
                RowHeightHint.Foreground = Brushes.Firebrick;
                input.Focus();
                input.SelectAll();
                return;
            }

            if (allRows)
            {
                SetAllRowsHeight(rowHeight);
            }
            else if (_rowHeightTarget != null)
            {
                SetRowHeight(_rowHeightTarget, rowHeight);
            }

            DrawingTable.ContextMenu.IsOpen = false;
        }

        private bool IsAllRowsInput(object sender)
        {
            return sender == AllRowsHeightInput || sender == ApplyAllRowsHeightButton;
        }

        private void ApplyColumnWidthContextMenu(bool isColumnMenu)
        {
            ColumnWidthContextMenuItem.Visibility = GetMenuVisibility(isColumnMenu);
            // Clears any error background left from an earlier attempt, whether or not the column
            // item is shown.
            ColumnWidthInput.ClearValue(Control.BackgroundProperty);
            if (isColumnMenu == false)
            {
                return;
            }

            // The box is filled with the current width rounded to a whole number: 123.6 shows as
            // 124.
            ColumnWidthInput.Text = Math.Round(GetLayoutWidth(_contextMenuColumn)).ToString(CultureInfo.CurrentCulture);
        }

        private void ApplyColumnWidthButton_Click(object sender, RoutedEventArgs e)
        {
            SetColumnWidthFromInput();
            e.Handled = true;
        }

        private void ColumnWidthInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }

            SetColumnWidthFromInput();
            e.Handled = true;
        }

        private void SetColumnWidthFromInput()
        {
            int columnWidth;
            // A missing context-menu column goes down the same error path as bad text, so
            // SetColumnWidth is never called with null.
            if (int.TryParse(ColumnWidthInput.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out columnWidth) == false
                || DrawingProcessingLayoutSettingsService.IsValidColumnWidth(columnWidth) == false
                || _contextMenuColumn == null)
            {
                ColumnWidthInput.Background = Brushes.MistyRose;
                ColumnWidthInput.Focus();
                ColumnWidthInput.SelectAll();
                return;
            }

            SetColumnWidth(_contextMenuColumn, columnWidth);
            // All widths are saved right after the change, so a width set from the menu survives
            // without a separate save step.
            SaveColumnWidths();
            DrawingTable.ContextMenu.IsOpen = false;
        }

        private void ApplyTableLayoutLocalization()
        {
            RowHeightLabel.Text = GetText("RowHeightInput.Text", "Row height");
            AllRowsHeightLabel.Text = GetText("AllRowsHeightInput.Text", "All rows height");
            ApplyRowHeightButton.Content = GetText("ApplyRowHeightButton.Text", "Apply");
            ApplyAllRowsHeightButton.Content = ApplyRowHeightButton.Content;
            // The hint text gets the bounds 24 and 240 as format arguments; the check itself is in
            // IsValidRowHeight.
            RowHeightHint.Text = string.Format(CultureInfo.CurrentCulture, GetText("RowHeightHint.Text", "Enter a whole number from {0} to {1} px."),
                24,
                240);
            ColumnWidthLabel.Text = LocalizationText.Common("MainTableColumnWidth", "Column width");
            ApplyColumnWidthButton.Content = LocalizationText.Common("ApplyColumnWidth", "Apply");
            ColumnWidthContextMenuItem.ToolTip = string.Format(CultureInfo.CurrentCulture, LocalizationText.Common("MainTableColumnWidthRange", "Enter a whole number from {0} to {1} px."), 1, 2000);
            // Automation names give each menu item and its text box the visible label, so
            // assistive tools read the same text.
            SetInputMenuItemName(ColumnWidthContextMenuItem, ColumnWidthInput, ColumnWidthLabel.Text);
            SetInputMenuItemName(RowHeightMenuItem, RowHeightInput, RowHeightLabel.Text);
            SetInputMenuItemName(AllRowsHeightMenuItem, AllRowsHeightInput, AllRowsHeightLabel.Text);
        }

        private static void SetInputMenuItemName(MenuItem item, TextBox input, string label)
        {
            AutomationProperties.SetName(item, label);
            AutomationProperties.SetName(input, label);
        }

        private async void ReplaceDraftingStandardMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // async void is the form WPF click handlers take. The work is handed to
            // RunDrawingCommandAsync as a delegate.
            await RunDrawingCommandAsync(() => RunConfirmedTableCommandAsync(DrawingsTableCommand.ReplaceDraftingStandard));
        }

        private async void ReplaceSheetFormatsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            await RunDrawingCommandAsync(() => RunConfirmedTableCommandAsync(DrawingsTableCommand.ReplaceSheetFormats));
        }

        private async void ReplaceTablesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            await RunDrawingCommandAsync(ExecuteReplaceTablesMenuItemAsync);
        }

        private async Task ExecuteReplaceTablesMenuItemAsync()
        {
            // Template files are checked before the confirmation prompt, so the user is not asked
            // to confirm a command that cannot start.
            DrawingTableTemplateResources resources = DrawingTableTemplateResources.FromSettings();
            if (AreTableResourcesAvailable(resources) == false)
            {
                return;
            }

            await RunConfirmedTableCommandAsync(DrawingsTableCommand.ReplaceTables);
        }

        private Task RunConfirmedTableCommandAsync(DrawingsTableCommand command)
        {
            // PDF options are null because only ExportPdf builds them, in its own method.
            return RunConfirmedTableCommandAsync(command, CreateCommandOptions(command, null));
        }

        private async Task RunConfirmedTableCommandAsync(
            DrawingsTableCommand command,
            DrawingsTableService.CommandOptions options)
        {
            if (IsSelectedDrawingChangeConfirmed() == false)
            {
                return;
            }

            await RunTableCommandAsync(command, options);
        }

        private async Task RunTableCommandAsync(
            DrawingsTableCommand command,
            DrawingsTableService.CommandOptions options)
        {
            // The service gets the selected rows as they are. Its result, including "not started"
            // messages, is interpreted by ShowCommandResult.
            DrawingsCommandResult result = await _service.ExecuteCommandAsync(command, GetSelectedRows(), options);
            ShowCommandResult(command, result);
        }

        private bool IsSelectedDrawingChangeConfirmed()
        {
            int drawingCount = GetSelectedDrawingPaths().Count;
            // With no drawing paths in the selection no prompt is shown and the command still
            // runs; what the user then sees comes from the service result.
            return drawingCount == 0 || IsDrawingChangeConfirmed(drawingCount);
        }

        private bool IsDrawingChangeConfirmed(int drawingCount)
        {
            string question = string.Format(
                CultureInfo.CurrentCulture,
                GetText("ChangeDrawingsConfirmText", "Drawings to change: {0}. Continue?"),
                drawingCount);
            // Any answer other than Yes cancels the command.
            return MessageBox.Show(
                HostWindow,
                question,
                Title,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        private DrawingsTableService.CommandOptions CreateCommandOptions(
            DrawingsTableCommand command,
            ExportOptions pdfOptions)
        {
            return new DrawingsTableService.CommandOptions
            {
                Title = GetCommandTitle(command),
                ConnectSolidWorks = delegate { return AppServices.solid_connect() != null; },
                PdfOptions = pdfOptions,
                ReportError = ShowError
            };
        }

        private async void ExportPdfMenuItem_Click(object sender, RoutedEventArgs e)
        {
            await RunDrawingCommandAsync(ExecuteExportPdfMenuItemAsync);
        }

        private async Task ExecuteExportPdfMenuItemAsync()
        {
            List<string> paths = GetSelectedDrawingPaths();
            // An empty selection is reported before any prompt, and nothing is sent to the
            // service.
            if (paths.Count == 0)
            {
                ShowNoDrawingSelection();
                return;
            }

            if (IsPdfExportConfirmed(paths.Count) == false)
            {
                return;
            }

            ExportOptions options = _pdfExportService.CreateOptions();
            // The prompt gets the options and a callback that returns, for the options currently
            // chosen, which target PDF paths already exist for these drawings. A false result
            // cancels the export.
            if (ExportFilePrompt.Ask(HostWindow, Title, options,
                current => _pdfExportService.GetConflictingPdfPaths(paths, current)) == false)
            {
                return;
            }

            // The service is called directly here, not through RunTableCommandAsync, because this
            // command has its own confirmation and carries the PDF options.
            DrawingsCommandResult result = await _service.ExecuteCommandAsync(
                DrawingsTableCommand.ExportPdf,
                GetSelectedRows(),
                CreateCommandOptions(DrawingsTableCommand.ExportPdf, options));
            ShowCommandResult(DrawingsTableCommand.ExportPdf, result);
        }

        private bool IsPdfExportConfirmed(int drawingCount)
        {
            // The message shows the selected row count beside the drawing path count, and the two
            // are computed separately.
            string question = string.Format(
                CultureInfo.CurrentCulture,
                GetText("ExportPdfConfirmText", "Selected rows: {0}. Drawings to export: {1}. Continue?"),
                GetSelectedRows().Count,
                drawingCount);
            return MessageBox.Show(
                HostWindow,
                question,
                Title,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        private void ShowCommandResult(DrawingsTableCommand command, DrawingsCommandResult result)
        {
            // A non-empty Message means the command did not start, and it is checked before
            // Errors. Errors are next. Only after that is success judged.
            if (result.Message.Length > 0)
            {
                ShowCommandNotStarted(result);
                return;
            }

            if (result.Errors.Count > 0)
            {
                ShowError(GetCommandFailureText(command, result));
                return;
            }

            // SaveProperties and DeleteAllProperties report Done whenever they have no errors,
            // even when IsSuccessful is false; other commands report ActionStoped in that case.
            bool succeeded = result.IsSuccessful || command == DrawingsTableCommand.SaveProperties || command == DrawingsTableCommand.DeleteAllProperties;
            ShowCommandSummary(succeeded ? ralroto.Resources.Globalization.Done : ralroto.Resources.Globalization.ActionStoped);
        }

        private void ShowCommandNotStarted(DrawingsCommandResult result)
        {
            // Only the codes "no_rows" and "resources_missing" produce a message. Any other
            // non-empty Message shows nothing, and a "resources_missing" result with no errors
            // shows nothing too.
            if (result.Message == "no_rows")
            {
                ShowNoDrawingSelection();
                return;
            }
            if (result.Message == "resources_missing"
                && result.Errors.Count > 0)
            {
                ShowError(result.Errors[0]);
            }
        }

        private static string GetCommandFailureText(DrawingsTableCommand command, DrawingsCommandResult result)
        {
            // The error list is cut to MaximumReportedFailures lines while the counts below use
            // the full total. With 12 errors and a limit of 5, the text says 12 and lists five.
            string errors = string.Join(Environment.NewLine, result.Errors.Take(MaximumReportedFailures));
            switch (command)
            {
                case DrawingsTableCommand.ReplaceDraftingStandard:
                case DrawingsTableCommand.ReplaceSheetFormats:
                    // The prefix code tells this failure apart from the others in the text the
                    // user sees.
                    return "[DRAWPROC-007] Updated: " + result.ProcessedCount + "; failed: " + result.Errors.Count + Environment.NewLine + errors;
                case DrawingsTableCommand.ReplaceTables:
                    return "[DRAWPROC-011] Failed: " + result.Errors.Count + Environment.NewLine + errors;
                case DrawingsTableCommand.ExportPdf:
                    return ralroto.Resources.Globalization.FilesErrors + " " + result.Errors.Count + Environment.NewLine + errors;
                default:
                    return errors;
            }
        }

        private string GetCommandTitle(DrawingsTableCommand command)
        {
            // The title placed in CommandOptions is the text of the menu item that starts the
            // command. Commands not listed get an empty title.
            switch (command)
            {
                case DrawingsTableCommand.SaveProperties:
                    return SavePropertiesMenuItem.Text;
                case DrawingsTableCommand.DeleteAllProperties:
                    return GetText("DeleteAllPropertiesContextMenuItem.Text", "Delete all properties");
                case DrawingsTableCommand.ReplaceDraftingStandard:
                    return ReplaceDraftingStandardMenuItem.Text;
                case DrawingsTableCommand.ReplaceSheetFormats:
                    return ReplaceSheetFormatsMenuItem.Text;
                case DrawingsTableCommand.ReplaceTables:
                    return ReplaceTablesMenuItem.Text;
                case DrawingsTableCommand.ExportPdf:
                    return ExportPdfMenuItem.Text;
                case DrawingsTableCommand.CreateDrawings:
                    return CreateDrawingsText;
                default:
                    return "";
            }
        }

        private List<string> GetSelectedDrawingPaths()
        {
            return DrawingsTableService.GetDrawingPaths(GetSelectedRows());
        }

        private async void ActiveSheetFormatMenuItem_Click(object sender, RoutedEventArgs e)
        {
            await RunDrawingCommandAsync(ExecuteActiveSheetFormatMenuItemAsync);
        }

        private async Task ExecuteActiveSheetFormatMenuItemAsync()
        {
            // Sheet format resources come from settings. The confirmation count is fixed at 1
            // because only one drawing is changed.
            DrawingSheetFormatResources resources = DrawingSheetFormatResources.FromSettings();
            if (IsDrawingChangeConfirmed(1) == false)
            {
                return;
            }

            ModelDoc2 document;
            DrawingProcessingContext context;
            string drawingPath;
            // TryGetActiveDrawing shows its own messages, so the caller only needs to return.
            if (TryGetActiveDrawing(out document, out context, out drawingPath) == false)
            {
                return;
            }

            try
            {
                // The template and sheet name come from the current table row, or are null when
                // there is none.
                DrawingSheetReplacementResult result = _sheetFormatService.ReplaceActiveSheet(
                    document,
                    resources,
                    GetCurrentRow() == null ? null : GetCurrentRow().SelectedSheetTemplate,
                    GetCurrentRow() == null ? null : GetCurrentRow().SheetName);
                if (result.IsUpdated == false)
                {
                    // A failed drawing is marked with KeepDocumentOpen before the finally block
                    // runs, and CloseDocument is called on every path through the try, failed or
                    // not.
                    context.KeepDocumentOpen(drawingPath);
                    ShowError(result.ErrorMessage);
                    return;
                }

                // Only the drawing the service reports as changed is refreshed, not the whole
                // table.
                await RefreshDrawingDataAsync(new[] { result.DrawingPath });
                ShowCommandSummary(ralroto.Resources.Globalization.Done);
            }
            catch (Exception exception) when (exception is COMException || DrawingResourceFileService.IsFileException(exception))
            {
                context.KeepDocumentOpen(drawingPath);
                ShowError("[DRAWPROC-001] SolidWorks could not replace the sheet format: " + exception.Message);
            }
            finally
            {
                context.CloseDocument(drawingPath);
            }
        }

        private async void ActiveDraftingStandardMenuItem_Click(object sender, RoutedEventArgs e)
        {
            await RunDrawingCommandAsync(ExecuteActiveDraftingStandardMenuItemAsync);
        }

        private async Task ExecuteActiveDraftingStandardMenuItemAsync()
        {
            // A bad standard path is reported before the confirmation prompt, and the command
            // stops there.
            string resourcePath = new DrawingTemplateCatalogService().GetDefaultDraftingStandardPath();
            string configurationError = DrawingsTableService.GetDraftingStandardError(resourcePath);
            if (configurationError.Length > 0)
            {
                ShowError(configurationError);
                return;
            }
            if (IsDrawingChangeConfirmed(1) == false)
            {
                return;
            }

            ModelDoc2 document;
            DrawingProcessingContext context;
            string drawingPath;
            if (TryGetActiveDrawing(out document, out context, out drawingPath) == false)
            {
                return;
            }

            try
            {
                string errorMessage;
                if (DrawingDraftingStandardService.ReplaceActive(document, resourcePath, out errorMessage) == false)
                {
                    context.KeepDocumentOpen(drawingPath);
                    ShowError(errorMessage);
                    return;
                }

                // The refresh uses the path read from the document, which may be the SolidWorks
                // active document rather than a table row.
                await RefreshDrawingDataAsync(new[] { GetDocumentPath(document) });
                ShowCommandSummary(ralroto.Resources.Globalization.Done);
            }
            catch (Exception exception) when (exception is COMException || DrawingResourceFileService.IsFileException(exception))
            {
                context.KeepDocumentOpen(drawingPath);
                ShowError("[DRAWPROC-002] SolidWorks could not replace the standard: " + exception.Message);
            }
            finally
            {
                context.CloseDocument(drawingPath);
            }
        }

        private async void AddTablesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            await RunDrawingCommandAsync(ExecuteAddTablesMenuItemAsync);
        }

        private async Task ExecuteAddTablesMenuItemAsync()
        {
            // Unlike the replace commands, adding tables asks for no confirmation once the
            // template files are found.
            DrawingTableTemplateResources resources = DrawingTableTemplateResources.FromSettings();
            if (AreTableResourcesAvailable(resources) == false)
            {
                return;
            }

            ModelDoc2 document;
            DrawingProcessingContext context;
            string drawingPath;
            if (TryGetActiveDrawing(out document, out context, out drawingPath) == false)
            {
                return;
            }

            try
            {
                _legacyTableService.AddConfiguredTables(document, resources);
                await RefreshDrawingDataAsync(new[] { GetDocumentPath(document) });
                ShowCommandSummary(ralroto.Resources.Globalization.Done);
            }
            catch (COMException exception)
            {
                ShowError("[DRAWPROC-003] SolidWorks could not add drawing tables: " + exception.Message);
            }
            finally
            {
                context.CloseDocument(drawingPath);
            }
        }

        private async void ReplaceActiveTablesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            await RunDrawingCommandAsync(ExecuteReplaceActiveTablesMenuItemAsync);
        }

        private async Task ExecuteReplaceActiveTablesMenuItemAsync()
        {
            DrawingTableTemplateResources resources = DrawingTableTemplateResources.FromSettings();
            if (AreTableResourcesAvailable(resources) == false)
            {
                return;
            }
            if (IsDrawingChangeConfirmed(1) == false)
            {
                return;
            }

            ModelDoc2 document;
            DrawingProcessingContext context;
            string drawingPath;
            if (TryGetActiveDrawing(out document, out context, out drawingPath) == false)
            {
                return;
            }

            try
            {
                // The third argument is passed as given to the legacy table service.
                _legacyTableService.ReplaceConfiguredTables(document, resources, true);
                await RefreshDrawingDataAsync(new[] { GetDocumentPath(document) });
                ShowCommandSummary(ralroto.Resources.Globalization.Done);
            }
            catch (COMException exception)
            {
                ShowError("[DRAWPROC-004] SolidWorks could not replace drawing tables: " + exception.Message);
            }
            finally
            {
                context.CloseDocument(drawingPath);
            }
        }

        private bool TryGetActiveDrawing(out ModelDoc2 document, out DrawingProcessingContext context, out string drawingPath)
        {
            // Every out value is set first, so every false return leaves null or an empty path.
            document = null;
            context = null;
            drawingPath = "";
            // A null application means no SolidWorks connection. The method returns false without
            // showing a message of its own.
            SldWorks application = AppServices.solid_connect();
            if (application == null)
            {
                return false;
            }

            context = CreateProcessingContext(application);
            // When the current table row has a drawing path, that drawing is opened. Otherwise the
            // SolidWorks active document is used.
            drawingPath = GetCurrentDrawingPath();
            if (drawingPath.Length > 0)
            {
                bool opened = TryOpenSelectedDrawing(application, context, drawingPath, out document);
                if (opened == false)
                {
                    // On a failed open the path is still passed to CloseDocument, since callers
                    // only close the document after a true return.
                    context.CloseDocument(drawingPath);
                }
                return opened;
            }
            // With no open documents the user is told so, and SolidWorks is made visible.
            if (application.GetDocumentCount() == 0)
            {
                ShowInformation(ralroto.Resources.Globalization.NoOneDocumentOpened);
                application.Visible = true;
                return false;
            }

            document = application.ActiveDoc as ModelDoc2;
            // IsDrawingDocument shows its own error when the active document is not a drawing.
            if (IsDrawingDocument(document))
            {
                return true;
            }

            document = null;
            return false;
        }

        private string GetCurrentDrawingPath()
        {
            DrawingProcessingTableItem item = GetCurrentRow();
            return item == null ? "" : item.DrawingPath;
        }

        private static string GetDocumentPath(ModelDoc2 document)
        {
            // GetPathName's result is turned into a string, and null becomes "", so callers can
            // always read Length.
            return document == null ? "" : Convert.ToString(document.GetPathName()) ?? "";
        }

        private bool TryOpenSelectedDrawing(SldWorks application, DrawingProcessingContext context, string path, out ModelDoc2 document)
        {
            // The drawing is first opened through the context, then activated through the open
            // service for that one path; FirstOrDefault takes the result for it.
            document = context.OpenDocument(path);
            if (document == null)
            {
                ShowError("[DRAWPROC-005] Drawing open failed.");
                return false;
            }

            DrawingOpenItemResult result = _drawingOpenService.Open(application, new[] { path }).FirstOrDefault();
            // A missing result or the status "failed" counts as failure. The service message is
            // shown when there is one.
            if (result == null || result.Status == "failed")
            {
                ShowError(result == null ? "[DRAWPROC-006] Drawing activation failed." : result.Message);
                document = null;
                return false;
            }

            document = application.ActiveDoc as ModelDoc2;
            // The active document must be a drawing whose path equals the requested path, ignoring
            // case. A different active drawing returns false with no message.
            if (IsDrawingDocument(document) && String.Equals(document.GetPathName(), path, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            document = null;
            return false;
        }

        private bool IsDrawingDocument(ModelDoc2 document)
        {
            // GetType on ModelDoc2 returns the document type as an int, which is compared with
            // swDocDRAWING. Every false result also shows an error.
            if (document != null && document.GetType() == (int)swDocumentTypes_e.swDocDRAWING)
            {
                return true;
            }
            ShowError(ralroto.Resources.Globalization.DocumentIsNotADrawing);
            return false;
        }

        private Task<T> RunBatchProcessingAsync<T>(int itemCount, string title, Func<DrawingProcessingContext, T> process)
        {
            // Passes batch work straight to the service with the item count and title.
            return _service.RunBatchProcessingAsync(itemCount, title, process);
        }

        private Task RefreshDrawingDataAsync(IEnumerable<string> paths)
        {
            // Paths that fail to refresh are reported through ShowError.
            return _service.RefreshDrawingDataAsync(paths, ShowError);
        }

        private T RunSynchronousProcessing<T>(Func<T> process)
        {
            // Progress is started with one step, and the SolidWorks foreground lock is held while
            // process runs.
            _progress.BeginCommand("");
            _progress.Start(1);
            SolidWorksConnectionService.SetForegroundLock();
            try
            {
                return process();
            }
            finally
            {
                // The lock is cleared and progress completed even when process throws.
                SolidWorksConnectionService.ClearForegroundLock();
                _progress.Complete();
            }
        }

        private DrawingProcessingContext CreateProcessingContext(SldWorks application)
        {
            // The context gets a document opener built on solid_get_model_doc_2, the error
            // reporter and the progress report and cancel checks; the last two arguments are null.
            return new DrawingProcessingContext(application, new DrawingDocumentOpener(AppServices.solid_get_model_doc_2),
                ShowError, _progress.Report, _progress.IsCancelled, null, null);
        }

        private bool AreTableResourcesAvailable(DrawingTableTemplateResources resources)
        {
            // An empty path means every template file exists. Otherwise only the first missing
            // path is shown.
            string missingPath = resources.GetFirstMissingPath();
            if (missingPath.Length == 0)
            {
                return true;
            }
            ShowError(ralroto.Resources.Globalization.TableTemplateFileNotFound + Environment.NewLine + missingPath);
            return false;
        }

        private void ShowNoDrawingSelection()
        {
            ShowInformation(ralroto.Resources.Globalization.ZeroRowsSelected);
        }

        private async void ApplicationSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Template settings open through RunDrawingActionAsync rather than
            // RunDrawingCommandAsync.
            await RunDrawingActionAsync(OpenTemplateSettings);
        }
    }
}
