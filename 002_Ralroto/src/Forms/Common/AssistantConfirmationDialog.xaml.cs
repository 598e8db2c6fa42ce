/*
 * An owned confirmation window for an assistant action, awaited through ConfirmAsync. The outcome
 * lives in a TaskCompletionSource: Approve sets true, Reject sets false, and closing the window by
 * any route sets false. Because TrySetResult ignores later calls, only the first outcome counts.
 * Cancelling the token closes the window on its dispatcher, which completes the task with false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using ralroto.Services;

namespace ralroto.Forms.Common
{
    internal partial class AssistantConfirmationDialog : DesktopWindow
    {
        /// <summary>
        /// RunContinuationsAsynchronously stops the awaiting caller from resuming inline inside
        /// TrySetResult, that is, inside a button handler or OnClosed before Close has finished.
        /// </summary>
        private readonly TaskCompletionSource<bool> completion =
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public AssistantConfirmationDialog(string message)
        {
            InitializeComponent();
            this.MessageText.Text = message;
        }

        public static async Task<bool> ConfirmAsync(System.Windows.Forms.IWin32Window owner,
                                                    string message,
                                                    CancellationToken token)
        {
            using (AssistantConfirmationDialog dialog =
                       new AssistantConfirmationDialog(message)) {
                // Checked before the dialog is shown, so a token that is already cancelled throws
                // without displaying anything.
                token.ThrowIfCancellationRequested();
                ShowOwned(dialog, owner);
                dialog.Activate();
                // The registration is disposed once the task completes, so a later cancellation no
                // longer reaches the dialog.
                using (token.Register(dialog.CancelFromAnyThread))
                    return await dialog.completion.Task;
            }
        }

        private static void ShowOwned(System.Windows.Window dialog,
                                      System.Windows.Forms.IWin32Window owner)
        {
            if (owner is System.Windows.Window wpfOwner) {
                WpfWindowService.Show(dialog, wpfOwner);
            } else {
                WpfWindowService.ShowWithOwnerHandle(dialog, owner.Handle);
            }
        }

        private void Approve(object sender, RoutedEventArgs args)
        {
            this.completion.TrySetResult(true);
            this.Close();
        }

        private void Reject(object sender, RoutedEventArgs args)
        {
            this.completion.TrySetResult(false);
            this.Close();
        }

        protected override void OnClosed(EventArgs args)
        {
            this.completion.TrySetResult(false);
            base.OnClosed(args);
        }

        private void CancelFromAnyThread()
        {
            // The token callback can run on any thread. If the window is already closed or its
            // dispatcher is shutting down, the result is set directly. Otherwise Close is queued
            // on the UI thread, and OnClosed supplies the false result.
            if (this.IsClosed || this.Dispatcher.HasShutdownStarted) {
                this.completion.TrySetResult(false);
            } else {
                this.Dispatcher.BeginInvoke(new Action(delegate {
                    if (!this.IsClosed) {
                        this.Close();
                    }
                }));
            }
        }
    }
}
