/*
 * Decides which automatic fill menu items are enabled and why, using the saved additional property
 * rows and the file name settings, then runs fills, cell formulas and fill handle actions. It also
 * builds the add-in ribbon tab. Menu items carry the column index in their Tag between the Update*
 * methods and the click handlers, so a handler only acts after its Update* call has stored a valid
 * index. Fill handle actions share one pending request that ShowFillHandleMenu stores and each
 * handler takes and clears. Two flags make sure add-in change events subscribe once and queue at
 * most one ribbon rebuild at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Forms;
using ralroto.Forms.Common;
using ralroto.Models;
using ralroto.Models.Tables;
using ralroto.Models.Windows;
using ralroto.Services.Tables;
using ralroto.Services.Windows;
using Ralroto.AddIn;
using DataGridView = System.Windows.Forms.DataGridView;
using DataGridViewCellEventArgs = System.Windows.Forms.DataGridViewCellEventArgs;
using Point = System.Drawing.Point;

namespace ralroto.Forms.Main
{
    public partial class MainForm : DesktopWindow
    {
        /// <summary>
        /// Picks the cells of one column that a column fill could change: rows that are neither
        /// repeated nor the new-row placeholder, limited to editable property cells.
        /// </summary>
        IEnumerable<TableCell> GetColumnAutomaticFillTargetCells(int columnIndex)
        {
            return GetAutomaticFillRows(Enumerable.Range(0, dataGridView_main.Rows.Count))
                .Select(row => row.Cells[columnIndex])
                .Where(IsEditableMainTableCell);
        }

        /// <summary>
        /// Repeated rows are dropped by index before the grid row is read, and the trailing new row
        /// is dropped afterwards. Example: indexes 0..3, where 2 is repeated and 3 is the new row,
        /// give rows 0 and 1.
        /// </summary>
        IEnumerable<TableRow> GetAutomaticFillRows(IEnumerable<int> rowIndexes)
        {
            return rowIndexes
                .Where(rowIndex => !AppServices.models_store.IsRepeatedRow(rowIndex))
                .Select(rowIndex => dataGridView_main.Rows[rowIndex])
                .Where(row => !row.IsNewRow);
        }

        /// <summary>
        /// Issues take priority: they are shown as error details and nothing else is reported. The
        /// information box appears only when the fill did nothing at all, with no updates, no
        /// skipped cells and no refusals. Any other outcome stays silent.
        /// </summary>
        void ShowAutomaticFillResult(AutomaticFillResult result)
        {
            if (result.Issues.Count > 0)
            {
                ShowErrorDetails(GetAutomaticFillIssuesText(result));
                return;
            }

            if (result.Updates.Count == 0 && result.SkippedCells == 0 && result.Refusals.Count == 0)
                MessageBox.Show(this, GetCommonText("AutomaticFillNotConfigured", "Choose automatic fill rules in Settings > Properties for the selected cells."), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        string GetAutomaticFillIssuesText(AutomaticFillResult result)
        {
            // The count covers every issue, but at most ten are listed. Rows are shown 1-based and
            // columns by header text, so an issue at row 4 of a column headed "Title" reads "[5,
            // Title] reason".
            return "[AUTOFILL-010] " + result.Issues.Count + " cell(s) could not be filled." + Environment.NewLine + string.Join(Environment.NewLine, result.Issues.Take(10).Select(issue => "[" + (issue.Row + 1) + ", " + dataGridView_main.Columns[issue.Column].HeaderText + "] " + issue.Reason));
        }

        /// <summary>
        /// Loads the saved properties once and works out four disabled reasons, where null means
        /// enabled. Each menu item then gets the reason that fits its scope.
        /// </summary>
        void UpdateAutomaticFillAvailability()
        {
            var properties = AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows();
            // The predicate accepts every cell, so this reason tells whether anything in the table
            // can be filled.
            string allReason = GetAutomaticFillDisabledReason(GetAutomaticFillTargetCells(cell => true), properties, "selectedRowsCalculationOffHint", "selectedRowsNoFillableCellsHint");
            string markedReason = GetAutomaticFillDisabledReason(GetAutomaticFillTargetCells(IsSelectedVisibleCell), properties, "selectedCellsCalculationOffHint", "selectEditableCellsHint");
            // The column comes from the Tag of the main fill item and is -1 when no column index
            // was stored there.
            string columnReason = GetColumnAutomaticFillDisabledReason(GetAutomaticFillColumnIndex(), properties);
            string contextReason = GetColumnAutomaticFillDisabledReason(AppServices.context_menu_class.column_index, properties);

            // The general fill items follow the column reason first and fall back to the
            // whole-table reason only when their column cannot be filled.
            SetAutomaticFillItemsState(GetAutomaticFillMenuDisabledReason(allReason, columnReason), fillAutomaticallyToolStripMenuItem);
            SetAutomaticFillItemsState(GetAutomaticFillMenuDisabledReason(allReason, contextReason), fillAutomaticallyColumnMenuItem);
            SetAutomaticFillItemsState(allReason, fillAllAutomaticallyToolStripMenuItem, fillAllAutomaticallyColumnMenuItem);
            SetAutomaticFillItemsState(markedReason, fillSelectedCellsAutomaticallyToolStripMenuItem, fillSelectedCellsAutomaticallyColumnMenuItem);
            SetAutomaticFillItemsState(columnReason, fillColumnAutomaticallyToolStripMenuItem);
            SetAutomaticFillItemsState(contextReason, fillColumnAutomaticallyColumnMenuItem);
        }

        /// <summary>
        /// Example: columnReason null gives null (enabled). columnReason set and allReason null
        /// also gives null. Both set gives allReason, so the hint explains why nothing at all can
        /// be filled.
        /// </summary>
        static string GetAutomaticFillMenuDisabledReason(string allReason, string columnReason)
        {
            return columnReason != null ? allReason : null;
        }

        /// <summary>
        /// Each item is enabled exactly when the reason is null, and the same reason is passed as
        /// its hint.
        /// </summary>
        static void SetAutomaticFillItemsState(string disabledReason, params DesktopMenuItem[] items)
        {
            foreach (var item in items)
                MenuItemAvailability.Set(item, disabledReason == null, disabledReason);
        }

        /// <summary>
        /// Returns null as soon as one target lies in a column with calculation enabled. Otherwise
        /// it picks a hint: calculationOffKey when targets exist but none is calculated, and
        /// noCellsKey when there are no targets. Because the targets are lazy, they may be
        /// enumerated twice.
        /// </summary>
        string GetAutomaticFillDisabledReason(IEnumerable<TableCell> targets, IList<AdditionalPropertyDefinition> properties, string calculationOffKey, string noCellsKey)
        {
            if (targets.Any(cell => IsColumnCalculationEnabled(cell.ColumnIndex, properties)))
                return null;

            return GetMenuText(targets.Any() ? calculationOffKey : noCellsKey);
        }

        /// <summary>
        /// Out-of-range indexes, including the -1 used for a missing Tag, and non-property columns
        /// get the unavailable hint before any cell is read.
        /// </summary>
        string GetColumnAutomaticFillDisabledReason(int columnIndex, IList<AdditionalPropertyDefinition> properties)
        {
            if (columnIndex < 0 || columnIndex >= dataGridView_main.Columns.Count || !GridRenderer.IsEditablePropertyColumn(dataGridView_main, columnIndex))
                return GetMenuText("automaticFillColumnUnavailableHint");

            return GetAutomaticFillDisabledReason(GetColumnAutomaticFillTargetCells(columnIndex), properties, "columnCalculationOffHint", "columnNoFillableCellsHint");
        }

        int GetAutomaticFillColumnIndex()
        {
            return fillAutomaticallyToolStripMenuItem.Tag is int columnIndex ? columnIndex : -1;
        }

        bool IsEditableMainTableCell(TableCell cell)
        {
            // Read-only cells are excluded even when their column is an editable property column.
            return !cell.ReadOnly && GridRenderer.IsEditablePropertyColumn(dataGridView_main, cell.ColumnIndex);
        }

        /// <summary>
        /// Matches the column header against each property name after trimming the name, ignoring
        /// case. The header itself is not trimmed. The first match wins, and null is returned when
        /// nothing matches.
        /// </summary>
        AdditionalPropertyDefinition GetAutomaticFillProperty(int columnIndex, IList<AdditionalPropertyDefinition> properties)
        {
            var name = dataGridView_main.Columns[columnIndex].HeaderText;
            return properties.FirstOrDefault(item => string.Equals(item.Name?.Trim(), name, StringComparison.OrdinalIgnoreCase));
        }

        bool IsColumnCalculationEnabled(int columnIndex, IList<AdditionalPropertyDefinition> properties)
        {
            // The file name column uses its own setting and is never looked up in the property
            // list.
            if (columnIndex == AppServices.columns.file_name) return PropertyAutomaticFillSettingsService.GetFileNameCalculationEnabled();

            var property = GetAutomaticFillProperty(columnIndex, properties);
            // A column with no matching property counts as not calculated.
            return property?.IsCalculationEnabled ?? false;
        }

        /// <summary>
        /// Stores the column index in the Tag only for a managed column and stores null otherwise,
        /// so SetColumnCalculationEnabled ignores clicks on unmanaged columns.
        /// </summary>
        void UpdateColumnCalculationMenu(int columnIndex)
        {
            var isManaged = columnIndex >= 0 && columnIndex < dataGridView_main.Columns.Count && GridRenderer.IsEditablePropertyColumn(dataGridView_main, columnIndex);
            MenuItemAvailability.Set(calculateColumnToolStripMenuItem, isManaged, GetMenuText("automaticFillColumnUnavailableHint"));
            calculateColumnToolStripMenuItem.Tag = isManaged ? columnIndex : (int?)null;
            // The check mark is read from freshly loaded saved properties, not from a cached copy.
            calculateColumnToolStripMenuItem.Checked = isManaged && IsColumnCalculationEnabled(columnIndex, AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows());
        }

        /// <summary>
        /// The range and editability are checked again because the Tag was stored when the menu was
        /// last updated.
        /// </summary>
        void SetColumnCalculationEnabled(object sender, EventArgs e)
        {
            if (!(calculateColumnToolStripMenuItem.Tag is int columnIndex)) return;
            if (columnIndex < 0 || columnIndex >= dataGridView_main.Columns.Count || !GridRenderer.IsEditablePropertyColumn(dataGridView_main, columnIndex)) return;

            var enabled = calculateColumnToolStripMenuItem.Checked;
            // The file name column has its own flag. Other columns are saved against their header
            // text.
            if (columnIndex == AppServices.columns.file_name)
                PropertyAutomaticFillSettingsService.SetFileNameCalculationEnabled(enabled);
            else
                AdditionalPropertySettingsService.SetCalculationEnabled(dataGridView_main.Columns[columnIndex].HeaderText, enabled);

            // Menu state, headers and fill availability all depend on the calculation flag, so all
            // three are refreshed after saving.
            UpdateColumnCalculationMenu(columnIndex);
            MainTableHeaderService.UpdateHeaders(dataGridView_main);
            UpdateAutomaticFillAvailability();
        }

        /// <summary>
        /// Unlike the calculation menu, this checks only editability before storing the Tag.
        /// </summary>
        void UpdateColumnOverwriteMenu(int columnIndex)
        {
            var isManaged = GridRenderer.IsEditablePropertyColumn(dataGridView_main, columnIndex);
            MenuItemAvailability.Set(overwriteColumnToolStripMenuItem, isManaged, GetMenuText("automaticFillColumnUnavailableHint"));
            overwriteColumnToolStripMenuItem.Tag = isManaged ? columnIndex : (int?)null;
            // The check mark and tooltip are reset first, so state left by an earlier call is
            // replaced even when the settings then fail to load.
            overwriteColumnToolStripMenuItem.Checked = false;
            overwriteColumnToolStripMenuItem.ToolTipText = GetMenuToolTip(overwriteColumnToolStripMenuItem.Name);
            if (!isManaged)
                return;

            try
            {
                // For additional properties, a missing property counts as overwrite enabled
                // (true). A FormatException while reading settings leaves the item unchecked and
                // disables it, using the exception text as the hint.
                overwriteColumnToolStripMenuItem.Checked = columnIndex == AppServices.columns.file_name
                    ? PropertyAutomaticFillSettingsService.GetFileNameOverwriteExisting(null)
                    : (GetAutomaticFillProperty(columnIndex, AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows())?.OverwriteExisting ?? true);
            }
            catch (FormatException exception)
            {
                MenuItemAvailability.Set(overwriteColumnToolStripMenuItem, false, GetOverwriteSettingsErrorReason(exception));
            }
        }

        /// <summary>
        /// If the localized text has a {0} placeholder, the exception message is inserted there in
        /// the current culture. Otherwise the raw message is used. Example: "Settings unreadable:
        /// {0}" becomes "Settings unreadable: " followed by the message.
        /// </summary>
        static string GetOverwriteSettingsErrorReason(FormatException exception)
        {
            var format = GetMenuText("overwriteSettingsErrorUnavailableHint");
            return format.Contains("{0}") ? string.Format(System.Globalization.CultureInfo.CurrentCulture, format, exception.Message) : exception.Message;
        }

        void SetColumnOverwriteExisting(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!(overwriteColumnToolStripMenuItem.Tag is int columnIndex)) return;
            if (!GridRenderer.IsEditablePropertyColumn(dataGridView_main, columnIndex)) return;

            // The new value is the item's current check state, saved either to the file name
            // setting or to the property named by the header.
            var overwrite = overwriteColumnToolStripMenuItem.Checked;
            if (columnIndex == AppServices.columns.file_name)
                PropertyAutomaticFillSettingsService.SetFileNameOverwriteExisting(overwrite);
            else
                AdditionalPropertySettingsService.SetPropertyOverwriteExisting(dataGridView_main.Columns[columnIndex].HeaderText, overwrite);
            UpdateColumnOverwriteMenu(columnIndex);
            MainTableHeaderService.UpdateHeaders(dataGridView_main);
        }

        /// <summary>
        /// Runs each time the cell context menu opens, so the insert items, fill availability and
        /// formula removal state reflect the current selection.
        /// </summary>
        void UpdateCellInsertMenuOnOpening(object sender, CancelEventArgs e)
        {
            UpdateCellInsertMenu();
            UpdateAutomaticFillAvailability();
            UpdateCellFormulaMenu();
        }

        void UpdateCellInsertMenu()
        {
            // Old option items are removed and disposed before new ones are added, so the list
            // never keeps items from an earlier opening.
            ClearCellInsertItems();
            cellAdditionalToolStripMenuItem.Text = GetCommonText("RibbonGroupAdditional", "Additional");
            SetCellInsertMenuState(AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows());

            try
            {
                foreach (var option in PropertyAutomaticFillSettingsService.GetOptions())
                {
                    // Options without an expression get no menu item. Each added item carries its
                    // option in the Tag, where InsertValueInSelectedCells reads it back.
                    if (string.IsNullOrEmpty(option.Expression)) continue;
                    insertToolStripMenuItem.DropDownItems.Add(new DesktopMenuItem(option.Label) { Tag = option, ToolTipText = option.Expression });
                }
            }
            catch (FormatException exception)
            {
                // When the options cannot be read, a single disabled item shows the exception
                // message in place of the option list.
                var settingsMenuItem = new DesktopMenuItem(exception.Message);
                MenuItemAvailability.Set(settingsMenuItem, false, GetMenuText("insertOptionsUnreadableHint"));
                insertToolStripMenuItem.DropDownItems.Add(settingsMenuItem);
            }
        }

        void SetCellInsertMenuState(IList<AdditionalPropertyDefinition> properties)
        {
            // The insert menu is enabled only when at least one selected editable cell is in a
            // calculated column. The hint tells "no editable cells" apart from "calculation off".
            var targets = GetSelectedInsertCells().ToList();
            var hasCalculatedColumn = targets.Any(cell => IsColumnCalculationEnabled(cell.ColumnIndex, properties));
            var disabledReason = GetMenuText(targets.Count == 0 ? "selectEditableCellsHint" : "selectedCellsCalculationOffHint");

            MenuItemAvailability.Set(insertToolStripMenuItem, hasCalculatedColumn, disabledReason);
        }

        void ClearCellInsertItems()
        {
            // The items are copied to an array before clearing, so each removed item can still be
            // disposed afterwards.
            var oldItems = insertToolStripMenuItem.DropDownItems.Cast<DesktopMenuItem>().ToArray();
            insertToolStripMenuItem.DropDownItems.Clear();
            foreach (var item in oldItems)
                item.Dispose();
        }

        void InsertValueInSelectedCells(object sender, DesktopMenuItemEventArgs e)
        {
            // Items without an option in their Tag, such as the error item, are ignored, and so
            // are options with an empty expression.
            var option = e.ClickedItem.Tag as AutomaticFillOption;
            if (option == null || string.IsNullOrEmpty(option.Expression)) return;

            // The cell list is built inside the callback, so it is created only when
            // ApplyAutomaticFill invokes it.
            ApplyAutomaticFill(() => GetSelectedAutomaticFillCells(option.Expression));
        }

        /// <summary>
        /// Keeps editable cells outside the new row and sorts them by row, then column, so
        /// processing runs top to bottom and left to right whatever the order of selection.
        /// </summary>
        IEnumerable<TableCell> GetSelectedInsertCells()
        {
            return dataGridView_main.SelectedCells.Cast<TableCell>()
                .Where(cell => !cell.OwningRow.IsNewRow && IsEditableMainTableCell(cell))
                .OrderBy(cell => cell.RowIndex)
                .ThenBy(cell => cell.ColumnIndex);
        }

        /// <summary>
        /// Rules and additional properties are loaded once per call. Every selected cell is paired
        /// with the same rule expression.
        /// </summary>
        List<AutomaticFillCell> GetSelectedAutomaticFillCells(string rule)
        {
            var rules = PropertyAutomaticFillSettingsService.GetRules();
            var additional = AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows();
            return GetSelectedInsertCells()
                .Select(cell => CreateAutomaticFillCell(cell, rule, rules, additional))
                .ToList();
        }

        void ApplyCellFormulaEdit(IList<TableCell> cells, string formula)
        {
            // Only cells whose column has a formula key can hold a formula. With none, the edit is
            // dropped without a message.
            var targets = cells.Where(cell => MainTableCellFormulaService.GetColumnKey(dataGridView_main, cell.ColumnIndex) != null).ToList();
            if (targets.Count == 0) return;

            // A non-empty validation text stops the edit before any scope is chosen.
            var validationError = MainTableExpressionService.GetValidationError(formula);
            if (validationError.Length > 0)
            {
                ShowErrorDetails(validationError);
                return;
            }

            // If every target already holds exactly this formula, no question is asked and it is
            // applied to the selected items again.
            var scope = IsExistingCellFormula(targets, formula) ? CellFormulaScope.SelectedItems : AskCellFormulaScope(targets, formula);
            ApplyCellFormula(targets, formula, scope);
        }

        bool IsExistingCellFormula(IEnumerable<TableCell> targets, string formula)
        {
            // A cell without a formula yields null, which never equals the formula, so any such
            // cell makes this false.
            return targets.All(cell => MainTableCellFormulaService.Get(dataGridView_main, AppServices.models_store.GetByIndex(cell.RowIndex), cell.ColumnIndex)?.Formula == formula);
        }

        /// <summary>
        /// A Cancel scope matches neither branch, so nothing happens. A FormatException from either
        /// path is shown as error details.
        /// </summary>
        void ApplyCellFormula(List<TableCell> targets, string formula, CellFormulaScope scope)
        {
            try
            {
                if (scope == CellFormulaScope.SelectedItems)
                    SetItemFormulas(targets, formula);
                if (scope == CellFormulaScope.Column)
                    SetColumnFormulas(targets, formula);
            }
            catch (FormatException exception)
            {
                ShowErrorDetails(exception.Message);
            }
        }

        /// <summary>
        /// Each formula is stored under the row's file key and the column key, then those cells are
        /// filled from the stored formula.
        /// </summary>
        void SetItemFormulas(List<TableCell> targets, string formula)
        {
            foreach (var cell in targets)
                MainTableCellFormulaService.Set(MainTableCellFormulaService.GetFileKey(AppServices.models_store.GetByIndex(cell.RowIndex)), MainTableCellFormulaService.GetColumnKey(dataGridView_main, cell.ColumnIndex), formula);
            ApplyAutomaticFill(() => MainTableCellFormulaService.CreateCells(dataGridView_main, AppServices.models_store, targets, formula));
        }

        /// <summary>
        /// Handles each distinct column once. Example: targets in columns 3, 3 and 5 handle columns
        /// 3 and 5. The headers are updated once after the loop.
        /// </summary>
        void SetColumnFormulas(List<TableCell> targets, string formula)
        {
            var rules = PropertyAutomaticFillSettingsService.GetRules();
            var additional = AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows();
            foreach (var columnIndex in targets.Select(cell => cell.ColumnIndex).Distinct())
            {
                var currentRule = GetColumnRule(columnIndex, rules, additional);
                // No prompt is shown when the column has no rule or already has this one. If the
                // user declines replacement, that column is skipped and the others still proceed.
                if (currentRule.Length > 0 && currentRule != formula && !ConfirmColumnRuleReplacement(columnIndex, currentRule))
                    continue;

                SetColumnRule(columnIndex, formula);
                FillPropertiesAutomatically(columnIndex);
            }
            MainTableHeaderService.UpdateHeaders(dataGridView_main);
        }

        /// <summary>
        /// Columns with a built-in property key store the rule in the property fill settings. All
        /// others store it in the additional property named by the header.
        /// </summary>
        void SetColumnRule(int columnIndex, string formula)
        {
            var propertyKey = ralroto.Services.MainTableColumnsService.GetPropertyKey(columnIndex);
            if (propertyKey != null)
                PropertyAutomaticFillSettingsService.SetRule(propertyKey, formula);
            else
                AdditionalPropertySettingsService.SetAutomaticFillRule(dataGridView_main.Columns[columnIndex].HeaderText, formula);
        }

        CellFormulaScope AskCellFormulaScope(List<TableCell> targets, string formula)
        {
            // Lists each affected column header once, separated by commas.
            var columns = string.Join(", ", targets.Select(cell => dataGridView_main.Columns[cell.ColumnIndex].HeaderText).Distinct());
            var message = string.Format(GetCommonText("CellFormulaScopeQuestion", "Apply the formula\n{0}\n\nYes: only to the selected items, bound to their file names.\nNo: to the whole column \"{1}\" as its automatic fill rule.\nCancel: discard the formula."), formula, columns);

            var answer = MessageBox.Show(this, message, GetCellFormulaTitle(), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (answer == System.Windows.Forms.DialogResult.Yes) return CellFormulaScope.SelectedItems;
            // Yes means the selected items and No means the whole column. Any other answer,
            // including closing the box, counts as Cancel.
            return answer == System.Windows.Forms.DialogResult.No ? CellFormulaScope.Column : CellFormulaScope.Cancel;
        }

        bool ConfirmColumnRuleReplacement(int columnIndex, string currentRule)
        {
            var message = string.Format(GetCommonText("CellFormulaReplaceColumnRuleQuestion", "The column \"{0}\" already has an automatic fill rule:\n{1}\n\nReplace it with the new formula?"), dataGridView_main.Columns[columnIndex].HeaderText, currentRule);

            // The default button is No, so pressing Enter keeps the existing rule.
            return MessageBox.Show(this, message, GetCellFormulaTitle(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes;
        }

        static string GetCellFormulaTitle()
        {
            return GetCommonText("CellFormulaTitle", "Cell formula");
        }

        void RemoveSelectedCellFormulas(object sender, EventArgs e)
        {
            // Deletes formulas only from selected editable cells outside the new row, then
            // repaints the grid so formula marks disappear.
            MainTableCellFormulaService.Delete(dataGridView_main, AppServices.models_store, GetSelectedInsertCells());
            dataGridView_main.Invalidate();
        }

        void UpdateCellFormulaMenu()
        {
            // The remove item is enabled when at least one selected editable cell holds a formula.
            var hasFormula = GetSelectedInsertCells().Any(cell => MainTableCellFormulaService.Get(dataGridView_main, AppServices.models_store.GetByIndex(cell.RowIndex), cell.ColumnIndex) != null);
            MenuItemAvailability.Set(removeCellFormulaToolStripMenuItem, hasFormula, GetMenuText("removeCellFormulaUnavailableHint"));
        }

        void ShowFillHandleMenu(SeriesFillRequest request)
        {
            // The request is kept until one of the fill handle menu actions takes it.
            pendingFillRequest = request;
            FillHandleContextMenu.PlacementTarget = MainGrid;
            FillHandleContextMenu.OpenAtPointer();
        }

        void CopyValuesFromFillHandle(object sender, System.Windows.RoutedEventArgs e)
        {
            var request = TakePendingFillRequest();
            if (request == null) return;

            // Uses the same request but forces copy mode, unlike FillSeriesFromFillHandle, which
            // passes the request unchanged.
            MainTableSeriesFillService.Fill(dataGridView_main, request.WithMode(SeriesFillMode.CopyValues));
        }

        void CopyFormulasFromFillHandle(object sender, System.Windows.RoutedEventArgs e)
        {
            var request = TakePendingFillRequest();
            if (request == null) return;

            try
            {
                var result = MainTableCellFormulaService.CopyFormulas(dataGridView_main, AppServices.models_store, request);
                // Formula copy results are reported with the same issue text as automatic fills.
                // Settings format errors are shown on their own.
                if (result.Issues.Count > 0) ShowErrorDetails(GetAutomaticFillIssuesText(result));
            }
            catch (FormatException exception)
            {
                ShowErrorDetails(exception.Message);
            }
        }

        void FillSeriesFromFillHandle(object sender, System.Windows.RoutedEventArgs e)
        {
            var request = TakePendingFillRequest();
            if (request == null) return;

            MainTableSeriesFillService.Fill(dataGridView_main, request);
        }

        /// <summary>
        /// Takes the request and clears it, so each stored request is used at most once. A second
        /// click gets null and does nothing.
        /// </summary>
        SeriesFillRequest TakePendingFillRequest()
        {
            var request = pendingFillRequest;
            pendingFillRequest = null;
            return request;
        }

        MainMenuTab BuildAddInsRibbonTab()
        {
            // Subscribing happens before the groups are built and is guarded, so rebuilding the
            // tab does not add handlers twice.
            SubscribeToAddInCommands();

            MainMenuTab tab = new MainMenuTab { Text = GetMenuText("addInsToolStripMenuItem") };
            // The manage group is always first. Add-in command groups follow in the order the
            // builder returns them.
            tab.Groups.Add(CreateAddInsManageGroup());
            foreach (var group in CreateAddInCommandGroups())
                tab.Groups.Add(group);

            return tab;
        }

        IReadOnlyList<MainMenuGroup> CreateAddInCommandGroups()
        {
            try
            {
                return AddInCommandMenuBuilder.CreateGroups(
                    ralroto.Services.AddIns.AddInHostService.Current.Commands,
                    CommandPlacement.MainWindow,
                    this);
            }
            catch (Exception exception)
            {
                // Any failure is traced and an empty group list is returned, so the tab still
                // shows the manage group.
                Trace.TraceError("[ADDINUI-001] Add-in commands could not be added to the menu. " + exception.Message);
                return new MainMenuGroup[0];
            }
        }

        MainMenuGroup CreateAddInsManageGroup()
        {
            return CreateGroup(
                GetCommonText("RibbonGroupManage", "Manage"),
                CreateButton("addins.manage", GetMenuText("manageAddInsToolStripMenuItem"), "settings_general_settings.png", ShowAddInSettings));
        }

        void ShowAddInSettings(object sender, EventArgs e)
        {
            ShowSettings(form => form.ShowAddInSettingsOnOpen());
        }

        void SubscribeToAddInCommands()
        {
            if (isAddInCommandsSubscribed)
                return;

            // The handler is removed when the window closes, so the host's command list does not
            // keep calling this window.
            isAddInCommandsSubscribed = true;
            ralroto.Services.AddIns.AddInHostService.Current.Commands.Changed += OnAddInCommandsChanged;
            Closed += (sender, e) => ralroto.Services.AddIns.AddInHostService.Current.Commands.Changed -= OnAddInCommandsChanged;
        }

        void OnAddInCommandsChanged(object sender, EventArgs e)
        {
            // Several change events before the dispatcher runs lead to a single rebuild. Nothing
            // is queued once the window is closed or the dispatcher is shutting down.
            if (isAddInRibbonUpdatePending || IsClosed || Dispatcher.HasShutdownStarted)
                return;

            isAddInRibbonUpdatePending = true;
            Dispatcher.BeginInvoke(new Action(UpdateRibbonTabsAfterAddInChange));
        }

        void UpdateRibbonTabsAfterAddInChange()
        {
            // The flag is cleared before the closed check, so later changes can queue another
            // update.
            isAddInRibbonUpdatePending = false;
            if (IsClosed)
                return;

            UpdateRibbonTabs();
        }

        void OpenAiIntegrations(object sender, EventArgs args)
        {
            // The dialog is shown modally over this window and disposed when it returns.
            using (var dialog = new AiIntegrationsForm()) ralroto.Services.WpfWindowService.ShowDialog(dialog, this);
        }
    }
}
