/*
 * Holds the main and service windows and offers small commands on the main window. The windows sit
 * in a nested holder class, so AppServices' own static fields do not reference WPF window types.
 * The static constructor wires the SolidWorks version-choice callback. The window commands return
 * a coded failure when the main window is not open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models;
using ralroto.Models.SolidWorks;
using ralroto.Models.Tables;
using ralroto.Services.Localization;
using ralroto.Services.SolidWorks;
using ralroto.Services.Tables;
using ralroto.Services.Windows;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.Windows;
using System.Windows.Threading;
using ralroto.Forms.Dialogs;
using ralroto.Services;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace ralroto.Forms.Main
{
    /// <summary>The main window, its dialogs and the progress dialog of long jobs.</summary>
    internal static partial class AppServices
    {
        /// <summary>
        /// The main window. It is held apart from AppServices' own fields, so AppServices loads
        /// where WPF does not (Mono).
        /// </summary>
        internal static MainForm main_form
        {
            get { return WindowHolder.Form; }
            set { WindowHolder.Form = value; }
        }

        internal static ServiceForm ServiceForm
        {
            get { return WindowHolder.ServiceForm; }
            set { WindowHolder.ServiceForm = value; }
        }

        private static class WindowHolder
        {
            internal static MainForm Form;
            internal static ServiceForm ServiceForm;
        }

        static AppServices()
        {
            // Several SolidWorks versions: the user picks one in the settings window.
            SelectSolidWorksVersion = () => main_form?.ShowSolidWorksVersionSettings();
        }

        internal static void activate_main_window()
        {
            if (main_form == null) return;
            // A minimized window is restored first, so that Activate brings it into view.
            if (main_form.WindowState == WindowState.Minimized) main_form.WindowState = WindowState.Normal;
            main_form.Activate();
        }

        internal static void RestartApplication()
        {
            // A new process of the entry assembly is started, without arguments, before this one
            // shuts down.
            System.Diagnostics.Process.Start(System.Reflection.Assembly.GetEntryAssembly().Location);
            Application.Current?.Shutdown();
        }

        internal static WindowSettingResult SetMainWindowAlwaysOnTop(bool enabled)
        {
            if (main_form == null) return WindowSettingResult.Failed("[MAINWINDOW-001] The main window is not open.");
            main_form.SetAlwaysOnTop(enabled);
            // The result reports Topmost as read back after the call, not the requested value.
            return WindowSettingResult.Success(main_form.Topmost);
        }

        internal static WindowSettingResult SetPreviewWindow(bool enabled)
        {
            if (main_form == null) return WindowSettingResult.Failed("[MAINWINDOW-001] The main window is not open.");
            main_form.SetPreviewWindow(enabled);
            // The requested value is reported as given, without reading anything back.
            return WindowSettingResult.Success(enabled);
        }
    }
}
