/*
 * Creates a new manual time entry or shows, edits or deletes an existing one for the task planner,
 * in a modal window. The static Show methods build the dialog, show it and report through isSaved
 * whether a save or delete went through. On Loaded it fills the task and member lists from
 * context.Workspace, then fills either the create panels (work date, from/to or duration, optional
 * new task) or the edit panels (start and end date and time). Only after that does it set
 * isInitialized, so the change handlers begin reacting. Save validates the fields of the current
 * mode, outlines the first bad field, builds a TaskPlannerWorkLogInput and sends it through
 * context.Api. A version counter lets the asynchronous overtime hint drop calendar loads that a
 * newer edit has overtaken.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ralroto.Models.TaskPlanner;
using ralroto.Services;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    public partial class WorkLogDialog : Common.DesktopWindow
    {
        /// <summary>
        /// Shared brushes for field borders. ClearHighlight compares by reference against
        /// InvalidBorderBrush, so a field counts as flagged only while it holds this exact
        /// instance.
        /// </summary>
        private static readonly Brush InvalidBorderBrush = TaskPlannerBrushes.CreateFrozenBrush("#DC2626");
        private static readonly Brush NormalBorderBrush = TaskPlannerBrushes.CreateFrozenBrush("#CBD5E1");

        /// <summary>
        /// Null when the parameterless constructor is used; the load, save and delete handlers then
        /// return at once.
        /// </summary>
        private readonly TaskPlannerContext context;
        /// <summary>
        /// Null when creating; a non-null log alone switches the dialog into edit mode.
        /// </summary>
        private readonly TaskPlannerWorkLog editedLog;
        /// <summary>
        /// Never null after the internal constructor runs; edit mode gets an empty instance.
        /// </summary>
        private readonly WorkLogDefaults defaults;
        /// <summary>
        /// Set only after a successful save or delete, and read by the ShowForResult methods once
        /// the modal window has closed. It is also set when an edit had no changed fields to send.
        /// </summary>
        private bool isSaved;
        /// <summary>
        /// Keeps the change handlers from reacting to values filled in during setup.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Each UpdateOvertimeHint call takes the next number; a call applies its calendar result
        /// only if no later call has started since.
        /// </summary>
        private int overtimeHintVersion;
        /// <summary>
        /// Full, unfiltered task list; ShowTaskChoices filters it by the search text into TaskList.
        /// </summary>
        private List<ReportChoice> allTasks = new List<ReportChoice>();

        public WorkLogDialog()
        {
            InitializeComponent();
        }

        internal WorkLogDialog(TaskPlannerContext context, WorkLogDefaults defaults, TaskPlannerWorkLog editedLog)
            : this()
        {
            this.context = context;
            // A missing defaults object becomes an empty one, so later reads of defaults.Date,
            // TaskId and UserId need no null check.
            this.defaults = defaults ?? new WorkLogDefaults();
            this.editedLog = editedLog;
            // Setup waits for Loaded; OnDialogLoaded keeps it from running twice.
            Loaded += OnDialogLoaded;
        }

        internal static void ShowCreate(Window owner, TaskPlannerContext context, WorkLogDefaults defaults)
        {
            ShowCreateForResult(owner, context, defaults);
        }

        internal static void ShowEdit(Window owner, TaskPlannerContext context, TaskPlannerWorkLog log)
        {
            ShowEditForResult(owner, context, log);
        }

        /// <summary>
        /// Shows nothing and returns false when there is no context. The owner falls back to
        /// context.Owner.
        /// </summary>
        internal static bool ShowCreateForResult(Window owner, TaskPlannerContext context, WorkLogDefaults defaults)
        {
            if (context == null)
                return false;

            WorkLogDialog dialog = new WorkLogDialog(context, defaults, null);
            WpfWindowService.ShowDialog(dialog, owner ?? context.Owner);
            return dialog.isSaved;
        }

        internal static bool ShowEditForResult(Window owner, TaskPlannerContext context, TaskPlannerWorkLog log)
        {
            if (context == null || log == null)
                return false;

            // Null defaults is replaced by an empty instance; edit mode takes everything from the
            // log.
            WorkLogDialog dialog = new WorkLogDialog(context, null, log);
            WpfWindowService.ShowDialog(dialog, owner ?? context.Owner);
            return dialog.isSaved;
        }

        private bool IsEditMode
        {
            get { return editedLog != null; }
        }

        /// <summary>
        /// Create mode is never read-only; an existing entry is read-only when the permission check
        /// refuses it.
        /// </summary>
        private bool IsReadOnly
        {
            get { return IsEditMode && !TaskPlannerPermissions.CanEditWorkLog(editedLog); }
        }

        private void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            if (context == null || isInitialized)
                return;

            // Both lists must be filled before ShowEditedLog or ShowNewLog runs, because those set
            // selections on them.
            FillTaskChoices();
            FillMemberChoices();
            if (IsEditMode)
                ShowEditedLog();
            else
                ShowNewLog();

            // Set only after the fields are filled, so TimeField_Changed and
            // DurationInput_ValueChanged ignored the setup values. UpdateOvertimeHint has found no
            // span until now, which is why it is called next.
            isInitialized = true;
            // Runs after the mode is known, because the title and the cancel caption depend on
            // IsEditMode and IsReadOnly.
            ApplyLocalization();
            UpdateOvertimeHint();
            (IsEditMode ? StartTimeBox : TaskSearchBox).Focus();
        }

        private void FillTaskChoices()
        {
            // Open tasks come first: the sort key is 0 only when IsDone is false, so any other
            // value sorts after. Ties are ordered by title, ignoring case.
            allTasks = context.Workspace.Tasks
                .Where(delegate(TaskPlannerTask task) { return !task.IsDeleted; })
                .OrderBy(delegate(TaskPlannerTask task) { return task.IsDone != false ? 1 : 0; })
                .ThenBy(delegate(TaskPlannerTask task) { return task.Title; }, StringComparer.CurrentCultureIgnoreCase)
                .Select(delegate(TaskPlannerTask task)
                {
                    return new ReportChoice(GetTaskChoiceText(task), task.Id, null);
                })
                .ToList();

            // An archived or deleted task also shows its stored title.
            int? wantedId = IsEditMode ? (int?)editedLog.TaskId : defaults.TaskId;
            // In edit mode, a log whose task is missing from the list gets a choice at the top
            // with its stored title and id, so it can still be selected. In create mode an unknown
            // defaults.TaskId just leaves nothing selected.
            if (IsEditMode && allTasks.All(delegate(ReportChoice choice) { return choice.Id != wantedId; }))
                allTasks.Insert(0, new ReportChoice(editedLog.TaskTitle, editedLog.TaskId, null));

            ShowTaskChoices(wantedId);

            // The first project choice carries a null id, so CreateNewTaskInput sends no ParentId
            // when it is picked.
            List<ReportChoice> projectChoices = new List<ReportChoice>() { new ReportChoice(TaskPlannerText.Get("Filter.NoProject", "No project"), null, null) };
            projectChoices.AddRange(context.Workspace.Tasks
                .Where(delegate(TaskPlannerTask task) { return task.IsProject && !task.IsDeleted; })
                .OrderBy(delegate(TaskPlannerTask task) { return task.Title; }, StringComparer.CurrentCultureIgnoreCase)
                .Select(delegate(TaskPlannerTask task) { return new ReportChoice(task.Title, task.Id, null); }));
            NewTaskProjectPicker.ItemsSource = projectChoices;
            // The new task starts under "No project".
            NewTaskProjectPicker.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds the text shown and searched in the task list. For example, a task under a parent
        /// reads "Design · Website", and a project gets the localized project type as its suffix.
        /// </summary>
        private static string GetTaskChoiceText(TaskPlannerTask task)
        {
            if (task.IsProject)
                return task.Title + " · " + TaskPlannerText.GetEnumText("TaskType", "project");
            if (!String.IsNullOrWhiteSpace(task.ParentTitle))
                return task.Title + " · " + task.ParentTitle;
            return task.Title;
        }

        private void FillMemberChoices()
        {
            // Choosing a member is possible only when creating and the role may log for others.
            // Otherwise the list narrows to the one member whose id matches userId: the log owner
            // when editing, or defaults.UserId or the current user when creating.
            bool canChooseMember = !IsEditMode && TaskPlannerPermissions.CanLogWorkForOthers(context.Role);
            int userId = IsEditMode ? editedLog.UserId : (defaults.UserId ?? context.CurrentUserId);
            List<ReportChoice> choices = context.Workspace.Members
                .Where(delegate(TaskPlannerMember member) { return canChooseMember ? member.IsActive : member.UserId == userId; })
                .OrderBy(delegate(TaskPlannerMember member) { return member.DisplayName; }, StringComparer.CurrentCultureIgnoreCase)
                .Select(delegate(TaskPlannerMember member) { return new ReportChoice(member.DisplayName, member.UserId, null); })
                .ToList();

            MemberPicker.ItemsSource = choices;
            // Falls back to the first choice when userId is not in the list, for example an
            // inactive member while choosing is allowed. An empty list leaves no selection, and
            // CreateNewLogInputAsync then uses the current user.
            MemberPicker.SelectedItem = choices.FirstOrDefault(delegate(ReportChoice choice) { return choice.Id == userId; }) ?? choices.FirstOrDefault();
            MemberPicker.IsEnabled = canChooseMember;
            // The panel also shows in edit mode when the entry belongs to someone else, so the
            // owner stays visible even though the picker is disabled.
            MemberPanel.Visibility = canChooseMember || (IsEditMode && userId != context.CurrentUserId)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void ShowNewLog()
        {
            // The default work date is defaults.Date or today, with the time of day dropped.
            DateTime date = (defaults.Date ?? DateTime.Today).Date;
            TaskPlannerPastEdit policy = context.PastEdit;
            // The past-edit policy limits dates only when it applies to the current user.
            if (policy != null && policy.AppliesToMe)
            {
                // With the "disabled" policy the earliest allowed day is the business today;
                // otherwise it is ManualLogAllowedFrom.
                DateTime? lowest = policy.Policy == "disabled" ? policy.BusinessToday : policy.ManualLogAllowedFrom;
                // The display start is set only when it is not after today, so it never passes
                // DisplayDateEnd below.
                if (lowest.HasValue && lowest.Value.Date <= DateTime.Today)
                    WorkDatePicker.DisplayDateStart = lowest.Value.Date;
                // A default date before the allowed window is replaced by today.
                if (lowest.HasValue && date < lowest.Value.Date)
                    date = DateTime.Today;
            }
            WorkDatePicker.DisplayDateEnd = DateTime.Today;
            // Future dates are clamped, for example a default of tomorrow shows as today.
            WorkDatePicker.SelectedDate = date > DateTime.Today ? DateTime.Today : date;
            CreateTimePanel.Visibility = Visibility.Visible;
            EditTimePanel.Visibility = Visibility.Collapsed;
            ShowEditWindowHint(TaskPlannerPermissions.GetEditWindowHint(policy));
        }

        private void ShowEditedLog()
        {
            // Only a new entry can create a new task; an existing entry picks from the task list.
            ExistingTaskOption.Visibility = Visibility.Collapsed;
            NewTaskOption.Visibility = Visibility.Collapsed;
            // Editing fixes the start and the end of an entry; the work date and the duration
            // belong to creating the entry only.
            CreateTimePanel.Visibility = Visibility.Collapsed;
            EditTimePanel.Visibility = Visibility.Visible;
            // The stored start is split into a local date and an HH:MM text. GetMoment rebuilds it
            // from these two fields on save, which is why CreateChangesInput compares starts only
            // to the minute.
            DateTime startLocal = TaskPlannerSchedule.ToLocal(editedLog.StartedAt);
            StartDatePicker.SelectedDate = startLocal.Date;
            StartTimeBox.Text = WorkLogTimeRules.FormatClockTime(startLocal.TimeOfDay);
            // A finished entry fills both end fields. A running entry leaves the end time empty
            // with today as the end date, which ValidateChanges accepts.
            if (editedLog.EndedAt.HasValue)
            {
                DateTime endLocal = TaskPlannerSchedule.ToLocal(editedLog.EndedAt.Value);
                EndDatePicker.SelectedDate = endLocal.Date;
                EndTimeBox.Text = WorkLogTimeRules.FormatClockTime(endLocal.TimeOfDay);
            }
            else
            {
                EndDatePicker.SelectedDate = DateTime.Today;
                RunningHintText.Visibility = Visibility.Visible;
            }
            NoteBox.Text = editedLog.Note ?? "";
            // Delete is offered only when the entry may be edited.
            DeleteButton.Visibility = IsReadOnly ? Visibility.Collapsed : Visibility.Visible;
            if (IsReadOnly)
                ShowReadOnly();
        }

        private void ShowReadOnly()
        {
            // The member picker is already disabled in edit mode; the note stays selectable but
            // read-only.
            foreach (Control field in new Control[] { TaskSearchBox, TaskList, StartDatePicker, StartTimeBox, EndDatePicker, EndTimeBox })
                field.IsEnabled = false;
            NoteBox.IsReadOnly = true;
            SaveButton.Visibility = Visibility.Collapsed;
            string windowHint = TaskPlannerPermissions.GetEditWindowHint(context.PastEdit);
            // Falls back to the ownership message when the policy gives no window hint.
            ShowEditWindowHint(windowHint.Length > 0 ? windowHint : TaskPlannerText.Get("Reports.LogLockedHint", "You can change only your own time entries."));
        }

        private void ShowEditWindowHint(string hint)
        {
            EditWindowHintText.Text = hint ?? "";
            // A null or empty hint hides the whole panel.
            EditWindowHintPanel.Visibility = String.IsNullOrEmpty(hint) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ShowTaskChoices(int? selectedId)
        {
            // A case-insensitive substring match against the shown text, so parent titles and the
            // project suffix also match; an empty query keeps every task.
            string query = TaskSearchBox.Text.Trim();
            List<ReportChoice> filtered = allTasks
                .Where(delegate(ReportChoice choice)
                {
                    return query.Length == 0 || choice.Text.IndexOf(query, StringComparison.CurrentCultureIgnoreCase) >= 0;
                })
                .ToList();
            TaskList.ItemsSource = filtered;
            // The earlier selection survives only if its id is still among the filtered choices;
            // otherwise nothing is selected.
            TaskList.SelectedItem = filtered.FirstOrDefault(delegate(ReportChoice choice) { return choice.Id == selectedId; });
            if (TaskList.SelectedItem != null)
                TaskList.ScrollIntoView(TaskList.SelectedItem);
        }

        private void TaskSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TaskSearchPlaceholderText.Visibility = TaskSearchBox.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            // Passes on the current selection's id so typing does not drop a choice that still
            // matches.
            ShowTaskChoices((TaskList.SelectedItem as ReportChoice) == null ? null : ((ReportChoice)TaskList.SelectedItem).Id);
        }

        private void TaskSearchBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down move the list selection while focus stays in the search box. The index
            // is clamped to 0 through count minus 1: from no selection (-1) either key lands on 0,
            // and Up at 0 stays at 0.
            int count = TaskList.Items.Count;
            if (count == 0 || (e.Key != Key.Down && e.Key != Key.Up))
                return;
            int offset = e.Key == Key.Down ? 1 : -1;
            TaskList.SelectedIndex = Math.Max(0, Math.Min(count - 1, TaskList.SelectedIndex + offset));
            TaskList.ScrollIntoView(TaskList.SelectedItem);
            // Marking the key handled stops it from also moving the caret in the search box.
            e.Handled = true;
        }

        private void TaskList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClearHighlight(TaskList);
        }

        private void TaskKindOption_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can be raised while the XAML is still loading, before this panel field is
            // assigned.
            if (NewTaskPanel == null)
                return;
            bool newTask = NewTaskOption.IsChecked == true;
            NewTaskPanel.Visibility = newTask ? Visibility.Visible : Visibility.Collapsed;
            ExistingTaskPanel.Visibility = newTask ? Visibility.Collapsed : Visibility.Visible;
            // Focus moves only on a user switch, not during setup.
            if (newTask && isInitialized)
                NewTaskTitleBox.Focus();
        }

        private void NewTaskTitleBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            NewTaskTitlePlaceholderText.Visibility = NewTaskTitleBox.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            ClearHighlight(NewTaskTitleBox);
        }

        private void MemberPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateOvertimeHint();
        }

        public override void ApplyLocalization()
        {
            base.ApplyLocalization();
            // Three titles: creating, viewing a locked entry, or editing.
            Title = !IsEditMode
                ? TaskPlannerText.Get("WorkLog.CreateTitle", "Log work")
                : (IsReadOnly
                    ? TaskPlannerText.Get("WorkLog.ViewTitle", "Time entry")
                    : TaskPlannerText.Get("WorkLog.EditTitle", "Edit time entry"));
            if (IsReadOnly)
                CancelButton.Content = TaskPlannerText.Get("Shell.CloseButton", "Close");
            // Both pairs of time boxes are named, because each mode shows only one of them.
            System.Windows.Automation.AutomationProperties.SetName(FromTimeBox, TaskPlannerText.Get("WorkLog.FromTimeName", "Start time"));
            System.Windows.Automation.AutomationProperties.SetName(ToTimeBox, TaskPlannerText.Get("WorkLog.ToTimeName", "End time"));
            DurationInput.ApplyLocalization();
            System.Windows.Automation.AutomationProperties.SetName(StartTimeBox, TaskPlannerText.Get("WorkLog.FromTimeName", "Start time"));
            System.Windows.Automation.AutomationProperties.SetName(EndTimeBox, TaskPlannerText.Get("WorkLog.ToTimeName", "End time"));
            System.Windows.Automation.AutomationProperties.SetName(TaskSearchBox, TaskPlannerText.Get("WorkLog.TaskSearchName", "Search tasks"));
            System.Windows.Automation.AutomationProperties.SetName(NoteBox, TaskPlannerText.Get("WorkLog.NoteName", "Note"));
        }

        private void TimeModeOption_Checked(object sender, RoutedEventArgs e)
        {
            if (DurationPanel == null)
                return;
            bool byDuration = DurationOption.IsChecked == true;
            DurationPanel.Visibility = byDuration ? Visibility.Visible : Visibility.Collapsed;
            FromToPanel.Visibility = byDuration ? Visibility.Collapsed : Visibility.Visible;
            // Duration mode yields no span, so switching modes shows or hides the hint.
            UpdateOvertimeHint();
        }

        private void TimeField_Changed(object sender, EventArgs e)
        {
            // Ignores values set during setup; after that, editing a field clears its red border.
            if (!isInitialized)
                return;
            ClearHighlight(sender as Control);
            UpdateOvertimeHint();
        }

        private void DurationInput_ValueChanged(object sender, EventArgs e)
        {
            if (!isInitialized)
                return;
            // Any new value clears the duration's invalid state before it is checked again on
            // save.
            DurationInput.SetInvalid(false);
            UpdateOvertimeHint();
        }

        // The entered working span, or null while the entered values are incomplete or not parseable.
        private Tuple<DateTimeOffset, DateTimeOffset> GetEnteredSpan()
        {
            // In edit mode each end has its own date picker, so the span can cross midnight.
            if (IsEditMode)
            {
                DateTimeOffset? edited = GetMoment(StartDatePicker, StartTimeBox);
                DateTimeOffset? finished = GetMoment(EndDatePicker, EndTimeBox);
                return edited.HasValue && finished.HasValue ? Tuple.Create(edited.Value, finished.Value) : null;
            }
            TimeSpan? from = WorkLogTimeRules.ParseClockTime(FromTimeBox.Text);
            TimeSpan? to = WorkLogTimeRules.ParseClockTime(ToTimeBox.Text);
            // Duration mode has no span here, because its start is only placed at save time.
            if (DurationOption.IsChecked == true || !WorkDatePicker.SelectedDate.HasValue || !from.HasValue || !to.HasValue)
                return null;
            return WorkLogTimeRules.CreateSpan(WorkDatePicker.SelectedDate.Value, from.Value, to.Value, TimeZoneInfo.Local);
        }

        private static DateTimeOffset? GetMoment(DatePicker datePicker, TextBox timeBox)
        {
            TimeSpan? time = WorkLogTimeRules.ParseClockTime(timeBox.Text);
            // Null unless both the date and a parseable HH:MM time are present; otherwise combines
            // them through TaskPlannerSchedule.ToUtc.
            return datePicker.SelectedDate.HasValue && time.HasValue ? TaskPlannerSchedule.ToUtc(datePicker.SelectedDate.Value, time.Value) : (DateTimeOffset?)null;
        }

        // Loads the working calendar for the entered span's days and shows a hint when the span
        // reaches beyond working time; the entry is still saved.
        private async void UpdateOvertimeHint()
        {
            // The number is taken before the await so a newer call can be recognized afterwards.
            int version = ++overtimeHintVersion;
            Tuple<DateTimeOffset, DateTimeOffset> span = context == null || !isInitialized ? null : GetEnteredSpan();
            // A missing, zero-length or reversed span hides the hint without loading anything.
            if (span == null || span.Item2 <= span.Item1)
            {
                OvertimeHintPanel.Visibility = Visibility.Collapsed;
                return;
            }
            DateTime fromDay = TaskPlannerSchedule.ToLocal(span.Item1).Date;
            DateTime toDay = TaskPlannerSchedule.ToLocal(span.Item2).Date;
            // Loads every local day the span touches, from the start's day to the end's day.
            var result = await context.Workspace.LoadWorkCalendarAsync(fromDay, toDay);
            // A stale load is dropped. If two quick edits start loads and the first finishes last,
            // it does not overwrite the newer answer.
            if (version != overtimeHintVersion)
                return;
            // A failed or empty calendar load counts as inside working time, so the hint stays
            // hidden.
            bool outside = result.IsSuccessful && result.Value != null
                && WorkLogTimeRules.IsOutsideWorkingTime(span.Item1, span.Item2, result.Value.GetWorkingSpans(span.Item1, span.Item2));
            OvertimeHintPanel.Visibility = outside ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Checks run in order (task, date, date window, then times) and stop at the first failure,
        /// so only that one field is outlined.
        /// </summary>
        private string ValidateNewLog()
        {
            if (NewTaskOption.IsChecked == true && NewTaskTitleBox.Text.Trim().Length == 0)
                return Highlight(NewTaskTitleBox, TaskPlannerText.Get("WorkLog.TitleRequired", "Enter what you did."));
            if (NewTaskOption.IsChecked != true && !(TaskList.SelectedItem is ReportChoice))
                return Highlight(TaskList, TaskPlannerText.Get("WorkLog.TaskRequired", "Choose a task or project."));
            DateTime? workDate = WorkDatePicker.SelectedDate;
            // The picker already stops at today, but this check also rejects a missing date and a
            // typed future one.
            if (!workDate.HasValue || workDate.Value.Date > DateTime.Today)
                return Highlight(WorkDatePicker, TaskPlannerText.Get("WorkLog.DateInvalid", "Choose a date that is not in the future."));
            if (!TaskPlannerPermissions.IsManualLogDateAllowed(context.PastEdit, workDate.Value))
                return Highlight(WorkDatePicker, TaskPlannerPermissions.GetEditWindowHint(context.PastEdit));
            if (DurationOption.IsChecked != true)
                return ValidateFromTo();
            return ValidateDuration();
        }

        private string ValidateDuration()
        {
            // On failure the duration is marked and focused, and the message names the 480-minute
            // limit as formatted text.
            if (WorkLogTimeRules.IsManualDurationValid(DurationInput.Minutes))
                return null;
            DurationInput.SetInvalid(true);
            DurationInput.FocusHours();
            return TaskPlannerText.Format("WorkLog.DurationInvalid", "Enter a duration from 1 min to {0}.", TaskPlannerText.FormatDuration(480));
        }

        private string ValidateFromTo()
        {
            TimeSpan? from = WorkLogTimeRules.ParseClockTime(FromTimeBox.Text);
            TimeSpan? to = WorkLogTimeRules.ParseClockTime(ToTimeBox.Text);
            if (!from.HasValue)
                return Highlight(FromTimeBox, GetTimeFormatError());
            if (!to.HasValue)
                return Highlight(ToTimeBox, GetTimeFormatError());
            // From and to share one work date, so they cannot cross midnight; for example, 22:00
            // to 01:00 is rejected.
            if (to.Value <= from.Value)
                return Highlight(ToTimeBox, GetEndBeforeStartError());
            // 09:00 to 17:00 is exactly 480 minutes and passes, while 09:00 to 17:01 is rejected.
            if ((to.Value - from.Value).TotalMinutes > 480)
                return Highlight(ToTimeBox, TaskPlannerText.Format("WorkLog.TooLong", "One time entry can't be longer than {0}.", TaskPlannerText.FormatDuration(480)));
            return null;
        }

        private string ValidateChanges()
        {
            if (!(TaskList.SelectedItem is ReportChoice))
                return Highlight(TaskList, TaskPlannerText.Get("WorkLog.TaskRequired", "Choose a task or project."));
            // The start must parse before the end can be compared with it.
            if (!GetMoment(StartDatePicker, StartTimeBox).HasValue)
                return Highlight(StartTimeBox, GetTimeFormatError());
            // A running entry may stay without an end time.
            if (EndTimeBox.Text.Trim().Length <= 0 && editedLog.IsRunning)
                return null;
            DateTimeOffset? finished = GetMoment(EndDatePicker, EndTimeBox);
            if (!finished.HasValue)
                return Highlight(EndTimeBox, GetTimeFormatError());
            // Compares full moments, so an end on a later day works, for example 23:00 to 01:00 on
            // the next date.
            if (finished.Value <= GetMoment(StartDatePicker, StartTimeBox).Value)
                return Highlight(EndTimeBox, GetEndBeforeStartError());
            return null;
        }

        private static string GetTimeFormatError()
        {
            return TaskPlannerText.Get("WorkLog.TimeInvalid", "Enter the time as HH:MM, for example 09:30.");
        }

        private static string GetEndBeforeStartError()
        {
            return TaskPlannerText.Get("WorkLog.EndBeforeStart", "The end must be later than the start.");
        }

        /// <summary>
        /// Returns the message so callers can outline a field and return the error in one
        /// statement.
        /// </summary>
        private static string Highlight(Control field, string message)
        {
            if (field != null)
                field.BorderBrush = InvalidBorderBrush;
            return message;
        }

        private static void ClearHighlight(Control field)
        {
            // Only a border set by Highlight is reset, so other border brushes are left alone.
            if (field != null && field.BorderBrush == InvalidBorderBrush)
                field.BorderBrush = NormalBorderBrush;
        }

        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // A read-only dialog has no visible save button, but this check also guards the
            // handler itself.
            if (context == null || IsReadOnly)
                return;

            // An earlier error is hidden before the new check, so only the current problem shows.
            HideError();
            string validationError = IsEditMode ? ValidateChanges() : ValidateNewLog();
            if (validationError != null)
            {
                ShowError(validationError, null);
                return;
            }

            // Disables both buttons during the await, so a second click cannot send the entry
            // again.
            SetBusy(true);
            bool saved = IsEditMode ? await SaveChangesAsync() : await SaveNewLogAsync();
            SetBusy(false);
            if (!saved)
                return;
            // The dialog closes only on success; on failure it stays open, showing the error.
            isSaved = true;
            Close();
        }

        private async Task<bool> SaveNewLogAsync()
        {
            TaskPlannerWorkLogInput input = await CreateNewLogInputAsync();
            var result = await context.Api.CreateManualWorkLogAsync(context.BusinessAccountId, input, System.Threading.CancellationToken.None);
            if (result.IsSuccessful)
                return true;
            // The error code is traced, and the user sees the localized message.
            System.Diagnostics.Trace.TraceWarning("[PLANWORKLOG-001] Time entry could not be created. " + result.ErrorCode);
            ShowServerError(result.ErrorCode, result.ErrorMessage);
            return false;
        }

        private async Task<TaskPlannerWorkLogInput> CreateNewLogInputAsync()
        {
            // With no member selected, the entry goes to the current user.
            int userId = (MemberPicker.SelectedItem as ReportChoice)?.Id ?? context.CurrentUserId;
            TaskPlannerWorkLogInput input = new TaskPlannerWorkLogInput();
            // UserId is set only when logging for another member; for oneself it stays unset.
            if (userId != context.CurrentUserId)
                input.UserId = userId;
            // The worked span; a duration entry gets its start from the day's entries and working time.
            Tuple<DateTimeOffset, DateTimeOffset> span = await GetNewLogSpanAsync(userId);
            input.StartedAt = span.Item1;
            input.EndedAt = span.Item2;
            // A blank note is left out; a non-blank one is sent with its whitespace as typed.
            if (NoteBox.Text.Trim().Length > 0)
                input.Note = NoteBox.Text;

            if (NewTaskOption.IsChecked == true)
                input.NewTask = CreateNewTaskInput();
            else
                input.TaskId = ((ReportChoice)TaskList.SelectedItem).Id;
            return input;
        }

        private TaskPlannerNewTaskInput CreateNewTaskInput()
        {
            // The work date is known to be set, because ValidateNewLog rejects a missing one
            // before saving starts.
            return new TaskPlannerNewTaskInput()
            {
                Title = NewTaskTitleBox.Text.Trim(),
                ParentId = (NewTaskProjectPicker.SelectedItem as ReportChoice)?.Id,
                Date = WorkDatePicker.SelectedDate.Value.Date
            };
        }

        private async Task<Tuple<DateTimeOffset, DateTimeOffset>> GetNewLogSpanAsync(int userId)
        {
            DateTime date = WorkDatePicker.SelectedDate.Value.Date;
            // From/to mode reuses the entered span, which ValidateFromTo has already made sure
            // exists.
            if (DurationOption.IsChecked != true)
                return GetEnteredSpan();

            // Minutes has a value here, because ValidateDuration accepted it.
            int minutes = DurationInput.Minutes.Value;
            // Asks for up to 200 of that user's entries, from this local day's midnight to the
            // next one.
            TaskPlannerWorkLogQuery query = new TaskPlannerWorkLogQuery()
            {
                From = TaskPlannerSchedule.ToUtc(date, TimeSpan.Zero),
                To = TaskPlannerSchedule.ToUtc(date.AddDays(1), TimeSpan.Zero),
                UserId = userId,
                Limit = 200
            };
            var logs = await context.Api.GetWorkLogsAsync(context.BusinessAccountId, query, System.Threading.CancellationToken.None);
            // A failed read is only traced, and the start is then placed without the day's
            // entries.
            if (!logs.IsSuccessful)
                System.Diagnostics.Trace.TraceWarning("[PLANWORKLOG-002] Day entries could not be read for placing the time. " + logs.ErrorCode);
            var calendar = await context.Workspace.LoadWorkCalendarAsync(date, date);
            // No work day is passed when the calendar cannot be loaded.
            TaskPlannerWorkDay workDay = calendar.IsSuccessful && calendar.Value != null ? calendar.Value.FindDay(date) : null;
            DateTimeOffset start = WorkLogTimeRules.GetDurationStart(date, logs.IsSuccessful ? logs.Value : null, workDay, TimeZoneInfo.Local);
            // The end is the start plus the duration; for example, a 13:30 start with 90 minutes
            // ends at 15:00.
            return Tuple.Create(start, start.AddMinutes(minutes));
        }

        private async Task<bool> SaveChangesAsync()
        {
            TaskPlannerWorkLogInput input = CreateChangesInput();
            // With nothing changed the API is not called, and the dialog closes as saved.
            if (input.Fields.Count == 0)
                return true;

            var result = await context.Api.UpdateWorkLogAsync(context.BusinessAccountId, editedLog.Id, input, System.Threading.CancellationToken.None);
            if (result.IsSuccessful)
                return true;
            System.Diagnostics.Trace.TraceWarning("[PLANWORKLOG-003] Time entry could not be changed. " + result.ErrorCode);
            ShowServerError(result.ErrorCode, result.ErrorMessage);
            return false;
        }

        private TaskPlannerWorkLogInput CreateChangesInput()
        {
            TaskPlannerWorkLogInput input = new TaskPlannerWorkLogInput();
            // The task is sent only when the selection differs from the stored task.
            int? taskId = (TaskList.SelectedItem as ReportChoice)?.Id;
            if (taskId.HasValue && taskId.Value != editedLog.TaskId)
                input.TaskId = taskId;
            DateTimeOffset started = GetMoment(StartDatePicker, StartTimeBox).Value;
            // Compared to the minute, because the text box holds only hours and minutes and a
            // stored start with seconds would otherwise always look changed.
            if (!IsSameMinute(started, editedLog.StartedAt))
                input.StartedAt = started;
            // An empty end box sends no end. An end is sent when the stored entry has none or it
            // differs by at least a minute.
            DateTimeOffset? ended = EndTimeBox.Text.Trim().Length > 0 ? GetMoment(EndDatePicker, EndTimeBox) : null;
            if (ended.HasValue && (!editedLog.EndedAt.HasValue || !IsSameMinute(ended.Value, editedLog.EndedAt.Value)))
                input.EndedAt = ended.Value;
            string note = NoteBox.Text.Trim();
            // Notes are compared trimmed. A cleared note is sent as an empty string, so it
            // replaces the stored text.
            if (note != (editedLog.Note ?? "").Trim())
                input.Note = note;
            return input;
        }

        private static bool IsSameMinute(DateTimeOffset first, DateTimeOffset second)
        {
            return TruncateToMinute(first) == TruncateToMinute(second);
        }

        private static long TruncateToMinute(DateTimeOffset moment)
        {
            // 60 seconds times 10,000,000 ticks per second.
            const long ticksInMinute = 600000000L;
            // UTC ticks make moments with different offsets compare alike. For example, 09:30:45
            // truncates to 09:30:00.
            long ticks = moment.UtcDateTime.Ticks;
            return ticks - (ticks % ticksInMinute);
        }

        private async void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Deleting needs an existing entry that may be edited.
            if (context == null || !IsEditMode || IsReadOnly)
                return;
            // Returns at once if the user does not answer Yes.
            if (!ConfirmDelete(this, editedLog))
                return;

            SetBusy(true);
            var result = await context.Api.DeleteWorkLogAsync(context.BusinessAccountId, editedLog.Id, System.Threading.CancellationToken.None);
            SetBusy(false);
            if (!result.IsSuccessful)
            {
                System.Diagnostics.Trace.TraceWarning("[PLANWORKLOG-004] Time entry could not be deleted. " + result.ErrorCode);
                ShowServerError(result.ErrorCode, result.ErrorMessage);
                return;
            }
            // A delete also counts as saved, so the callers refresh.
            isSaved = true;
            Close();
        }

        /// <summary>
        /// Asks Yes or No, with No as the default button, and returns true only on Yes. A null log
        /// returns false without asking.
        /// </summary>
        internal static bool ConfirmDelete(Window owner, TaskPlannerWorkLog log)
        {
            if (log == null)
                return false;
            // The duration shown is DurationMinutes, or CountedMinutes when that is missing.
            string text = TaskPlannerText.Format(
                "WorkLog.DeleteConfirmText",
                "Delete the time entry \"{0}\" from {1} ({2})? It can't be restored, but the change stays in history.",
                log.TaskTitle,
                TaskPlannerSchedule.ToLocal(log.StartedAt).ToString("g", CultureInfo.CurrentCulture),
                TaskPlannerText.FormatDuration(log.DurationMinutes ?? log.CountedMinutes));
            string title = TaskPlannerText.Get("WorkLog.DeleteConfirmTitle", "Delete time entry");
            // Without an owner the message box is shown on its own.
            MessageBoxResult answer = owner == null
                ? MessageBox.Show(text, title, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No)
                : MessageBox.Show(owner, text, title, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
            return answer == MessageBoxResult.Yes;
        }

        private void ShowServerError(string errorCode, string serverMessage)
        {
            string message = TaskPlannerText.GetErrorMessage(errorCode, serverMessage);
            // When the edit window has closed, the policy hint is added so the user sees which
            // dates are still allowed.
            if (errorCode == "PLANNER_EDIT_WINDOW_CLOSED")
            {
                string windowHint = TaskPlannerPermissions.GetEditWindowHint(context.PastEdit);
                if (windowHint.Length > 0)
                    message += " " + windowHint;
            }
            ShowError(message, errorCode);
        }

        private void ShowError(string text, string errorCode)
        {
            ErrorText.Text = text ?? "";
            // The code line shows only for server errors; validation errors pass null and hide it.
            ErrorCodeText.Text = String.IsNullOrEmpty(errorCode) ? "" : TaskPlannerText.Format("WorkLog.ErrorCode", "Error code: {0}", errorCode);
            ErrorCodeText.Visibility = String.IsNullOrEmpty(errorCode) ? Visibility.Collapsed : Visibility.Visible;
            ErrorPanel.Visibility = Visibility.Visible;
        }

        private void HideError()
        {
            ErrorPanel.Visibility = Visibility.Collapsed;
        }

        private void SetBusy(bool isBusy)
        {
            SaveButton.IsEnabled = !isBusy;
            DeleteButton.IsEnabled = !isBusy;
            // A null cursor goes back to the inherited one.
            Cursor = isBusy ? Cursors.Wait : null;
        }
    }
}
