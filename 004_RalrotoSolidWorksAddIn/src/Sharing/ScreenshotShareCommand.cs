using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Ralroto.SolidWorksAddIn.Sharing
{
    /// <summary>
    /// Takes a screenshot of the SOLIDWORKS window, writes the share request for the desktop
    /// program and wakes it (or starts it) the way the open-application command does.
    /// </summary>
    internal sealed class ScreenshotShareCommand : IDisposable
    {
        private readonly SldWorks _application;
        private readonly HostApplicationCommand _openApplicationCommand;

        public ScreenshotShareCommand(SldWorks application, HostApplicationCommand openApplicationCommand)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            _openApplicationCommand = openApplicationCommand ?? throw new ArgumentNullException(nameof(openApplicationCommand));
        }

        public void SendScreenshot()
        {
            try
            {
                IWin32Window frame = SolidWorksOwnerWindow.Get();
                // A missing window, or a rectangle with no positive width or height, is rejected,
                // since the Bitmap below needs positive sizes.
                if (frame == null || !GetWindowRect(frame.Handle, out WindowRect bounds) || bounds.Right <= bounds.Left || bounds.Bottom <= bounds.Top)
                {
                    ShowMessage("[SCREENSHARE-001] The SOLIDWORKS window was not found, so no screenshot was taken.");
                    return;
                }

                // The image is saved first, because the request carries its path.
                string imagePath = SaveScreenshot(bounds);
                ModelDoc2 document = _application.IActiveDoc2;
                // An empty source name stands for no open document.
                ScreenshotShareRequest request = new ScreenshotShareRequest
                {
                    SourceName = document == null ? "" : document.GetTitle(),
                    ImagePath = imagePath
                };
                // The desktop program is woken only after the request is saved, so it is never
                // signalled without a request.
                if (!ScreenshotShareRequest.Save(request))
                {
                    ShowMessage("[SCREENSHARE-002] The screenshot was not handed to RALROTO.");
                    return;
                }

                _openApplicationCommand.ShowWindow(
                    AddInHostApplication.ScreenshotShareLaunchArgument,
                    AddInHostApplication.ScreenshotShareSignalName);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException
                || exception is ExternalException || exception is ArgumentException)
            {
                // Only file, GDI+ and argument errors are caught here; any other exception goes to
                // the caller.
                AddInDiagnosticsLog.WriteError("SCREENSHARE-003", exception.ToString());
                ShowMessage("[SCREENSHARE-003] The screenshot was not taken. " + exception.Message);
            }
        }

        /// <summary>
        /// Nothing stays open between runs: each screenshot is saved and released at once.
        /// </summary>
        public void Dispose()
        {
        }

        private static string SaveScreenshot(WindowRect bounds)
        {
            string folder = ScreenshotShareRequest.GetShareFolder();
            Directory.CreateDirectory(folder);
            // A millisecond timestamp in the invariant culture keeps the name free of local digits
            // and separators, and two shots in the same second get different names.
            string path = Path.Combine(folder,
                "screenshot-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture) + ".png");
            // Sizes are in screen pixels from the window rectangle, e.g. Left 100 and Right 1380
            // give a width of 1280.
            using (Bitmap bitmap = new Bitmap(bounds.Right - bounds.Left, bounds.Bottom - bounds.Top))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    // Copies whatever is on screen in that area, so windows lying over SOLIDWORKS
                    // are captured too.
                    graphics.CopyFromScreen(bounds.Left, bounds.Top, 0, 0, bitmap.Size);
                }

                bitmap.Save(path, ImageFormat.Png);
            }

            return path;
        }

        private void ShowMessage(string message)
        {
            _application.SendMsgToUser2(message, (int)swMessageBoxIcon_e.swMbStop, (int)swMessageBoxBtn_e.swMbOk);
        }

        /// <summary>
        /// Sequential layout matches the Win32 RECT order Left, Top, Right, Bottom that
        /// GetWindowRect fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WindowRect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Returns false when the handle is not a valid window; the caller then takes no
        /// screenshot.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowRect(IntPtr window, out WindowRect rect);
    }
}
