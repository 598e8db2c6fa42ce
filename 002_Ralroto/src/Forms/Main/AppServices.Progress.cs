/*
 * Tracks long jobs in the shared load_process state and in at most one WPF progress dialog.
 * Callers go start, then next for each step, then close. Start resets the state and opens the
 * dialog or reuses the open one. Next advances the value and pumps the dispatcher so a cancel
 * click reaches load_process.cancel. Close clears the running flag and drops the dialog. An
 * optional OperationProgress mirrors start, value and stop.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using ralroto.Forms.Dialogs;
using ralroto.Services;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace ralroto.Forms.Main
{
    internal static partial class AppServices
    {
        /// <summary>
        /// The open progress dialog. It is held apart from AppServices' own fields, so AppServices
        /// loads where WPF does not (Mono).
        /// </summary>
        private static class ProgressWindow
        {
            /// <summary>
            /// Null when no dialog is held; a held dialog may already be closed, which IsClosed
            /// tells.
            /// </summary>
            internal static LoadForm Dialog;
        }

        // Progress of long jobs: the dialog shows load_process and sets cancel.

        internal static void progress_bar_start(int maximum, OperationProgress bar = null, IWin32Window owner = null)
        {
            load_process.cancel = false;
            // A maximum of zero or below becomes 1.
            load_process.maximum = Math.Max(1, maximum);
            load_process.value = 0;
            load_process.load_form_is_run = true;
            bar?.Start(load_process.maximum);
            // Without a main window the state is still reset, but no dialog opens.
            if (Application.Current?.MainWindow == null) return;
            if (ProgressWindow.Dialog == null || ProgressWindow.Dialog.IsClosed)
            {
                ProgressWindow.Dialog = new LoadForm();
                WpfWindowService.Show(ProgressWindow.Dialog, owner as Window ?? Application.Current.MainWindow);
            }
            // A reused dialog also gets the new maximum.
            ProgressWindow.Dialog.Configure(load_process.maximum);
        }

        /// <summary>Moves one step on (or to value); false once the user cancelled.</summary>
        internal static bool progress_bar_next_value(OperationProgress bar = null, int value = -1)
        {
            // Zero or below advances by one: value 3 with next() gives 4, and next(bar, 10) jumps
            // to 10.
            load_process.value = value > 0 ? value : load_process.value + 1;
            bar?.SetValue(load_process.value);
            DoEvents();
            // Cancel is read after the pump, so a click handled during DoEvents stops this step.
            return !load_process.cancel;
        }

        internal static void progress_bar_close(OperationProgress bar = null)
        {
            load_process.load_form_is_run = false;
            bar?.Stop();
            CloseLegacyProgressDialog();
        }

        internal static void SetProgressCounter(int value, int maximum)
        {
            load_process.value = value;
            load_process.maximum = Math.Max(1, maximum);
            // The label shows the raw maximum: (0, 0) shows "0 / 0" while load_process keeps 1.
            if (service.tool_strip_status_label_counter != null)
                service.tool_strip_status_label_counter.Text = value + " / " + maximum;
        }

        internal static void SetProgressValue(int maximum, int value)
        {
            load_process.maximum = Math.Max(1, maximum);
            load_process.value = value;
            ProgressWindow.Dialog?.UpdateProgress(value, maximum);
        }

        internal static void SetProgressMessage(string message)
        {
            ProgressWindow.Dialog?.UpdateMessage(message);
        }

        internal static void UpdateProgressMessage(string message)
        {
            SetProgressMessage(message);
            DoEvents();
        }

        internal static void AddProgressError(string message)
        {
            ProgressWindow.Dialog?.AddError(message);
        }

        internal static bool IsLegacyProgressDialogActive()
        {
            return ProgressWindow.Dialog != null && !ProgressWindow.Dialog.IsClosed;
        }

        internal static bool IsLegacyProgressComplete()
        {
            // The running flag is true only between start and close.
            return !load_process.load_form_is_run;
        }

        internal static void CloseLegacyProgressDialog()
        {
            LoadForm dialog = ProgressWindow.Dialog;
            // The field is cleared first, so IsLegacyProgressDialogActive already reports false
            // while the dialog closes.
            ProgressWindow.Dialog = null;
            dialog?.CloseProgress();
        }

        /// <summary>Lets the window draw and take the cancel click during a job on the UI thread.</summary>
        private static void DoEvents()
        {
            // Pumping runs only on the dispatcher's own thread of a running WPF application.
            if (Application.Current == null || !Application.Current.Dispatcher.CheckAccess()) return;
            DispatcherFrame frame = new DispatcherFrame();
            // The Background callback runs after pending input and rendering, so PushFrame handles
            // those and then returns.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }
    }
}
