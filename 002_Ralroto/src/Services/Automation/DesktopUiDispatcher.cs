/*
 * Checks whether the application's owner window can still take work and queues actions onto its UI
 * thread, for either a WinForms Control or a WPF window.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using ralroto.Forms.Common;

namespace ralroto.Services.Automation {
  internal static class DesktopUiDispatcher {
    internal static Boolean IsAvailable(IWin32Window owner) {
      if (owner is Control control) return !control.IsDisposed &&
          control.IsHandleCreated;
      // Any owner that is neither a Control nor an open DesktopWindow counts as unavailable.
      return IsWindowAvailable(owner);
    }

    // The WPF owner is read in methods of its own, so a WinForms owner loads no WPF type (Mono
    // has none).
    private static Boolean IsWindowAvailable(IWin32Window owner) {
      return owner is DesktopWindow desktopWindow && !desktopWindow.IsClosed &&
          !desktopWindow.Dispatcher.HasShutdownStarted;
    }

    internal static void BeginInvoke(IWin32Window owner, Action action) {
      // Queues without waiting; the action runs later on the owner's UI thread.
      if (owner is Control control) control.BeginInvoke(action);
      else BeginInvokeWindow(owner, action);
    }

    private static void BeginInvokeWindow(IWin32Window owner, Action action) {
      if (owner is Window window) {
        window.Dispatcher.BeginInvoke((Delegate)action);
      } else throw new InvalidOperationException(
          "[UIDISPATCH-001] The application window is unavailable.");
    }
  }
}
