/*
 * Runs an asynchronous operation behind a modal wait window and returns its result to the caller
 * synchronously. Run starts the operation with the dialog's cancellation token and hands the task
 * to WaitFor, which shows the window only while the task is unfinished. A continuation closes the
 * window when the task ends. Cancel or close attempts only request cancellation.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ralroto.Forms.Common;
using ralroto.Services;

namespace ralroto.Forms.Dialogs
{
    internal partial class WaitDialog : DesktopWindow
    {
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private Task _operation;

        public WaitDialog(string message)
        {
            InitializeComponent();
            MessageTextBlock.Text = message ?? "";
        }

        public CancellationToken CancellationToken
        {
            get { return _cancellation.Token; }
        }

        public static T Run<T>(Window owner, string message,
            Func<CancellationToken, Task<T>> operation)
        {
            if (operation == null)
                throw new ArgumentNullException(nameof(operation));

            using (WaitDialog dialog = new WaitDialog(message))
            {
                // The operation starts before the window exists on screen, so a task that finishes
                // synchronously never shows it.
                Task<T> task = operation(dialog.CancellationToken);
                return dialog.WaitFor(task, owner);
            }
        }

        public T WaitFor<T>(Task<T> operation, Window owner)
        {
            if (operation == null)
                throw new ArgumentNullException(nameof(operation));

            if (!operation.IsCompleted)
                ShowUntilCompleted(operation, owner);

            // GetResult rethrows the original exception rather than an AggregateException.
            if (operation.IsFaulted)
                return operation.GetAwaiter().GetResult();

            // A cancelled task returns default(T), such as null or 0, instead of throwing.
            if (operation.Status != TaskStatus.RanToCompletion)
                return default(T);

            return operation.Result;
        }

        private void ShowUntilCompleted(Task operation, Window owner)
        {
            _operation = operation;
            CloseWhenCompleted();

            Cursor previousCursor = Mouse.OverrideCursor;
            // Clears any busy cursor while the dialog is up; the previous cursor is restored after
            // the dialog ends, even on failure.
            Mouse.OverrideCursor = null;
            try
            {
                WpfWindowService.ShowDialog(this, owner);
            }
            finally
            {
                Mouse.OverrideCursor = previousCursor;
            }
        }

        private void CloseWhenCompleted()
        {
            // The continuation runs on a pool thread, so the close is marshalled to the window's
            // dispatcher.
            _operation.ContinueWith(delegate
            {
                Dispatcher.BeginInvoke(new Action(CloseIfOpen));
            }, TaskScheduler.Default);
        }

        private void CloseIfOpen()
        {
            if (!IsClosed)
                Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            RequestCancellation();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (_operation != null && !_operation.IsCompleted)
            {
                // Closing is refused while the task runs, and the completion continuation closes
                // the window afterwards.
                e.Cancel = true;
                RequestCancellation();
            }

            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            RequestCancellation();
            _cancellation.Dispose();
            base.OnClosed(e);
        }

        private void RequestCancellation()
        {
            // Returning early keeps repeated requests from cancelling twice or touching the button
            // again.
            if (_cancellation.IsCancellationRequested)
                return;

            _cancellation.Cancel();
            CancelButton.IsEnabled = false;
        }
    }
}
