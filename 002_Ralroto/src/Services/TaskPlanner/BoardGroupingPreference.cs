using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using ralroto.Properties;

namespace ralroto.Services.TaskPlanner
{
    // The one place that reads and writes the board's grouping choice.

    internal static class BoardGroupingPreference
    {
        // Raised after every change, so any control that shares the setting can redraw.
        public static event EventHandler Changed;

        public static bool IsGroupedByProject()
        {
            return Settings.Default.task_planner_board_group_by_project;
        }

        public static void SetGroupedByProject(bool isGrouped)
        {
            // Setting an unchanged value saves nothing and raises no event.
            if (IsGroupedByProject() == isGrouped)
            {
                return;
            }

            Settings.Default.task_planner_board_group_by_project = isGrouped;
            try
            {
                // A failed save is logged rather than thrown; the value stays changed for this
                // session and listeners are still told.
                Settings.Default.Save();
            }
            catch (Exception ex) when (
                ex is ConfigurationException ||
                ex is IOException ||
                ex is UnauthorizedAccessException)
            {
                Trace.TraceWarning("[PLANGROUP-001] Board grouping choice could not be saved. " + ex.Message);
            }
            // The sender is null because the class is static; handlers should read
            // IsGroupedByProject again.
            Changed?.Invoke(null, EventArgs.Empty);
        }
    }
}
