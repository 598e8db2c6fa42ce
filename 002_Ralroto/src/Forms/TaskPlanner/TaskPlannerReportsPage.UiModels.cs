/*
 * Holds the row and choice objects that a task planner reports page binds to in WPF. Other code
 * fills them in. The row classes are mutable property bags whose string properties start empty,
 * except EditToolTip and OpenToolTip, which start null. A few computed properties turn text, the
 * attached log or entry, and state flags into Visibility values, brushes or a cursor. ReportChoice
 * and HistoryFilterChoice are read-only options, fixed when constructed.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ralroto.Models.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    internal sealed class ReportChoice
    {
        /// <summary>
        /// A null text becomes an empty string, while id and month stay null when omitted, so a
        /// choice can carry an id, a month, both or neither.
        /// </summary>
        public ReportChoice(string text, int? id = null, System.DateTime? month = null)
        {
            Text = text ?? "";
            Id = id;
            Month = month;
        }

        public string Text { get; }
        public int? Id { get; }
        public System.DateTime? Month { get; }
    }

    internal sealed class MonthlyMemberRow
    {
        public string Name { get; set; } = "";
        public string TotalText { get; set; } = "";
        public string TotalToolTip { get; set; } = "";
        public string RegularText { get; set; } = "";
        public string RegularToolTip { get; set; } = "";
        public string OvertimeText { get; set; } = "";
        public string OvertimeToolTip { get; set; } = "";
        public string CompletedText { get; set; } = "";
        public string ProjectsHeader { get; set; } = "";
        public string CompletedHeader { get; set; } = "";
        public string WorkedHeader { get; set; } = "";
        /// <summary>
        /// Each instance starts with its own empty list, so adding lines to one row never affects
        /// another.
        /// </summary>
        public List<string> ProjectLines { get; set; } = new List<string>();
        public List<string> CompletedLines { get; set; } = new List<string>();
        public List<string> WorkedLines { get; set; } = new List<string>();
    }

    internal sealed class ProjectMemberBarRow
    {
        public string Name { get; set; } = "";
        public string TotalText { get; set; } = "";
        public string ToolTip { get; set; } = "";
        /// <summary>
        /// These widths are stored as given and default to 0, and nothing here scales or clamps
        /// them.
        /// </summary>
        public double RegularWidth { get; set; }
        public double OvertimeWidth { get; set; }
    }

    internal sealed class ProjectSubtaskRow
    {
        public string Title { get; set; } = "";
        public string StatusText { get; set; } = "";
        public string AssigneeText { get; set; } = "";
        public string LoggedText { get; set; } = "";
        public string LoggedToolTip { get; set; } = "";
    }

    internal sealed class ProjectLogItem
    {
        /// <summary>
        /// A null Log marks this item as a day header rather than a log entry.
        /// </summary>
        public TaskPlannerWorkLog Log { get; set; }
        public string DayText { get; set; } = "";
        public string TotalText { get; set; } = "";
        public string TimeText { get; set; } = "";
        public string MemberName { get; set; } = "";
        public string TaskTitle { get; set; } = "";
        public string NoteText { get; set; } = "";
        public string CountedText { get; set; } = "";
        public string CountedToolTip { get; set; } = "";
        public bool CanEdit { get; set; }
        public string EditToolTip { get; set; }
        public string EditText { get; set; } = "";
        /// <summary>
        /// DayVisibility and RowVisibility test the same null check in opposite directions, so
        /// exactly one of the header part or the entry part is visible.
        /// </summary>
        public Visibility DayVisibility => Log == null ? Visibility.Visible : Visibility.Collapsed;
        public Visibility RowVisibility => Log == null ? Visibility.Collapsed : Visibility.Visible;
        /// <summary>
        /// A null or empty note collapses the note, but a whitespace-only note still shows.
        /// </summary>
        public Visibility NoteVisibility => string.IsNullOrEmpty(NoteText) ? Visibility.Collapsed : Visibility.Visible;
    }

    internal sealed class TimeLogRow
    {
        /// <summary>
        /// These brushes are static, so they are created once and shared by every TimeLogRow
        /// instead of being built per row.
        /// </summary>
        private static readonly System.Windows.Media.Brush RunningBrush =
            TaskPlannerBrushes.CreateFrozenBrush("#DBEAFE");
        private static readonly System.Windows.Media.Brush RunningTextBrush =
            TaskPlannerBrushes.CreateFrozenBrush("#1E40AF");
        private static readonly System.Windows.Media.Brush PausedBrush =
            TaskPlannerBrushes.CreateFrozenBrush("#F1F5F9");
        private static readonly System.Windows.Media.Brush PausedTextBrush =
            TaskPlannerBrushes.CreateFrozenBrush("#64748B");

        public TaskPlannerWorkLog Log { get; set; }
        public string DateText { get; set; } = "";
        public string MemberName { get; set; } = "";
        public string TaskTitle { get; set; } = "";
        public string StartText { get; set; } = "";
        public string EndText { get; set; } = "";
        public string DurationText { get; set; } = "";
        public string CountedText { get; set; } = "";
        public string OvertimeText { get; set; } = "";
        public string OvertimeStartText { get; set; } = "";
        public string StateText { get; set; } = "";
        public bool IsPaused { get; set; }
        /// <summary>
        /// Visibility follows Log.IsOvertime, not whether OvertimeStartText is filled. A null Log
        /// collapses the overtime start.
        /// </summary>
        public Visibility OvertimeStartVisibility =>
            Log?.IsOvertime == true ? Visibility.Visible : Visibility.Collapsed;
        public Visibility StateVisibility =>
            string.IsNullOrEmpty(StateText) ? Visibility.Collapsed : Visibility.Visible;
        /// <summary>
        /// When IsPaused is false, the running colours are chosen even if StateText is empty,
        /// although StateVisibility then hides the state anyway.
        /// </summary>
        public System.Windows.Media.Brush StateBrush =>
            IsPaused ? PausedBrush : RunningBrush;
        public System.Windows.Media.Brush StateTextBrush =>
            IsPaused ? PausedTextBrush : RunningTextBrush;
    }

    internal sealed class HistoryListItem
    {
        public string TimeText { get; set; } = "";
        public string TimeToolTip { get; set; } = "";
        public TaskPlannerHistoryEntry Entry { get; set; }
        public string ActorInitials { get; set; } = "";
        public System.Windows.Media.Brush ActorBrush { get; set; }
        public string Sentence { get; set; } = "";
        public string ChangesText { get; set; } = "";
        public bool CanOpen { get; set; }
        public string OpenToolTip { get; set; }
        /// <summary>
        /// When CanOpen is false, the cursor is null, which sets no cursor of its own for the item.
        /// </summary>
        public System.Windows.Input.Cursor Cursor => CanOpen ? System.Windows.Input.Cursors.Hand : null;
        public Visibility ChangesVisibility =>
            string.IsNullOrEmpty(ChangesText) ? Visibility.Collapsed : Visibility.Visible;
    }

    internal sealed class HistoryFilterChoice
    {
        /// <summary>
        /// Only text is normalised to empty. entityType and userId are kept exactly as passed,
        /// including null.
        /// </summary>
        public HistoryFilterChoice(string text, string entityType, int? userId)
        {
            Text = text ?? "";
            EntityType = entityType;
            UserId = userId;
        }

        public string Text { get; }
        public string EntityType { get; }
        public int? UserId { get; }
    }
}
