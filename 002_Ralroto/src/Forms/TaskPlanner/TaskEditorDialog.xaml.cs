using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ralroto.Forms.Dialogs;
using ralroto.Forms.Common;
using ralroto.Models.TaskPlanner;
using ralroto.Services.Chat;
using ralroto.Services.TaskPlanner;
using ralroto.Services;

namespace ralroto.Forms.TaskPlanner
{
	// Task planner — the task editor dialog.
	// Create mode returns the created task in CreatedTask; edit mode
	// saves the changes on the server.
	public partial class TaskEditorDialog
	{
		/// <summary>
		/// Once the task exists, the comments row keeps at least this height even when the fields
		/// column is taller; in create mode the row minimum is 0.
		/// </summary>
		private const double CommentsSectionMinHeight = 290d;
		/// <summary>
		/// One shared frozen-or-not brush for every invalid field border; clearing the error resets
		/// the local value instead of assigning another brush.
		/// </summary>
		private static readonly Brush InvalidBorderBrush = TaskCardItem.GetBrush("#DC2626", 1d);
		// Set while the fields are filled from code, so change handlers stay quiet.
		private bool isFilling;
		// Comments are attached once, with the first shown task.
		private bool isCommentsAttached;
		// Server context: business account and role. Set once, right
		// after the dialog object is created.
		private TaskPlannerContext context;
		// Initial values of a new task.
		private TaskEditorDefaults defaults;
		// Task being edited, as last loaded.
		private TaskPlannerTask original;
		// Full record from the server: the task, its subtasks and the
		// viewer's logged time. Set in LoadDetailsAsync.
		private TaskPlannerTaskDetails details;
		// Task operations: deletion and the work timer.
		// Created when the server context arrives.
		private BoardTaskService taskService;
		// Identifier of the edited task; null means a new task is being
		// created. Kept separately from original: background loading
		// fills original, but it must not turn editing into creating.
		private int? editedTaskId;
		// Set for the whole server operation, so a second save can't
		// start meanwhile.
		private bool isSaving;
		// Set once the window may close without the discard question.
		private bool isClosingConfirmed;
		// Color choices of a project.
		private List<PaletteColorItem> colorItems = new List<PaletteColorItem>();
		// When the window opens, the first editable field has the keyboard focus.
		public TaskEditorDialog()
		{
			InitializeComponent();
			FitToWorkArea();

			// Focus is set on Loaded, after the edit rights have made the title read-only or not.
			Loaded += (sender, e) => FocusFirstField();
		}
		internal TaskPlannerTask CreatedTask { get; private set; }
		private bool IsCreateMode
		{
			// Create versus edit depends only on editedTaskId, never on whether original is
			// loaded.
			get { return !editedTaskId.HasValue; }
		}
		private TaskEditorMode EditorMode
		{
			get
			{
				return IsCreateMode ? TaskEditorMode.Create : TaskEditorMode.Edit;
			}
		}
		private bool CanEditRecord
		{
			// A new task is always editable; an existing one only after it is known and its
			// CanEdit allows it.
			get { return IsCreateMode || (original != null && original.CanEdit); }
		}
		// Opens the editor for a new task; returns the created task,
		// or null when nothing was created.
		internal static TaskPlannerTask ShowCreate(Window owner, TaskPlannerContext context, TaskEditorDefaults defaults)
		{
			// Without a server context nothing can be created, so the dialog isn't opened.
			if (context == null)
			{
				return null;
			}

			TaskEditorDialog dialog = new TaskEditorDialog();
			// Missing defaults become an empty TaskEditorDefaults, so later code can read defaults
			// without null checks.
			dialog.InitializeForCreate(context, defaults != null ? defaults : new TaskEditorDefaults());
			WpfWindowService.ShowDialog(dialog, owner);
			return dialog.CreatedTask;
		}
		internal static void ShowEdit(Window owner, TaskPlannerContext context, int taskId)
		{
			if (context == null)
			{
				return;
			}

			TaskEditorDialog dialog = new TaskEditorDialog();
			dialog.InitializeForEdit(context, taskId);
			// Opening the editor marks the task's notifications as read.
			MarkNotificationsRead(context, taskId);
			WpfWindowService.ShowDialog(dialog, owner);
		}
		private void InitializeForCreate(TaskPlannerContext editorContext, TaskEditorDefaults editorDefaults)
		{
			context = editorContext;
			taskService = new BoardTaskService(context.Workspace);
			defaults = editorDefaults;
			FillChoices(null);
			ShowValues(null);
			UpdateModeState();
		}
		private void InitializeForEdit(TaskPlannerContext editorContext, int taskId)
		{
			context = editorContext;
			taskService = new BoardTaskService(context.Workspace);
			editedTaskId = taskId;
			original = context.Workspace.FindTask(taskId);
			// The overlay stays until LoadDetailsAsync succeeds when the board has no copy of the
			// task to show.
			LoadingPanel.Visibility = original == null ? Visibility.Visible : Visibility.Collapsed;

			if (original != null)
			{
				// A task known to the board is shown right away;
				// the full record follows.
				ShowTask(original);
			}

			// Loading starts on Loaded, so a failure can show an error dialog over this window and
			// close it.
			Loaded += (sender, e) => ReloadDetails();
		}
		// Loads the full record of the edited task. A late response
		// doesn't overwrite fields the user has already changed.
		private async Task LoadDetailsAsync()
		{
			ChatOperationResult<TaskPlannerTaskDetails> result = await context.Api.GetTaskAsync(context.BusinessAccountId, editedTaskId.Value, CancellationToken.None);

			// The window may have closed while the request ran; touching its controls then would
			// be useless.
			if (IsClosed)
			{
				return;
			}

			if (!result.IsSuccessful || result.Value == null)
			{
				System.Diagnostics.Trace.TraceWarning("[PLANEDITOR-001] Task details could not be loaded. " + result.ErrorCode);
				ShowError(result.ErrorCode, result.ErrorMessage);

				// With nothing to show, the editor closes; if the board copy is on screen it stays
				// open with that copy.
				if (original == null)
				{
					CloseWithoutPrompt();
				}

				return;
			}

			details = result.Value;
			// Must be read before original is replaced by the loaded task.
			bool isArrivalFirst = original == null;
			// The form is compared with the copy it was filled from, before that copy is replaced.
			bool isUnedited = isArrivalFirst || !IsDirty();
			original = details.Task;

			if (isUnedited)
			{
				// When the record has just arrived the fields haven't received
				// user input yet; if some have, their input is more important
				// than the loaded record.
				ShowTask(original);
			}

			// Details are shown even when the fields were kept, so subtasks and time still update.
			ShowDetails();
			LoadingPanel.Visibility = Visibility.Collapsed;
		}
		private void ShowTask(TaskPlannerTask task)
		{
			FillChoices(task);
			ShowValues(task);
			UpdateModeState();

			// LoadDetailsAsync calls this repeatedly; the comments are
			// attached only once.
			if (isCommentsAttached)
			{
				return;
			}

			// The comments panel is bound to the first shown task id; it is detached in OnClosed.
			CommentsPanel.Attach(context, task.Id);
			isCommentsAttached = true;
		}
		// The dialog is never taller than the screen's work area.
		private void FitToWorkArea()
		{
			double workAreaHeight = SystemParameters.WorkArea.Height;
			Height = Math.Min(Height, workAreaHeight);
			// Lowering the height below MinHeight would be overridden by WPF, so the minimum
			// shrinks with it. Example: work area 700 gives Height 700 and MinHeight 560; work
			// area 500 gives both 500.
			MinHeight = Math.Min(MinHeight, Height);
		}
		// Failures are only logged.
		private static async void MarkNotificationsRead(TaskPlannerContext context, int taskId)
		{
			try
			{
				await context.MarkTaskNotificationsReadAsync(taskId);
			}
			catch (Exception ex) when (!(ex is OutOfMemoryException))
			{
				System.Diagnostics.Trace.TraceWarning("[PLANEDITOR-002] Task notifications could not be marked as read. " + ex.Message);
			}
		}
		private void FillChoices(TaskPlannerTask task)
		{
			// Replacing ItemsSource raises SelectionChanged; the flag keeps Field_Changed from
			// clearing errors during the fill.
			isFilling = true;

			// A new task takes its parent from the defaults, an existing one from itself.
			FillParentChoices(task, task != null ? task.ParentId : defaults.ParentId);
			AssigneeList.ItemsSource = CreateAssigneeChoices(task);
			PriorityList.ItemsSource = new[] { "low", "normal", "high" }.Select(code => new TaskEditorChoice(null, code, TaskPlannerText.GetEnumText("Priority", code))).ToList();
			ColumnList.ItemsSource = BoardLayout.SortColumns(context.Workspace.Columns).Select(column => new TaskEditorChoice(column.Id, null, column.Name)).ToList();
			// Without a task color the palette starts on #2563EB, the same fallback ReadInput
			// sends.
			colorItems = PaletteColorItem.CreateAll(task?.Color ?? "#2563EB");
			ColorSwatches.ItemsSource = colorItems;

			isFilling = false;
		}
		private void FillParentChoices(TaskPlannerTask task, int? selectedId)
		{
			// Subtasks are counted only once details are loaded; before that the height comes from
			// the board tasks.
			int branchHeight = TaskBranchRules.GetBranchHeight(task, context.Workspace.Tasks, details != null ? details.Subtasks : null);
			List<TaskParentOption> options = TaskBranchRules.CreateParentOptions(context.Workspace.Tasks, task, branchHeight);

			// The task's own parent is added with its saved titles, even when the board doesn't
			// list it.
			if (task != null && task.ParentId == selectedId)
			{
				TaskBranchRules.AddMissingParent(options, selectedId, task.ParentTitle, TaskBranchRules.GetProjectColor(task), task.ProjectId.HasValue && task.ProjectId != task.ParentId ? task.ProjectTitle : String.Empty);
			}

			TaskPlannerTask selectedParent = selectedId.HasValue ? context.Workspace.FindTask(selectedId.Value) : null;
			// A chosen parent that isn't among the options is added from the board copy, if the
			// board has one.
			TaskBranchRules.AddMissingParent(options, selectedId, selectedParent != null ? selectedParent.Title : null, TaskBranchRules.GetProjectColor(selectedParent), selectedParent != null ? selectedParent.ParentTitle : null);
			ParentPicker.SetOptions(options, selectedId, TaskBranchRules.GetDepthHint(branchHeight));
		}
		private List<TaskEditorChoice> CreateAssigneeChoices(TaskPlannerTask task)
		{
			List<TaskEditorChoice> choices = new List<TaskEditorChoice>();
			int? current = task != null ? task.AssigneeUserId : (int?)null;
			// A task saved without an assignee keeps the Unassigned choice even where the policy
			// requires one.
			bool isCurrentUnassigned = task != null && !current.HasValue;

			if (CanLeaveUnassigned() || isCurrentUnassigned)
			{
				choices.Add(new TaskEditorChoice(null, null, TaskPlannerText.Get("Filter.Unassigned", "Unassigned")));
			}

			choices.AddRange(TaskPlannerPermissions.GetAssignableMembers(context.Workspace.Members, context.CurrentUserId, context.Role, context.AssignmentPolicy).Select(member => new TaskEditorChoice(member.UserId, null, member.DisplayName)));

			// The current assignee stays selectable even when the policy wouldn't let the viewer
			// pick them; an unknown member is shown as "#" and the id, for example "#42".
			if (current.HasValue && choices.All(choice => choice.Id != current.Value))
			{
				TaskPlannerMember currentMember = context.Workspace.FindMember(current.Value);
				choices.Add(new TaskEditorChoice(current, null, currentMember != null ? currentMember.DisplayName : "#" + current.Value));
			}

			return choices;
		}
		// Whether a task may stay without an assignee.
		private bool CanLeaveUnassigned()
		{
			return TaskPlannerPermissions.CanLeaveUnassigned(context.Role, context.AssignmentPolicy);
		}
		private void ShowValues(TaskPlannerTask task)
		{
			isFilling = true;

			string taskType = task != null ? task.Type : defaults.Type;
			ProjectTypeRadio.IsChecked = taskType == "project";
			TaskTypeRadio.IsChecked = taskType != "project";
			TitleBox.Text = task?.Title ?? String.Empty;
			DescriptionBox.Text = task?.Description ?? String.Empty;
			SelectChoice(AssigneeList, task != null ? task.AssigneeUserId : GetDefaultAssignee(), null);
			SelectChoice(PriorityList, null, task?.Priority ?? "normal");
			SelectChoice(ColumnList, GetInitialColumnId(task), null);
			ShowSchedule(task);

			isFilling = false;
			// Errors are cleared after isFilling is reset, since filling would otherwise leave
			// stale error marks from a previous task.
			ClearFieldErrors();
		}
		private int? GetDefaultAssignee()
		{
			// Must run after FillChoices, which sets AssigneeList.ItemsSource to this list type.
			List<TaskEditorChoice> choices = (List<TaskEditorChoice>)AssigneeList.ItemsSource;

			if (defaults.AssigneeUserId.HasValue && choices.Any(choice => choice.Id == defaults.AssigneeUserId))
			{
				return defaults.AssigneeUserId;
			}

			if (CanLeaveUnassigned())
			{
				return null;
			}

			// Where an assignee is required and the viewer can't pick themself, the first allowed
			// member is proposed, or none when the list is empty.
			if (!choices.Any(choice => choice.Id == context.CurrentUserId))
			{
				TaskEditorChoice first = choices.FirstOrDefault();
				return first == null ? (int?)null : first.Id;
			}

			return context.CurrentUserId;
		}
		// A new task starts in the default column, or else in the first one.
		private int? GetInitialColumnId(TaskPlannerTask task)
		{
			if (task != null)
			{
				return BoardLayout.GetColumnId(task, BoardLayout.SortColumns(context.Workspace.Columns));
			}

			return defaults.ColumnId != null ? defaults.ColumnId : context.Workspace.GetFirstColumn()?.Id;
		}
		private static void SelectChoice(ComboBox list, int? id, string code)
		{
			List<TaskEditorChoice> choices = list.ItemsSource != null ? list.ItemsSource as List<TaskEditorChoice> : null;

			if (choices == null)
			{
				choices = new List<TaskEditorChoice>();
			}

			// A choice matches on both id and code, so assignee and column lists pass a null code
			// and the priority list a null id.
			TaskEditorChoice choice = choices.FirstOrDefault(item => item.Id == id && item.Code == code);
			// An unknown value falls back to the first choice, or no selection on an empty list.
			list.SelectedItem = choice != null ? choice : choices.FirstOrDefault();
		}
		private void ShowDetails()
		{
			ShowTimeTracking();

			// Time tracking is shown from the board copy even before the full record arrives.
			if (details == null || original == null)
			{
				return;
			}

			RefreshParentChoices();
			ShowSubtasks();
			UpdateModeState();
		}
		// When the full record arrives, the subtask list and its
		// progress are shown here.
		private void ShowSubtasks()
		{
			TaskCardEnvironment environment = new TaskCardEnvironment
			{
				CurrentUserId = context.CurrentUserId,
				FindMember = context.Workspace.FindMember,
				Today = DateTime.Today
			};

			List<TaskPlannerColumn> columns = BoardLayout.SortColumns(context.Workspace.Columns);
			SubtasksList.ItemsSource = details.Subtasks.Select(subtask => CreateSubtaskItem(subtask, columns, environment)).ToList();
			NoSubtasksText.Visibility = details.Subtasks.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

			int done = details.Subtasks.Count(subtask => subtask.IsDone);
			// Progress reads done over total, for example 2 of 5 done gives "2/5"; with no
			// subtasks it is empty.
			SubtaskProgressText.Text = details.Subtasks.Count == 0 ? String.Empty : done.ToString() + "/" + details.Subtasks.Count;
		}
		private void RefreshParentChoices()
		{
			// The previous flag is restored, not cleared, because the caller may itself be
			// filling.
			bool wasFilling = isFilling;
			isFilling = true;
			// The parent currently picked in the form is kept, not the saved one.
			FillParentChoices(original, ParentPicker.SelectedId);
			isFilling = wasFilling;
		}

