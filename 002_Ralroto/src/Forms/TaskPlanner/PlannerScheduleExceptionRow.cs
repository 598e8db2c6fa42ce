/*
 * Turns one schedule exception into display text for a list row: the date in the current culture's
 * long date form, a localized kind name, the work intervals as start–end pairs joined by commas,
 * and the note. The accessible name joins whichever of these parts are non-empty.
 */
using System;
using System.Globalization;
using System.Linq;
using ralroto.Models.TaskPlanner;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    internal sealed class PlannerScheduleExceptionRow
    {
        public PlannerScheduleExceptionRow(TaskPlannerScheduleException exception)
        {
            Exception=exception;
        }

        public TaskPlannerScheduleException Exception { get; }
        public string DateText => Exception.Date.ToString("D",CultureInfo.CurrentCulture);
        public string KindText => TaskPlannerText.GetEnumText("ScheduleExceptionKind",Exception.Kind);
        public string HoursText
        {
            get
            {
                // A null interval list produces an empty hours string instead of throwing.
                var intervals=Exception.Intervals ?? new System.Collections.Generic.List<TaskPlannerWorkInterval>();
                return string.Join(", ",intervals.Select(interval => WorkIntervalParser.FormatTime(interval.Start)+"–"+WorkIntervalParser.FormatTime(interval.End)));
            }
        }
        public string NoteText => Exception.Note ?? "";
        public string AutomationName => string.Join(", ",new[] { DateText,KindText,HoursText,NoteText }.Where(text => text.Length>0));
    }
}
