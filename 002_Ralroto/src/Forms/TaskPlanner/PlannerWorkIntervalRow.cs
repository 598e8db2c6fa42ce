/*
 * Holds the text of one work-hours interval for data binding and reports whether each side is
 * flagged invalid. Start and end are kept as non-null strings. The invalid flags come from a
 * validation error passed in through SetError. Setters raise change notifications so the bound
 * view refreshes. Labels come from TaskPlannerText with English fallbacks.
 */
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    /// <summary>
    /// One editable work-hours interval in the planner settings dialog.
    /// </summary>
    internal sealed class PlannerWorkIntervalRow : PlannerSettingsRowBase
    {
        private string startText;
        private string endText;
        /// <summary>
        /// Last value passed to SetError; editing StartText or EndText leaves it unchanged, so the
        /// invalid flags stay until SetError is called again.
        /// </summary>
        private WorkIntervalError error;

        public PlannerWorkIntervalRow(string startText, string endText)
        {
            this.startText = startText ?? "";
            this.endText = endText ?? "";
        }

        public string StartText
        {
            get { return startText; }
            set
            {
                startText = value ?? "";
                Notify("StartText");
            }
        }

        public string EndText
        {
            get { return endText; }
            set
            {
                endText = value ?? "";
                Notify("EndText");
            }
        }

        public bool IsStartInvalid
        {
            get { return WorkDayValidation.IsStartInvalid(error); }
        }

        public bool IsEndInvalid
        {
            get { return WorkDayValidation.IsEndInvalid(error); }
        }

        public string StartAutomationName
        {
            get { return TaskPlannerText.Get("PlannerSettingsDialog.IntervalStartAutomationName", "Start time, HH:mm"); }
        }

        public string EndAutomationName
        {
            get { return TaskPlannerText.Get("PlannerSettingsDialog.IntervalEndAutomationName", "End time, HH:mm"); }
        }

        public string RemoveToolTip
        {
            get { return TaskPlannerText.Get("PlannerSettingsDialog.RemoveIntervalToolTip", "Remove this interval"); }
        }

        public void SetError(WorkIntervalError value)
        {
            error = value;
            // Both flags are derived from the one error value, so both are announced; otherwise
            // bindings would keep showing a stale invalid state on either side.
            Notify("IsStartInvalid", "IsEndInvalid");
        }
    }
}