		private static TaskCardItem CreateSubtaskItem(TaskPlannerTask subtask, List<TaskPlannerColumn> columns, TaskCardEnvironment environment)
		{
			int columnId = BoardLayout.GetColumnId(subtask, columns);

			TaskCardItem item = new TaskCardItem(subtask.Id);
			item.Update(subtask, columns.FirstOrDefault(column => column.Id == columnId) != null
				? columns.First(column => column.Id == columnId).Name
				: String.Empty, environment);
			return item;
		}

		// The logged time and the viewer's timer of the edited task.
		private void ShowTimeTracking()
		{
			TaskPlannerTask task = GetCurrentTask();

			if (task == null)
			{
				return;
			}

			LoggedText.Text = GetLoggedText(task);

			bool isRunning = taskService.IsTimerRunningForMe(task);
			TimerRunningRow.Visibility = isRunning ? Visibility.Visible : Visibility.Collapsed;
			TimerRunningText.Text = TaskPlannerText.Get("Editor.TimerRunningText", "Your timer is running on this task");
			TimerButton.Content = isRunning ? TaskPlannerText.Get("Board.MenuStopTimer", "Stop timer") : TaskPlannerText.Get("Board.MenuStartTimer", "Start timer");
		}
		// Once the full record is loaded, the viewer's own part goes
		// next to the total. Otherwise only the total is named.
		private string GetLoggedText(TaskPlannerTask task)
		{
			// Before details arrive the viewer's share counts as 0.
			int mine = details != null ? details.MyLoggedMinutes : 0;

			// Only when both the total and the viewer's share are 0 or less is the "nothing
			// logged" text shown.
			if (task.LoggedMinutes <= 0 && mine <= 0)
			{
				return TaskPlannerText.Get("Editor.NothingLogged", "No time logged yet");
			}

			string total = TaskPlannerText.FormatDuration(task.LoggedMinutes);

			if (details == null)
			{
				return TaskPlannerText.Format("Editor.LoggedFormat", "Logged: {0}", total);
			}

			return TaskPlannerText.Format("Editor.LoggedMineFormat", "Logged: {0} (you: {1})", total, TaskPlannerText.FormatDuration(mine));
		}
		private void UpdateModeState()
		{
			bool project = ProjectTypeRadio.IsChecked == true;
			ParentField.Visibility = project ? Visibility.Collapsed : Visibility.Visible;
			ColorField.Visibility = project ? Visibility.Visible : Visibility.Collapsed;
			// With no board columns, the column field is hidden, and GetSelectedColumnId then
			// returns null.
			ColumnField.Visibility = context.Workspace.Columns.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

			// Comments start after the new task is created.
			CommentsHintText.Visibility = IsCreateMode ? Visibility.Visible : Visibility.Collapsed;
			CommentsHost.Visibility = IsCreateMode ? Visibility.Collapsed : Visibility.Visible;
			// A new task has no comments, so the row may collapse and give the space to the other
			// fields.
			CommentsRow.MinHeight = IsCreateMode ? 0 : CommentsSectionMinHeight;

			TimeSection.Visibility = IsCreateMode ? Visibility.Collapsed : Visibility.Visible;
			ShowHistoryButton.Visibility = IsCreateMode ? Visibility.Collapsed : Visibility.Visible;
			DeleteButton.Visibility = IsCreateMode ? Visibility.Collapsed : Visibility.Visible;
			ApplySubtasksState();
			// Must follow ApplySubtasksState and precede ApplyTypeRestrictions, which read the
			// same CanEditRecord.
			ApplyEditRights();
			ApplyTypeRestrictions();
			UpdateModeHeader();
		}

