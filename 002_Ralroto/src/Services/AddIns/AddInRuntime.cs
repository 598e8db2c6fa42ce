/*
 * Wraps one loaded add-in instance and runs every call into it on the UI thread, counting
 * failures. Connect, Disconnect, command clicks and raised events all go through RunGuarded.
 * RunGuarded catches exceptions, logs them, saves the failure through the hooks and shows an error
 * dialog. Three failures in a row, or any failure during Connect, set the state to Failed. The
 * add-in then stays disabled until restart: it is disconnected, its commands are cleared and its
 * host resources are released. A successful call resets the count and clears any saved failure.
 * AddInRuntimeHooks supplies the thread check, the dialog and the catalog persistence, and a
 * different set can be assigned per runtime.
 */
using System;
using System.Windows.Threading;
using Ralroto.AddIn;
using ralroto.Models.AddIns;

namespace ralroto.Services.AddIns
{
    /// <summary>
    /// State changes are announced through StateChanged, which AddInCommandCatalog uses to refresh
    /// menus.
    /// </summary>
    internal sealed class AddInRuntime
    {
        /// <summary>
        /// The count is reset by every successful call, so it counts consecutive failures. For
        /// example, fail, fail, succeed leaves 0, while fail, fail, fail disables the add-in.
        /// </summary>
        public const int FailureThreshold = 3;
        internal const string ConnectOperation = "Connect";
        internal const string DisconnectOperation = "Disconnect";

        private const string DefaultFailureCode = "ADDINHOST-002";
        private const string DisabledFailureCode = "ADDINHOST-003";

        public AddInRuntime(AddInRecord record, IRalrotoAddIn instance, System.Reflection.Assembly assembly)
        {
            this.Record = record ?? throw new ArgumentNullException("record");
            this.Instance = instance ?? throw new ArgumentNullException("instance");
            this.Assembly = assembly;

            this.Commands = new AddInCommandRegistry(record.Id);
            this.Log = new AddInLog(AddInFolders.GetDataFolder(record.Folder), record.Id);
            // Starting with a failure already saved in the record makes the first successful call
            // clear it in the catalog.
            this.hasStoredFailure = record.FailureCount > 0 || !string.IsNullOrEmpty(record.LastError);
        }

        public AddInRecord Record { get; }

        public string Id
        {
            get { return Record.Id; }
        }

        public IRalrotoAddIn Instance { get; }

        public System.Reflection.Assembly Assembly { get; }

        public string LastError { get; internal set; } = "";

