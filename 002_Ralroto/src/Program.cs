/*
 * Runs the command-line entry point and then the single-instance desktop window. Main first offers
 * the arguments to a chain of command-line handlers, and the first one that claims them supplies
 * the exit code. Otherwise a signals object either forwards the arguments to an instance that is
 * already running, or hosts the WPF main window with automation and add-ins. Add-ins start after
 * the first render and shut down once the window closes. When the form asks for a restart, a new
 * process is started with the same arguments after the signals object is disposed.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Windows.Controls.Ribbon;
using System.Windows;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Markup;
using ralroto.Services;
using ralroto.Services.Access;
using ralroto.Services.AddIns;
using ralroto.Services.Automation;
using ralroto.Services.Automation.Setup;
using ralroto.Services.Chat;
using ralroto.Services.Diagnostics;
using ralroto.Services.Localization;
using ralroto.Services.SolidWorks;
using ralroto.Services.StandardProducts;
using ralroto.Services.TaskPlanner;
using ralroto.Forms.Common;
using ralroto.Forms.Main;

namespace ralroto
{
    static class Program
    {
        /// <summary>
        /// The UI thread must be single-threaded apartment for the WPF and Windows Forms
        /// components.
        /// </summary>
        [STAThread]
        private static int Main(string[] arguments)
        {
            // With exactly this flag and a path, the supported desktop tool names are written as
            // JSON to that path, and the program exits before any UI setup.
            if (arguments.Length == 2 && arguments[0] == "--export-desktop-tool-names")
            {
                System.IO.File.WriteAllText(
                    arguments[1],
                    AutomationJson.Serialize(ChatDesktopToolService.GetSupportedToolNames()));
                return 0;
            }

            int exitCode;
            // Each handler either takes the arguments and returns its exit code, or passes them
            // on. Later handlers are not consulted once one succeeds.
            if (AiIntegrationSetupService.TryExecute(arguments, out exitCode))
            {
                return exitCode;
            }

            if (SolidWorksAddInMachineRegistrationService.TryExecute(arguments, out exitCode))
            {
                return exitCode;
            }

            if (StandardProductsCatalogApplication.TryExecute(arguments, out exitCode))
            {
                return exitCode;
            }

            if (ralroto.Services.AddIns.AddInValidationService.TryExecute(arguments, out exitCode))
            {
                return exitCode;
            }

            RunDesktopApplication(arguments);
            return 0;
        }

        private static void RunDesktopApplication(string[] arguments)
        {
            bool restartRequested;
            using (MainWindowSignals signals = MainWindowSignals.Create())
            {
                // The running instance receives these arguments, and this process exits without
                // opening a window.
                if (signals.IsAnotherInstanceRunning)
                {
                    signals.SetActivationRequest(arguments);
                    return;
                }

                restartRequested = RunDesktopWindow(arguments, signals);
            }

            // The restart is launched only after the using block ends, so the signals object has
            // already been disposed by then.
            if (restartRequested)
            {
                StartNewApplicationInstance(arguments);
            }
        }

        private static bool RunDesktopWindow(
            string[] arguments,
            MainWindowSignals signals)
        {
            // The crash handler and localization are set up before any window or add-in code runs.
            DiagnosticCrashHandler.Initialize();
            LocalizationService.Current.Initialize();
            UpdateInstalledSolidWorksAddIn();
            DesktopAccessService.Current.StartAutomaticRefresh();
            TaskPlannerStatusService.Current.Start();
            bool isAddInSafeMode = AddInHostService.IsSafeModeRequested(arguments);
            AddInFolders.SetAdditionalRoots(AddInHostService.GetAdditionalRoots(arguments));
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            var application = new System.Windows.Application
            {
                ShutdownMode = ShutdownMode.OnMainWindowClose
            };
            // Application resources are loaded before MainForm is constructed, so the window can
            // use them when it is built.
            application.Resources = (ResourceDictionary)System.Windows.Application.LoadComponent(new Uri(
                "/RALROTO;component/src/Forms/TaskPlanner/TaskPlannerResources.xaml", UriKind.Relative));
            application.DispatcherUnhandledException +=
                DiagnosticCrashHandler.HandleDispatcherException;
            TextFieldContextMenu.Register();
            var mainForm = new MainForm();
            // These flags are recognized anywhere in the argument list, not only in the first
            // position.
            mainForm.ShouldOfferActiveAssemblyLoad =
                Array.IndexOf(arguments, "--offer-active-assembly") >= 0;
            mainForm.ShouldStartScreenshotShare =
                Array.IndexOf(arguments, "--share-screenshot") >= 0;
            application.MainWindow = mainForm;
            DesktopWindowLayoutService.StartAutomaticFormLayoutPersistence(mainForm);
            RunMainWindow(application, mainForm, signals, isAddInSafeMode);

            return mainForm.IsRestartRequested;
        }

        private static void RunMainWindow(
            System.Windows.Application application,
            MainForm mainForm,
            MainWindowSignals signals,
            bool isAddInSafeMode)
        {
            // Automation starts right away, but its readiness check reports false until
            // ContentRendered sets this flag to 1. Volatile access is used because the check can
            // run on another thread.
            int ready = 0;
            using (var automationHost = new DesktopAutomationHost(
                mainForm,
                () => Volatile.Read(ref ready) != 0))
            {
                signals.SetActivationHandlers(
                    mainForm,
                    mainForm.OfferActiveAssemblyLoad,
                    mainForm.StartPendingScreenshotShare);
                automationHost.Start();
                // Add-ins are initialized, and a pending screenshot share is started, only once
                // the window has rendered its content.
                mainForm.ContentRendered += delegate
                {
                    Volatile.Write(ref ready, 1);
                    InitializeAddIns(mainForm, isAddInSafeMode);
                    if (mainForm.ShouldStartScreenshotShare)
                    {
                        mainForm.StartPendingScreenshotShare();
                    }
                };
                // Run returns when the main window closes, because ShutdownMode is
                // OnMainWindowClose. Add-ins are shut down after that, before the automation host
                // is disposed.
                application.Run(mainForm);
                ShutdownAddIns();
            }
        }

        /// <summary>
        /// Add-in start-up and shutdown failures are only traced, so they neither stop the window
        /// nor crash the process on exit.
        /// </summary>
        private static void InitializeAddIns(MainForm mainForm, bool isSafeMode)
        {
            try
            {
                AddInHostService.Current.Initialize(mainForm, isSafeMode);
            }
            catch (Exception exception)
            {
                Trace.TraceError(
                    "[ADDINHOST-080] Add-ins were not initialized: " + exception);
            }
        }

        private static void ShutdownAddIns()
        {
            try
            {
                AddInHostService.Current.Shutdown();
            }
            catch (Exception exception)
            {
                Trace.TraceError(
                    "[ADDINHOST-081] Add-ins were not disconnected: " + exception);
            }
        }

        private static void StartNewApplicationInstance(string[] arguments)
        {
            try
            {
                // The new process's handle is disposed at once without waiting for it. Failures of
                // the listed kinds are traced instead of being thrown.
                using (var currentProcess = Process.GetCurrentProcess())
                using (Process process = Process.Start(new ProcessStartInfo(
                    currentProcess.MainModule.FileName,
                    string.Join(" ", arguments.Select(QuoteArgument)))
                {
                    UseShellExecute = false
                }))
                {
                }
            }
            catch (Exception exception) when (
                exception is Win32Exception ||
                exception is InvalidOperationException ||
                exception is NotSupportedException)
            {
                Trace.TraceError("[PROGRAM-001] RALROTO was not restarted: " + exception.Message);
            }
        }

        /// <summary>
        /// Quotes a command-line argument using Windows quoting rules.
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            // Trailing backslashes are doubled so that the closing quote is not read as escaped.
            // For example, C:\dir\ becomes "C:\dir\\". A null argument becomes "".
            string value = argument ?? "";
            int trailingSlashes = value.Length - value.TrimEnd('\\').Length;
            return "\"" + value + new string('\\', trailingSlashes) + "\"";
        }

        private static void UpdateInstalledSolidWorksAddIn()
        {
            var updater = new SolidWorksAddInInstallationService();
            updater.UpdateInstalledAddIn();
        }
    }
}