		// The editor opens for a card the viewer can't change too: it opens
		// for reading. Fields are read-only and saving is off, and the
		// reason is shown above.
		private void ApplyEditRights()
		{
			bool canEdit = CanEditRecord;
			// The denied reason is read only for an existing task; in create mode canEdit is
			// always true.
			string reason = canEdit ? String.Empty : TaskBoardView.GetDeniedHint(original, context.PastEdit, false);

			ReadOnlyBanner.Visibility = canEdit ? Visibility.Collapsed : Visibility.Visible;
			ReadOnlyText.Text = reason;
			TitleBox.IsReadOnly = !canEdit;
			DescriptionBox.IsReadOnly = !canEdit;
			FieldsPanel.IsEnabled = canEdit;
			SaveButton.IsEnabled = canEdit;
			SaveButton.ToolTip = canEdit ? null : reason;
			DeleteButton.IsEnabled = canEdit;
			DeleteButton.ToolTip = canEdit ? null : reason;

			// A new task is checked with a null task, so the rule for creating applies.
			bool canChangeAssignee = TaskPlannerPermissions.CanChangeAssignee(IsCreateMode ? null : original, context.CurrentUserId, context.Role, context.AssignmentPolicy);
			AssigneeList.IsEnabled = canChangeAssignee;
			AssigneeList.ToolTip = null;

			if (!canChangeAssignee && canEdit)
			{
				// The hint is shown only when the rest of the form is editable, so it doesn't
				// repeat the read-only reason.
				AssigneeList.ToolTip = TaskPlannerText.Get("Board.AssignDeniedHint", "Only the owner and managers can change the assignee in this business");
			}
		}

