/*
 * Holds view-model state for the task board and its column manager. BoardLaneItem is one swimlane:
 * Update refreshes the title, colour, progress chip, people chip, task count and add-task text
 * from a BoardLane in one pass, while SetCollapsed and SetWorkingNow change their own parts
 * separately. ProjectProgress turns a project's subtask counts into the chip's text, tooltip and
 * fill width. PlannerAvatarStrip and PlannerAvatar form a fixed avatar group with value equality.
 * PaletteColorItem maps palette hex values to localized names and a selection flag. ColumnRowItem
 * holds one column row's edit, reorder and delete-confirmation state, refreshed by Update and
 * PrepareDelete.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media;

using ralroto.Models.TaskPlanner;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
	/// <summary>
	/// ViewModel кольца (swimlane) доски: группа колонок, сгруппированная по проекту.
	/// Проект — только фильтр; признак проекта кольца — <see cref="HasProject"/>.
	/// </summary>
	public sealed class BoardLaneItem : TaskPlannerViewItem
	{
		/// <summary>
		/// LaneId is fixed here and Update never changes it, so whether the lane is linked
		/// (non-zero) is settled when the lane is created.
		/// </summary>
		internal BoardLaneItem(int laneId)
		{
			LaneId = laneId;
		}

		/// <summary>Id проекта; 0 — кольцо «Без проекта» (проекта нет или не виден).</summary>
		public int LaneId { get; }
		/// <summary>Проект кольца; null у кольца «Без проекта».</summary>
		internal TaskPlannerTask Project { get; private set; }

		string title = "";
		public string Title
		{
			get { return title; }
			private set { SetValue(ref title, value); }
		}

		string titleToolTip;
		/// <summary>Подсказка заголовка: «Открыть проект …» либо чистый заголовок у кольца без проекта.</summary>
		public string TitleToolTip
		{
			get { return titleToolTip; }
			private set { SetValue(ref titleToolTip, value); }
		}

		bool hasProject;
		/// <summary>Кольцо представляет проект.</summary>
		public bool HasProject
		{
			get { return hasProject; }
			private set { SetValue(ref hasProject, value); }
		}

		bool hasColor;
		/// <summary>У кольца есть цвет: оно связано с проектом.</summary>
		public bool HasColor
		{
			get { return hasColor; }
			private set { SetValue(ref hasColor, value); }
		}

		Brush colorBrush;
		public Brush ColorBrush
		{
			get { return colorBrush; }
			private set { SetValue(ref colorBrush, value); }
		}

		bool hasProgress;
		/// <summary>У проекта есть подзадачи — показывать чип заполнения.</summary>
		public bool HasProgress
		{
			get { return hasProgress; }
			private set { SetValue(ref hasProgress, value); }
		}

		string progressText = "";
		public string ProgressText
		{
			get { return progressText; }
			private set { SetValue(ref progressText, value); }
		}

		string progressToolTip;
		public string ProgressToolTip
		{
			get { return progressToolTip; }
			private set { SetValue(ref progressToolTip, value); }
		}

		double progressFillWidth;
		/// <summary>Ширина заливки в пикселях, 0..<see cref="ProjectProgress.BarWidth"/>.</summary>
		public double ProgressFillWidth
		{
			get { return progressFillWidth; }
			private set { SetValue(ref progressFillWidth, value); }
		}

		PlannerAvatarStrip people = PlannerAvatarStrip.Empty;
		/// <summary>Уникальные участники подзадач проекта.</summary>
		public PlannerAvatarStrip People
		{
			get { return people; }
			private set { SetValue(ref people, value); }
		}

		bool hasSinglePerson;
		/// <summary>Ровно один участник — чип показывает инициалы.</summary>
		public bool HasSinglePerson
		{
			get { return hasSinglePerson; }
			private set { SetValue(ref hasSinglePerson, value); }
		}

		bool hasManyPeople;
		/// <summary>Участников больше одного — показать счётчик вместо инициалов.</summary>
		public bool HasManyPeople
		{
			get { return hasManyPeople; }
			private set { SetValue(ref hasManyPeople, value); }
		}

		string peopleCountText = "";
		public string PeopleCountText
		{
			get { return peopleCountText; }
			private set { SetValue(ref peopleCountText, value); }
		}

		bool hasWorkingNow;
		/// <summary>В кольце есть задачи, над которыми сейчас идёт работа.</summary>
		public bool HasWorkingNow
		{
			get { return hasWorkingNow; }
			private set { SetValue(ref hasWorkingNow, value); }
		}

		string workingNowText = "";
		public string WorkingNowText
		{
			get { return workingNowText; }
			private set { SetValue(ref workingNowText, value); }
		}

		string workingNowToolTip;
		/// <summary>Перечень задач и исполнителей, работающих прямо сейчас в проекте.</summary>
		public string WorkingNowToolTip
		{
			get { return workingNowToolTip; }
			private set { SetValue(ref workingNowToolTip, value); }
		}

		public ObservableCollection<BoardColumnItem> Columns { get; } = new ObservableCollection<BoardColumnItem>();

		string countText = "0";
		public string CountText
		{
			get { return countText; }
			private set { SetValue(ref countText, value); }
		}

		bool isCollapsed;
		public bool IsCollapsed
		{
			get { return isCollapsed; }
			private set { SetValue(ref isCollapsed, value); }
		}

		string collapseToolTip;
		public string CollapseToolTip
		{
			get { return collapseToolTip; }
			private set { SetValue(ref collapseToolTip, value); }
		}

		bool canAddTask;
		/// <summary>Можно ли добавить задачу в кольцо.</summary>
		public bool CanAddTask
		{
			get { return canAddTask; }
			private set { SetValue(ref canAddTask, value); }
		}

		string addTaskToolTip;
		public string AddTaskToolTip
		{
			get { return addTaskToolTip; }
			private set { SetValue(ref addTaskToolTip, value); }
		}

		string automationName;
		/// <summary>AutomationProperties.Name записи — имя проекта и счётчик задач.</summary>
		public string AutomationName
		{
			get { return automationName; }
			private set { SetValue(ref automationName, value); }
		}

		internal void Update(BoardLane lane, PlannerAvatarStrip strip, bool canCreateTasks)
		{
			if (lane == null)
			{
				return;
			}

			// Linked comes from LaneId, not from lane.Project. A lane with a non-zero id but no
			// visible project keeps its title, colour and project add-task text, yet HasProject is
			// false, so the tooltip is just the title and no progress chip shows.
			var linked = LaneId != 0;
			Project = lane.Project;
			Title = linked ? lane.Title : TaskPlannerText.Get("Filter.NoProject", "No project");
			HasProject = lane.Project != null;
			TitleToolTip = HasProject
				?
					TaskPlannerText.Format("Board.LaneOpenProjectToolTip", "Open the project \"{0}\"", Title)
				: Title;
			HasColor = linked;
			// When the lane has no colour of its own, the fixed hex is used as a fallback.
			// Unlinked lanes get no brush, and HasColor is false.
			ColorBrush = linked ? TaskCardItem.GetBrush(lane.Color ?? "#2563EB") : null;
			UpdateProgress(lane.Project);
			// A null strip becomes Empty so UpdatePeople can read Count.
			UpdatePeople(strip ?? PlannerAvatarStrip.Empty);
			CountText = lane.TaskCount.ToString(CultureInfo.CurrentCulture);
			CanAddTask = canCreateTasks;
			AddTaskToolTip = linked
				?
					TaskPlannerText.Format("Board.LaneAddTaskToolTip", "Add task to project \"{0}\"", Title)
				: TaskPlannerText.Get("Board.LaneAddUnlinkedTaskToolTip", "Add task without a project");
			// This reads Title and CountText, which are set above, so it must stay after them.
			AutomationName = TaskPlannerText.Format("Board.LaneAutomationName", "{0}, tasks: {1}", Title, CountText);
			// The tooltip is recomputed here too, so it matches the current IsCollapsed after each
			// refresh.
			UpdateCollapseToolTip();
		}

		internal void SetCollapsed(bool value)
		{
			IsCollapsed = value;
			UpdateCollapseToolTip();
		}

		/// <summary>Задачи проекта, над которыми работают прямо сейчас, и их исполнители.</summary>
		internal void SetWorkingNow(IReadOnlyList<TaskPlannerActivity> activities, Func<int, TaskPlannerMember> findMember)
		{
			// A null list counts as empty, and null entries are dropped. The counter counts
			// distinct users, not activities: one user on two tasks shows "1", but the tooltip
			// still lists both tasks.
			var running = (activities ?? new TaskPlannerActivity[0]).Where(item => item != null).ToList();
			var users = running.Select(activity => activity.UserId).Distinct().Count();
			HasWorkingNow = users > 0;
			WorkingNowText = users.ToString(CultureInfo.CurrentCulture);
			// With nobody working the tooltip is null, so no empty list is shown.
			WorkingNowToolTip = HasWorkingNow ? GetWorkingNowToolTip(running, findMember) : null;
		}

		static string GetWorkingNowToolTip(List<TaskPlannerActivity> running, Func<int, TaskPlannerMember> findMember)
		{
			// Each line reads "name — task title", and lines are sorted case-insensitively in the
			// current culture. Users that findMember does not know appear as "#id".
			var lines = running
				.Select(activity => PlannerAvatarStrip.GetMemberName(activity.UserId, findMember) + " — " + activity.TaskTitle)
				.OrderBy(line => line, StringComparer.CurrentCultureIgnoreCase);
			return TaskPlannerText.Format("Board.LaneWorkingNowToolTip", "Working now:{0}{1}", Environment.NewLine, string.Join(Environment.NewLine, lines));
		}

		void UpdatePeople(PlannerAvatarStrip strip)
		{
			People = strip;
			// The two flags never hold together, and both are false for an empty strip. Count
			// includes hidden avatars: with 5 people, 3 show plus 2 hidden, so HasManyPeople is
			// true and PeopleCountText is "5".
			HasSinglePerson = strip.Count == 1;
			HasManyPeople = strip.Count > 1;
			PeopleCountText = strip.Count.ToString(CultureInfo.CurrentCulture);
		}

		void UpdateProgress(TaskPlannerTask project)
		{
			// The chip appears only for a project that has subtasks. Otherwise the text is empty,
			// the tooltip is null and the fill is 0.
			HasProgress = project != null && project.SubtaskCount > 0;
			ProgressText = HasProgress ? ProjectProgress.GetText(project) : "";
			ProgressToolTip = HasProgress ? ProjectProgress.GetToolTip(project) : null;
			ProgressFillWidth = HasProgress ? ProjectProgress.GetFillWidth(project) : 0;
		}

		void UpdateCollapseToolTip()
		{
			CollapseToolTip = IsCollapsed
				? TaskPlannerText.Get("Board.LaneExpandToolTip", "Expand")
				: TaskPlannerText.Get("Board.LaneCollapseToolTip", "Collapse");
		}
	}

	/// <summary>Прогресс проекта по подзадачам: чистые вычисления чипа.</summary>
	internal static class ProjectProgress
	{
		public const double BarWidth = 40;

		public static string GetText(TaskPlannerTask project)
		{
			// Done over total, for example "3/8".
			return project.SubtaskDoneCount.ToString(CultureInfo.CurrentCulture) + "/" + project.SubtaskCount.ToString(CultureInfo.CurrentCulture);
		}

		public static string GetToolTip(TaskPlannerTask project)
		{
			return TaskPlannerText.Format("Board.ProjectProgressToolTip", "{0} of {1} subtasks done", project.SubtaskDoneCount, project.SubtaskCount);
		}

		/// <summary>Ширина заливки: доля выполненных подзадач от всей полоски.</summary>
		public static double GetFillWidth(TaskPlannerTask project)
		{
			// This guards the division below against a zero or negative subtask count.
			if (project.SubtaskCount <= 0)
			{
				return 0;
			}

			// For 3 done of 8, 40 × 0.375 gives 15 pixels. Min caps the fill at the full bar if
			// the done count ever exceeds the total, so 10 of 8 gives 40.
			return BarWidth * Math.Min(1, (double)project.SubtaskDoneCount / project.SubtaskCount);
		}
	}

	/// <summary>
	/// Неизменяемая группа аватаров проекта для конкретного состава участников.
	/// Равенство определяется по <see cref="Key"/> и подсказке.
	/// </summary>
	public sealed class PlannerAvatarStrip
	{
		const int MaxVisibleCount = 3;

		/// <summary>
		/// Shared instance with no avatars: Count is 0, and its key and tooltip are empty.
		/// </summary>
		public static readonly PlannerAvatarStrip Empty = new PlannerAvatarStrip(new PlannerAvatar[0], 0, "", "");
		readonly string key;

		PlannerAvatarStrip(IReadOnlyList<PlannerAvatar> items, int hiddenCount, string toolTip, string key)
		{
			Items = items;
			HiddenCount = hiddenCount;
			ToolTip = toolTip;
			this.key = key;
		}

		public IReadOnlyList<PlannerAvatar> Items { get; }
		public int HiddenCount { get; }
		public int Count { get { return Items.Count + HiddenCount; } }
		public bool HasItems { get { return Items.Count > 0; } }
		public bool HasHidden { get { return HiddenCount > 0; } }
		public string HiddenText { get { return "+" + HiddenCount.ToString(CultureInfo.CurrentCulture); } }
		public string ToolTip { get; }

		/// <summary>Уникальные участники подзадач в порядке переданных идентификаторов.</summary>
		internal static PlannerAvatarStrip Create(IReadOnlyList<int> userIds, Func<int, TaskPlannerMember> findMember)
		{
			if (userIds == null || userIds.Count == 0)
			{
				return Empty;
			}

			var people = userIds.Select(userId => CreateAvatar(userId, findMember)).ToList();
			var names = string.Join(Environment.NewLine, people.Select(person => person.Name));
			var tip = TaskPlannerText.Format("Board.ProjectPeopleToolTip", "In this project now:{0}{1}", Environment.NewLine, names);
			// The key joins "id:color" for every person, so two strips share a key only if they
			// have the same people, in the same order, with the same colours.
			var key = string.Join("|", people.Select(person => person.Key));
			// Every id becomes one avatar, in the given order, and only the first three are shown.
			// For 5 ids, Items holds 3, HiddenCount is 2 and HiddenText is "+2". The tooltip and
			// key still cover all 5.
			return new PlannerAvatarStrip(people.Take(MaxVisibleCount).ToList(), Math.Max(0, people.Count - MaxVisibleCount), tip, key);
		}

		static PlannerAvatar CreateAvatar(int userId, Func<int, TaskPlannerMember> findMember)
		{
			// A user that cannot be resolved (including when findMember is null) gets "?" initials
			// and a palette colour chosen from the id. A known member with null initials gets an
			// empty string.
			var member = findMember == null ? null : findMember(userId);
			var color = member == null ? TaskPlannerPalette.GetAvatarColor(userId) : member.Color;
			return new PlannerAvatar(
				member == null ? "?" : member.Initials ?? "",
				TaskCardItem.GetBrush(color),
				GetMemberName(userId, findMember),
				userId.ToString(CultureInfo.InvariantCulture) + ":" + color);
		}

		internal static string GetMemberName(int userId, Func<int, TaskPlannerMember> findMember)
		{
			var member = findMember == null ? null : findMember(userId);
			// The fallback name for id 42 is "#42", written in invariant culture.
			return member == null ? "#" + userId.ToString(CultureInfo.InvariantCulture) : member.DisplayName;
		}

		public override bool Equals(object obj)
		{
			var other = obj as PlannerAvatarStrip;
			// The tooltip is compared as well as the key, because the key holds no names: a member
			// renamed with the same colour yields a different strip.
			return other != null && other.key == key && other.ToolTip == ToolTip;
		}

		public override int GetHashCode()
		{
			// The hash uses only the key. Strips that are equal share a key, so they always hash
			// alike.
			return StringComparer.Ordinal.GetHashCode(key);
		}
	}

	/// <summary>Аватар участника проекта: инициалы и цвет фона.</summary>
	public sealed class PlannerAvatar
	{
		internal PlannerAvatar(string initials, Brush fill, string name, string key)
		{
			Initials = initials;
			Fill = fill;
			Name = name;
			Key = key;
		}

		public string Initials { get; }
		public Brush Fill { get; }
		public string Name { get; }
		internal string Key { get; }
	}

	/// <summary>Цвет палитры колонки с отображаемым именем.</summary>
	public sealed class PaletteColorItem : TaskPlannerViewItem
	{
		/// <summary>
		/// These names line up with TaskPlannerPalette.ColumnColors by index. A palette colour past
		/// the end of this list uses its hex value as its name key.
		/// </summary>
		internal static readonly IReadOnlyList<string> ColorNames = new[]
		{
			"Blue",
			"Sky",
			"Indigo",
			"Violet",
			"Fuchsia",
			"Pink",
			"Orange",
			"Teal",
			"Cyan",
			"Slate"
		};

		PaletteColorItem(string hex, string name)
		{
			Hex = hex;
			Name = name;
			Brush = TaskCardItem.GetBrush(hex);
		}

		public string Hex { get; }
		public string Name { get; }
		public Brush Brush { get; }

		bool isSelected;
		public bool IsSelected
		{
			get { return isSelected; }
			set { SetValue(ref isSelected, value); }
		}

		internal static List<PaletteColorItem> CreateAll(string selectedHex)
		{
			var items = new List<PaletteColorItem>();
			for (var i = 0; i < TaskPlannerPalette.ColumnColors.Count; i++)
			{
				var hex = TaskPlannerPalette.ColumnColors[i];
				var item = new PaletteColorItem(hex, GetColorName(i));
				// The selection match ignores case. If selectedHex is not in the palette, no item
				// is selected.
				item.IsSelected = String.Equals(hex, selectedHex, StringComparison.OrdinalIgnoreCase);
				items.Add(item);
			}

			return items;
		}

		internal static string GetSelectedHex(IEnumerable<PaletteColorItem> items)
		{
			// A null sequence or one with no selected item gives null.
			var selected = (items ?? Enumerable.Empty<PaletteColorItem>()).FirstOrDefault(item => item.IsSelected);
			return selected == null ? null : selected.Hex;
		}

		internal static string GetColorName(string hex)
		{
			// A hex value not in the palette returns that value itself as the name, and a null hex
			// returns an empty string.
			var index = TaskPlannerPalette.ColumnColors.ToList().FindIndex(color => String.Equals(color, hex, StringComparison.OrdinalIgnoreCase));
			return index < 0 ? hex ?? "" : GetColorName(index);
		}

		static string GetColorName(int index)
		{
			var key = index < ColorNames.Count ? ColorNames[index] : TaskPlannerPalette.ColumnColors[index];
			// The text key is "Columns.Color." plus the name, for example "Columns.Color.Blue",
			// and the English name is the fallback.
			return TaskPlannerText.Get("Columns.Color." + key, key);
		}
	}

	/// <summary>ViewModel строки управления колонкой доски.</summary>
	public sealed class ColumnRowItem : TaskPlannerViewItem
	{
		internal ColumnRowItem(int columnId)
		{
			ColumnId = columnId;
		}

		public int ColumnId { get; }
		/// <summary>
		/// The column data from the last Update; HasTasks and the delete texts read it.
		/// </summary>
		internal TaskPlannerColumn Column { get; private set; }
		bool isEditingName;
		public bool IsEditingName
		{
			get { return isEditingName; }
			set { SetValue(ref isEditingName, value); }
		}

		string name = "";
		public string Name
		{
			get { return name; }
			set { SetValue(ref name, value); }
		}

		string colorHex;
		public string ColorHex
		{
			get { return colorHex; }
			private set { SetValue(ref colorHex, value); }
		}

		Brush colorBrush;
		public Brush ColorBrush
		{
			get { return colorBrush; }
			private set { SetValue(ref colorBrush, value); }
		}

		string colorName;
		public string ColorName
		{
			get { return colorName; }
			private set { SetValue(ref colorName, value); }
		}

		bool isDone;
		public bool IsDone
		{
			get { return isDone; }
			set { SetValue(ref isDone, value); }
		}

		string taskCountText;
		public string TaskCountText
		{
			get { return taskCountText; }
			private set { SetValue(ref taskCountText, value); }
		}

		bool canMoveUp;
		public bool CanMoveUp
		{
			get { return canMoveUp; }
			private set { SetValue(ref canMoveUp, value); }
		}

		bool canMoveDown;
		public bool CanMoveDown
		{
			get { return canMoveDown; }
			private set { SetValue(ref canMoveDown, value); }
		}

		bool isPaletteOpen;
		public bool IsPaletteOpen
		{
			get { return isPaletteOpen; }
			set { SetValue(ref isPaletteOpen, value); }
		}

		bool isBusy;
		public bool IsBusy
		{
			get { return isBusy; }
			set
			{
				// CanEdit depends on isBusy.
				if (SetValue(ref isBusy, value))
				{
					RaisePropertyChanged("CanEdit");
				}
			}
		}

		/// <summary>A busy row takes no other edit until its action ends.</summary>
		public bool CanEdit { get { return !isBusy; } }

		string errorText;
		public string ErrorText
		{
			get { return errorText; }
			set
			{
				if (SetValue(ref errorText, value))
				{
					// HasError is computed from errorText, so it is raised whenever the text
					// changes.
					RaisePropertyChanged("HasError");
				}
			}
		}

		public bool HasError { get { return !String.IsNullOrEmpty(errorText); } }

		bool isConfirmingDelete;
		public bool IsConfirmingDelete
		{
			get { return isConfirmingDelete; }
			set { SetValue(ref isConfirmingDelete, value); }
		}

		string deleteQuestion;
		public string DeleteQuestion
		{
			get { return deleteQuestion; }
			private set { SetValue(ref deleteQuestion, value); }
		}

		bool canDelete;
		public bool CanDelete
		{
			get { return canDelete; }
			private set { SetValue(ref canDelete, value); }
		}

		/// <summary>В колонке есть задачи — она используется и её нельзя удалить без пересадки.</summary>
		public bool HasTasks
		{
			get { return Column != null && Column.TaskCount > 0; }
		}

		public List<PaletteColorItem> Palette { get; private set; } = new List<PaletteColorItem>();

		List<TaskEditorChoice> moveTargets = new List<TaskEditorChoice>();
		public List<TaskEditorChoice> MoveTargets
		{
			get { return moveTargets; }
			private set { SetValue(ref moveTargets, value); }
		}

		TaskEditorChoice selectedMoveTarget;
		public TaskEditorChoice SelectedMoveTarget
		{
			get { return selectedMoveTarget; }
			set { SetValue(ref selectedMoveTarget, value); }
		}

		internal void Update(TaskPlannerColumn column, int index, int count)
		{
			Column = column;
			// While the user is renaming the column, a refresh does not overwrite their unsaved
			// text.
			if (!IsEditingName)
			{
				Name = column.Name ?? "";
			}

			IsDone = column.IsDone;
			ColorHex = column.Color;
			ColorBrush = TaskCardItem.GetBrush(column.Color);
			ColorName = PaletteColorItem.GetColorName(column.Color);
			// The palette is rebuilt on every update. Palette is a plain auto-property and
			// HasTasks is computed from Column, so both are announced explicitly.
			Palette = PaletteColorItem.CreateAll(column.Color);
			RaisePropertyChanged("Palette");
			RaisePropertyChanged("HasTasks");
			TaskCountText = TaskPlannerText.Format("Columns.TaskCountFormat", "Tasks: {0}", column.TaskCount);
			// The first row cannot move up and the last cannot move down. With index 2 and count
			// 3, CanMoveUp is true and CanMoveDown is false.
			CanMoveUp = index > 0;
			CanMoveDown = index < count - 1;
		}

		/// <summary>Готовит подтверждение удаления; пустой список целей — колонку с задачами удалить нельзя.</summary>
		internal void PrepareDelete(List<TaskEditorChoice> targets)
		{
			// Null targets become an empty list, and the first target is preselected.
			MoveTargets = targets ?? new List<TaskEditorChoice>();
			SelectedMoveTarget = MoveTargets.Count > 0 ? MoveTargets[0] : null;
			// Deletion is allowed when the column is empty, or when at least one other column can
			// take its tasks.
			CanDelete = !HasTasks || MoveTargets.Count > 0;
			// There are three cases: an empty column asks plainly; a column with tasks but no
			// targets explains that another column must be added first; otherwise the question
			// leads into the target choice.
			DeleteQuestion = !HasTasks
				? TaskPlannerText.Format("Columns.DeleteEmptyQuestion", "Delete the column \"{0}\"?", Name)
				: MoveTargets.Count == 0
					? TaskPlannerText.Format("Columns.DeleteLastQuestion", "The column \"{0}\" has tasks ({1}). Add another column first so they have somewhere to go.", Name, Column.TaskCount)
					: TaskPlannerText.Format("Columns.DeleteQuestion", "Delete the column \"{0}\"? Its tasks ({1}) will move to:", Name, Column.TaskCount);
			// The confirmation opens last, after the targets and the question are ready.
			IsConfirmingDelete = true;
		}
	}
}
