/*
 * Links the main table to SolidWorks: connecting, opening model documents, writing row values back
 * into files, and the fill commands. solid_connect connects and reports any failure to the
 * diagnostics service and the user. ConnectToSolidWorksOrOfferStart first tries a running
 * instance. Saving keeps the changed, non-repeated rows, opens each model, writes the row, saves
 * it and reads the properties back so the row's snapshot matches the file. Fill commands map
 * column keys to rules and build one cell per non-repeated row and column.
 * MainTableAutomaticFillService computes the updates, and SetTableValues writes them as one undo
 * step before the refusals are marked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using ralroto.Forms.Dialogs;
using ralroto.Models;
using ralroto.Models.Drawings;
using ralroto.Models.SolidWorks;
using ralroto.Models.Tables;
using ralroto.Models.Windows;
using ralroto.Resources;
using ralroto.Services;
using ralroto.Services.Access;
using ralroto.Services.Localization;
using ralroto.Services.SolidWorks;
using ralroto.Services.Tables;
using ralroto.Services.Windows;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Forms.Main
{
    /// <summary>
    /// SolidWorks for the main table: the connection, opening documents, loading models into
    /// the table, writing their properties back and the fill commands add-ins and the assistant
    /// call.
    /// </summary>
    internal static partial class AppServices
    {
        internal static OperationProgress progress_bar_main;
        /// <summary>Asks which SolidWorks to start when several are installed; the main window sets it.</summary>
        internal static Action SelectSolidWorksVersion;


        /// <summary>The running SolidWorks, started when none runs; null when that fails.</summary>
        internal static SldWorks solid_connect()
        {
            // The version-choice callback is passed so the connection service can ask the user
            // when several SolidWorks versions are installed.
            SolidWorksConnectionResult connection = SolidWorksConnectionService.Connect(SelectSolidWorksVersion);
            // The failure is reported before null is returned, so callers only need to handle null
            // and never show their own message for it.
            if (!connection.IsSuccessful) ReportConnectionFailure(connection);
            return connection.IsSuccessful ? connection.Application : null;
        }

        /// <summary>
        /// A failure the machine's state does not explain (SolidWorks not chosen, or none running)
        /// goes to the diagnostics service; the user is told in the main window.
        /// </summary>
        private static void ReportConnectionFailure(SolidWorksConnectionResult connection)
        {
            SolidWorksConnectionDiagnosticService diagnostics = new SolidWorksConnectionDiagnosticService();
            // Only failures the diagnostics service calls reportable are sent in the background;
            // the user message below is shown for every failure.
            if (diagnostics.IsReportableFailure(connection))
                ralroto.Services.Diagnostics.DiagnosticReportingService.Current.ReportInBackground(diagnostics.CreateEvent(connection));
            ShowConnectionFailure(connection.FailureReason);
        }

        /// <summary>Shown on the main window's thread only; Settings opens the SolidWorks version settings.</summary>
        private static void ShowConnectionFailure(SolidWorksConnectionFailureReason reason)
        {
            // Off the main window's thread, or before the main window exists, the failure is not
            // shown at all.
            if (main_form == null || !main_form.Dispatcher.CheckAccess()) return;
            // MultipleInstances and ExecutableNotFound get their own messages; any other reason
            // gets the generic cannot-connect text.
            string message = reason == SolidWorksConnectionFailureReason.MultipleInstances ? Globalization.ThereAreFewSolidWorksApplicationOpened
                : reason == SolidWorksConnectionFailureReason.ExecutableNotFound ? Globalization.SelectPathToSolidWorksViaSettingsOrOpenSolidWorks
                : Globalization.CannotConnectToSolidWorks;
            // The dialog returns true when the user asks for settings, and only then does the
            // version settings window open.
            if (SolidWorksStartFailureDialog.ShowAndAskForSettings(main_form, message)) main_form.ShowSolidWorksVersionSettings();
        }

        /// <summary>The running SolidWorks, or, when none runs and the user agrees, a started one.</summary>
        internal static SldWorks ConnectToSolidWorksOrOfferStart(Window owner)
        {
            // This only attaches to a SolidWorks that is already running; it never starts one.
            SldWorks application = ConnectToRunningSolidWorks();
            if (application != null) return application;
            string question = LocalizationText.Common("StartSolidWorksQuestion", "SolidWorks is not running. Start it?");
            // Without an owner window the question box is shown ownerless.
            MessageBoxResult answer = owner == null
                ? MessageBox.Show(question, "RALROTO", MessageBoxButton.YesNo)
                : MessageBox.Show(owner, question, "RALROTO", MessageBoxButton.YesNo);
            // Yes goes through solid_connect, which may start SolidWorks and reports its own
            // failure; No returns null with no further message.
            return answer == MessageBoxResult.Yes ? solid_connect() : null;
        }

        /// <summary>
        /// Writes the properties of the changed rows (all rows, or the selected ones) into their
        /// files and saves them. Rows that repeat a model are written once.
        /// </summary>
        internal static void save_file_properties(OperationProgress bar, bool allRows)
        {
            // With allRows every index from 0 to the row count minus one is passed, e.g. 0, 1, 2
            // for three rows; otherwise the selected rows are passed in table order.
            SaveRows(bar, allRows ? Enumerable.Range(0, GetMainTableRowCount()) : GetSelectedRowIndexes());
        }

        internal static MainTableSaveResult SaveMainTableToFiles()
        {
            // An empty or missing table is NotApplied rather than Failed, because nothing was
            // attempted.
            if (my_dataGridView_main == null || GetMainTableRowCount() == 0) return MainTableSaveResult.NotApplied("The main table is empty.");
            // The cell being edited is committed first so its value takes part in the change
            // check; if the commit fails nothing is written.
            if (!my_dataGridView_main.EndEdit()) return MainTableSaveResult.Failed("[MAINSAVE-001] The cell being edited could not be saved.");
            List<string> errors;
            // A null bar means this path runs without a progress dialog.
            int saved = SaveRows(null, Enumerable.Range(0, GetMainTableRowCount()), out errors);
            // Any single error makes the whole result Failed, even when other rows were saved.
            return errors.Count > 0 ? MainTableSaveResult.Failed(string.Join(Environment.NewLine, errors)) : MainTableSaveResult.Applied(saved);
        }

        private static void SaveRows(OperationProgress bar, IEnumerable<int> rows)
        {
            List<string> errors;
            SaveRows(bar, rows, out errors);
            // Errors are listed in a dialog only when a main window exists; otherwise they are
            // dropped.
            if (errors.Count > 0 && Application.Current?.MainWindow != null)
                WpfWindowService.ShowDialog(new MessageListBox(errors), Application.Current.MainWindow);
        }

        private static int SaveRows(OperationProgress bar, IEnumerable<int> rows, out List<string> errors)
        {
            errors = new List<string>();
            TableState table = my_dataGridView_main;
            // Repeated rows are left out because their model is written through its first row.
            // Rows with no cell differing from the snapshot are left out too. This filtering
            // happens before connecting, so nothing is started when there is nothing to save.
            List<int> targets = rows.Where(row => !models_store.IsRepeatedRow(row) && HasChanges(table, row)).ToList();
            if (targets.Count == 0) return 0;
            SldWorks application = solid_connect();
            if (application == null)
            {
                errors.Add(Globalization.CannotConnectToSolidWorksFile);
                return 0;
            }
            int saved = 0;
            // The progress maximum is the number of rows that will actually be written, not the
            // number passed in.
            progress_bar_start(targets.Count, bar);
            try
            {
                foreach (int row in targets)
                {
                    // A false result means the user cancelled; the loop stops and the files
                    // already saved stay saved.
                    if (!progress_bar_next_value(bar)) break;
                    SWModelsData model = models_store.GetByIndex(row);
                    string path = MainTablePreviewService.GetModelPath(model);
                    ModelDoc2 document = solid_get_model_doc_2(application, path);
                    // A model that cannot be opened adds an error with its path, and the next row
                    // is tried.
                    if (document == null)
                    {
                        errors.Add(Globalization.CannotConnectToSolidWorksFile + " : " + path);
                        continue;
                    }
                    // The row's cells are written as properties of the row's configuration,
                    // name_config.
                    AdditionalPropertiesService.SaveRowValues(table.Rows[row], document, model.name_config);
                    int saveErrors = 0;
                    int saveWarnings = 0;
                    // Silent save. On failure the properties are not read back, so the row keeps
                    // showing its changes.
                    if (!document.Save3((int)swSaveAsOptions_e.swSaveAsOptions_Silent, ref saveErrors, ref saveWarnings))
                    {
                        errors.Add(LocalizationText.Common("FileSaveError", "The file could not be saved") + " : " + path);
                        continue;
                    }
                    // Reading the properties back gives the evaluated values and a new snapshot.
                    foreach (int index in models_store.GetRowIndexes(model)) models_store.GetByIndex(index).UpdatePropertiesFromModel(document);
                    // A document is closed, when the setting asks for it, only after a successful
                    // save and read-back.
                    if (Properties.Settings.Default.close_file_if_changes_have_taken_force) application.CloseDoc(path);
                    saved++;
                    // The counter shows saved rows against target rows, e.g. 2 of 5 after the
                    // second success.
                    SetProgressCounter(saved, targets.Count);
                }
            }
            finally
            {
                // These steps run even after a cancel or an exception: the progress closes, the
                // duplicate marks are rebuilt for all columns, and the table repaints.
                progress_bar_close(bar);
                UpdateSameValueDuplicateMarks(-1);
                table.Invalidate();
            }
            return saved;
        }

        private static bool HasChanges(TableState table, int row)
        {
            SWModelsData model = models_store.GetByIndex(row);
            // A row counts as changed when any column differs from the model's snapshot; a row
            // with no model counts as unchanged.
            return model != null && Enumerable.Range(0, table.Columns.Count).Any(column => GridRenderer.IsChangedFromSnapshot(table, model, column));
        }

        internal static SldWorks ConnectToRunningSolidWorks()
        {
            return SolidWorksConnectionService.GetRunningApplication();
        }

        /// <summary>The open document of the path, or the document opened silently; null when it cannot be opened.</summary>
        internal static ModelDoc2 solid_get_model_doc_2(SldWorks application, string path)
        {
            // The error formatter and AddProgressError are handed over so a load failure becomes
            // readable text in the progress error list.
            return SolidWorksConnectionService.GetModelDocument(application, path, file_open_loading_error, AddProgressError);
        }

        /// <summary>The names of the load errors set in a SolidWorks error code.</summary>
        internal static string file_open_loading_error(int errors)
        {
            // Each swFileLoadError_e member whose bits overlap the code is named, and a zero
            // member never matches. A code with no known bit is shown as its raw number in
            // invariant culture.
            List<string> names = Enum.GetValues(typeof(swFileLoadError_e)).Cast<swFileLoadError_e>()
                .Where(flag => (errors & (int)flag) != 0).Select(flag => flag.ToString()).ToList();
            return LocalizationText.Common("FileLoadError", "The file could not be opened") + " ("
                + (names.Count == 0 ? errors.ToString(CultureInfo.InvariantCulture) : string.Join(", ", names)) + ")";
        }

        internal static bool file_version_question(SldWorks application, string path, bool askUser)
        {
            // The version status comes from the document version service, and the decision is made
            // by ConfirmFileVersion.
            return ConfirmFileVersion(SolidWorksDocumentVersionService.GetStatus(application, path), askUser);
        }

        /// <summary>
        /// A file of a newer SolidWorks cannot be opened. A file of an older one is converted
        /// when saved, so the user is asked first; without dialogs it is accepted.
        /// </summary>
        internal static bool ConfirmFileVersion(SolidWorksDocumentVersionStatus status, bool askUser)
        {
            // A newer-version file is always refused; the warning is shown only when dialogs are
            // allowed.
            if (status == SolidWorksDocumentVersionStatus.Future)
            {
                if (askUser) MessageBox.Show(Globalization.FutureFileVersion, "RALROTO", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            // An older-version file is opened only if the user answers Yes; any other status, or
            // no dialogs, is accepted.
            if (status == SolidWorksDocumentVersionStatus.Previous && askUser)
                return MessageBox.Show(Globalization.PreviousFileVersion, "RALROTO", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
            return true;
        }

        // Fill commands for add-ins and the assistant: a rule written into one kind of column of the selected rows.

        internal static MainTableFillResult FillMainTablePositions()
        {
            // Only the position column is filled, and the fixed PositionRule is used whatever the
            // key.
            return FillSelectedRows(new[] { "position" }, key => MainTableAutomaticFillService.PositionRule);
        }

        internal static MainTableFillResult FillMainTableResponsiblePersons()
        {
            IDictionary<string, string> rules = PropertyAutomaticFillSettingsService.GetRules();
            // The settings rules are read once, and each of the three person keys looks up its own
            // rule from them.
            return FillSelectedRows(new[] { "author", "checked_by", "approved_by" }, key => PropertyAutomaticFillSettingsService.GetRule(key, rules));
        }

        internal static MainTableFillResult FillMainTableDate()
        {
            IDictionary<string, string> rules = PropertyAutomaticFillSettingsService.GetRules();
            // The date column uses the date rule from the same settings.
            return FillSelectedRows(new[] { "date" }, key => PropertyAutomaticFillSettingsService.GetRule(key, rules));
        }

        internal static MainTableFillResult FillMainTablePropertyLink(link_type_e link)
        {
            // A single link is filled as a one-item list.
            return FillMainTablePropertyLinks(new List<link_type_e> { link });
        }

        /// <summary>Each link goes into the column of its property (material, weight, volume, ...).</summary>
        internal static MainTableFillResult FillMainTablePropertyLinks(List<link_type_e> links)
        {
            // Distinct keeps ToDictionary from failing on a repeated link, and a null list gives
            // no keys, so the result is NotApplied. For example, mass gives key "weight" and rule
            // "{linked-mass}", and surface gives "surface_area" and "{linked-surface-area}".
            Dictionary<string, string> rules = (links ?? new List<link_type_e>()).Distinct()
                .ToDictionary(GetLinkColumnKey, link => "{linked-" + GetLinkRuleName(link) + "}");
            return FillSelectedRows(rules.Keys, key => rules[key]);
        }

        private static string GetLinkColumnKey(link_type_e link)
        {
            switch (link)
            {
                case link_type_e.mass: return "weight";
                case link_type_e.surface: return "surface_area";
                case link_type_e.center_of_mass_x: return "center_of_mass_x";
                case link_type_e.center_of_mass_y: return "center_of_mass_y";
                case link_type_e.center_of_mass_z: return "center_of_mass_z";
                // material, volume and density use their own enum names as column keys.
                default: return link.ToString();
            }
        }

        private static string GetLinkRuleName(link_type_e link)
        {
            // Underscores become hyphens, e.g. center_of_mass_x becomes "center-of-mass-x" inside
            // the rule.
            return link == link_type_e.surface ? "surface-area" : link.ToString().Replace('_', '-');
        }

        /// <summary>
        /// Writes the rule of each column key into the selected rows (all rows when none is
        /// selected). Not applied when the table has none of the columns.
        /// </summary>
        private static MainTableFillResult FillSelectedRows(IEnumerable<string> keys, Func<string, string> getRule)
        {
            TableState table = my_dataGridView_main;
            List<MainTableColumnState> columns = MainTableColumnsService.GetColumns();
            // NotApplied results still carry the current column list for the caller.
            if (table == null || GetMainTableRowCount() == 0) return MainTableFillResult.NotApplied("The main table is empty.", columns);
            if (!table.EndEdit()) return MainTableFillResult.NotApplied("The cell being edited could not be saved.", columns);
            // Keys with no column (index below 0) are dropped. Two keys on one column keep the
            // first key's rule. getRule is called for every key, including the dropped ones.
            Dictionary<int, string> targets = keys.Select(key => new { Column = MainTableColumnsService.GetPropertyColumnIndex(key), Rule = getRule(key) })
                .Where(item => item.Column >= 0).GroupBy(item => item.Column).ToDictionary(group => group.Key, group => group.First().Rule);
            if (targets.Count == 0) return MainTableFillResult.NotApplied("The table has no column for this fill.", columns);
            List<int> rows = GetSelectedRowIndexes();
            // With no selection the fill covers every row.
            if (rows.Count == 0) rows = Enumerable.Range(0, GetMainTableRowCount()).ToList();
            // One cell is built per non-repeated row and target column, with the value shown now
            // and the row's model.
            List<AutomaticFillCell> cells = rows.Where(row => !models_store.IsRepeatedRow(row))
                .SelectMany(row => targets.Select(target => new AutomaticFillCell
                {
                    Row = row,
                    Column = target.Key,
                    Rule = target.Value,
                    CurrentValue = GridRenderer.GetCellValue(table, models_store, row, target.Key),
                    Model = models_store.GetByIndex(row)
                })).ToList();
            // DateTime.Now is read once, so every cell of one fill gets the same time; dimension
            // and calculated-property lookups are passed in as delegates.
            AutomaticFillResult result = MainTableAutomaticFillService.GetUpdates(cells, DateTime.Now,
                ModelDimensionsService.GetDimensions, ModelDimensionsService.GetCalculatedProperty);
            TableWriteResult written = SetTableValues(result.Updates);
            SetAutomaticFillRefusalMarks(result);
            FillCounters counters = new FillCounters();
            // One MarkUpdated call is made per written cell, and SetTableValues counts cells whose
            // value was already equal as written.
            for (int i = 0; i < written.UpdatedCells; i++) counters.MarkUpdated();
            // Issues and refusals are counted per row, not per cell: a row refused in two columns
            // counts as one skip.
            foreach (int row in result.Issues.Concat(result.Refusals).Select(issue => issue.Row).Distinct()) counters.MarkSkipped();
            // The row count reported includes the repeated rows, which were not filled.
            return MainTableFillResult.Applied(rows.Count, counters, MainTableColumnsService.GetColumns());
        }

        /// <summary>Fills the named property columns of every row with their rules.</summary>
        internal static AutomaticFillResult FillConfiguredProperties(IEnumerable<string> propertyNames)
        {
            TableState table = my_dataGridView_main;
            // Header names match case-insensitively, and a null list matches no column, so the
            // result is empty.
            HashSet<string> names = new HashSet<string>(propertyNames ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            // A missing table, or an edit that cannot be committed, returns an empty result
            // without any message.
            if (table == null || !table.EndEdit()) return new AutomaticFillResult();
            IDictionary<string, string> rules = PropertyAutomaticFillSettingsService.GetRules();
            List<AdditionalPropertyDefinition> additional = AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows();
            List<AutomaticFillCell> cells = new List<AutomaticFillCell>();
            foreach (TableColumn column in table.Columns.Where(item => names.Contains(item.HeaderText) && GridRenderer.IsEditablePropertyColumn(table, item.Index)))
            {
                // A non-null key means a built-in property column, whose rule comes from the
                // settings. Otherwise the additional-property definition is matched by trimmed
                // name against the header.
                string key = MainTableColumnsService.GetPropertyKey(column.Index);
                AdditionalPropertyDefinition definition = additional.FirstOrDefault(row => string.Equals((row.Name ?? "").Trim(), column.HeaderText, StringComparison.OrdinalIgnoreCase));
                for (int row = 0; row < GetMainTableRowCount(); row++)
                {
                    if (models_store.IsRepeatedRow(row)) continue;
                    // For file_name the calculation and overwrite flags come from the file-name
                    // settings. Other columns use their definition's flags, or true when there is
                    // none. A column with neither a key nor a definition gets an empty rule.
                    AutomaticFillCell cell = new AutomaticFillCell
                    {
                        Row = row,
                        Column = column.Index,
                        Rule = key != null ? PropertyAutomaticFillSettingsService.GetRule(key, rules) : definition?.AutomaticFillRule ?? "",
                        IsCalculationEnabled = key == "file_name" ? PropertyAutomaticFillSettingsService.GetFileNameCalculationEnabled() : definition?.IsCalculationEnabled ?? true,
                        OverwriteExisting = key == "file_name" ? PropertyAutomaticFillSettingsService.GetFileNameOverwriteExisting(rules) : definition?.OverwriteExisting ?? true,
                        CurrentValue = GridRenderer.GetCellValue(table, models_store, row, column.Index),
                        Model = models_store.GetByIndex(row)
                    };
                    // The formula service is given the finished cell and its column key before the
                    // updates are computed, so anything it sets takes part in the fill.
                    MainTableCellFormulaService.ApplyToCell(cell, MainTableCellFormulaService.GetColumnKey(table, column.Index));
                    cells.Add(cell);
                }
            }
            AutomaticFillResult result = MainTableAutomaticFillService.GetUpdates(cells, DateTime.Now,
                ModelDimensionsService.GetDimensions, ModelDimensionsService.GetCalculatedProperty);
            // The updates are written as one undo step; the caller gets the fill result with its
            // issues and refusals, not the write counts.
            SetTableValues(result.Updates);
            SetAutomaticFillRefusalMarks(result);
            return result;
        }

        /// <summary>The parts of the selected rows, sorted for drawings as an assembly's components are.</summary>
        internal static DrawingCandidateReport GetSelectedDrawingModels()
        {
            // known is shared by every AddModel call, and paths in it are compared
            // case-insensitively.
            var report = new DrawingCandidateReport();
            var known = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (SWModelsData model in GetSelectedRowIndexes().Select(row => models_store.GetByIndex(row)).Where(model => model != null))
                PreliminaryDrawingCandidateService.AddModel(Path.Combine(model.path ?? "", model.file_name_first_load ?? ""), known, report);
            return report;
        }

    }
}
