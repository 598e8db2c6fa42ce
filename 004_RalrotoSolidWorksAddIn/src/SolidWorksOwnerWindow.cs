/*
 * Gives add-in windows the main frame as their owner. ConnectToSW stores the application in a
 * static field and DisconnectFromSW clears it. Get reads the frame handle from that application
 * and wraps it, returning null when there is no application, no frame or a COM error. SetOwner
 * applies that handle as a WPF window's owner, or does nothing when there is none.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn
{
    internal sealed class SolidWorksOwnerWindow : IWin32Window
    {
        private static SldWorks _application;

        private SolidWorksOwnerWindow(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }

        public static void SetApplication(SldWorks application)
        {
            _application = application;
        }

        public static void ClearApplication()
        {
            _application = null;
        }

        public static IWin32Window Get()
        {
            IntPtr handle = GetFrameHandle();

            return handle == IntPtr.Zero ? null : new SolidWorksOwnerWindow(handle);
        }

        public static void SetOwner(Window window)
        {
            IWin32Window owner = Get();

            if (owner == null)
            {
                return;
            }

            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(window);
            helper.Owner = owner.Handle;
        }

        private static IntPtr GetFrameHandle()
        {
            if (_application == null)
            {
                return IntPtr.Zero;
            }

            try
            {
                Frame frame = _application.Frame() as Frame;

                // GetHWndx64 gives the handle as a 64-bit value wrapped in an IntPtr; only
                // COMException is caught, so other failures reach the caller.
                return frame == null ? IntPtr.Zero : new IntPtr(frame.GetHWndx64());
            }
            catch (COMException exception)
            {
                AddInDiagnosticsLog.WriteWarning("SWOWNER-001", "The SOLIDWORKS main frame was not found. " + exception.Message);
                return IntPtr.Zero;
            }
        }
    }
}
