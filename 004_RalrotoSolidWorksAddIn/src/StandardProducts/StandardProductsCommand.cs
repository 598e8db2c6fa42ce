/*
 * Opens the standard products catalog from SolidWorks. If a running catalog has created the named
 * activation event, the command signals that event to bring the catalog forward. Otherwise it
 * resolves the application path from the add-in folder and starts a new process with the catalog
 * argument. Expected start failures are logged with a code and shown to the user in a SolidWorks
 * message box.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

using Ralroto.SolidWorksAddIn;

namespace Ralroto.SolidWorksAddIn.StandardProducts
{
    internal sealed class StandardProductsCommand
    {
        /// <summary>
        /// Passing -1 to AllowSetForegroundWindow lets any process take the foreground, so the
        /// signalled catalog can raise its own window.
        /// </summary>
        private const int AllowAnyProcess = -1;

        private readonly SldWorks _application;

        [DllImport("user32.dll")]
        private static extern bool AllowSetForegroundWindow(int processId);

        public StandardProductsCommand(SldWorks application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
        }

        public void ShowCatalog()
        {
            try
            {
                // When an existing instance was signalled, no second process is started.
                if (IsOpenCatalogActivated())
                {
                    return;
                }

                string applicationPath = AddInHostApplication.GetPath(GetAddInFolder());

                // An empty path is treated as no application available, so the user gets a warning
                // instead of a start attempt.
                if (applicationPath.Length == 0)
                {
                    ShowApplicationNotFoundMessage();
                    return;
                }

                StartCatalog(applicationPath);
            }
            catch (Exception exception) when (IsExpectedStartException(exception))
            {
                // Only the exception type name is logged, not its message.
                AddInDiagnosticsLog.WriteError("STDPRODCMD-002", "The standard products catalog was not started: " + exception.GetType().FullName);
                ShowMessage("[STDPRODCMD-002] The RALROTO standard products catalog could not be started. See the RALROTO Add-in diagnostics log.");
            }
        }

        private static bool IsOpenCatalogActivated()
        {
            EventWaitHandle? activationEvent = GetActivationEvent();

            if (activationEvent is null)
            {
                return false;
            }

            using (activationEvent)
            {
                // Foreground permission is granted before the event is set, so the catalog may
                // already be allowed to activate its window when it wakes.
                AllowSetForegroundWindow(AllowAnyProcess);
                // Set reports whether signalling succeeded. A false result makes ShowCatalog fall
                // through to starting a new process.
                return activationEvent.Set();
            }
        }

        private static EventWaitHandle? GetActivationEvent()
        {
            try
            {
                // TryOpenExisting returns false when no catalog has created this event in the
                // session's Local namespace.
                return EventWaitHandle.TryOpenExisting("Local\\RALROTO.StandardProductsCatalog", out EventWaitHandle? handle)
                    ? handle
                    : null;
            }
            catch (Exception exception) when (exception is UnauthorizedAccessException || exception is SecurityException)
            {
                // Access errors are handled the same way as a catalog that is not running.
                return null;
            }
        }

        private static void StartCatalog(string applicationPath)
        {
            // With UseShellExecute false, the executable is launched directly, and its own folder
            // becomes the working directory.
            ProcessStartInfo startInfo = new ProcessStartInfo(applicationPath, "--standard-products")
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(applicationPath)
            };

            // The returned Process is disposed at once. This only releases the handle and does not
            // wait for or end the catalog.
            using (Process.Start(startInfo)!)
            {
            }
        }

        private static string GetAddInFolder()
        {
            return Path.GetDirectoryName(typeof(StandardProductsCommand).Assembly.Location)!;
        }

        private void ShowApplicationNotFoundMessage()
        {
            AddInDiagnosticsLog.WriteWarning("STDPRODCMD-001", "The path to the RALROTO application is not available to the add-in.");
            ShowMessage("[STDPRODCMD-001] RALROTO was not found. Reinstall the add-in from RALROTO (Additional → Add-ins) and try again.");
        }

        private void ShowMessage(string message)
        {
            _application.SendMsgToUser2(message, (int)swMessageBoxIcon_e.swMbStop, (int)swMessageBoxBtn_e.swMbOk);
        }

        /// <summary>
        /// Only these exception types are caught in ShowCatalog. Any other exception propagates to
        /// the caller.
        /// </summary>
        private static bool IsExpectedStartException(Exception exception)
        {
            return exception is Win32Exception
                || exception is IOException
                || exception is UnauthorizedAccessException
                || exception is SecurityException
                || exception is ObjectDisposedException
                || exception is InvalidOperationException
                || exception is COMException;
        }
    }
}
