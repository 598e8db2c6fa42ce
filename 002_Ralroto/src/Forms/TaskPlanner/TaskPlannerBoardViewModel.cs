/*
 * Builds the view models for a task board: one card per task and one per column, each exposing
 * ready-to-bind properties. A card is refreshed by Update, which takes a task (optionally wrapped
 * in a tree entry that carries nesting) and a TaskCardEnvironment. Update then runs a fixed series
 * of helpers that each fill one area of the card, and builds the accessibility name last from
 * their results. UpdateElapsed refreshes only the time area from the stored task. Columns hold
 * their cards in an ObservableCollection and keep their header state and count text in sync. Cards
 * and columns share brushes through one static cache of frozen brushes keyed by color and opacity.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ralroto.Models.TaskPlanner;
using ralroto.Services.TaskPlanner;
using static System.Globalization.CultureInfo;

namespace ralroto.Forms.TaskPlanner
{
    /// <summary>
    /// A task card on the board. Everything the card shows is prepared here as bindable properties,
    /// so the XAML template stays free of converters and of any business logic.
    /// </summary>
    public sealed class TaskCardItem : TaskPlannerViewItem
    {
        /// <summary>
        /// Strip color for cards outside any project; GetBranchColor returns it before looking at
        /// any project color.
        /// </summary>
        private const string NoProjectBranchColor = "#64748B";

        /// <summary>
        /// Fixed at construction, so a card keeps its identity even when Update hands it a
        /// different task object.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// The task from the last successful Update; null until then, which makes UpdateElapsed a
        /// no-op on a fresh card.
        /// </summary>
        internal TaskPlannerTask Task { get; private set; }

        /// <summary>
        /// Starts as an empty string so Title is never null, even before the first Update.
        /// </summary>
        private string title = "";

        public string Title
        {
            get { return title; }
            private set { SetValue(ref title, value); }
        }

        private bool isProject;

        public bool IsProject
        {
            get { return isProject; }
            private set { SetValue(ref isProject, value); }
        }

        private bool isDone;

        public bool IsDone
        {
            get { return isDone; }
            private set { SetValue(ref isDone, value); }
        }

        private bool canEdit;

        public bool CanEdit
        {
            get { return canEdit; }
            private set { SetValue(ref canEdit, value); }
        }

        private bool isSelected;

        /// <summary>
        /// Unlike most card properties this has a public setter, and Update never writes it, so
        /// selection survives refreshes of the card.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set { SetValue(ref isSelected, value); }
        }

        private bool isDragSource;

        /// <summary>
        /// Set from outside like IsSelected; Update leaves it untouched.
        /// </summary>
        public bool IsDragSource
        {
            get { return isDragSource; }
            set { SetValue(ref isDragSource, value); }
        }

        private bool hasStrip;

        /// <summary>
        /// Computed in UpdateProject; ProjectBrush and ProjectBadgeBackground are null whenever
        /// this is false.
        /// </summary>
        public bool HasStrip
        {
            get { return hasStrip; }
            private set { SetValue(ref hasStrip, value); }
        }

        private Brush projectBrush;

        public Brush ProjectBrush
        {
            get { return projectBrush; }
            private set { SetValue(ref projectBrush, value); }
        }

        private Brush projectBadgeBackground;

        public Brush ProjectBadgeBackground
        {
            get { return projectBadgeBackground; }
            private set { SetValue(ref projectBadgeBackground, value); }
        }

        private string projectBadgeText;

        public string ProjectBadgeText
        {
            get { return projectBadgeText; }
            private set { SetValue(ref projectBadgeText, value); }
        }

        private bool hasProgress;

        public bool HasProgress
        {
            get { return hasProgress; }
            private set { SetValue(ref hasProgress, value); }
        }

        private string progressText;

        public string ProgressText
        {
            get { return progressText; }
            private set { SetValue(ref progressText, value); }
        }

        private double progressFillWidth;

        /// <summary>
        /// Comes from ProjectProgress.GetFillWidth and is reset to 0 for cards without subtasks.
        /// </summary>
        public double ProgressFillWidth
        {
            get { return progressFillWidth; }
            private set { SetValue(ref progressFillWidth, value); }
        }

        private string progressToolTip;

        /// <summary>Tooltip of the progress bar.</summary>
        public string ProgressToolTip
        {
            get { return progressToolTip; }
            private set { SetValue(ref progressToolTip, value); }
        }

        private bool hasParent;

        public bool HasParent
        {
            get { return hasParent; }
            private set { SetValue(ref hasParent, value); }
        }

        private string parentTitle;

        public string ParentTitle
        {
            get { return parentTitle; }
            private set { SetValue(ref parentTitle, value); }
        }

        private string parentToolTip;

        public string ParentToolTip
        {
            get { return parentToolTip; }
            private set { SetValue(ref parentToolTip, value); }
        }

        private bool hasPeople;

        /// <summary>Whether the card shows a row of people instead of a single assignee avatar.</summary>
        public bool HasPeople
        {
            get { return hasPeople; }
            private set { SetValue(ref hasPeople, value); }
        }

        /// <summary>
        /// The project's people shown as avatars; empty for cards that are not projects.
        /// </summary>
        private PlannerAvatarStrip people = PlannerAvatarStrip.Empty;

        public PlannerAvatarStrip People
        {
            get { return people; }
            private set { SetValue(ref people, value); }
        }

        /// <summary>Whether the card's own assignee avatar is visible; projects show <see cref="People"/> instead.</summary>
        public bool IsSingleAvatarVisible
        {
            // Has no backing field; it reads hasPeople directly, so UpdatePeople must raise its
            // change notification by hand whenever HasPeople flips.
            get { return !hasPeople; }
        }

        private bool isAssigned;

        /// <summary>
        /// True whenever the task has an assignee id, even if no member record is found for it.
        /// </summary>
        public bool IsAssigned
        {
            get { return isAssigned; }
            private set { SetValue(ref isAssigned, value); }
        }

        private string assigneeInitials;

        public string AssigneeInitials
        {
            get { return assigneeInitials; }
            private set { SetValue(ref assigneeInitials, value); }
        }

        private Brush assigneeBrush;

        public Brush AssigneeBrush
        {
            get { return assigneeBrush; }
            private set { SetValue(ref assigneeBrush, value); }
        }

        private string assigneeToolTip;

        public string AssigneeToolTip
        {
            get { return assigneeToolTip; }
            private set { SetValue(ref assigneeToolTip, value); }
        }

        private bool hasSchedule;

        public bool HasSchedule
        {
            get { return hasSchedule; }
            private set { SetValue(ref hasSchedule, value); }
        }

        private string scheduleText;

        public string ScheduleText
        {
            get { return scheduleText; }
            private set { SetValue(ref scheduleText, value); }
        }

        private bool isOverdue;

        public bool IsOverdue
        {
            get { return isOverdue; }
            private set { SetValue(ref isOverdue, value); }
        }

        private bool hasPriorityMarker;

        public bool HasPriorityMarker
        {
            get { return hasPriorityMarker; }
            private set { SetValue(ref hasPriorityMarker, value); }
        }

        private string priorityGlyph;

        public string PriorityGlyph
        {
            get { return priorityGlyph; }
            private set { SetValue(ref priorityGlyph, value); }
        }

        private Brush priorityBrush;

        public Brush PriorityBrush
        {
            get { return priorityBrush; }
            private set { SetValue(ref priorityBrush, value); }
        }

        private string priorityToolTip;

        public string PriorityToolTip
        {
            get { return priorityToolTip; }
            private set { SetValue(ref priorityToolTip, value); }
        }

        private bool hasLogged;

        public bool HasLogged
        {
            get { return hasLogged; }
            private set { SetValue(ref hasLogged, value); }
        }

        private string loggedText;

        public string LoggedText
        {
            get { return loggedText; }
            private set { SetValue(ref loggedText, value); }
        }

        private bool isRunning;

        public bool IsRunning
        {
            get { return isRunning; }
            private set { SetValue(ref isRunning, value); }
        }

        private bool isRunningByMe;

        public bool IsRunningByMe
        {
            get { return isRunningByMe; }
            private set { SetValue(ref isRunningByMe, value); }
        }

        private string elapsedText;

        public string ElapsedText
        {
            get { return elapsedText; }
            private set { SetValue(ref elapsedText, value); }
        }

        private string runningToolTip;

        public string RunningToolTip
        {
            get { return runningToolTip; }
            private set { SetValue(ref runningToolTip, value); }
        }

        private bool isTimerStartOffered;

        public bool IsTimerStartOffered
        {
            get { return isTimerStartOffered; }
            private set { SetValue(ref isTimerStartOffered, value); }
        }

        private string timerButtonText;

        public string TimerButtonText
        {
            get { return timerButtonText; }
            private set { SetValue(ref timerButtonText, value); }
        }

        private string automationName;

        public string AutomationName
        {
            get { return automationName; }
            private set { SetValue(ref automationName, value); }
        }

        private string columnName;

        public string ColumnName
        {
            get { return columnName; }
            private set { SetValue(ref columnName, value); }
        }

        private bool isNested;

        /// <summary>Whether the card is indented as a subtask on the board.</summary>
        public bool IsNested
        {
            get { return isNested; }
            private set { SetValue(ref isNested, value); }
        }

        private int nestingLevel;

        /// <summary>How many levels the card is nested.</summary>
        public int NestingLevel
        {
            get { return nestingLevel; }
            private set { SetValue(ref nestingLevel, value); }
        }

        private Thickness cardIndent;

        /// <summary>
        /// Left margin of 20 per nesting level, so a level-2 subtask is indented 40 and a top-level
        /// card not at all.
        /// </summary>
        public Thickness CardIndent
        {
            get { return cardIndent; }
            private set { SetValue(ref cardIndent, value); }
        }

        private bool isLastNested;

        /// <summary>Whether the card is the last nested subtask of its parent.</summary>
        public bool IsLastNested
        {
            get { return isLastNested; }
            private set { SetValue(ref isLastNested, value); }
        }

        private bool hasNestedBelow;

        /// <summary>Whether nested subtasks of this card follow below it in the column.</summary>
        public bool HasNestedBelow
        {
            get { return hasNestedBelow; }
            private set { SetValue(ref hasNestedBelow, value); }
        }

        private int passingLines;

        /// <summary>Nesting lines running past the card.</summary>
        public int PassingLines
        {
            get { return passingLines; }
            private set { SetValue(ref passingLines, value); }
        }

        private bool hasProjectRow;

        public bool HasProjectRow
        {
            get { return hasProjectRow; }
            private set { SetValue(ref hasProjectRow, value); }
        }

        private string blockMoveToolTip;

        public string BlockMoveToolTip
        {
            get { return blockMoveToolTip; }
            private set { SetValue(ref blockMoveToolTip, value); }
        }

        /// <summary>
        /// A new card has no task and shows defaults until Update is called.
        /// </summary>
        internal TaskCardItem(int id)
        {
            Id = id;
        }

        /// <summary>
        /// A null entry leaves the card unchanged. The nesting properties are set before the task
        /// overload runs because IsParentShownNearby reads IsNested, and UpdateProject and
        /// UpdateBlockMoveToolTip read HasNestedBelow.
        /// </summary>
        internal void Update(BoardTreeEntry entry, string column, TaskCardEnvironment environment)
        {
            if (entry == null)
                return;

            IsNested = entry.IsNested;
            NestingLevel = entry.Level;
            CardIndent = new Thickness(entry.Level * 20d, 0, 0, 0);
            IsLastNested = entry.IsLastNested;
            HasNestedBelow = entry.HasNestedBelow;
            PassingLines = entry.PassingLines;

            Update(entry.Task, column, environment);
        }

        /// <summary>
        /// Returns without touching anything when the task or the environment is null. When called
        /// directly instead of through the entry overload, the nesting properties keep the values
        /// from the last entry.
        /// </summary>
        internal void Update(TaskPlannerTask task, string column, TaskCardEnvironment environment)
        {
            if (task == null || environment == null)
                return;

            Task = task;

            Title = task.Title ?? "";
            IsProject = task.IsProject;
            IsDone = task.IsDone;
            CanEdit = task.CanEdit;
            ColumnName = column ?? "";

            // Each helper fills its own group of properties. CreateAutomationName must run last
            // because it reads Title, IsAssigned, AssigneeToolTip, HasSchedule, ScheduleText and
            // ColumnName set by the steps above.
            UpdateProject(task, IsParentShownNearby(task, environment));
            UpdateProgress(task);
            UpdateAssignee(task, environment);
            UpdatePeople(task, environment);
            UpdateSchedule(task, environment);
            UpdatePriority(task);
            UpdateTime(task, environment);
            UpdateBlockMoveToolTip(task, environment);

            AutomationName = CreateAutomationName(environment);
        }

        /// <summary>
        /// Recomputes only logged time, running state, elapsed text and the timer button from the
        /// stored task, without needing new task data.
        /// </summary>
        internal void UpdateElapsed(TaskCardEnvironment environment)
        {
            if (Task != null && environment != null)
                UpdateTime(Task, environment);
        }

        /// <summary>
        /// A nested card, or a subtask of the project when tasks are grouped by project, gets no parent
        /// line: the board already shows where it belongs.
        /// </summary>
        private bool IsParentShownNearby(TaskPlannerTask task, TaskCardEnvironment environment)
        {
            // For example, with grouping on, a task whose ParentId and ProjectId are both 7 gets
            // no parent line. With ParentId 9 and ProjectId 7, the parent line is shown. A
            // top-level task where both ids are null also yields true here, but HasParent still
            // requires a ParentId.
            return IsNested
                ? true
                : environment.IsGroupedByProject && task.ParentId == task.ProjectId;
        }

        private void UpdateProject(TaskPlannerTask task, bool isParentShownNearby)
        {
            string branchColor = GetBranchColor(task);

            /* Cards that belong to no project and have no parent or subtasks don't get a project strip.
             * A project itself still shows it. */
            HasStrip = task.IsProject || task.ProjectId != null || task.ParentId != null || HasNestedBelow || task.SubtaskCount > 0;
            // The strip uses the branch color at full opacity, and the badge background is a
            // 0.12-opacity tint of the same color.
            ProjectBrush = HasStrip ? GetBrush(branchColor, 1) : null;
            ProjectBadgeBackground = HasStrip ? GetBrush(branchColor, 0.12) : null;
            ProjectBadgeText = task.IsProject ? TaskPlannerText.GetEnumText("TaskType", "project") : "";

            // A parent line appears only when the task has a parent and IsParentShownNearby found
            // the board does not already make it clear.
            HasParent = task.ParentId.HasValue && !isParentShownNearby;
            ParentTitle = HasParent ? (task.ParentTitle ?? "") : "";
            ParentToolTip = HasParent ? GetParentToolTip(task) : null;
        }

        private void UpdateProgress(TaskPlannerTask task)
        {
            // Progress appears only with at least one subtask. A project still gets the project
            // row with zero subtasks, and then only its badge shows.
            HasProgress = task.SubtaskCount > 0;
            HasProjectRow = task.IsProject || HasProgress;
            ProgressText = HasProgress ? ProjectProgress.GetText(task) : "";
            ProgressToolTip = HasProgress ? ProjectProgress.GetToolTip(task) : null;
            ProgressFillWidth = HasProgress ? ProjectProgress.GetFillWidth(task) : 0;
        }

        /// <summary>
        /// Tasks outside any project get a neutral color; others take the project's color, a project its own
        /// color, and otherwise a default blue.
        /// </summary>
        internal static string GetBranchColor(TaskPlannerTask task)
        {
            // A project is never neutral even without a ProjectId. For the others the order is
            // ProjectColor, then the project's own Color, then the default; a task in a project
            // whose ProjectColor is null gets the default.
            if (task.ProjectId == null && !task.IsProject)
                return NoProjectBranchColor;

            return task.ProjectColor ?? (task.IsProject ? task.Color : null) ?? "#2563EB";
        }

        private static string GetParentToolTip(TaskPlannerTask task)
        {
            string parentTitle = task.ParentTitle ?? "";
            // Only called when HasParent is true, so ParentId has a value. A parent that is the
            // project reads as "Project: X". Without a project it reads as a plain subtask.
            // Otherwise both the parent and the project titles are named.
            return task.ParentId == task.ProjectId
                ? TaskPlannerText.Format("Board.ParentProjectToolTip", "Project: {0}", parentTitle)
                : task.ProjectId == null
                    ? TaskPlannerText.Format("Board.ParentTaskToolTip", "Subtask of \"{0}\"", parentTitle)
                    : TaskPlannerText.Format("Board.ParentTaskInProjectToolTip", "Subtask of \"{0}\" in the project \"{1}\"", parentTitle, task.ProjectTitle ?? "");
        }

        /// <summary>Tells how many subtasks move along with the card; empty when none do.</summary>
        private void UpdateBlockMoveToolTip(TaskPlannerTask task, TaskCardEnvironment environment)
        {
            // Counts only when nested subtasks follow the card and the environment supplies the
            // counting callback. A count of 3, for example, yields a two-line tooltip with the
            // count and the Alt hint; a count of 0 clears it.
            int subtasks = HasNestedBelow && environment.GetBlockSubtaskCount != null
                ? environment.GetBlockSubtaskCount(task)
                : 0;

            BlockMoveToolTip = subtasks > 0
                ? TaskPlannerText.Format("Board.BlockMoveToolTip", "Moves to another column together with its subtasks ({0}).{1}Hold Alt while dropping to move only this card.", subtasks, System.Environment.NewLine)
                : null;
        }

        private void UpdatePeople(TaskPlannerTask task, TaskCardEnvironment environment)
        {
            // Only projects ask the environment for their people. Other cards pass null to
            // PlannerAvatarStrip.Create, and HasItems of the result decides HasPeople.
            IReadOnlyList<int> projectPeople = task.IsProject && environment.GetProjectPeople != null
                ? environment.GetProjectPeople(task.Id)
                : null;

            PlannerAvatarStrip updated = PlannerAvatarStrip.Create(projectPeople, environment.FindMember);
            People = updated;

            // IsSingleAvatarVisible is notified only when HasPeople actually changes value, since
            // it has no setter that would do it.
            if (HasPeople != updated.HasItems)
            {
                HasPeople = updated.HasItems;
                RaisePropertyChanged("IsSingleAvatarVisible");
            }
        }

        private void UpdateAssignee(TaskPlannerTask task, TaskCardEnvironment environment)
        {
            // A member is looked up only when the task has an assignee id and the environment
            // provides FindMember.
            TaskPlannerMember assignee = task.AssigneeUserId.HasValue && environment.FindMember != null
                ? environment.FindMember(task.AssigneeUserId.Value)
                : null;

            IsAssigned = task.AssigneeUserId.HasValue;

            // An assignee id with no matching member shows "?" and a palette color derived from
            // the user id. An unassigned task shows empty initials and no brush.
            AssigneeInitials = assignee == null
                ? (IsAssigned ? "?" : "")
                : assignee.Initials ?? "";
            AssigneeBrush = IsAssigned
                ? GetBrush(assignee != null ? assignee.Color : TaskPlannerPalette.GetAvatarColor(task.AssigneeUserId.Value), 1)
                : null;
            // Any case without a found member, including an id that FindMember cannot resolve,
            // gets the unassigned text.
            AssigneeToolTip = assignee != null
                ? assignee.DisplayName
                : TaskPlannerText.Get("Filter.Unassigned", "Unassigned");
        }

        private void UpdateSchedule(TaskPlannerTask task, TaskCardEnvironment environment)
        {
            // HasSchedule follows directly from whether FormatSchedule produced any text. Overdue
            // is judged separately against the environment's Today.
            ScheduleText = FormatSchedule(task, environment.Culture, environment.Zone, environment.Today);
            HasSchedule = ScheduleText.Length > 0;
            IsOverdue = TaskPlannerSchedule.IsOverdue(task, environment.Today);
        }

        private void UpdatePriority(TaskPlannerTask task)
        {
            // Exact, case-sensitive string matches: any other priority value, or null, gives no
            // marker, glyph, brush or tooltip.
            bool isHigh = task.Priority == "high";
            bool isLow = task.Priority == "low";

            HasPriorityMarker = isHigh || isLow;
            PriorityGlyph = isHigh ? "▲" : isLow ? "▼" : "";
            PriorityBrush = isHigh ? GetBrush("#DC2626", 1) : isLow ? GetBrush("#94A3B8", 1) : null;
            PriorityToolTip = isHigh || isLow
                ? TaskPlannerText.Format("Board.PriorityToolTip", "Priority: {0}", TaskPlannerText.GetEnumText("Priority", task.Priority))
                : null;
        }

        private void UpdateTime(TaskPlannerTask task, TaskCardEnvironment environment)
        {
            HasLogged = task.LoggedMinutes > 0;
            LoggedText = HasLogged ? TaskPlannerText.FormatDuration(task.LoggedMinutes) : "";

            // A null runner list counts as nobody running.
            List<int> runners = task.RunningUserIds ?? new List<int>();
            IsRunning = runners.Count > 0;
            IsRunningByMe = runners.Contains(environment.CurrentUserId);

            // The activity is looked up with the current user's id. When only someone else is
            // running and no matching activity is found, IsRunning is true but ElapsedText stays
            // empty.
            TaskPlannerActivity activity = FindActivity(task.Id, environment);
            ElapsedText = IsRunning && activity != null
                ? TaskPlannerText.FormatElapsed(System.TimeSpan.FromMinutes(GetCountedMinutes(activity, environment)))
                : "";

            RunningToolTip = IsRunning ? CreateRunningToolTip(runners, environment) : null;

            IsTimerStartOffered = TaskTimerButton.IsStartOffered(task);
            TimerButtonText = TaskTimerButton.GetText(IsRunningByMe);
        }

        /// <summary>
        /// How the task's schedule reads: a single time ("14.6. 9:30 · 45 min") when it has a start time, a date
        /// or range for whole-day tasks, empty when it has no date.
        /// </summary>
        internal static string FormatSchedule(TaskPlannerTask task, CultureInfo culture, System.TimeZoneInfo zone, System.DateTime today)
        {
            // A null task produces an empty schedule rather than an exception.
            if (task == null)
                return "";

            // Falls back to the thread's current culture when the environment gives none.
            CultureInfo formatCulture = culture ?? CultureInfo.CurrentCulture;

            // Timed tasks take precedence over StartDate/EndDate. The start is converted to the
            // given zone and shown as its date plus the culture's short time, with " · " and the
            // duration appended when one is set.
            if (task.StartsAt.HasValue)
            {
                System.DateTime local = TaskPlannerSchedule.ToLocal(task.StartsAt.Value, zone);
                string date = FormatDay(local.Date, formatCulture, today);
                string time = local.ToString(formatCulture.DateTimeFormat.ShortTimePattern, formatCulture);
                string text = date + " " + time;

                return task.DurationMinutes.HasValue
                    ? text + " · " + TaskPlannerText.FormatDuration(task.DurationMinutes.Value)
                    : text;
            }

            // Tasks with neither a start time nor a start date have no schedule text, so
            // HasSchedule becomes false.
            if (!task.StartDate.HasValue)
                return "";

            System.DateTime start = task.StartDate.Value.Date;
            // A missing EndDate means a single-day task.
            System.DateTime end = (task.EndDate ?? task.StartDate.Value).Date;

            // Covers single days as well as an end before the start, both shown as just the start
            // day.
            if (end <= start)
                return FormatDay(start, formatCulture, today);

            // Within one month, 3 to 7 June becomes the bare start day plus "–" plus the fully
            // formatted 7 June. Across months or years, both ends are formatted in full and joined
            // with a spaced dash.
            return start.Year == end.Year && start.Month == end.Month
                ? start.Day.ToString(formatCulture) + "–" + FormatDay(end, formatCulture, today)
                : FormatDay(start, formatCulture, today) + " – " + FormatDay(end, formatCulture, today);
        }

        private static string FormatDay(System.DateTime date, CultureInfo culture, System.DateTime today)
        {
            // The year is included only when the date falls in a different year than today.
            return TaskPlannerText.FormatShortDate(date, date.Year != today.Year, culture);
        }

        private string CreateAutomationName(TaskCardEnvironment environment)
        {
            // The type word uses the same localized enum text as the project badge.
            string typeText = TaskPlannerText.GetEnumText("TaskType", IsProject ? "project" : "task");
            string assigneeText = IsAssigned ? AssigneeToolTip : TaskPlannerText.Get("Board.NobodyAutomationText", "nobody");

            // The dated variant adds ScheduleText as an extra placeholder, so the column shifts
            // from {3} to {4}.
            return !HasSchedule
                ? TaskPlannerText.Format("Board.CardAutomationNameNoDate", "{0}, {1}, assigned to {2}, column {3}", Title, typeText, assigneeText, ColumnName)
                : TaskPlannerText.Format("Board.CardAutomationName", "{0}, {1}, assigned to {2}, {3}, column {4}", Title, typeText, assigneeText, ScheduleText, ColumnName);
        }

        private static string CreateRunningToolTip(IEnumerable<int> runners, TaskCardEnvironment environment)
        {
            // Runners whose member cannot be found, or all of them when FindMember is missing, are
            // dropped. If none remain, the generic "someone" text is used.
            IEnumerable<string> names = runners
                .Select(userId => environment.FindMember != null ? environment.FindMember(userId) : null)
                .Where(member => member != null)
                .Select(member => member.DisplayName);

            string joined = string.Join(", ", names);
            return joined.Length > 0
                ? TaskPlannerText.Format("Board.RunningToolTip", "{0} is working on this now", joined)
                : TaskPlannerText.Get("Board.SomeoneRunningToolTip", "Someone is working on this now");
        }

        /// <summary>The running activity of this task: the current user's one, so the displayed time is theirs.</summary>
        private static TaskPlannerActivity FindActivity(int taskId, TaskCardEnvironment environment)
        {
            return CalendarTaskTime.FindActivity(environment.Activities, taskId, environment.CurrentUserId);
        }

        /// <summary>
        /// Delegates to TeamLayout with the environment's activity server time and current server
        /// time. UpdateTime converts the result to a TimeSpan for ElapsedText.
        /// </summary>
        internal static int GetCountedMinutes(TaskPlannerActivity activity, TaskCardEnvironment environment)
        {
            return TeamLayout.GetCountedMinutes(activity, environment.ActivitiesServerTime, environment.ServerNow);
        }

        /// <summary>
        /// Frozen brushes cached by color and opacity, so cards share one instance instead of allocating a new
        /// <see cref="SolidColorBrush"/> per card per refresh.
        /// </summary>
        internal static Brush GetBrush(string hexColor, double opacity = 1)
        {
            // Invariant formatting keeps the key identical under every culture; for example, a
            // color with opacity 0.12 always ends in "|0.12", never with a decimal comma.
            string key = hexColor + "|" + opacity.ToString(InvariantCulture);
            // GetOrAdd returns the single stored brush for a key. Under concurrent first use the
            // factory may run more than once, but only one result is kept.
            return Brushes.GetOrAdd(key, unused => TaskPlannerBrushes.CreateFrozenBrush(hexColor, opacity));
        }

        /// <summary>
        /// Static and shared by all cards and columns (BoardColumnItem uses GetBrush too). Nothing
        /// here removes entries, so it grows by one brush per distinct color and opacity pair.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, SolidColorBrush> Brushes = new System.Collections.Concurrent.ConcurrentDictionary<string, SolidColorBrush>(System.StringComparer.Ordinal);
    }

    /// <summary>
    /// A board column, either one of the database's columns or the pseudo column holding tasks that have not
    /// reached one yet. <see cref="Cards"/> is the view model the view binds to.
    /// </summary>
    public sealed class BoardColumnItem : TaskPlannerViewItem
    {
        /// <summary>
        /// Header color for the pseudo column, used when Update receives no column.
        /// </summary>
        private const string PseudoColumnColor = "#64748B";

        /// <summary>
        /// Fixed at construction; unlike Column it does not change between updates.
        /// </summary>
        public int ColumnId { get; }

        /// <summary>Set when the board shows one lane of a group.</summary>
        public int? LaneId { get; }

        /// <summary>
        /// Null for the pseudo column, which Update turns into a read-only column.
        /// </summary>
        internal TaskPlannerColumn Column { get; private set; }

        private string name = "";

        public string Name
        {
            get { return name; }
            private set { SetValue(ref name, value); }
        }

        private Brush colorBrush;

        public Brush ColorBrush
        {
            get { return colorBrush; }
            private set { SetValue(ref colorBrush, value); }
        }

        private bool isDone;

        public bool IsDone
        {
            get { return isDone; }
            private set { SetValue(ref isDone, value); }
        }

        private bool isReadOnly;

        public bool IsReadOnly
        {
            get { return isReadOnly; }
            private set { SetValue(ref isReadOnly, value); }
        }

        private bool canAddTask;

        public bool CanAddTask
        {
            get { return canAddTask; }
            private set { SetValue(ref canAddTask, value); }
        }

        private bool isDropTarget;

        public bool IsDropTarget
        {
            get { return isDropTarget; }
            set { SetValue(ref isDropTarget, value); }
        }

        private bool isEmpty;

        public bool IsEmpty
        {
            get { return isEmpty; }
            private set { SetValue(ref isEmpty, value); }
        }

        /// <summary>
        /// Starts as "0" to match the initially empty Cards collection.
        /// </summary>
        private string countText = "0";

        public string CountText
        {
            get { return countText; }
            private set { SetValue(ref countText, value); }
        }

        private string addTaskToolTip;

        public string AddTaskToolTip
        {
            get { return addTaskToolTip; }
            private set { SetValue(ref addTaskToolTip, value); }
        }

        private string doneToolTip;

        public string DoneToolTip
        {
            get { return doneToolTip; }
            private set { SetValue(ref doneToolTip, value); }
        }

        private string emptyText;

        public string EmptyText
        {
            get { return emptyText; }
            private set { SetValue(ref emptyText, value); }
        }

        /// <summary>
        /// The cards of this column in the order they appear.
        /// </summary>
        public ObservableCollection<TaskCardItem> Cards { get; } = new ObservableCollection<TaskCardItem>();

        /// <summary>
        /// The entries of <see cref="Cards"/> with their nesting.
        /// </summary>
        internal IReadOnlyList<BoardTreeEntry> Entries { get; set; } = new BoardTreeEntry[0];

        /// <summary>
        /// LaneId is optional and defaults to null when the board does not show a lane.
        /// </summary>
        internal BoardColumnItem(int columnId, int? laneId = null)
        {
            ColumnId = columnId;
            LaneId = laneId;
        }

        /// <summary>
        /// Nesting is turned off as soon as the column belongs to a lane.
        /// </summary>
        internal bool IsNestingEnabled => !LaneId.HasValue;

        /// <summary>
        /// A null column makes this the pseudo column: read-only, a localized default name, the
        /// neutral color, no add button and the "No tasks" text. A real column allows adding only
        /// when canCreateTasks is true, and is done only when its IsDone is true.
        /// </summary>
        internal void Update(TaskPlannerColumn column, bool canCreateTasks)
        {
            Column = column;

            IsReadOnly = column == null;
            Name = column != null ? column.Name ?? "" : TaskPlannerText.Get("Board.PseudoColumnName", "Tasks");
            ColorBrush = TaskCardItem.GetBrush(column == null ? PseudoColumnColor : column.Color, 1);
            IsDone = column?.IsDone == true;
            CanAddTask = column != null && canCreateTasks;

            // Uses Name, so it must come after Name is set above.
            AddTaskToolTip = TaskPlannerText.Format("Board.AddTaskToolTip", "Add task to {0}", Name);
            DoneToolTip = TaskPlannerText.Get("Board.DoneColumnToolTip", "Tasks in this column count as done");
            EmptyText = IsReadOnly ? TaskPlannerText.Get("Board.NoTasksText", "No tasks") : TaskPlannerText.Get("Board.DropZoneText", "Drop tasks here");

            // Keeps the count in line with whatever cards are currently in Cards.
            UpdateCount();
        }

        internal void UpdateCount()
        {
            // Shows the actual number of items in Cards. SetCount lets callers show another
            // number.
            SetCount(Cards.Count);
        }

        /// <summary>
        /// Shows the number of cards in the column.
        /// </summary>
        internal void SetCount(int count)
        {
            // Formatted with the current culture. The column counts as empty only when the count
            // is exactly zero.
            CountText = count.ToString(CurrentCulture);
            IsEmpty = count == 0;
        }
    }
}
