/*
 * Builds a tray balloon that reminds the user about a timer work log, appending a "click to
 * answer" prompt to the reminder text and titling it with the localized task planner name.
 */
using ralroto.Models.Tables;
using ralroto.Services.Tables;

namespace ralroto.Forms.Main
{
    public partial class MainForm
    {
        private void ShowTimerReminderBalloon(ralroto.Models.TaskPlanner.TaskPlannerWorkLog log)
        {
            // The balloon is skipped only when there is no tray icon, or when the close policy
            // declines it while task planner mode is current; in any other mode the balloon is
            // shown even if the policy declines.
            if (this.trayIcon == null ||
                (!ralroto.Services.Windows.TrayClosePolicy.ShouldShowBalloon(this.IsVisible, this.WindowState == System.Windows.WindowState.Minimized) &&
                this.GetCurrentWorkspaceMode() == ralroto.Forms.Common.WorkspaceMode.TaskPlanner))
            {
                return;
            }

            string text = ralroto.Services.TaskPlanner.TaskPlannerNotificationText.GetTimerReminderText(log)
                + " "
                + ralroto.Services.TaskPlanner.TaskPlannerText.Get("Tray.ClickToAnswerText", "Click to answer.");
            this.trayIcon.ShowBalloon(
                ralroto.Services.Localization.LocalizationText.Common("TaskPlannerMode", "Task planner"),
                text,
                new ralroto.Models.TaskPlanner.TaskPlannerTarget());
        }

    }
}
