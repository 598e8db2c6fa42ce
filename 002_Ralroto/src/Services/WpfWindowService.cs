using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ralroto.Services
{
    /// <summary>
    /// Shows WPF windows owned by another window, so they stay above it and center on it.
    /// </summary>
    public static class WpfWindowService
    {
        public static bool? ShowDialog(Window window, Window owner)
        {
            SetOwner(window, owner);
            return window.ShowDialog();
        }

        public static void Show(Window window, Window owner)
        {
            SetOwner(window, owner);
            window.Show();
            Activate(window);
        }

        /// <summary>
        /// For owners that are not WPF windows, such as a Windows Forms form.
        /// </summary>
        public static void ShowWithOwnerHandle(Window window, IntPtr ownerHandle)
        {
            new WindowInteropHelper(window).Owner = ownerHandle;
            window.Show();
            Activate(window);
        }

        public static void Activate(Window window)
        {
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
            window.Activate();
        }

        /// <summary>
        /// A modal dialog, WPF or Windows Forms, disables the windows it blocks.
        /// </summary>
        public static bool IsBlockedByModalDialog(Window window)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            return handle != IntPtr.Zero && !IsWindowEnabled(handle);
        }

        public static void SetOwnedWindowsTopMost(Window parent)
        {
            foreach (Window owned in parent.OwnedWindows)
                owned.Topmost = true;
        }

        private static void SetOwner(Window window, Window owner)
        {
            // WPF refuses an owner that has not been shown yet, or the window itself.
            if (owner != null && owner != window && new WindowInteropHelper(owner).Handle != IntPtr.Zero)
                window.Owner = owner;
        }

        [DllImport("user32.dll")]
        private static extern bool IsWindowEnabled(IntPtr hWnd);
    }
}