		// The subtask block is hidden on new tasks and shown where the task
		// can have subtasks or already has some. The add button shows only
		// where subtasks are allowed.
		private void ApplySubtasksState()
		{
			bool canHaveSubtasks = original != null && original.CanHaveSubtasks;
			bool hasSubtasks = details != null && details.Subtasks.Count > 0;
			SubtasksSection.Visibility = !IsCreateMode && (canHaveSubtasks || hasSubtasks) ? Visibility.Visible : Visibility.Collapsed;
			AddSubtaskButton.Visibility = canHaveSubtasks ? Visibility.Visible : Visibility.Collapsed;
			// Adding is allowed by role and policy, independent of this task's own edit right.
			AddSubtaskButton.IsEnabled = TaskPlannerPermissions.CanCreateTask(context.Role, context.AssignmentPolicy);
		}
		private void ApplyTypeRestrictions()
		{
			bool canEdit = CanEditRecord;

			// A task under a parent can't become a project. The type block
			// stays visible and shows the reason, so the person understands
			// what is limiting them.
			bool isParentChosen = ProjectTypeRadio.IsChecked != true && ParentPicker.SelectedId.HasValue;
			// The reason is null when nothing locks the type, which also hides TypeLockText.
			string typeLockReason = TaskEditorHeader.GetTypeLockReason(isParentChosen);
			ProjectTypeRadio.IsEnabled = canEdit && !isParentChosen;
			ProjectTypeRadio.ToolTip = typeLockReason;
			TaskTypeRadio.IsEnabled = canEdit;
			TypeLockText.Text = typeLockReason ?? String.Empty;
			TypeLockText.Visibility = canEdit && typeLockReason != null ? Visibility.Visible : Visibility.Collapsed;
		}
		private void ParentPicker_SelectionChanged(object sender, EventArgs e)
		{
			// The picker fires while its options are being refilled; the type rules run only for
			// user changes.
			if (context == null || isFilling)
			{
				return;
			}

			ApplyTypeRestrictions();
		}
		private void TypeRadio_Checked(object sender, RoutedEventArgs e)
		{
			// XAML sets the initial radio state before the server context exists.
			if (context == null || isFilling)
			{
				return;
			}

			UpdateModeState();
		}
		private void Field_Changed(object sender, RoutedEventArgs e)
		{
			// Editing a field clears its error; validation runs again on save.
			if (isFilling)
			{
				return;
			}

			// Other fields have no error text of their own; the schedule errors are handled by the
			// schedule handlers.
			if (sender == TitleBox)
			{
				SetFieldError(TitleBox, TitleError, null);
			}

			if (sender == DescriptionBox)
			{
				SetFieldError(DescriptionBox, DescriptionError, null);
			}
		}
		// When the interface language changes, the texts filled in code
		// are refreshed as well.
		private void ApplyFieldTexts()
		{
			// Before an edited task is known there is nothing to refill; the loaded record refills
			// it later.
			if (original != null || IsCreateMode)
			{
				RefreshParentChoices();
				UpdateModeState();
			}

			ShowTimeTracking();
		}
		// Reads the form into a task input. The color is sent only for a
		// project, the parent only for a task.
		private TaskPlannerTaskInput ReadInput()
		{
			bool isProject = ProjectTypeRadio.IsChecked == true;

			TaskPlannerTaskInput input = new TaskPlannerTaskInput
			{
				Type = isProject ? "project" : "task",
				Title = TitleBox.Text,
				Description = DescriptionBox.Text,
				Priority = (PriorityList.SelectedItem as TaskEditorChoice) != null ? ((TaskEditorChoice)PriorityList.SelectedItem).Code : "normal",
				AssigneeUserId = (AssigneeList.SelectedItem as TaskEditorChoice) != null ? ((TaskEditorChoice)AssigneeList.SelectedItem).Id : (int?)null,
				ParentId = isProject ? (int?)null : ParentPicker.SelectedId,
				Color = isProject ? (PaletteColorItem.GetSelectedHex(colorItems) ?? "#2563EB") : null
			};

			// The schedule is converted with the viewer's local time zone.
			TaskEditorInput.ApplySchedule(input, ReadSchedule(), TimeZoneInfo.Local);
			return input;
		}
		private int? GetSelectedColumnId()
		{
			// A hidden column field means no columns exist, so no column is sent or moved.
			if (ColumnField.Visibility != Visibility.Visible)
			{
				return null;
			}

			return ColumnList.SelectedItem != null
				? ((TaskEditorChoice)ColumnList.SelectedItem).Id
				: (int?)null;
		}
		private bool IsColumnChanged()
		{
			if (original == null)
			{
				return false;
			}

			int? selectedColumnId = GetSelectedColumnId();
			// A missing column selection never counts as a change.
			return selectedColumnId.HasValue && selectedColumnId.Value != GetInitialColumnId(original);
		}
		// Compares the form with the task as loaded.
		private bool IsDirty()
		{
			if (IsCreateMode)
			{
				// A new task counts as changed only when the title or description has non-blank
				// text; other fields keep their defaults without asking.
				return TitleBox.Text.Trim().Length > 0 || DescriptionBox.Text.Trim().Length > 0;
			}

			if (original == null || !original.CanEdit)
			{
				// A read-only view never asks about discarding.
				return false;
			}

			// The planner reports only the changed fields; the column is
			// compared separately: it is moved with a different operation.
			return TaskPlannerTaskInput.CreateChanges(original, ReadInput()).Fields.Count > 0 || IsColumnChanged();
		}
		private bool ValidateFields()
		{
			bool isTitleValid = TaskEditorInput.IsTitleValid(TitleBox.Text);
			bool isDescriptionValid = TaskEditorInput.IsDescriptionValid(DescriptionBox.Text);
			SetFieldError(TitleBox, TitleError, isTitleValid ? null : TaskPlannerText.Get("Editor.TitleRequired", "Enter a title (up to 200 characters)."));
			SetFieldError(DescriptionBox, DescriptionError, isDescriptionValid ? null : TaskPlannerText.Get("Editor.DescriptionTooLong", "The description is too long (up to 10,000 characters)."));
			// Runs before the focus choice, so schedule errors show even when the title is also
			// wrong; title focus wins.
			bool isScheduleValid = ShowScheduleValidation();

			if (!isTitleValid)
			{
				TitleBox.Focus();
			}
			else if (!isDescriptionValid)
			{
				DescriptionBox.Focus();
			}

			return isTitleValid && isDescriptionValid && isScheduleValid;
		}

