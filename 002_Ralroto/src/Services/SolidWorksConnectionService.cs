/*
 * Finds the running SolidWorks API object through the COM running object table, but only when
 * exactly one SLDWORKS process exists. Every attempt returns a result holding the reason, the
 * attempt number, the seconds waited and the process count. Connect first tries the running
 * instance. If no process exists, it may let the caller pick the executable, starts it, and polls
 * once a second through WaitForApplication. Opening a document reuses one that is already open
 * before it calls OpenDoc6 silently. The window methods all find the main window by the same
 * single-process rule, so with zero or several processes they do nothing or return false.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks;
using ralroto.Properties;

namespace ralroto.Services
{
    /// <summary>
    /// The one place that reaches the running SolidWorks: through the running object table
    /// ("SldWorks.Application"), only when exactly one SLDWORKS process runs. It also starts the
    /// configured executable, opens documents and moves the SolidWorks main window.
    /// </summary>
    internal static class SolidWorksConnectionService
    {
        private const string ProcessName = "SLDWORKS";
        private const string ProgId = "SldWorks.Application";
        /// <summary>
        /// Every attempt is followed by a one-second sleep unless the loop breaks, so 180 attempts
        /// span at least three minutes.
        /// </summary>
        private const int StartWaitSeconds = 180;
        /// <summary>
        /// The unchecked cast stores the hex value, which is above int.MaxValue, as the negative
        /// int that COMException.HResult reports.
        /// </summary>
        private const int AccessDeniedHResult = unchecked((int)0x80070005);

        public static bool IsApplicationRunning()
        {
            // Counts processes only, so this is true even when several instances run or none of
            // them exposes its API yet.
            return GetProcessCount() > 0;
        }

        /// <summary>The running application, or null when none can be reached.</summary>
        public static SldWorks GetRunningApplication()
        {
            SolidWorksConnectionResult connection = ConnectToRunning();
            return connection.IsSuccessful ? connection.Application : null;
        }

        /// <summary>Connects to the running application without starting one.</summary>
        public static SolidWorksConnectionResult ConnectToRunning()
        {
            // Attempt 1 with 0 seconds waited marks a single immediate try. The flag records, for
            // the result, whether the configured executable path exists.
            return ConnectToRunning(1, 0, File.Exists(Settings.Default.solidworks_version));
        }

        /// <summary>
        /// Connects to the running application, or starts the configured executable and waits for
        /// its API. selectVersion is called when no existing executable is configured; it may set
        /// one or throw.
        /// </summary>
        public static SolidWorksConnectionResult Connect(Action selectVersion)
        {
            SolidWorksConnectionResult running = ConnectToRunning();
            // When a process exists but its API can't be reached, for instance while it starts or
            // when several run, the failure is returned and no second copy is started. A caller
            // can then wait with WaitForStartedApplicationAsync.
            if (running.IsSuccessful || running.ProcessCount > 0)
            {
                return running;
            }
            // selectVersion is asked only when the configured path is missing. The setting is read
            // again below because the callback may have changed it.
            if (!File.Exists(Settings.Default.solidworks_version) && selectVersion != null)
            {
                selectVersion();
            }
            string executable = Settings.Default.solidworks_version;
            if (!File.Exists(executable))
            {
                return SolidWorksConnectionResult.Failure(SolidWorksConnectionFailureReason.ExecutableNotFound, 0, 0, 0, false);
            }
            try
            {
                // Process.Start can return null when no new process resource is started, hence the
                // null check. The returned handle is not needed, so it is disposed at once.
                Process.Start(executable)?.Dispose();
            }
            catch (Exception exception) when (exception is System.ComponentModel.Win32Exception || exception is InvalidOperationException)
            {
                return SolidWorksConnectionResult.Failure(SolidWorksConnectionFailureReason.ApplicationStartFailed, 0, 0, 0, true, exception);
            }
            // Waiting starts at attempt 1 immediately after the start. The process count 0 is used
            // only if no attempt runs.
            return WaitForApplication(StartWaitSeconds, CancellationToken.None, 0);
        }

        /// <summary>Waits for the API of an application that is starting.</summary>
        public static Task<SolidWorksConnectionResult> WaitForStartedApplicationAsync(CancellationToken cancellation)
        {
            // The token can stop Task.Run before the work starts, and each attempt checks it too.
            // A cancellation ends the task with OperationCanceledException.
            return Task.Run(() => WaitForApplication(StartWaitSeconds, cancellation, GetProcessCount()), cancellation);
        }

        private static SolidWorksConnectionResult WaitForApplication(int seconds, CancellationToken cancellation, int initialProcessCount)
        {
            // Read once, so every attempt reports the same flag, even if the setting changes while
            // waiting.
            bool configuredExists = File.Exists(Settings.Default.solidworks_version);
            SolidWorksConnectionResult result = null;
            for (int attempt = 1; attempt <= seconds; attempt++)
            {
                cancellation.ThrowIfCancellationRequested();
                // attempt - 1 equals the seconds already slept. For example, the third attempt
                // reports 2.
                result = ConnectToRunning(attempt, attempt - 1, configuredExists);
                // A started process that has gone, or a second instance, will not get better by waiting.
                if (result.IsSuccessful || result.FailureReason == SolidWorksConnectionFailureReason.MultipleInstances ||
                    result.FailureReason == SolidWorksConnectionFailureReason.InteropMismatch ||
                    (result.ProcessCount == 0 && attempt > 30))
                {
                    // With no process at all, polling goes on through attempt 30, so a process
                    // that appears within about 30 seconds is still found. From attempt 31, a
                    // missing process ends the wait.
                    break;
                }
                Thread.Sleep(1000);
            }
            // result stays null only when seconds is below 1, because then the loop never runs.
            return result ?? SolidWorksConnectionResult.Failure(SolidWorksConnectionFailureReason.ApiUnavailable, 0, 0, initialProcessCount, configuredExists);
        }

        private static SolidWorksConnectionResult ConnectToRunning(int attempt, int waitSeconds, bool configuredExists)
        {
            int processCount = GetProcessCount();
            // No process maps to ApiUnavailable, which the wait loop keeps retrying.
            if (processCount == 0)
            {
                return SolidWorksConnectionResult.Failure(SolidWorksConnectionFailureReason.ApiUnavailable, attempt, waitSeconds, 0, configuredExists);
            }
            // The object lookup is tried only with exactly one process, so a successful result
            // always carries a process count of 1.
            if (processCount > 1)
            {
                return SolidWorksConnectionResult.Failure(SolidWorksConnectionFailureReason.MultipleInstances, attempt, waitSeconds, processCount, configuredExists);
            }
            try
            {
                // GetActiveObject throws COMException while nothing is registered under the
                // ProgId. The cast throws InvalidCastException when the returned object doesn't
                // fit the SldWorks interop type, and the wait loop treats that as final.
                SldWorks application = (SldWorks)Marshal.GetActiveObject(ProgId);
                return SolidWorksConnectionResult.Success(application, attempt, processCount, configuredExists);
            }
            catch (InvalidCastException exception)
            {
                return SolidWorksConnectionResult.Failure(SolidWorksConnectionFailureReason.InteropMismatch, attempt, waitSeconds, processCount, configuredExists, exception);
            }
            catch (UnauthorizedAccessException exception)
            {
                return SolidWorksConnectionResult.Failure(SolidWorksConnectionFailureReason.AccessDenied, attempt, waitSeconds, processCount, configuredExists, exception);
            }
            catch (COMException exception)
            {
                // Any COM error other than access denied counts as ApiUnavailable, so waiting
                // keeps retrying it.
                SolidWorksConnectionFailureReason reason = exception.HResult == AccessDeniedHResult
                    ? SolidWorksConnectionFailureReason.AccessDenied
                    : SolidWorksConnectionFailureReason.ApiUnavailable;
                return SolidWorksConnectionResult.Failure(reason, attempt, waitSeconds, processCount, configuredExists, exception);
            }
        }

        private static int GetProcessCount()
        {
            // Each Process object is disposed and only the count is kept.
            Process[] processes = Process.GetProcessesByName(ProcessName);
            foreach (Process process in processes)
            {
                process.Dispose();
            }
            return processes.Length;
        }

        /// <summary>
        /// Returns the open document of that path, or opens it silently. A failed open is reported
        /// through reportError with the text errorText gives for the SolidWorks error code.
        /// </summary>
        public static ModelDoc2 GetModelDocument(SldWorks application, string path, Func<int, string> errorText, Action<string> reportError)
        {
            // A null application or a blank path returns null without calling reportError.
            if (application == null || string.IsNullOrWhiteSpace(path))
            {
                return null;
            }
            // A document that is already open is returned as it is, without being reloaded from
            // disk.
            ModelDoc2 open = application.GetOpenDocumentByName(path) as ModelDoc2;
            if (open != null)
            {
                return open;
            }
            int errors = 0;
            int warnings = 0;
            // The silent option suppresses dialogs. On failure, errors holds the SolidWorks error
            // code. It is passed to errorText, or shown as a plain number when errorText is null.
            // Without reportError, a failed open only returns null.
            ModelDoc2 document = application.OpenDoc6(path, GetDocumentType(path),
                (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref errors, ref warnings);
            if (document == null && reportError != null)
            {
                reportError(errorText == null ? errors.ToString() : errorText(errors));
            }
            return document;
        }

        private static int GetDocumentType(string path)
        {
            // The extension is compared in upper case, so ".sldasm" also matches. Any other
            // extension, or none at all, opens as a part.
            switch ((Path.GetExtension(path) ?? "").ToUpperInvariant())
            {
                case ".SLDASM":
                    return (int)swDocumentTypes_e.swDocASSEMBLY;
                case ".SLDDRW":
                    return (int)swDocumentTypes_e.swDocDRAWING;
                default:
                    return (int)swDocumentTypes_e.swDocPART;
            }
        }

        /// <summary>Makes the application visible and brings its main window to the front.</summary>
        public static void ShowAndActivate(SldWorks application)
        {
            if (application == null)
            {
                return;
            }
            // Visible is set before the window lookup, so the application becomes visible even
            // when its window can't be activated.
            application.Visible = true;
            IntPtr window = GetMainWindow();
            if (window == IntPtr.Zero)
            {
                return;
            }
            // A minimized window is restored first, because bringing it to the foreground alone
            // would leave it minimized.
            if (IsIconic(window))
            {
                ShowWindow(window, SW_RESTORE);
            }
            SetForegroundWindow(window);
        }

        /// <summary>Keeps background SolidWorks work from taking the foreground until cleared.</summary>
        public static void SetForegroundLock()
        {
            // LockSetForegroundWindow with LSFW_LOCK blocks SetForegroundWindow calls until
            // ClearForegroundLock sends LSFW_UNLOCK.
            LockSetForegroundWindow(LSFW_LOCK);
        }

        public static void ClearForegroundLock()
        {
            LockSetForegroundWindow(LSFW_UNLOCK);
        }

        public static bool TryGetWindowBounds(out Rectangle bounds)
        {
            // On failure, bounds is left as Rectangle.Empty.
            bounds = Rectangle.Empty;
            RECT rect;
            IntPtr window = GetMainWindow();
            if (window == IntPtr.Zero || !GetWindowRect(window, out rect))
            {
                return false;
            }
            // FromLTRB turns the right and bottom edges into a width and height. For example, left
            // 10 and right 810 gives a width of 800.
            bounds = rect.ToRectangle();
            return true;
        }

        /// <summary>Restores the window when it is minimized or maximized, then moves it.</summary>
        public static bool TrySetWindowBounds(Rectangle bounds)
        {
            IntPtr window = GetMainWindow();
            if (window == IntPtr.Zero)
            {
                return false;
            }
            // Restoring first makes the move apply to the normal window. A maximized or minimized
            // window would not take the given bounds as its normal size.
            if (IsIconic(window) || IsZoomed(window))
            {
                ShowWindow(window, SW_RESTORE);
            }
            return MoveWindow(window, bounds.X, bounds.Y, bounds.Width, bounds.Height, true);
        }

        public static bool TryGetWindowPlacement(out Rectangle normalBounds, out SolidWorksWindowState windowState)
        {
            normalBounds = Rectangle.Empty;
            windowState = SolidWorksWindowState.Normal;
            // CreatePlacement fills in the length field, which GetWindowPlacement expects to be
            // set.
            WINDOWPLACEMENT placement = CreatePlacement();
            IntPtr window = GetMainWindow();
            if (window == IntPtr.Zero || !GetWindowPlacement(window, ref placement))
            {
                return false;
            }
            normalBounds = placement.rcNormalPosition.ToRectangle();
            // Any show command other than minimized or maximized maps to Normal.
            windowState = placement.showCmd == SW_SHOWMINIMIZED ? SolidWorksWindowState.Minimized
                : placement.showCmd == SW_SHOWMAXIMIZED ? SolidWorksWindowState.Maximized
                : SolidWorksWindowState.Normal;
            return true;
        }

        public static bool TrySetWindowPlacement(Rectangle normalBounds, SolidWorksWindowState windowState)
        {
            WINDOWPLACEMENT placement = CreatePlacement();
            IntPtr window = GetMainWindow();
            // The current placement is read first, so its flags and its minimized and maximized
            // positions are kept. Only the normal rectangle and the show command change.
            if (window == IntPtr.Zero || !GetWindowPlacement(window, ref placement))
            {
                return false;
            }
            placement.rcNormalPosition = RECT.FromRectangle(normalBounds);
            placement.showCmd = windowState == SolidWorksWindowState.Minimized ? SW_SHOWMINIMIZED
                : windowState == SolidWorksWindowState.Maximized ? SW_SHOWMAXIMIZED
                : SW_SHOWNORMAL;
            return SetWindowPlacement(window, ref placement);
        }

        private static IntPtr GetMainWindow()
        {
            Process[] processes = Process.GetProcessesByName(ProcessName);
            try
            {
                // With zero or several processes this returns IntPtr.Zero. MainWindowHandle is
                // also zero while a process has no main window, and every window method then
                // fails.
                return processes.Length == 1 ? processes[0].MainWindowHandle : IntPtr.Zero;
            }
            finally
            {
                foreach (Process process in processes)
                {
                    process.Dispose();
                }
            }
        }

        private static WINDOWPLACEMENT CreatePlacement()
        {
            // Marshal.SizeOf gives the unmanaged size of the struct, which is the value the length
            // field must hold.
            return new WINDOWPLACEMENT { length = Marshal.SizeOf(typeof(WINDOWPLACEMENT)) };
        }

        /// <summary>
        /// Win32 show commands. The first three match the showCmd values of WINDOWPLACEMENT, and
        /// SW_RESTORE is passed to ShowWindow.
        /// </summary>
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_RESTORE = 9;
        private const uint LSFW_LOCK = 1;
        private const uint LSFW_UNLOCK = 2;

        /// <summary>
        /// Sequential layout keeps the field order that the Win32 RECT uses, so GetWindowRect and
        /// the placement calls fill it correctly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public Rectangle ToRectangle()
            {
                return Rectangle.FromLTRB(Left, Top, Right, Bottom);
            }

            public static RECT FromRectangle(Rectangle rectangle)
            {
                return new RECT { Left = rectangle.Left, Top = rectangle.Top, Right = rectangle.Right, Bottom = rectangle.Bottom };
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// The fields follow the Win32 WINDOWPLACEMENT order, and the nested POINT and RECT structs
        /// are laid out in line.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public POINT ptMinPosition;
            public POINT ptMaxPosition;
            public RECT rcNormalPosition;
        }

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        [DllImport("user32.dll")]
        private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT placement);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT placement);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int command);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool IsZoomed(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool LockSetForegroundWindow(uint lockCode);
    }
}
