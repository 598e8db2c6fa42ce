/*
 * Keeps at most one window open per presenter. Show restores and activates the tracked window if
 * there is one; otherwise it calls the factory, sets the owner from either a WPF window or a Forms
 * form, and shows the new window. A Closed handler clears the field, so the next Show builds a
 * fresh window.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace ralroto.Services
{
    /// <summary>
    /// Keeps one window of a kind open: Show brings the open one to the front, or builds a new
    /// one when none is open.
    /// </summary>
    internal sealed class SingleWindowPresenter
    {
        private Window window;

        public bool IsOpen => window != null;

        public void Show(Func<Window> create, Window owner)
        {
            if (ActivateOpenWindow()) return;
            window = create();
            // A hidden owner is dropped, so the new window opens without an owner.
            window.Owner = owner != null && owner.IsVisible ? owner : null;
            Open();
        }

        public void Show(Func<Window> create, System.Windows.Forms.Form owner)
        {
            if (ActivateOpenWindow()) return;
            window = create();
            // A Forms owner is not a WPF Window, so ownership is set through its native handle.
            if (owner != null) new WindowInteropHelper(window).Owner = owner.Handle;
            Open();
        }

        private bool ActivateOpenWindow()
        {
            if (window == null) return false;
            if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
            window.Activate();
            return true;
        }

        private void Open()
        {
            Window shown = window;
            // The handler captures shown rather than the field, which ties it to the window it was
            // attached to.
            shown.Closed += (sender, e) =>
            {
                if (ReferenceEquals(window, shown)) window = null;
            };
            shown.Show();
        }
    }
}
