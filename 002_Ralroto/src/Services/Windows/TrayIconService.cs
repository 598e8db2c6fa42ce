using System;
using System.Drawing;
using System.Windows.Forms;

namespace ralroto.Services.Windows
{
    /// <summary>When the main window goes to the tray, and when the tray icon and its balloons show.</summary>
    internal static class TrayClosePolicy
    {
        /// <summary>Closing hides to the tray only while the task planner runs and the setting asks for it, never on exit or logoff.</summary>
        internal static bool ShouldHideToTray(bool isTaskPlannerAvailable, bool minimizeToTray, bool isExitRequested, bool isSessionEnding)
        {
            return isTaskPlannerAvailable && minimizeToTray && !isExitRequested && !isSessionEnding;
        }

        internal static bool ShouldShowTrayIcon(bool hasTaskPlannerSession, bool isHiddenToTray)
        {
            return hasTaskPlannerSession || isHiddenToTray;
        }

        /// <summary>A balloon is worth showing only while the window cannot be seen.</summary>
        internal static bool ShouldShowBalloon(bool isWindowVisible, bool isMinimized)
        {
            return !isWindowVisible || isMinimized;
        }
    }

    internal sealed class TrayBalloonClickedEventArgs : EventArgs
    {
        public TrayBalloonClickedEventArgs(object payload)
        {
            Payload = payload;
        }

        /// <summary>What the balloon was shown for, as given to ShowBalloon.</summary>
        public object Payload { get; }
    }

    /// <summary>The tray icon: double-click restores, its menu opens the task planner or exits.</summary>
    internal sealed class TrayIconService : IDisposable
    {
        private readonly NotifyIcon icon = new NotifyIcon();
        private readonly ToolStripMenuItem taskPlannerItem;
        private object balloonPayload;

        public TrayIconService()
        {
            icon.Icon = Icon.ExtractAssociatedIcon(System.Reflection.Assembly.GetEntryAssembly()?.Location ?? Application.ExecutablePath);
            icon.Text = "RALROTO";
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add(Localization.LocalizationText.Common("TrayOpen", "Open"), null, (sender, e) => RestoreRequested?.Invoke(this, EventArgs.Empty));
            taskPlannerItem = new ToolStripMenuItem(Localization.LocalizationText.Common("TaskPlannerMode", "Task planner"), null,
                (sender, e) => TaskPlannerRequested?.Invoke(this, EventArgs.Empty));
            menu.Items.Add(taskPlannerItem);
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(Localization.LocalizationText.Common("TrayExit", "Exit"), null, (sender, e) => ExitRequested?.Invoke(this, EventArgs.Empty));
            icon.ContextMenuStrip = menu;
            icon.DoubleClick += (sender, e) => RestoreRequested?.Invoke(this, EventArgs.Empty);
            icon.BalloonTipClicked += (sender, e) => BalloonClicked?.Invoke(this, new TrayBalloonClickedEventArgs(balloonPayload));
        }

        public event EventHandler RestoreRequested;
        public event EventHandler TaskPlannerRequested;
        public event EventHandler ExitRequested;
        public event EventHandler<TrayBalloonClickedEventArgs> BalloonClicked;

        public bool IsShown => icon.Visible;

        public bool IsTaskPlannerCommandEnabled
        {
            get { return taskPlannerItem.Enabled; }
            set { taskPlannerItem.Enabled = value; }
        }

        public void Show()
        {
            icon.Visible = true;
        }

        public void Hide()
        {
            icon.Visible = false;
        }

        /// <summary>Windows keeps at most 63 characters of a tray tooltip.</summary>
        public void SetToolTip(string text)
        {
            text = text ?? "";
            icon.Text = text.Length > 63 ? text.Substring(0, 63) : text;
        }

        public void ShowBalloon(string title, string text, object payload)
        {
            if (!icon.Visible) return;
            balloonPayload = payload;
            icon.ShowBalloonTip(10000, title ?? "", string.IsNullOrEmpty(text) ? " " : text, ToolTipIcon.Info);
        }

        public void Dispose()
        {
            icon.Visible = false;
            icon.ContextMenuStrip?.Dispose();
            icon.Dispose();
        }
    }
}