        public AddInRuntimeState State
        {
            get { return state; }
            internal set
            {
                // Assigning the same state again raises no StateChanged, so listeners are not
                // refreshed for nothing.
                if (state == value)
                {
                    return;
                }

                state = value;
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int FailureCount { get; internal set; }

        public AddInCommandRegistry Commands { get; }

        internal AddInLog Log { get; }

        internal AddInHost Host { get; set; }

        internal AddInRuntimeHooks Hooks { get; set; } = AddInRuntimeHooks.Default;

        internal event EventHandler StateChanged;

        /// <summary>
        /// Returns false when the add-in is Failed, without calling the action, or when the action
        /// threw. Returns true after the action completes.
        /// </summary>
        public bool Run(string operation, Action action)
        {
            return RunGuarded(operation, action, false);
        }

        internal void RaiseEvent(string eventName, EventHandler handler, object sender)
        {
            // Events are dropped for a runtime that is not connected, including one that failed,
            // so handlers from a disconnected add-in never run.
            if (handler == null || State != AddInRuntimeState.Connected)
            {
                return;
            }

            Run("event " + eventName, delegate
            {
                handler(sender, EventArgs.Empty);
            });
        }

        internal void RecordFailure(string operation, Exception exception)
        {
            RecordFailure(operation, exception, false);
        }

        private bool RunGuarded(string operation, Action action, bool isFatal)
        {
            // The thread check comes first, so a call from another thread throws AddInException
            // even when the action is null.
            EnsureUiThread();

            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            if (State == AddInRuntimeState.Failed)
            {
                return false;
            }

            try
            {
                action();
            }
            catch (Exception ex)
            {
                // Exceptions from the add-in never reach the caller. RecordFailure turns them into
                // a logged failure and perhaps a disable.
                RecordFailure(operation, ex, isFatal);
                return false;
            }

            ClearFailureAfterSuccess();
            return true;
        }

        private void EnsureUiThread()
        {
            if (Hooks.IsUiThread())
            {
                return;
            }

            throw new AddInException(
                "ADDINHOST-001",
                "Add-in code must run on the RALROTO UI thread; use IUiServices.Invoke from other threads.");
        }

        internal bool Connect()
        {
            if (Host == null)
            {
                throw new InvalidOperationException("[ADDINHOST-007] The add-in host is not created.");
            }

            if (State == AddInRuntimeState.Connected)
            {
                return true;
            }

            // Connect is run as fatal, so any exception from Instance.Connect disables the add-in
            // at once rather than counting toward three. A Failed runtime returns false here
            // without calling the add-in.
            if (!RunGuarded(ConnectOperation, delegate { Instance.Connect(Host); }, true))
            {
                return false;
            }

            State = AddInRuntimeState.Connected;
            return true;
        }

        /// <summary>
        /// Switches a connected add-in off for this session; Connect starts it again. A throwing
        /// Disconnect counts as a failure like any other call.
        /// </summary>
        internal void Disconnect()
        {
            if (State != AddInRuntimeState.Connected)
            {
                return;
            }

            RunGuarded(DisconnectOperation, delegate { Instance.Disconnect(); }, false);
            // A failure that reached the threshold has already disabled the add-in and released
            // its resources.
            if (State == AddInRuntimeState.Failed)
            {
                return;
            }

            // Reached also when Disconnect threw but stayed below the threshold. The commands and
            // resources are still released and the state becomes Disconnected.
            ReleaseHostResources();
            State = AddInRuntimeState.Disconnected;
        }

        private void ReleaseHostResources()
        {
            // Clearing raises the registry's Changed event, so the catalog drops the add-in's
            // commands.
            Commands.Clear();

            if (Host != null)
            {
                Host.ReleaseResources();
            }
        }

        internal void Shutdown()
        {
            if (State != AddInRuntimeState.Connected)
            {
                return;
            }

            // The backing field is set directly, so no StateChanged is raised while the
            // application closes. It is set before the call, so the runtime is already
            // Disconnected if Disconnect throws.
            state = AddInRuntimeState.Disconnected;

            try
            {
                // An exception here is logged and saved, but it is not counted, shows no dialog
                // and does not disable the add-in.
                Instance.Disconnect();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(
                    "[ADDINHOST-008] " + Id + " Disconnect at exit: " + ex);
                Log.AppendError(
                    "ADDINHOST-008",
                    "Disconnect failed while RALROTO was closing.",
                    ex);
                CallCatalog(delegate
                {
                    Hooks.SetFailure(Id, GetFailureMessage(DisconnectOperation, ex));
                });
            }
        }

        private void RecordFailure(string operation, Exception exception, bool isFatal)
        {
            string message = GetFailureMessage(operation, exception);

            FailureCount++;
            LastError = message;
            hasStoredFailure = true;

            System.Diagnostics.Trace.TraceError(
                "[ADDINHOST-002] " + Id + " " + operation + ": " + exception);
            Log.AppendError(DefaultFailureCode, operation + " failed.", exception);
            // Saving is wrapped, so an error in the catalog service is only traced and cannot
            // interrupt the failure handling.
            CallCatalog(delegate
            {
                Hooks.SetFailure(Id, message);
            });

            // A runtime that is already Failed still gets the failure logged and saved, but no
            // second disable or dialog.
            if (State == AddInRuntimeState.Failed)
            {
                return;
            }

            if (isFatal || FailureCount >= FailureThreshold)
            {
                DisableUntilRestart(operation, message);
                return;
            }

            ShowFailureDialog(GetErrorCode(exception), message, false);
        }

        private void DisableUntilRestart(string operation, string message)
        {
            // When the Connect operation fails, Instance.Connect may already have run in part, so
            // Disconnect is still called. After a failed Disconnect, the add-in is not asked to
            // disconnect a second time. Other operations disconnect only when the runtime was
            // connected.
            bool shouldDisconnect =
                operation != DisconnectOperation
                && (operation == ConnectOperation || State == AddInRuntimeState.Connected);

            // The state is set before the quiet disconnect, so StateChanged fires and later Run
            // calls are refused even while Disconnect is running.
            State = AddInRuntimeState.Failed;

            if (shouldDisconnect)
            {
                DisconnectQuietly();
            }

            ReleaseHostResources();

            System.Diagnostics.Trace.TraceWarning(
                "[ADDINHOST-003] " + Id + " is disabled until restart after "
                + FailureCount + " failure(s).");
            ShowFailureDialog(
                DisabledFailureCode,
                message + System.Environment.NewLine + System.Environment.NewLine
                + "The add-in is disabled until RALROTO restarts.",
                true);
        }

        private void DisconnectQuietly()
        {
            try
            {
                // Failures here are logged only. They do not go through RecordFailure, so they are
                // not counted and show no dialog.
                Instance.Disconnect();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(
                    "[ADDINHOST-004] " + Id + " Disconnect: " + ex);
                Log.AppendError(
                    "ADDINHOST-004",
                    "Disconnect failed while the add-in was being disabled.",
                    ex);
            }
        }

        private void ClearFailureAfterSuccess()
        {
            FailureCount = 0;

            if (!hasStoredFailure)
            {
                return;
            }

            hasStoredFailure = false;
            LastError = "";
            CallCatalog(delegate
            {
                Hooks.ClearFailure(Id);
            });
        }

        private void ShowFailureDialog(string errorCode, string description, bool isFinal)
        {
            // isDialogShown is true only while Hooks.ShowError is running. A non-final failure
            // reported during that time is skipped, but a final "disabled" dialog is always shown.
            if (isDialogShown && !isFinal)
            {
                return;
            }

            bool wasShown = isDialogShown;
            isDialogShown = true;
            try
            {
                Hooks.ShowError(errorCode, description);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning(
                    "[ADDINHOST-006] The add-in error dialog was not shown: " + ex.Message);
            }
            finally
            {
                // The flag is restored rather than left true, so a later failure can show its own
                // dialog once the current one returns.
                isDialogShown = wasShown;
            }
        }

        private void CallCatalog(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning(
                    "[ADDINHOST-005] The add-in state of " + Id + " was not saved: " + ex.Message);
            }
        }

        private string GetFailureMessage(string operation, Exception exception)
        {
            return "Add-in \"" + Record.DisplayName + "\" failed in " + operation + ": "
                + GetExceptionText(exception);
        }

        internal static string GetExceptionText(Exception exception)
        {
            Exception current = exception;
            // Unwraps reflection and aggregate wrappers. For example, a TargetInvocationException
            // around an InvalidOperationException("x") gives "InvalidOperationException: x".
            while ((current is System.Reflection.TargetInvocationException
                || current is AggregateException)
                && current.InnerException != null)
            {
                current = current.InnerException;
            }

            if (current == null)
            {
                return "Unknown error.";
            }
            // AddInException messages are shown without the type name prefix.
            if (current is AddInException)
            {
                return current.Message;
            }

            return current.GetType().Name + ": " + current.Message;
        }

        private static string GetErrorCode(Exception exception)
        {
            var addInException = exception as AddInException;
            // Any other exception type, or an AddInException with an empty code, falls back to
            // ADDINHOST-002.
            if (addInException != null && addInException.ErrorCode.Length > 0)
            {
                return addInException.ErrorCode;
            }

            return DefaultFailureCode;
        }

        /// <summary>
        /// Every runtime starts Disconnected until Connect succeeds.
        /// </summary>
        private AddInRuntimeState state = AddInRuntimeState.Disconnected;

        /// <summary>
        /// Set only while a failure dialog is being shown, as a guard against nested dialogs.
        /// </summary>
        private bool isDialogShown;
        /// <summary>
        /// True when a failure is saved in the catalog that the next success must clear.
        /// </summary>
        private bool hasStoredFailure;
    }

    internal sealed class AddInRuntimeHooks
    {
        /// <summary>
        /// A single shared instance that each runtime uses unless its Hooks property is replaced.
        /// SetFailure and ClearFailure go through AddInCatalogService.Current each time they are
        /// called.
        /// </summary>
        public static readonly AddInRuntimeHooks Default = new AddInRuntimeHooks
        {
            IsUiThread = AddInUiServices.IsCurrentThreadUi,
            ShowError = AddInUiServices.ShowErrorDialog,
            SetFailure = delegate(string id, string message)
            {
                AddInCatalogService.Current.SetFailure(id, message);
            },
            ClearFailure = delegate(string id)
            {
                AddInCatalogService.Current.ClearFailure(id);
            }
        };

        public Func<bool> IsUiThread { get; set; }

        public Action<string, string> ShowError { get; set; }

        public Action<string, string> SetFailure { get; set; }

        public Action<string> ClearFailure { get; set; }
    }
}
