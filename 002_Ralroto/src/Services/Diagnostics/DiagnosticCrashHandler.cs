/*
 * Hooks the WinForms thread, AppDomain and task-scheduler exception events, and offers each
 * exception to the add-in host first, which may claim it. Unclaimed WinForms and WPF dispatcher
 * exceptions are queued for the next start and shown in a ThreadExceptionDialog. AppDomain
 * exceptions are only queued, with their terminating flag, and unobserved task exceptions are
 * reported in the background. HandleDispatcherException is internal and Initialize does not attach
 * it, so a caller has to subscribe it to a dispatcher.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ralroto.Services.Diagnostics
{
    static class DiagnosticCrashHandler
    {
        private const string UnhandledEventType = "application.unhandled_exception";
        private const string UnobservedTaskEventType = "application.unobserved_task_exception";
        /// <summary>
        /// An int rather than a bool so Interlocked.Exchange can set it atomically. It is never
        /// reset, so the handlers are attached at most once per process.
        /// </summary>
        private static int isInitialized;
        /// <summary>
        /// Blocks a second dispatcher dialog while one is already open.
        /// </summary>
        private static bool isDispatcherDialogShown;

        public static void Initialize()
        {
            // Exchange returns the previous value, so only the first caller sees 0 and subscribes,
            // even when calls race.
            if (System.Threading.Interlocked.Exchange(ref isInitialized, 1) != 0)
            {
                return;
            }

            // CatchException routes UI-thread exceptions to ThreadException instead of the
            // AppDomain handler. WinForms rejects this mode change once a window exists, so
            // Initialize has to run before the first form is created.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += HandleThreadException;
            AppDomain.CurrentDomain.UnhandledException += HandleUnhandledException;
            TaskScheduler.UnobservedTaskException += HandleUnobservedTaskException;
            // Pending uploads start only after every handler is in place.
            DiagnosticReportingService.Current.StartPendingUpload();
        }

        private static void HandleThreadException(object sender, System.Threading.ThreadExceptionEventArgs eventArgs)
        {
            // When an add-in claims the exception, handling stops here: nothing is queued and no
            // dialog appears.
            if (TryHandleAddInException(eventArgs.Exception))
            {
                return;
            }

            DiagnosticReportingService.Current.QueueExceptionForNextStart(
                eventArgs.Exception,
                UnhandledEventType,
                "winforms_thread");
            ShowThreadExceptionDialog(eventArgs.Exception);
        }

        internal static void HandleDispatcherException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs eventArgs)
        {
            if (TryHandleAddInException(eventArgs.Exception))
            {
                eventArgs.Handled = true;
                return;
            }

            DiagnosticReportingService.Current.QueueExceptionForNextStart(
                eventArgs.Exception,
                UnhandledEventType,
                "wpf_dispatcher");
            // Marked handled before the dialog opens, so WPF does not treat the exception as fatal
            // while the user decides.
            eventArgs.Handled = true;
            ShowDispatcherExceptionDialog(eventArgs.Exception);
        }

        private static void HandleUnhandledException(object sender, UnhandledExceptionEventArgs eventArgs)
        {
            // ExceptionObject is typed as object and may hold something other than an Exception,
            // so a new empty Exception is used instead and the calls below never get null.
            Exception exception = eventArgs.ExceptionObject as Exception ?? new Exception();
            if (TryHandleAddInException(exception))
            {
                return;
            }

            // No dialog is shown from this event. The report is only queued, together with
            // IsTerminating.
            DiagnosticReportingService.Current.QueueExceptionForNextStart(
                exception,
                UnhandledEventType,
                "app_domain",
                eventArgs.IsTerminating);
        }

        private static void HandleUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs eventArgs)
        {
            if (TryHandleAddInException(eventArgs.Exception))
            {
                // SetObserved is called only for exceptions an add-in claims; all others are
                // reported but left unobserved.
                eventArgs.SetObserved();
                return;
            }

            // Reported right away in the background, not queued for the next start like the other
            // handlers.
            DiagnosticReportingService.Current.ReportExceptionInBackground(
                eventArgs.Exception,
                UnobservedTaskEventType,
                "task_scheduler");
        }

        private static bool TryHandleAddInException(Exception exception)
        {
            // Any exception from the add-in host is traced by type name and counts as unclaimed,
            // so the original exception is still reported and the handler does not fail partway.
            try
            {
                return Services.AddIns.AddInHostService.Current.TryHandleException(exception);
            }
            catch (Exception handlerException)
            {
                Trace.TraceWarning(
                    "[CRASHDIAG-002] Add-in exception attribution failed: " +
                    handlerException.GetType().Name + ".");
                return false;
            }
        }

        private static void ShowDispatcherExceptionDialog(Exception exception)
        {
            // ShowDialog pumps messages, so a dispatcher exception raised while the dialog is open
            // re-enters here. That exception has already been queued and marked handled; only its
            // dialog is skipped.
            if (isDispatcherDialogShown)
            {
                return;
            }

            isDispatcherDialogShown = true;
            try
            {
                ShowThreadExceptionDialog(exception);
            }
            finally
            {
                // Reset in finally so later exceptions can show a dialog again, even if showing
                // this one threw.
                isDispatcherDialogShown = false;
            }
        }

        private static void ShowThreadExceptionDialog(Exception exception)
        {
            try
            {
                using (ThreadExceptionDialog dialog = new ThreadExceptionDialog(exception))
                {
                    Form activeForm = Form.ActiveForm;
                    // Owned by the active form when there is one, so the dialog stays modal to it;
                    // otherwise it is shown without an owner.
                    if (activeForm == null)
                    {
                        // Abort is the dialog's quit choice. Application.Exit closes the forms,
                        // then Environment.Exit(1) ends the process with exit code 1 without
                        // waiting for the message loop.
                        if (dialog.ShowDialog() == DialogResult.Abort)
                        {
                            Application.Exit();
                            Environment.Exit(1);
                        }
                        return;
                    }

                    if (dialog.ShowDialog(activeForm) == DialogResult.Abort)
                    {
                        Application.Exit();
                        Environment.Exit(1);
                    }
                }
            }
            catch (Exception dialogException)
            {
                // A dialog that cannot be shown is only traced, so no exception escapes back into
                // the event source.
                Trace.TraceWarning(
                    "[CRASHDIAG-001] Could not show exception dialog: " +
                    dialogException.GetType().Name + ".");
            }
        }
    }
}
