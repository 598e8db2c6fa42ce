/*
 * Brings up the standalone RALROTO application from inside the add-in. It first tries to activate
 * a running instance by setting a named event, trying the specific signal name if one is given and
 * then the general one. Only when neither event can be opened does it locate the application from
 * the add-in's folder and start a new process with the launch argument. Start failures of the
 * listed types are logged and reported to the user in a message box.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

namespace Ralroto.SolidWorksAddIn {
    internal sealed class HostApplicationCommand {
        private const int AllowAnyProcess = -1;

        private readonly SldWorks _application;
        private readonly string _signalName;

        public HostApplicationCommand(SldWorks application, string signalName) {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            _signalName = signalName ?? throw new ArgumentNullException(nameof(signalName));
        }

        public void ShowWindow(string launchArgument, string specificSignalName = null) {
            try {
                // When a running instance is signalled, it is activated instead of starting a
                // second process, and the launch argument is not passed to it.
                if (IsOpenWindowActivated(specificSignalName)) {
                    return;
                }

                if (IsOpenWindowActivated(_signalName)) {
                    return;
                }

                string applicationPath = AddInHostApplication.GetPath(GetAddInFolder());

                if (applicationPath.Length == 0) {
                    ShowApplicationNotFoundMessage();
                    return;
                }

                // A null argument is passed as an empty argument string.
                StartApplication(applicationPath, launchArgument ?? string.Empty);
            } catch (Exception error) when (IsExpectedStartException(error)) {
                AddInDiagnosticsLog.WriteError(
                    "HOSTAPPCMD-002",
                    "RALROTO was not started with arguments '" + launchArgument + "': " + error.GetType().FullName);
                ShowMessage("[HOSTAPPCMD-002] RALROTO could not be started. See the RALROTO Add-in diagnostics log.");
            }
        }

        private static bool IsOpenWindowActivated(string signalName) {
            if (string.IsNullOrEmpty(signalName)) {
                return false;
            }

            EventWaitHandle activationEvent = GetActivationEvent(signalName);

            if (activationEvent == null) {
                return false;
            }

            using (activationEvent) {
                // The window to activate belongs to another process, so any process (-1) is
                // allowed to take the foreground before the event is signalled.
                AllowSetForegroundWindow(AllowAnyProcess);
                // True only means the event was signalled. Whether the other window actually
                // appears is not checked.
                return activationEvent.Set();
            }
        }

        private static EventWaitHandle GetActivationEvent(string signalName) {
            try {
                // A missing event means no instance is listening. Access errors are treated the
                // same way, and a new process is started.
                return EventWaitHandle.TryOpenExisting(signalName, out EventWaitHandle activationEvent)
                    ? activationEvent
                    : null;
            } catch (Exception error) when (error is UnauthorizedAccessException || error is SecurityException) {
                return null;
            }
        }

        private static void StartApplication(string applicationPath, string launchArgument) {
            ProcessStartInfo startInfo = new ProcessStartInfo(applicationPath, launchArgument);
            // With shell execution off, the path is started directly as an executable, with the
            // working directory set to the application's folder.
            startInfo.UseShellExecute = false;
            startInfo.WorkingDirectory = Path.GetDirectoryName(applicationPath);

            // Disposing the Process object releases only its handle. The started application keeps
            // running.
            using (Process.Start(startInfo)) {
                // The add-in does not need to wait for the standalone application.
            }
        }

        private static string GetAddInFolder() {
            return Path.GetDirectoryName(typeof(HostApplicationCommand).Assembly.Location);
        }

        private void ShowApplicationNotFoundMessage() {
            AddInDiagnosticsLog.WriteWarning("HOSTAPPCMD-001", "The path to the RALROTO application is not available to the add-in.");
            ShowMessage("[HOSTAPPCMD-001] RALROTO was not found. Reinstall the add-in from RALROTO (Additional → Add-ins) and try again.");
        }

        private void ShowMessage(string message) {
            _application.SendMsgToUser2(
                message,
                (int)swMessageBoxIcon_e.swMbStop,
                (int)swMessageBoxBtn_e.swMbOk);
        }

        private static bool IsExpectedStartException(Exception exception) {
            return exception is Win32Exception
                || exception is IOException
                || exception is UnauthorizedAccessException
                || exception is SecurityException
                || exception is ObjectDisposedException
                || exception is InvalidOperationException
                || exception is COMException;
        }

        [DllImport("user32.dll")]
        private static extern bool AllowSetForegroundWindow(int processId);
    }
}
