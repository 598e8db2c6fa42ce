using System;
using System.Windows;
using System.Windows.Forms;
using ralroto.Forms.Common;

namespace ralroto.Services.Automation {
  internal static class DesktopUiDispatcher {
    /// <summary>
    /// A WPF window counts as usable until it closes or its dispatcher begins shutting down. A
    /// WinForms control needs a live handle before BeginInvoke can work.
    /// </summary>
    internal static Boolean IsAvailable(IWin32Window owner) {
      if (owner is DesktopWindow desktopWindow) return !desktopWindow.IsClosed &&
          !desktopWindow.Dispatcher.HasShutdownStarted;
      return owner is Control control && !control.IsDisposed &&
          control.IsHandleCreated;
    }

    internal static void BeginInvoke(IWin32Window owner, Action action) {
      if (owner is Window window) {
        // The cast makes the call bind to the Delegate overload instead of the params overload.
        window.Dispatcher.BeginInvoke((Delegate)action);
      } else if (owner is Control control) control.BeginInvoke(action);
      else throw new InvalidOperationException(
          "[UIDISPATCH-001] The application window is unavailable.");
    }
  }
}
