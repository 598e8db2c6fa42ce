/*
 * Reorders and removes rows of the drawing table, runs the regular-element commands (capturing
 * elements from a drawing and inserting stored ones into selected drawings), raises the Numbers
 * request and keeps component-number marks current, maintains the Add-ins ribbon tab, and
 * implements the IDrawingsTableView members. Row changes work on _rows, which sets the grid order.
 * _flatRows is resynchronised from it after every change made outside the tree view. Every row
 * move and removal first commits any pending row edit and is refused while a command runs or rows
 * are being found. Handlers fed by global events check _isDisposed, because they can still arrive
 * after the control is released.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ralroto.Forms.Common;
using ralroto.Forms.Main;
using ralroto.Models.ComponentNumbers;
using ralroto.Models.Drawings;
using ralroto.Services;
using ralroto.Services.AddIns;
using ralroto.Services.ComponentNumbers;
using ralroto.Services.Drawings;
using ralroto.Services.Localization;
using ralroto.Services.SolidWorks;
using ralroto.Services.SolidWorks.RegularElements;

namespace ralroto.Forms.Drawings
{
    public partial class DrawingProcessingWindow : UserControl, ILocalizableWindow, IDisposable, IDrawingsTableView
    {
        /// <summary>
        /// Moves the selected rows to the top or bottom of the order the grid currently shows; the
        /// service returns the complete new order, which SetRowOrder applies.
        /// </summary>
        private void MoveSelectedRowsToEdge(bool toTop)
        {
            List<DrawingProcessingTableItem> rows = GetMovableSelectedRows();
            if (rows.Count == 0)
            {
                return;
            }
            SetRowOrder(DrawingTableRowOrderService.MoveToEdge(GetShownRows(), rows, toTop));
        }

        /// <summary>
        /// Moves the selected rows one position up or down, against the rows as they are shown; the
        /// Alt+Up and Alt+Down shortcuts reach this method.
        /// </summary>
        private void MoveSelectedRowsByStep(bool up)
        {
            List<DrawingProcessingTableItem> rows = GetMovableSelectedRows();
            if (rows.Count == 0)
            {
                return;
            }
            SetRowOrder(DrawingTableRowOrderService.MoveByStep(GetShownRows(), rows, up));
        }

        /// <summary>
        /// Returns an empty list when rows must not move: while busy, while the sub-assembly tree
        /// sorting is active, or when the pending row edit cannot be committed (for example when it
        /// fails validation). Callers treat an empty list as nothing to do.
        /// </summary>
        private List<DrawingProcessingTableItem> GetMovableSelectedRows()
        {
            if (!CanChangeRows() || IsTreeActive)
            {
                return new List<DrawingProcessingTableItem>();
            }
            if (!DrawingTable.CommitEdit(DataGridEditingUnit.Row, true))
            {
                return new List<DrawingProcessingTableItem>();
            }
            return GetSelectedRows();
        }

        /// <summary>
        /// DrawingTable.Items follows the grid's view, including any column sort, so order
        /// calculations start from what the user sees rather than from the raw _rows order.
        /// </summary>
        private List<DrawingProcessingTableItem> GetShownRows()
        {
            return DrawingTable.Items.Cast<DrawingProcessingTableItem>().ToList();
        }

        /// <summary>
        /// Applies a full ordering to _rows by moving each row into its target index in turn;
        /// positions before the index are already settled. Example: _rows [A,B,C] and order
        /// [C,A,B]: at index 0, C moves from 2 to 0, giving [C,A,B]; at indexes 1 and 2 the rows
        /// are already in place. Selection and the current cell are captured beforehand and
        /// restored afterwards.
        /// </summary>
        private void SetRowOrder(IReadOnlyList<DrawingProcessingTableItem> orderedRows)
        {
            List<DataGridCellInfo> selectedCells = DrawingTable.SelectedCells.Select(RecreateCellInfo).ToList();
            DataGridCellInfo currentCell = RecreateCellInfo(DrawingTable.CurrentCell);
            // Column sorting is cleared before the move, so the grid shows the new _rows order
            // instead of re-sorting it.
            ClearColumnSorting();
            for (int targetIndex = 0; targetIndex < orderedRows.Count; targetIndex++)
            {
                // A row missing from _rows (IndexOf returns -1) is skipped instead of failing the
                // whole reorder.
                int currentIndex = _rows.IndexOf(orderedRows[targetIndex]);
                if (currentIndex >= 0 && currentIndex != targetIndex)
                {
                    _rows.Move(currentIndex, targetIndex);
                }
            }
            SetFlatRowsFromTable();
            SetSelectedCells(selectedCells);
            RestoreCurrentCell(currentCell);
        }

        /// <summary>
        /// Rebuilds a cell info from only its row object and column, so the captured selection
        /// identifies cells by item rather than by anything tied to the old layout. An invalid info
        /// has nothing to rebuild from and is returned unchanged.
        /// </summary>
        private static DataGridCellInfo RecreateCellInfo(DataGridCellInfo cell)
        {
            if (!cell.IsValid)
            {
                return cell;
            }
            return new DataGridCellInfo(cell.Item, cell.Column);
        }

        /// <summary>
        /// Restores the current cell only if its row still belongs to _rows. The scroll and the
        /// layout pass must come before GetCellContent, because with row virtualisation an
        /// off-screen row has no generated cell to focus.
        /// </summary>
        private void RestoreCurrentCell(DataGridCellInfo currentCell)
        {
            DrawingProcessingTableItem row = currentCell.Item as DrawingProcessingTableItem;
            if (!currentCell.IsValid || row == null || !_rows.Contains(row))
            {
                return;
            }
            DrawingTable.CurrentCell = currentCell;
            DrawingTable.ScrollIntoView(row, currentCell.Column);
            DrawingTable.UpdateLayout();
            DataGridCell cell = currentCell.Column.GetCellContent(row)?.Parent as DataGridCell;
            if (cell != null)
            {
                cell.Focus();
            }
        }

        /// <summary>
        /// Makes _flatRows an exact copy of _rows in the current order; it is called after any
        /// change to _rows made outside the tree view.
        /// </summary>
        private void SetFlatRowsFromTable()
        {
            _flatRows.Clear();
            _flatRows.AddRange(_rows);
        }

        /// <summary>
        /// Rows cannot be changed while a command is running or while rows are being searched for.
        /// </summary>
        private bool CanChangeRows()
        {
            return !_isCommandRunning && !_isFindingRows;
        }

        private void RemoveRowsContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedRows();
        }

        /// <summary>
        /// Removal order: check the busy state, commit the pending edit, ask the service which
        /// selected rows may be removed, confirm with the user, then remove. Each step that fails
        /// ends the method without changing the table.
        /// </summary>
        private void RemoveSelectedRows()
        {
            if (!CanChangeRows())
            {
                return;
            }
            if (!DrawingTable.CommitEdit(DataGridEditingUnit.Row, true))
            {
                return;
            }
            List<DrawingProcessingTableItem> rows = DrawingTableRowOrderService.GetRowsToRemove(_rows, GetSelectedRows());
            if (rows.Count == 0)
            {
                return;
            }
            if (!IsRowRemovalConfirmed(rows.Count))
            {
                return;
            }
            RemoveRows(rows);
        }

        /// <summary>
        /// The dialog defaults to No, so pressing Enter keeps the rows. The row count fills the {0}
        /// placeholder of the localized text.
        /// </summary>
        private bool IsRowRemovalConfirmed(int rowCount)
        {
            string text = string.Format(
                CultureInfo.CurrentCulture,
                LocalizationText.Common("RemoveTableRowsConfirmation", "Remove the selected rows from the table ({0})?"),
                rowCount);
            return MessageBox.Show(HostWindow, text, Title, MessageBoxButton.YesNo, MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Closes the cursor preview and clears the selection before the rows disappear. Each
        /// removed row is unsubscribed and its edit sink detached, so it no longer reports changes
        /// to this control.
        /// </summary>
        private void RemoveRows(IReadOnlyCollection<DrawingProcessingTableItem> rows)
        {
            HashSet<DrawingProcessingTableItem> selectedRows = new HashSet<DrawingProcessingTableItem>(rows);
            CloseCursorPreview();
            DrawingTable.SelectedCells.Clear();
            // Edits that belong to the removed rows are deleted from the history, so undo or redo
            // cannot target rows that are no longer in the table.
            DeleteRowsEditHistory(selectedRows);
            foreach (DrawingProcessingTableItem row in selectedRows)
            {
                row.PropertyChanged -= DrawingRow_PropertyChanged;
                row.SetEditSink(null);
            }
            // In tree mode the tree is rebuilt from _flatRows, so rows are removed there.
            // Otherwise they are removed from _rows and _flatRows is copied from it again.
            if (IsTreeActive)
            {
                _flatRows.RemoveAll(selectedRows.Contains);
                RebuildTree();
            }
            else
            {
                foreach (DrawingProcessingTableItem row in selectedRows)
                {
                    _rows.Remove(row);
                }
                SetFlatRowsFromTable();
            }
            UpdateTreeMenuState();
            UpdateStatus();
        }

        /// <summary>
        /// Collects every property cell of the given rows into a set, then deletes each history
        /// edit whose cell is in that set.
        /// </summary>
        private void DeleteRowsEditHistory(IEnumerable<DrawingProcessingTableItem> rows)
        {
            HashSet<DrawingPropertyCell> cells = new HashSet<DrawingPropertyCell>(
                rows.SelectMany(delegate (DrawingProcessingTableItem row) { return row.GetPropertyCells(); }));
            _propertyEditHistory.DeleteEdits(delegate (DrawingPropertyEdit edit)
            { return cells.Contains(edit.Cell); });
        }

        /// <summary>
        /// Returns true when the key was claimed, even if the resulting command did nothing, for
        /// example when no rows are selected. Keys are ignored during a fill drag and when focus is
        /// outside the grid.
        /// </summary>
        private bool TryHandleRowShortcut(KeyEventArgs e)
        {
            if (_isFillDragging || !IsTableFocusTarget(e.OriginalSource))
            {
                return false;
            }
            // While Alt is held, WPF reports the key as Key.System and puts the real key in
            // SystemKey.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            // Delete does not check the modifier keys, so it removes rows with or without them.
            if (key == Key.Delete)
            {
                RemoveSelectedRows();
                return true;
            }
            // Only Alt on its own counts; Ctrl+Alt+Up, for example, falls through and returns
            // false.
            if (Keyboard.Modifiers != ModifierKeys.Alt)
            {
                return false;
            }
            if (key == Key.Up)
            {
                MoveSelectedRowsByStep(true);
                return true;
            }
            if (key == Key.Down)
            {
                MoveSelectedRowsByStep(false);
                return true;
            }
            return false;
        }

        private bool IsTableFocusTarget(object source)
        {
            return source is DataGridCell || source is DataGridRow || source == (object)DrawingTable;
        }

        /// <summary>
        /// Sets the text and enabled state of the row menu items. For the move items, a busy reason
        /// takes precedence, then the tree-sorting reason, then a missing selection. Removal does
        /// not depend on the tree state.
        /// </summary>
        private void ApplyRowOrderContextMenu()
        {
            ApplyRowOrderContextMenuText();
            string busyReason = CanChangeRows() ? null : GetBusyMenuReason();
            string reason = busyReason ?? (IsTreeActive
                ? GetText("MoveRowsContextMenu.TreeDisabledToolTip",
                    "Rows are sorted within sub-assemblies. Turn off Sort > Within sub-assemblies to move rows.")
                : GetRowSelectionMenuReason("MoveRowsContextMenu.DisabledToolTip", "Select the rows to move."));
            foreach (MenuItem item in new[] { MoveRowsToTopContextMenuItem, MoveRowsToBottomContextMenuItem,
                MoveRowsUpContextMenuItem, MoveRowsDownContextMenuItem })
            {
                // A null reason enables the item; otherwise the reason is passed along with the
                // disabled state.
                MenuItemAvailability.Set(item, reason == null, reason);
            }
            string removeReason = busyReason ?? GetRowSelectionMenuReason("RemoveRowsContextMenuItem.DisabledToolTip",
                "Select the rows to remove from the table.");
            MenuItemAvailability.Set(RemoveRowsContextMenuItem, removeReason == null, removeReason);
        }

        /// <summary>
        /// Returns null when there are rows to act on. Otherwise the tooltip is the special
        /// not-ready text if any selected cell belongs to a row whose IsReady is false, and the
        /// caller's own text if not.
        /// </summary>
        private string GetRowSelectionMenuReason(string key, string fallback)
        {
            if (GetSelectedRows().Count > 0)
            {
                return null;
            }
            if (!DrawingTable.SelectedCells.Any(cell => cell.Item is DrawingProcessingTableItem row && !row.IsReady))
            {
                return GetText(key, fallback);
            }
            return GetText("SelectedRowsNotReadyContextMenu.DisabledToolTip",
                "The selected rows are still loading or could not be read.");
        }

        private void ApplyRowOrderContextMenuText()
        {
            // The headers are read through GetMainFormText with the main form's keys.
            MoveRowsToTopContextMenuItem.Header = GetMainFormText("moveRowsToTopToolStripMenuItem.Text", "Move to top");
            MoveRowsToBottomContextMenuItem.Header = GetMainFormText(
                "moveRowsToBottomToolStripMenuItem.Text", "Move to bottom");
            MoveRowsUpContextMenuItem.Header = GetMainFormText("moveUpToolStripMenuItem.Text", "Move up (Alt+↑)");
            MoveRowsDownContextMenuItem.Header = GetMainFormText("moveDownToolStripMenuItem.Text", "Move down (Alt+↓)");
            RemoveRowsContextMenuItem.Header = GetMainFormText(
                "removeTableRowsToolStripMenuItem.Text", "Remove row from table");
        }

        /// <summary>
        /// Both regular-element commands show the same hint text.
        /// </summary>
        private void ApplyRegularElementsMenuLocalization()
        {
            string hint = GetText("RegularElementsHint",
                "Regular elements are identical elements that can be inserted into several drawings at once.");
            RegularElementsMenuItem.Text = GetText("RegularElementsMenuItem.Text", "Regular elements");
            SaveRegularElementMenuItem.Text = GetText("SaveRegularElementMenuItem.Text", "Add from a drawing");
            SaveRegularElementMenuItem.Hint = hint;
            InsertRegularElementMenuItem.Text = GetText(
                "InsertRegularElementMenuItem.Text", "Insert into selected drawings");
            InsertRegularElementMenuItem.Hint = hint;
        }

        private async void SaveRegularElementMenuItem_Click(object sender, RoutedEventArgs e)
        {
            await RunDrawingActionAsync(ExecuteSaveRegularElementMenuItem);
        }

        /// <summary>
        /// Returns before creating anything when no SolidWorks connection is available. The
        /// temporary template folder is deleted in the finally block, whether the dialog is
        /// cancelled, confirmed or throws.
        /// </summary>
        private void ExecuteSaveRegularElementMenuItem()
        {
            SolidWorks.Interop.sldworks.SldWorks application = AppServices.solid_connect();
            if (application == null)
            {
                return;
            }
            string templateFolder = _regularElementSourceService.CreateTemporaryFolder();
            try
            {
                // The capture window starts from the active drawing and receives a callback, so it
                // can read further drawings by path into the same template folder.
                using (RegularElementCaptureWindow window = new RegularElementCaptureWindow(
                    _regularElementSourceService.ReadActiveDrawing(application, templateFolder),
                    path => ReadRegularElementSource(application, path, templateFolder)))
                {
                    // Candidates are saved only when the dialog returns true; cancelling or
                    // closing it saves nothing.
                    if (WpfWindowService.ShowDialog(window, HostWindow) != true)
                    {
                        return;
                    }
                    SaveRegularElements(window.SelectedCandidates);
                }
            }
            finally
            {
                _regularElementSourceService.DeleteTemporaryFolder(templateFolder);
            }
        }

        /// <summary>
        /// The read runs inside RunSynchronousProcessing with a processing context built for the
        /// given application, and the result is returned to the capture window.
        /// </summary>
        private RegularElementSource ReadRegularElementSource(
            SolidWorks.Interop.sldworks.SldWorks application, string drawingPath, string templateFolder)
        {
            return RunSynchronousProcessing(delegate
            {
                return _regularElementSourceService.ReadDrawing(
                    CreateProcessingContext(application), drawingPath, templateFolder);
            });
        }

        /// <summary>
        /// A null or empty candidate list is ignored. Only IO and access errors are reported to the
        /// user; any other exception propagates to the caller.
        /// </summary>
        private void SaveRegularElements(IReadOnlyList<RegularElementCandidate> candidates)
        {
            if (candidates == null || candidates.Count == 0)
            {
                return;
            }
            try
            {
                _regularElementStore.Add(candidates);
                ShowCommandSummary(string.Format(CultureInfo.CurrentCulture,
                    GetText("RegularElementsSavedText", "Regular elements saved: {0}."), candidates.Count));
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                ShowError("[DRAWREG-001] Could not save regular elements: " + exception.Message);
            }
        }

        private async void InsertRegularElementMenuItem_Click(object sender, RoutedEventArgs e)
        {
            await RunDrawingCommandAsync(ExecuteInsertRegularElementMenuItemAsync);
        }

        /// <summary>
        /// The element dialog opens before the emptiness check, so it is shown even when no drawing
        /// is selected. The SolidWorks connection is checked only after the user has chosen
        /// elements.
        /// </summary>
        private async Task ExecuteInsertRegularElementMenuItemAsync()
        {
            List<string> paths = GetSelectedDrawingPaths();
            IReadOnlyList<RegularElement> elements = SelectRegularElementsToInsert(paths.Count);
            if (elements.Count == 0 || paths.Count == 0)
            {
                return;
            }
            if (AppServices.solid_connect() == null)
            {
                return;
            }
            // The batch is sized by the number of drawings and titled with the menu text. The
            // insert service receives all paths and elements, plus a lookup for each element's
            // table template path.
            List<RegularElementInsertResult> results = await RunBatchProcessingAsync(paths.Count,
                InsertRegularElementMenuItem.Text, delegate (DrawingProcessingContext context)
                {
                    return _regularElementInsertService.Insert(
                        context, paths, elements, _regularElementStore.GetTableTemplatePath);
                });
            // Only drawings named in the results are read again, then the outcome is reported.
            await RefreshDrawingDataAsync(results.Select(result => result.DrawingPath));
            ShowRegularElementInsertResult(results);
        }

        /// <summary>
        /// GetElements is called first so the store loads and sets LoadError. A load error is
        /// shown, but the dialog still opens. A cancelled dialog yields an empty list, which the
        /// caller treats as nothing to insert.
        /// </summary>
        private IReadOnlyList<RegularElement> SelectRegularElementsToInsert(int drawingCount)
        {
            _regularElementStore.GetElements();
            if (_regularElementStore.LoadError.Length > 0)
            {
                ShowError(_regularElementStore.LoadError);
            }
            using (RegularElementInsertWindow window = new RegularElementInsertWindow(
                _regularElementStore, drawingCount))
            {
                return WpfWindowService.ShowDialog(window, HostWindow) == true
                    ? window.ElementsToInsert
                    : new List<RegularElement>();
            }
        }

        /// <summary>
        /// The message kind follows the worst status: any failure gives an error, otherwise any
        /// skip gives information, otherwise a plain summary.
        /// </summary>
        private void ShowRegularElementInsertResult(List<RegularElementInsertResult> results)
        {
            string report = GetRegularElementInsertReport(results);
            if (results.Any(result => result.Status == RegularElementInsertStatus.Failed))
            {
                ShowError(report);
            }
            else if (results.Any(result => result.Status == RegularElementInsertStatus.Skipped))
            {
                ShowInformation(report);
            }
            else
            {
                ShowCommandSummary(report);
            }
        }

        /// <summary>
        /// Builds a summary line of the three counts, followed by one line for each result that was
        /// not inserted. If MaximumReportLines were 10 and 13 results were skipped or failed, 10
        /// lines would be kept and followed by "…and 3 more".
        /// </summary>
        private string GetRegularElementInsertReport(List<RegularElementInsertResult> results)
        {
            string summary = string.Format(CultureInfo.CurrentCulture,
                GetText("RegularElementsInsertSummary", "Inserted: {0}. Skipped: {1}. Failed: {2}."),
                CountResults(results, RegularElementInsertStatus.Inserted),
                CountResults(results, RegularElementInsertStatus.Skipped),
                CountResults(results, RegularElementInsertStatus.Failed));
            List<string> lines = results
                .Where(result => result.Status != RegularElementInsertStatus.Inserted)
                .Select(GetRegularElementReportLine)
                .ToList();
            if (lines.Count > MaximumReportLines)
            {
                int remainingCount = lines.Count - MaximumReportLines;
                lines = lines.Take(MaximumReportLines).ToList();
                lines.Add(string.Format(CultureInfo.CurrentCulture,
                    GetText("RegularElementsMoreLines", "…and {0} more."), remainingCount));
            }
            // The summary goes first and is added after the cap, so it never counts against
            // MaximumReportLines.
            lines.Insert(0, summary);
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Any status other than Skipped is formatted with the failure text. The skipped fallback
        /// has no {3} placeholder, so Message appears only on failure lines. Only the file name of
        /// the drawing path is shown.
        /// </summary>
        private string GetRegularElementReportLine(RegularElementInsertResult result)
        {
            string key = result.Status == RegularElementInsertStatus.Skipped
                ? "RegularElementsSkippedLine"
                : "RegularElementsFailedLine";
            string fallback = result.Status == RegularElementInsertStatus.Skipped
                ? "{0}, sheet {1}: \"{2}\" was skipped because the sheet already has the same element in this place."
                : "{0}, sheet {1}: \"{2}\" was not inserted. {3}";
            return string.Format(CultureInfo.CurrentCulture,
                GetText(key, fallback), Path.GetFileName(result.DrawingPath), result.SheetName, result.ElementName,
                result.Message);
        }

        private static int CountResults(List<RegularElementInsertResult> results, RegularElementInsertStatus status)
        {
            return results.Count(result => result.Status == status);
        }

        /// <summary>
        /// Raised by the Numbers menu command; subscribers receive this control as the sender.
        /// </summary>
        internal event EventHandler NumbersRequested;

        private void ApplyAdditionalMenuLocalization()
        {
            AdditionalMenuItem.Text = GetMainFormText("solidWorksToolStripMenuItem.Text", "Additional");
            NumbersMenuItem.Text = GetMainFormText("numbersToolStripMenuItem.Text", "Numbers");
            // The context menu header reuses the ribbon text, so both always show the same words.
            NumbersContextMenuItem.Header = NumbersMenuItem.Text;
        }

        private void ApplyNumbersContextMenu()
        {
            SetRibbonBoundMenuItemState(NumbersContextMenuItem);
        }

        private void NumbersMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The handler is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot cause a null call.
            var handler = NumbersRequested;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        internal IReadOnlyList<ComponentNumberCandidate> GetComponentNumberCandidates()
        {
            return ComponentNumberCandidateBuilder.CreateFromDrawingTable(_rows);
        }

        /// <summary>
        /// Ignored after disposal. The ids are written into the rows first, then the marks are
        /// recalculated from the updated rows.
        /// </summary>
        internal void ApplyComponentNumberRalrotoIds(IReadOnlyDictionary<string, string> ralrotoIdsByPath)
        {
            if (_isDisposed)
            {
                return;
            }
            ComponentNumberRalrotoIdUpdater.UpdateDrawingRows(_rows, ralrotoIdsByPath);
            ApplyComponentNumberMarks(_rows);
        }

        /// <summary>
        /// Subscribes to the shared registry cache and the application settings. These sources are
        /// shared and long-lived, so ReleaseComponentNumberMarks must remove both handlers, or they
        /// will keep calling this control after it is released.
        /// </summary>
        private void InitializeComponentNumberMarks()
        {
            ComponentNumberRegistryCache.Current.Changed += ComponentNumberRegistry_Changed;
            Properties.Settings.Default.PropertyChanged += ComponentNumberSettings_PropertyChanged;
        }

        private void ReleaseComponentNumberMarks()
        {
            ComponentNumberRegistryCache.Current.Changed -= ComponentNumberRegistry_Changed;
            Properties.Settings.Default.PropertyChanged -= ComponentNumberSettings_PropertyChanged;
        }

        private void ComponentNumberRegistry_Changed(object sender, EventArgs e)
        {
            ScheduleComponentNumberMarks();
        }

        /// <summary>
        /// Only a change to the component-number drawing property setting causes the marks to be
        /// recalculated; other settings changes are ignored.
        /// </summary>
        private void ComponentNumberSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "component_number_drawing_property")
            {
                return;
            }
            ScheduleComponentNumberMarks();
        }

        /// <summary>
        /// The recalculation is queued on the dispatcher instead of run inline.
        /// ApplyComponentNumberMarks checks _isDisposed again, because the control may be disposed
        /// before the queued call runs.
        /// </summary>
        private void ScheduleComponentNumberMarks()
        {
            if (_isDisposed)
            {
                return;
            }
            Dispatcher.BeginInvoke(new Action(delegate { ApplyComponentNumberMarks(_rows); }));
        }

        private void ApplyComponentNumberMarks(IEnumerable<DrawingProcessingTableItem> rows)
        {
            if (_isDisposed)
            {
                return;
            }
            DrawingTableComponentNumberMarkService.Apply(rows);
        }

        /// <summary>
        /// A failed subscription is only traced; the tab is still built once from the current
        /// commands.
        /// </summary>
        private void InitializeAddInsTab()
        {
            _addInsTab = new MainMenuTab();
            ApplyAddInsLocalization();
            try
            {
                AddInHostService.Current.Commands.Changed += AddInCommands_Changed;
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceWarning("[DRAWPROC-012] Could not subscribe to add-in commands: "
                    + exception.Message);
            }
            RebuildAddInsTab();
        }

        private void ReleaseAddInsTab()
        {
            try
            {
                AddInHostService.Current.Commands.Changed -= AddInCommands_Changed;
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceWarning("[DRAWPROC-013] Could not unsubscribe from add-in commands: "
                    + exception.Message);
            }
        }

        private void ApplyAddInsLocalization()
        {
            if (_addInsTab != null)
            {
                _addInsTab.Text = GetMainFormText("addInsToolStripMenuItem.Text", "Add-ins");
            }
        }

        /// <summary>
        /// A change event raised on another thread is marshalled to the UI thread before the tab is
        /// rebuilt; on the UI thread the rebuild runs at once.
        /// </summary>
        private void AddInCommands_Changed(object sender, EventArgs e)
        {
            if (_isDisposed)
            {
                return;
            }
            if (Dispatcher.CheckAccess())
            {
                RebuildAddInsTab();
                return;
            }
            Dispatcher.BeginInvoke(new Action(RebuildAddInsTab));
        }

        /// <summary>
        /// The groups are built before the tab is cleared. An empty result removes the tab from the
        /// ribbon. Menu appearance and the quick command bar are refreshed afterwards to match the
        /// new commands.
        /// </summary>
        private void RebuildAddInsTab()
        {
            if (_isDisposed || _addInsTab == null)
            {
                return;
            }
            IReadOnlyList<MainMenuGroup> groups = CreateAddInGroups();
            _addInsTab.Groups.Clear();
            foreach (MainMenuGroup group in groups)
            {
                _addInsTab.Groups.Add(group);
            }
            SetAddInsTabShown(groups.Count > 0);
            ApplyMenuAppearance();
            UpdateQuickCommandBar();
        }

        /// <summary>
        /// Any exception while building yields an empty group list, which hides the Add-ins tab
        /// instead of failing the caller.
        /// </summary>
        private IReadOnlyList<MainMenuGroup> CreateAddInGroups()
        {
            try
            {
                return AddInCommandMenuBuilder.CreateGroups(
                    AddInHostService.Current.Commands, Ralroto.AddIn.CommandPlacement.DrawingsMode, this);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceWarning("[DRAWPROC-014] Could not build the Add-ins tab: "
                    + exception.Message);
                return new MainMenuGroup[0];
            }
        }

        /// <summary>
        /// Does nothing when the tab is already in the requested state. When shown, the tab is
        /// inserted just before the Settings tab, or appended at the end if that tab is not in the
        /// ribbon.
        /// </summary>
        private void SetAddInsTabShown(bool isShown)
        {
            var isTabAdded = DrawingRibbon.Items.Contains(_addInsTab);
            if (isShown == isTabAdded)
            {
                return;
            }
            if (!isShown)
            {
                DrawingRibbon.Items.Remove(_addInsTab);
                return;
            }
            int index = DrawingRibbon.Items.IndexOf(SettingsMenuItem);
            DrawingRibbon.Items.Insert(index < 0 ? DrawingRibbon.Items.Count : index, _addInsTab);
        }

        bool IDrawingsTableView.IsShown { get { return _isLoaded; } }
        DrawingProcessingProgress IDrawingsTableView.Progress { get { return _progress; } }

        string IDrawingsTableView.RefreshProgressTitle
        {
            get { return GetText("ReadingUpdatedDrawingsText", "Reading updated drawings…"); }
        }

        IReadOnlyList<DrawingProcessingTableItem> IDrawingsTableView.GetDisplayedRows() { return GetShownRows(); }

        /// <summary>
        /// Collects the rows under all selected cells, with duplicates removed because a row
        /// appears once for each selected cell. Unlike GetCommandRows, it does not go through
        /// GetSelectedRows.
        /// </summary>
        IReadOnlyList<DrawingProcessingTableItem> IDrawingsTableView.GetSelectedItems()
        {
            return DrawingTable.SelectedCells.Select(cell => cell.Item)
                .OfType<DrawingProcessingTableItem>().Distinct().ToList();
        }

        IReadOnlyList<DrawingProcessingTableItem> IDrawingsTableView.GetCommandRows() { return GetSelectedRows(); }

        /// <summary>
        /// A null argument is treated as an empty set of rows.
        /// </summary>
        void IDrawingsTableView.SelectRows(IEnumerable<DrawingProcessingTableItem> rows)
        {
            SelectRows(rows ?? Enumerable.Empty<DrawingProcessingTableItem>());
        }

        /// <summary>
        /// Commits the pending row edit and ignores whether the commit succeeded.
        /// </summary>
        void IDrawingsTableView.CommitEdit() { DrawingTable.CommitEdit(DataGridEditingUnit.Row, true); }
    }
}
