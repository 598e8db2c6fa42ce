using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models;
using ralroto.Models.SolidWorks;
using ralroto.Models.Tables;
using ralroto.Services.Localization;
using ralroto.Services.SolidWorks;
using ralroto.Services.Tables;
using ralroto.Services.Windows;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.Windows;
using System.Windows.Threading;
using ralroto.Forms.Dialogs;
using ralroto.Services;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace ralroto.Forms.Main
{
    /// <summary>The main window, its dialogs and the progress dialog of long jobs.</summary>
    internal static partial class AppServices
    {
        internal static MainForm main_form;
        internal static ServiceForm ServiceForm;
        internal static OperationProgress progress_bar_main;

        internal static void activate_main_window()
        {
            if (main_form == null) return;
            if (main_form.WindowState == WindowState.Minimized) main_form.WindowState = WindowState.Normal;
            main_form.Activate();
        }

        internal static void RestartApplication()
        {
            System.Diagnostics.Process.Start(System.Reflection.Assembly.GetEntryAssembly().Location);
            Application.Current?.Shutdown();
        }

        internal static readonly MainTableLoader load = new MainTableLoader();

        /// <summary>The running SolidWorks, started when none runs; null when that fails.</summary>
        internal static SldWorks solid_connect()
        {
            SolidWorksConnectionResult connection = SolidWorksConnectionService.Connect(
                main_form == null ? (Action)null : main_form.ShowSolidWorksVersionSettings);
            return connection.IsSuccessful ? connection.Application : null;
        }

        /// <summary>The running SolidWorks, or, when none runs and the user agrees, a started one.</summary>
        internal static SldWorks ConnectToSolidWorksOrOfferStart(Window owner)
        {
            SldWorks application = ConnectToRunningSolidWorks();
            if (application != null) return application;
            string question = LocalizationText.Common("StartSolidWorksQuestion", "SolidWorks is not running. Start it?");
            MessageBoxResult answer = owner == null
                ? MessageBox.Show(question, "RALROTO", MessageBoxButton.YesNo)
                : MessageBox.Show(owner, question, "RALROTO", MessageBoxButton.YesNo);
            return answer == MessageBoxResult.Yes ? solid_connect() : null;
        }

        /// <summary>
        /// Writes the properties of the changed rows (all rows, or the selected ones) into their
        /// files and saves them. Rows that repeat a model are written once.
        /// </summary>
        internal static void save_file_properties(OperationProgress bar, bool allRows)
        {
            SaveRows(bar, allRows ? Enumerable.Range(0, GetMainTableRowCount()) : GetSelectedRowIndexes());
        }

        internal static MainTableSaveResult SaveMainTableToFiles()
        {
            if (my_dataGridView_main == null || GetMainTableRowCount() == 0) return MainTableSaveResult.NotApplied("The main table is empty.");
            if (!my_dataGridView_main.EndEdit()) return MainTableSaveResult.Failed("[MAINSAVE-001] The cell being edited could not be saved.");
            List<string> errors;
            int saved = SaveRows(null, Enumerable.Range(0, GetMainTableRowCount()), out errors);
            return errors.Count > 0 ? MainTableSaveResult.Failed(string.Join(Environment.NewLine, errors)) : MainTableSaveResult.Applied(saved);
        }

        private static void SaveRows(OperationProgress bar, IEnumerable<int> rows)
        {
            List<string> errors;
            SaveRows(bar, rows, out errors);
            if (errors.Count > 0 && main_form != null)
                WpfWindowService.ShowDialog(new MessageListBox(errors), main_form);
        }

        private static int SaveRows(OperationProgress bar, IEnumerable<int> rows, out List<string> errors)
        {
            errors = new List<string>();
            TableState table = my_dataGridView_main;
            List<int> targets = rows.Where(row => !models_store.IsRepeatedRow(row) && HasChanges(table, row)).ToList();
            if (targets.Count == 0) return 0;
            SldWorks application = solid_connect();
            if (application == null)
            {
                errors.Add(Globalization.CannotConnectToSolidWorksFile);
                return 0;
            }
            int saved = 0;
            progress_bar_start(targets.Count, bar);
            try
            {
                foreach (int row in targets)
                {
                    if (!progress_bar_next_value(bar)) break;
                    SWModelsData model = models_store.GetByIndex(row);
                    string path = MainTablePreviewService.GetModelPath(model);
                    ModelDoc2 document = solid_get_model_doc_2(application, path);
                    if (document == null)
                    {
                        errors.Add(Globalization.CannotConnectToSolidWorksFile + " : " + path);
                        continue;
                    }
                    AdditionalPropertiesService.SaveRowValues(table.Rows[row], document, model.name_config);
                    int saveErrors = 0;
                    int saveWarnings = 0;
                    if (!document.Save3((int)swSaveAsOptions_e.swSaveAsOptions_Silent, ref saveErrors, ref saveWarnings))
                    {
                        errors.Add(LocalizationText.Common("FileSaveError", "The file could not be saved") + " : " + path);
                        continue;
                    }
                    // Reading the properties back gives the evaluated values and a new snapshot.
                    foreach (int index in models_store.GetRowIndexes(model)) models_store.GetByIndex(index).UpdatePropertiesFromModel(document);
                    if (Properties.Settings.Default.close_file_if_changes_have_taken_force) application.CloseDoc(path);
                    saved++;
                    SetProgressCounter(saved, targets.Count);
                }
            }
            finally
            {
                progress_bar_close(bar);
                UpdateSameValueDuplicateMarks(-1);
                table.Invalidate();
            }
            return saved;
        }

        private static bool HasChanges(TableState table, int row)
        {
            SWModelsData model = models_store.GetByIndex(row);
            return model != null && Enumerable.Range(0, table.Columns.Count).Any(column => GridRenderer.IsChangedFromSnapshot(table, model, column));
        }

        internal static WindowSettingResult SetMainWindowAlwaysOnTop(bool enabled)
        {
            if (main_form == null) return WindowSettingResult.Failed("[MAINWINDOW-001] The main window is not open.");
            main_form.SetAlwaysOnTop(enabled);
            return WindowSettingResult.Success(main_form.Topmost);
        }

        internal static WindowSettingResult SetPreviewWindow(bool enabled)
        {
            if (main_form == null) return WindowSettingResult.Failed("[MAINWINDOW-001] The main window is not open.");
            main_form.SetPreviewWindow(enabled);
            return WindowSettingResult.Success(enabled);
        }
    }
}
