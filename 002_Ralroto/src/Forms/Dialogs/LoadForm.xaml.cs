/*
 * Progress window for long loads, fed from two directions. Callers use UpdateMessage,
 * UpdateProgress, AddError and CloseProgress, each of which re-posts itself to the UI thread when
 * called from another thread. A 100 ms timer also polls AppServices.load_process for the value,
 * maximum and cancel flag. Cancelling from the button or the close box sets that shared flag,
 * disables the button and raises CancelRequested once. After that the window closes only through
 * CloseProgress or Dispose. Configure resets everything for a new run.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using ralroto.Forms.Common;
using ralroto.Forms.Main;

namespace ralroto.Forms.Dialogs
{
    public partial class LoadForm : DesktopWindow
    {
        /// <summary>
        /// Floor for the bar maximum, so a maximum of 0 or less is shown as 1.
        /// </summary>
        private const int MinimumMaximum = 1;
        private readonly string _cancelText;
        private readonly string _defaultMessage;
        private readonly DispatcherTimer progressTimer = new DispatcherTimer();
        private readonly ObservableCollection<string> _errors = new ObservableCollection<string>();
        /// <summary>
        /// Null while the default message is shown, so ApplyLocalization restores only a caller's
        /// own message.
        /// </summary>
        private string _message;
        /// <summary>
        /// Set only by CloseProgress; OnProgressClosing lets the window close only when this is
        /// true.
        /// </summary>
        private bool _closeRequested;

        public LoadForm()
        {
            InitializeComponent();
            progressTimer.Interval = TimeSpan.FromMilliseconds(100);
            progressTimer.Tick += UpdateLegacyProgress;
            // Stopping the timer on close ends the polling of the shared load state.
            Closed += (a, b) => progressTimer.Stop();
            _cancelText = GetText("button_cancel.Text", "Cancel");
            _defaultMessage = GetText("labelMessage.Text", labelMessage.Text);
            ErrorList.ItemsSource = _errors;
            Configure(MinimumMaximum);
        }

        public event EventHandler CancelRequested;

        public bool IsCancelRequested { get; private set; }

        public void Configure(int maximum)
        {
            // Clears the cancel state as well, so a window reused after a cancel can be cancelled
            // again.
            IsCancelRequested = false;
            button_cancel.IsEnabled = true;
            button_cancel.Content = _cancelText;
            UpdateMessage(_defaultMessage);
            UpdateProgress(0, maximum);
            ClearErrors();
            progressTimer.Start();
        }

        public override void ApplyLocalization()
        {
            base.ApplyLocalization();
            if (_message != null)
                labelMessage.Text = _message;
            UpdateErrorHeader();
        }

        public void UpdateMessage(string message)
        {
            if (IsClosed)
                return;
            if (!Dispatcher.CheckAccess())
            {
                // BeginInvoke queues the update and returns before it runs.
                Dispatcher.BeginInvoke(new Action<string>(UpdateMessage), message);
                return;
            }

            // A blank message, or one equal to the default, is stored as null.
            _message = string.IsNullOrWhiteSpace(message) || message == _defaultMessage
                ? null
                : message;
            labelMessage.Text = _message ?? _defaultMessage;
        }

        public void UpdateProgress(int value, int maximum)
        {
            if (IsClosed)
                return;
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<int, int>(UpdateProgress), value, maximum);
                return;
            }

            // For example, UpdateProgress(7, 0) shows "1 / 1", and UpdateProgress(-3, 10) shows "0
            // / 10".
            int safeMaximum = GetSafeMaximum(maximum);
            int safeValue = GetSafeValue(value, safeMaximum);
            progressBar1.Maximum = safeMaximum;
            progressBar1.Value = safeValue;
            labelProgress.Text = safeValue + " / " + safeMaximum;
        }

        public void CloseProgress()
        {
            if (IsClosed)
                return;
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(CloseProgress));
                return;
            }

            // Set before Close so OnProgressClosing lets this close through.
            _closeRequested = true;
            progressTimer.Stop();
            Close();
        }

        public override void Dispose()
        {
            // Disposing only closes the window through the same marshalled path.
            CloseProgress();
        }

        private static int GetSafeMaximum(int maximum)
        {
            return maximum > MinimumMaximum ? maximum : MinimumMaximum;
        }

        private static int GetSafeValue(int value, int maximum)
        {
            if (value < 0)
                return 0;
            return value > maximum ? maximum : value;
        }

        private void RequestCancellation(object sender, RoutedEventArgs e)
        {
            RequestCancel();
        }

        private void UpdateLegacyProgress(object sender, EventArgs e)
        {
            UpdateProgress(
                AppServices.load_process.value,
                AppServices.load_process.maximum);
            // A cancel set elsewhere is shown on the button, and the completion check is skipped.
            if (AppServices.load_process.cancel)
            {
                MarkCancelRequested();
                if (AppServices.IsLegacyProgressDialogActive())
                    AppServices.CloseLegacyProgressDialog();
                return;
            }

            if (AppServices.IsLegacyProgressComplete())
                AppServices.CloseLegacyProgressDialog();
        }

        private void OnProgressClosing(object sender, CancelEventArgs e)
        {
            if (_closeRequested)
                return;

            // A close the user starts is turned into a cancel request, and the window stays open
            // until CloseProgress runs.
            e.Cancel = true;
            RequestCancel();
        }

        private void RequestCancel()
        {
            // This guard means the event fires once per run, until Configure clears the flag.
            if (IsCancelRequested)
                return;

            AppServices.load_process.cancel = true;
            MarkCancelRequested();
            CancelRequested?.Invoke(this, EventArgs.Empty);
        }

        private void MarkCancelRequested()
        {
            IsCancelRequested = true;
            button_cancel.IsEnabled = false;
            button_cancel.Content = GetText("CancelingButtonText", "Canceling...");
        }

        public void AddError(string message)
        {
            if (IsClosed)
                return;
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<string>(AddError), message);
                return;
            }

            // Null is stored as an empty string, and the list scrolls to the newest error.
            _errors.Add(message ?? "");
            ErrorPanel.Visibility = Visibility.Visible;
            UpdateErrorHeader();
            ErrorList.ScrollIntoView(_errors[_errors.Count - 1]);
        }

        private void ClearErrors()
        {
            _errors.Clear();
            ErrorPanel.Visibility = Visibility.Collapsed;
        }

        private void UpdateErrorHeader()
        {
            labelErrors.Text = string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                GetText("ErrorCountText", "Errors: {0}"),
                _errors.Count);
        }
    }
}
