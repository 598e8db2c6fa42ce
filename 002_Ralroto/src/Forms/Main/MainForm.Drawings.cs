/*
 * Groups the main-form behaviour around drawing mode, SolidWorks add-in installation and
 * component-number marks in the main table. While drawing mode is still reading, closing is
 * cancelled and retried after its work stops. Install and uninstall ask for confirmation when
 * SolidWorks is running, then show a localized result; failures go to an error-details dialog with
 * a code parsed from the message. Component-number marks are rescheduled when the registry, the
 * model-property setting or the working account changes, each time queued on the form with
 * BeginInvoke. Ralroto IDs returned from the numbers window are written to the stored models, to
 * drawing mode and to the table marks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ralroto.Forms.Chat;
using ralroto.Forms.Common;
using ralroto.Forms.ComponentNumbers;
using ralroto.Forms.Settings;
using ralroto.Models;
using ralroto.Models.Tables;
using ralroto.Services;
using ralroto.Services.ComponentNumbers;
using ralroto.Services.Tables;
using WinFormsMessageBox = System.Windows.Forms.MessageBox;
using WinFormsMessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using WinFormsMessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

namespace ralroto.Forms.Main
{
    public partial class MainForm
    {
        private void DisposeDrawingMode()
        {
            // Returns at once if drawing mode was never created. Otherwise its three handlers are
            // detached before disposal, so later events from it do not reach these methods.
            if (_drawingMode == null) return;
            _drawingMode.BackRequested -= ReturnToMainMode;
            _drawingMode.PdfModeRequested -= ShowPdfMode;
            _drawingMode.NumbersRequested -= ShowComponentNumbers;
            _drawingMode.Dispose();
        }

        private bool DeferCloseUntilDrawingReadCompletes(System.ComponentModel.CancelEventArgs e)
        {
            // Returns false when no background read is running, so the close goes ahead. Returning
            // true means the close was cancelled and will be retried.
            if (_drawingMode == null || !_drawingMode.IsWorking) return false;

            // Keep SolidWorks and the WinForms/WPF host alive until the background callback branch exits.
            e.Cancel = true;
            // The flag stops a second wait from starting if the user tries to close again while
            // the first wait is pending.
            if (!_waitingForDrawingRead) CloseAfterDrawingReadAsync();
            return true;
        }

        /// <summary>
        /// Started from the closing handler without being awaited. When StopWorkAsync finishes,
        /// Close runs again, and DeferCloseUntilDrawingReadCompletes now returns false if IsWorking
        /// has cleared.
        /// </summary>
        private async void CloseAfterDrawingReadAsync()
        {
            _waitingForDrawingRead = true;
            await _drawingMode.StopWorkAsync();
            _waitingForDrawingRead = false;
            Close();
        }

        /// <summary>
        /// Collects models in the grid's current row order, skipping repeated rows and rows with no
        /// model.
        /// </summary>
        private IReadOnlyList<SWModelsData> GetNewDrawingModels()
        {
            var models = new List<SWModelsData>();
            foreach (TableRow row in dataGridView_main.Rows)
            {
                if (AppServices.models_store.IsRepeatedRow(row.Index)) continue;
                SWModelsData model = GridRenderer.GetModel(AppServices.models_store, row);
                if (model != null)
                {
                    models.Add(model);
                }
            }
            return models;
        }

        private static AssemblyStructure GetNewDrawingStructure()
        {
            return AppServices.load.LoadedAssemblyStructure;
        }

        private void InstallAddInToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!IsAddInOperationConfirmed()) return;
            var service = new Services.SolidWorks.SolidWorksAddInInstallationService();
            ShowAddInOperationResult(service.Install());
        }

        private void UninstallAddInToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!IsAddInOperationConfirmed()) return;
            var service = new Services.SolidWorks.SolidWorksAddInInstallationService();
            ShowAddInOperationResult(service.Uninstall());
        }

        /// <summary>
        /// Confirmation is asked only while SolidWorks is running; otherwise the operation proceeds
        /// at once.
        /// </summary>
        private bool IsAddInOperationConfirmed()
        {
            if (!SolidWorksConnectionService.IsApplicationRunning()) return true;
            DialogResult answer = WinFormsMessageBox.Show(this, ralroto.Resources.Globalization.SolidWorksAddInRunningWarning,
                ralroto.Resources.Globalization.SolidWorksAddInTitle, WinFormsMessageBoxButtons.YesNo, WinFormsMessageBoxIcon.Warning);
            return answer == System.Windows.Forms.DialogResult.Yes;
        }

        private void ShowAddInOperationResult(Models.SolidWorks.SolidWorksAddInOperationResult result)
        {
            string message = GetAddInOperationMessage(result.Status);
            // Failures go to the error-details dialog; only success uses a plain message box.
            if (!result.IsSuccessful) { ShowAddInFailure(message); return; }
            WinFormsMessageBox.Show(this, message, ralroto.Resources.Globalization.SolidWorksAddInTitle,
                WinFormsMessageBoxButtons.OK, WinFormsMessageBoxIcon.Information);
        }

        /// <summary>
        /// Splits a message of the form "[CODE] detail". For "[E12] Load failed", codeEnd is 4, so
        /// the code is "E12" and the detail is "Load failed". Without a leading '[' or a closing
        /// ']', the whole message becomes the detail and AddInDefaultErrorCode is used.
        /// </summary>
        private static void ShowAddInFailure(string message)
        {
            int codeEnd = GetErrorCodeEnd(message);
            string code = codeEnd > 0 ? message.Substring(1, codeEnd - 1) : AddInDefaultErrorCode;
            string detail = codeEnd > 0 ? message.Substring(codeEnd + 1).Trim() : message;
            using (var dialog = new Forms.Dialogs.ErrorDetailsDialog(code, detail))
                WpfWindowService.ShowDialog(dialog, AppServices.main_form);
        }

        /// <summary>
        /// Returns -1 both when the message does not start with '[' and when no ']' follows.
        /// </summary>
        private static int GetErrorCodeEnd(string message)
        {
            if (!message.StartsWith("[", StringComparison.Ordinal)) return -1;
            return message.IndexOf(']');
        }

        /// <summary>
        /// Any status not listed, including new enum values, maps to the generic failure text.
        /// </summary>
        private static string GetAddInOperationMessage(Models.SolidWorks.SolidWorksAddInOperationStatus status)
        {
            switch (status)
            {
                case Models.SolidWorks.SolidWorksAddInOperationStatus.Installed: return ralroto.Resources.Globalization.SolidWorksAddInInstalled;
                case Models.SolidWorks.SolidWorksAddInOperationStatus.InstalledAndLoaded: return ralroto.Resources.Globalization.SolidWorksAddInInstalledAndLoaded;
                case Models.SolidWorks.SolidWorksAddInOperationStatus.Uninstalled: return ralroto.Resources.Globalization.SolidWorksAddInUninstalled;
                case Models.SolidWorks.SolidWorksAddInOperationStatus.PayloadMissing: return ralroto.Resources.Globalization.SolidWorksAddInPayloadMissing;
                case Models.SolidWorks.SolidWorksAddInOperationStatus.MachineRegistrationFailed: return ralroto.Resources.Globalization.SolidWorksAddInMachineRegistrationFailed;
                case Models.SolidWorks.SolidWorksAddInOperationStatus.LoadFailed: return ralroto.Resources.Globalization.SolidWorksAddInLoadFailed;
                case Models.SolidWorks.SolidWorksAddInOperationStatus.UnloadFailed: return ralroto.Resources.Globalization.SolidWorksAddInUnloadFailed;
                default: return ralroto.Resources.Globalization.SolidWorksAddInOperationFailed;
            }
        }

        private void ShowComponentNumbers(object sender, EventArgs e)
        {
            // The window gets callbacks rather than data, so the numbers window pulls its
            // candidates and pushes IDs back through this form.
            componentNumbersPresenter.Show(() => new ComponentNumbersWindow(new Models.ComponentNumbers.ComponentNumberHostContext(
                    GetComponentNumberCandidates,
                    ApplyComponentNumberRalrotoIds)), this);
        }

        private void ApplyComponentNumberRalrotoIds(IReadOnlyDictionary<string, string> ralrotoIdsByPath)
        {
            // The order is: stored models first, then drawing mode if it exists, then the table
            // marks are reapplied.
            ComponentNumberRalrotoIdUpdater.UpdateModels(AppServices.models_store.GetAll(), ralrotoIdsByPath);
            if (_drawingMode != null) _drawingMode.ApplyComponentNumberRalrotoIds(ralrotoIdsByPath);
            MainTableComponentNumberMarkService.Apply();
        }

        private IReadOnlyList<Models.ComponentNumbers.ComponentNumberCandidate> GetComponentNumberCandidates()
        {
            // Candidates come from drawing mode only while its host is visible; otherwise they
            // come from the main table.
            if (IsDrawingModeVisible())
                return _drawingMode.GetComponentNumberCandidates();

            return ComponentNumberCandidateBuilder.CreateFromMainTable(
                dataGridView_main, AppServices.models_store);
        }

        private bool IsDrawingModeVisible()
        {
            return _drawingMode != null && DrawingModeHost.Visibility == System.Windows.Visibility.Visible;
        }

        private void StartComponentNumberMarks()
        {
            // Subscribing before the initial load means marks are scheduled if the cache raises
            // Changed during that load.
            ComponentNumberRegistryCache.Current.Changed += ComponentNumberRegistry_Changed;
            ralroto.Properties.Settings.Default.PropertyChanged += ComponentNumberSettings_PropertyChanged;
            ralroto.Services.Account.WorkingAccountService.Current.Changed += WorkingAccount_Changed;
            LoadComponentNumberRegistry();
        }

        private void StopComponentNumberMarks()
        {
            ComponentNumberRegistryCache.Current.Changed -= ComponentNumberRegistry_Changed;
            ralroto.Properties.Settings.Default.PropertyChanged -= ComponentNumberSettings_PropertyChanged;
            ralroto.Services.Account.WorkingAccountService.Current.Changed -= WorkingAccount_Changed;
        }

        private void WorkingAccount_Changed(object sender, EventArgs e)
        {
            // Queued with BeginInvoke, so the reload runs on the form's thread whatever thread
            // raised the event.
            BeginInvoke(new Action(LoadComponentNumberRegistry));
        }

        private async void LoadComponentNumberRegistry()
        {
            // No reload is started while the numbers window is open.
            if (componentNumbersPresenter.IsOpen) return;

            try
            {
                Services.Chat.ChatOperationResult<bool> result =
                    await ComponentNumberRegistryCache.Current
                    .RefreshWorkingAccountAsync(System.Threading.CancellationToken.None);
                // Failures, whether returned or thrown, are only traced as warnings and are not
                // shown to the user.
                if (result.IsSuccessful) return;
                System.Diagnostics.Trace.TraceWarning(
                    "[COMPNUMMAIN-001] Number registry was not loaded for table highlighting (" +
                    result.ErrorCode + "): " + result.ErrorMessage);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceWarning(
                    "[COMPNUMMAIN-002] Number registry loading failed (" + exception.GetType().Name + "): " + exception.Message);
            }
        }

        private void ComponentNumberRegistry_Changed(object sender, EventArgs e)
        {
            ScheduleComponentNumberMarks();
        }

        private void ComponentNumberSettings_PropertyChanged(
            object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to component_number_model_property reschedule the marks; other settings
            // are ignored.
            if (e.PropertyName != nameof(ralroto.Properties.Settings.component_number_model_property)) return;
            ScheduleComponentNumberMarks();
        }

        private void ScheduleComponentNumberMarks()
        {
            // Apply is always queued, so it runs on the form's thread after the current event
            // handler returns.
            BeginInvoke(new Action(MainTableComponentNumberMarkService.Apply));
        }
    }
}