		private void ClearFieldErrors()
		{
			SetFieldError(TitleBox, TitleError, null);
			SetFieldError(DescriptionBox, DescriptionError, null);
			ClearScheduleErrors();
		}
		private static void SetFieldError(Control field, TextBlock errorText, string message)
		{
			SetInvalid(field, !String.IsNullOrEmpty(message));
			SetMessage(errorText, message);
		}
		private static void SetInvalid(Control field, bool isInvalid)
		{
			if (isInvalid)
			{
				field.BorderBrush = InvalidBorderBrush;
				return;
			}

			// Clearing restores the style or theme border instead of setting another brush.
			field.ClearValue(Control.BorderBrushProperty);
		}
		private static void SetMessage(TextBlock errorText, string message)
		{
			errorText.Text = message != null ? message : String.Empty;
			errorText.Visibility = String.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
		}
		// A subtask opens in a separate edit window; after it closes
		// the block is reloaded, because changes there apply to the
		// server right away, not to this form's fields.
		private void SubtaskButton_Click(object sender, RoutedEventArgs e)
		{
			TaskCardItem item = (sender as FrameworkElement) != null ? ((FrameworkElement)sender).DataContext as TaskCardItem : null;

			if (item == null)
			{
				return;
			}

			// ShowEdit blocks until the child window closes; the reload then picks up its server
			// changes.
			ShowEdit(this, context, item.Id);
			ReloadDetails();
		}
		private void AddSubtaskButton_Click(object sender, RoutedEventArgs e)
		{
			if (original == null || !original.CanHaveSubtasks)
			{
				return;
			}

			// The subtask type is fixed by the parent: the type choice
			// is locked, not hidden, in the child window.
			TaskEditorDefaults childDefaults = new TaskEditorDefaults
			{
				Type = "task",
				ParentId = original.Id
			};

			// A null result means the child was cancelled or failed, so nothing is reloaded.
			if (ShowCreate(this, context, childDefaults) != null)
			{
				ReloadDetails();
			}
		}
		private async void ReloadDetails()
		{
			try
			{
				// LoadDetailsAsync reports server failures itself; this catches only unexpected
				// exceptions from an async void start.
				await LoadDetailsAsync();
			}
			catch (Exception ex) when (!(ex is OutOfMemoryException))
			{
				System.Diagnostics.Trace.TraceWarning("[PLANEDITOR-008] Task details could not be reloaded. " + ex.Message);
			}
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		protected override void OnClosing(CancelEventArgs e)
		{
			// Closing by any route asks about unsaved changes unless CloseWithoutPrompt set the
			// flag.
			if (!isClosingConfirmed && !ConfirmDiscard())
			{
				e.Cancel = true;
			}

			base.OnClosing(e);
		}
		protected override void OnClosed(EventArgs e)
		{
			// Stops the comments panel attached in ShowTask.
			CommentsPanel.Detach();
			base.OnClosed(e);
		}
		// Language switch: the labels defined in XAML are updated separately,
		// everything chosen in code is filled in again in the new language.
		public override void ApplyLocalization()
		{
			base.ApplyLocalization();
			DurationInput.ApplyLocalization();
			ParentPicker.ApplyLocalization();
			SetTypeCardTexts();
			SaveButton.Content = TaskEditorHeader.GetPrimaryButtonText(EditorMode);
			UpdateModeHeader();

			// Localization may run before the server context arrives; the code-filled texts wait
			// for it.
			if (context != null)
			{
				ApplyFieldTexts();
			}
		}
	}
}
