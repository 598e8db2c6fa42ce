/*
 * Shows the task planner board and keeps it in step with a planner context. Attach subscribes to
 * workspace, filter and access changes, and ScheduleRender folds a burst of them into one
 * background RenderBoard. RenderBoard asks BoardLayout for per-column layouts and updates cached
 * column, lane and card items by id instead of replacing them, so selection and bindings survive
 * each pass. The board runs either as flat columns or as project lanes whose cells are separate
 * column items; GetAllCells and GetLaneCells hide that difference from selection, keyboard moves
 * and drag targeting. Mouse drags, keys and the context menu end in BoardTaskService calls run
 * through RunCardActionAsync, which drops a repeat for a card still in flight and reports rejected
 * results through the context.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Threading;
using Path = System.Windows.Shapes.Path;
using System.Windows.Controls.Ribbon;
using ralroto.Models.TaskPlanner;
using ralroto.Services.Chat;
using ralroto.Services.Localization;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    public partial class TaskBoardView : UserControl, ITaskPlannerSubview
    {
        /// <summary>
        /// Running timers on cards are refreshed at this pace; each tick touches only the cards
        /// whose IsRunning is set.
        /// </summary>
        private static readonly TimeSpan ElapsedRefreshInterval = TimeSpan.FromSeconds(30);
        /// <summary>
        /// How long a denied-command tooltip from ShowCardHint stays open before hintTimer closes
        /// it.
        /// </summary>
        private static readonly TimeSpan HintDuration = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Lanes collapsed for this session, by project id.
        /// </summary>
        private static readonly HashSet<int> collapsedLaneIds = new HashSet<int>();
        /// <summary>
        /// Background priority, so ticks yield to input and layout; started in Attach and stopped
        /// in DetachContext.
        /// </summary>
        private readonly DispatcherTimer elapsedTimer;
        /// <summary>
        /// Bound to both the flat column list and the lane header strip; in lane mode these items
        /// carry only the header, count and add button.
        /// </summary>
        private readonly ObservableCollection<BoardColumnItem> columnItems = new ObservableCollection<BoardColumnItem>();
        /// <summary>
        /// Column items cached by column id, so a render updates the existing item;
        /// RemoveStaleItems drops ids missing from the latest layout.
        /// </summary>
        private readonly Dictionary<int, BoardColumnItem> columnsById = new Dictionary<int, BoardColumnItem>();
        /// <summary>
        /// One card item per task id across the whole board, reused between renders so selection
        /// and drag flags persist; a card that changes column keeps its item.
        /// </summary>
        private readonly Dictionary<int, TaskCardItem> cardsById = new Dictionary<int, TaskCardItem>();
        /// <summary>
        /// Ids of tasks with an awaited action; RunCardActionAsync adds and removes them, and a
        /// drag refuses to start on a busy card.
        /// </summary>
        private readonly HashSet<int> busyTaskIds = new HashSet<int>();
        private readonly ObservableCollection<BoardLaneItem> laneItems = new ObservableCollection<BoardLaneItem>();
        private readonly Dictionary<int, BoardLaneItem> lanesById = new Dictionary<int, BoardLaneItem>();
        /// <summary>
        /// Lane cells keyed by (lane id, column id); each is its own column item with LaneId set,
        /// separate from the header item kept in columnsById.
        /// </summary>
        private readonly Dictionary<(int LaneId, int ColumnId), BoardColumnItem> laneCellsByKey =
            new Dictionary<(int, int), BoardColumnItem>();
        /// <summary>
        /// Maps a column or cell item to its loaded cards ItemsControl, kept by CardsList_Loaded
        /// and CardsList_Unloaded; an item whose list isn't loaded has no entry, and lookups then
        /// yield null.
        /// </summary>
        private readonly Dictionary<BoardColumnItem, ItemsControl> cardsLists = new Dictionary<BoardColumnItem, ItemsControl>();
        private TaskPlannerContext context;
        private BoardTaskService taskService;
        /// <summary>
        /// Stored as an id rather than an item, so the selection survives re-renders;
        /// ApplySelection clears it once no card has that id.
        /// </summary>
        private int? selectedTaskId;
        /// <summary>
        /// Set while a render is queued, so further change events before it runs add nothing.
        /// </summary>
        private bool isRenderPending;
        /// <summary>
        /// Guards the subscriptions to the process-wide language and grouping events, so repeated
        /// Loaded or Unloaded events neither double them nor leave them behind.
        /// </summary>
        private bool areSharedEventsSubscribed;
        /// <summary>
        /// Band next to a scroll area's edge, in device-independent pixels, where drag auto-scroll
        /// starts; MaxScrollStep caps the step at the inner edge of the band (see GetScrollStep).
        /// </summary>
        private const double HorizontalScrollZone = 40;
        private const double VerticalScrollZone = 32;
        private const double MaxScrollStep = 24;
        /// <summary>
        /// Spacing between cards, used to place the insertion line half a gap above a card.
        /// </summary>
        private const double CardGap = 8;
        /// <summary>
        /// Press position relative to BoardRoot; a press that travels past the system drag distance
        /// becomes a drag, otherwise the mouse-up opens the card.
        /// </summary>
        private Point? pressPoint;
        private TaskCard pressedCardElement;
        /// <summary>
        /// Non-null only during a drag, while the mouse is captured and the adorners are shown.
        /// </summary>
        private BoardDragSession drag;
        private DispatcherTimer autoScrollTimer;
        /// <summary>
        /// Non-null while a refused drag shows its reason; it blocks further drag attempts for that
        /// press and keeps mouse-up from opening the card.
        /// </summary>
        private ToolTip deniedToolTip;
        /// <summary>
        /// Set when a drop happens with Alt held, so OnBoardKeyUp swallows the later Alt release.
        /// </summary>
        private bool isAltReleaseSuppressed;
        private ToolTip hintToolTip;
        private DispatcherTimer hintTimer;
        /// <summary>
        /// Trash-can icon for the card context menu.
        /// </summary>
        private const string DeleteIconData = "M2,3.5 H12 M5.5,3.5 V2 H8.5 V3.5 M3.5,3.5 L4.2,12.5 H9.8 L10.5,3.5 M6,6 V10.5 M8,6 V10.5";
        /// <summary>
        /// CreateDeleteIcon strokes the icon with the first color when delete is allowed and with
        /// the second when it is disabled.
        /// </summary>
        private const string DeleteIconColor = "#DC2626";
        private const string DisabledMenuIconColor = "#707070";
        /// <summary>
        /// Current mode, copied from BoardGroupingPreference by ApplyGroupingMode at the start of
        /// each render; the rest of the code reads this field, so a preference change takes effect
        /// at the next render.
        /// </summary>
        private bool isGroupedByProject;

        public TaskBoardView()
        {
            InitializeComponent();

            // The collections are bound once and afterwards changed in place by
            // BoardLayout.SyncItems.
            ColumnsList.ItemsSource = columnItems;
            // The header strip shares columnItems, so lane headers are the same objects as the
            // flat columns.
            LaneHeadersList.ItemsSource = columnItems;
            LanesList.ItemsSource = laneItems;

            elapsedTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = ElapsedRefreshInterval };
            elapsedTimer.Tick += ElapsedTimer_Tick;

            TemplatePicker.TemplateChosen += TemplatePicker_TemplateChosen;
            // TimerClickEvent is routed, so this one handler on the board serves the timer chip of
            // every card.
            AddHandler(TaskCard.TimerClickEvent, new RoutedEventHandler(OnCardTimerClick));

            // The static language and grouping events are tied to Loaded and Unloaded, so an
            // unloaded view is not kept subscribed.
            Loaded += OnBoardLoaded;
            Unloaded += OnBoardUnloaded;

            // No context exists yet, so this only sets static texts and hides the empty-state
            // panels.
            ApplyLocalization();
        }

        void ITaskPlannerSubview.Attach(TaskPlannerContext newContext)
        {
            // Detaching first removes the handlers of any previous context, so attaching again
            // never leaves duplicate subscriptions.
            DetachContext();

            // A null context just leaves the board detached and empty.
            if (newContext == null)
            {
                return;
            }

            context = newContext;
            // A new service per context, bound to that workspace and dropped in DetachContext.
            taskService = new BoardTaskService(context.Workspace);

            context.Workspace.Changed += Workspace_Changed;
            context.Filter.Changed += Filter_Changed;
            context.AccessChanged += Context_AccessChanged;

            elapsedTimer.Start();
            RenderBoard();
        }

        void ITaskPlannerSubview.Detach()
        {
            DetachContext();
        }

        void ITaskPlannerSubview.OnShown()
        {
            // Renders at once instead of waiting for a scheduled pass, so the board is current
            // when it appears.
            RenderBoard();

            // Take keyboard focus unless something inside already has it.
            if (!IsKeyboardFocusWithin)
            {
                Focus();
            }
        }

        TaskEditorDefaults ITaskPlannerSubview.GetNewTaskDefaults()
        {
            // The column comes from the selected card, or else the first writable column; the
            // filter's assignee and project fill in the assignee and parent.
            TaskEditorDefaults defaults = new TaskEditorDefaults { ColumnId = GetFocusedColumnId() };

            if (context == null)
            {
                return defaults;
            }

            // Only positive ids are copied; any other value leaves that default empty.
            if (context.Filter.AssigneeUserId > 0)
            {
                defaults.AssigneeUserId = context.Filter.AssigneeUserId;
            }

            if (context.Filter.ProjectId > 0)
            {
                defaults.ParentId = context.Filter.ProjectId;
            }

            return defaults;
        }

        void ITaskPlannerSubview.Navigate(TaskPlannerTarget target)
        {
            // A target without a task id, or whose task has no card on the board (for example one
            // the filter hides), is ignored.
            if (target == null || !target.TaskId.HasValue
                || !cardsById.TryGetValue(target.TaskId.Value, out TaskCardItem card))
            {
                return;
            }

            // A collapsed lane is opened first, so the selected card can be scrolled into view.
            ExpandLaneOf(card);
            SelectCard(card, true);
        }

        private void DetachContext()
        {
            // Ending the drag first releases capture and removes the adorners while the items they
            // point at still exist.
            CancelDrag();
            HideCardHint();
            elapsedTimer.Stop();

            if (context != null)
            {
                context.Workspace.Changed -= Workspace_Changed;
                context.Filter.Changed -= Filter_Changed;
                context.AccessChanged -= Context_AccessChanged;
            }

            context = null;
            taskService = null;
            selectedTaskId = null;
            // Actions still awaiting can no longer clear their ids, so the set is emptied here.
            busyTaskIds.Clear();

            columnItems.Clear();
            columnsById.Clear();
            ClearLanes();
            cardsById.Clear();
            // An empty layout with no context keeps every empty-state panel hidden, since shown is
            // false.
            UpdateEmptyStates(new List<BoardColumnLayout>());
        }

        /// <summary>
        /// Workspace, filter, access and grouping changes all go through ScheduleRender, so several
        /// events raised together cost one render.
        /// </summary>
        private void Workspace_Changed(object sender, TaskPlannerChangedEventArgs e)
        {
            ScheduleRender();
        }

        private void Filter_Changed(object sender, EventArgs e)
        {
            ScheduleRender();
        }

        private void Context_AccessChanged(object sender, EventArgs e)
        {
            ScheduleRender();
        }

        private void ElapsedTimer_Tick(object sender, EventArgs e)
        {
            if (context == null)
            {
                return;
            }

            // One environment per tick supplies the server time the elapsed values are computed
            // from.
            TaskCardEnvironment environment = CreateCardEnvironment();

            // Only running cards change between renders, so the rest are skipped.
            foreach (TaskCardItem card in cardsById.Values.Where(c => c.IsRunning))
            {
                card.UpdateElapsed(environment);
            }
        }

        private void ScheduleRender()
        {
            if (isRenderPending)
            {
                return;
            }

            // The flag is reset inside the callback before rendering, so a change raised during
            // that render queues a fresh pass instead of being lost.
            isRenderPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                isRenderPending = false;
                RenderBoard();
            }));
        }

        internal void RenderBoard()
        {
            // Without a context there is nothing to render; every entry point can call this
            // freely.
            if (context == null)
            {
                return;
            }

            // Runs first because SyncColumn, CreateCardEnvironment and RenderLanes all read
            // isGroupedByProject.
            ApplyGroupingMode();

            TaskPlannerWorkspace workspace = context.Workspace;
            // Groups the workspace tasks by column, with Filter.Matches choosing which tasks take
            // part; the result drives columns, lanes, pruning and empty states alike.
            List<BoardColumnLayout> layout = BoardLayout.Build(workspace.Columns, workspace.Tasks, context.Filter.Matches);
            TaskCardEnvironment environment = CreateCardEnvironment();
            // Checked once per render and handed to every column and lane, which use it for their
            // add buttons.
            bool canCreate = TaskPlannerPermissions.CanCreateTask(context.Role, context.AssignmentPolicy);

            // ToList syncs every column before SyncItems reorders the bound collection to match
            // the layout.
            List<BoardColumnItem> columnOrder = layout.Select(column => SyncColumn(column, canCreate, environment)).ToList();
            BoardLayout.SyncItems(columnItems, columnOrder);

            if (isGroupedByProject)
            {
                RenderLanes(layout, canCreate, environment);
            }

            // Runs after syncing, from the same layout, so only ids absent from this render are
            // dropped; cards in lane cells count as present because the layout holds every
            // filtered task.
            RemoveStaleItems(layout);
            UpdateEmptyStates(layout);
            // Re-applied last, because cards may have been created or dropped in this pass.
            ApplySelection();
        }

        private BoardColumnItem SyncColumn(BoardColumnLayout layout, bool canCreate, TaskCardEnvironment environment)
        {
            if (!columnsById.TryGetValue(layout.ColumnId, out BoardColumnItem column))
            {
                // A null lane id marks a board-level column, which GetLaneCells treats as one of
                // the flat columns.
                column = new BoardColumnItem(layout.ColumnId, null);
                columnsById[layout.ColumnId] = column;
            }

            if (!isGroupedByProject)
            {
                FillColumn(column, layout, canCreate, environment);
                return column;
            }

            // In lane mode the cards live in the lane cells; the column item
            // carries the header (name, count, add button) only.
            column.Update(layout.Column, canCreate);
            // Entries are emptied too, so tree lookups on a header find nothing; the count comes
            // from the layout because the header's own Cards list is empty.
            column.Cards.Clear();
            column.Entries = Array.Empty<BoardTreeEntry>();
            column.SetCount(layout.Tasks.Count);

            return column;
        }

        /// <summary>
        /// Renders one column's cards into <paramref name="column"/> and updates
        /// its count — shared by both grouping modes so they cannot diverge.
        /// </summary>
        private void FillColumn(BoardColumnItem column, BoardColumnLayout layout, bool canCreate, TaskCardEnvironment environment)
        {
            column.Update(layout.Column, canCreate);

            // Arrange gives a tree order when the column nests and a flat order otherwise; entries
            // and cards are built from one list, so index i means the same task in both, which
            // drop placement and branch lookups rely on.
            List<BoardTreeEntry> orderedEntries = BoardTreeLayout.Arrange(layout.Tasks, column.IsNestingEnabled);
            List<TaskCardItem> cards = orderedEntries.Select(entry => GetCard(entry, column.Name, environment)).ToList();

            column.Entries = orderedEntries;
            BoardLayout.SyncItems(column.Cards, cards);
            // The count follows the cards just synced, unlike the header count in lane mode, which
            // comes from the layout.
            column.UpdateCount();
        }

        private TaskCardItem GetCard(BoardTreeEntry entry, string columnName, TaskCardEnvironment environment)
        {
            // Lookup by task id only, so a card that moves into another column or lane cell keeps
            // its item and its flags.
            if (!cardsById.TryGetValue(entry.Task.Id, out TaskCardItem card))
            {
                card = new TaskCardItem(entry.Task.Id);
                cardsById[entry.Task.Id] = card;
            }

            card.Update(entry, columnName, environment);
            return card;
        }

        private void RemoveStaleItems(List<BoardColumnLayout> layout)
        {
            HashSet<int> columnIds = new HashSet<int>(layout.Select(column => column.ColumnId));
            // Task ids from every column, so a card survives as long as any column still holds its
            // task.
            HashSet<int> taskIds = new HashSet<int>(layout.SelectMany(column => column.Tasks).Select(task => task.Id));

            // ToList snapshots the keys, so entries can be removed inside the loop.
            foreach (int id in columnsById.Keys.Where(id => !columnIds.Contains(id)).ToList())
            {
                columnsById.Remove(id);
            }

            foreach (int id in cardsById.Keys.Where(id => !taskIds.Contains(id)).ToList())
            {
                cardsById.Remove(id);
            }
        }

        private TaskCardEnvironment CreateCardEnvironment()
        {
            // Callers check context first; this method assumes it is set.
            TaskPlannerWorkspace workspace = context.Workspace;

            // Built once per render, not once per card.
            Dictionary<int, List<int>> projectPeople = BoardLaneLayout.GetPeopleByProject(workspace.Tasks);

            // Cards get lookups as delegates, so members, project people and block counts are
            // asked for only by the cards that show them.
            return new TaskCardEnvironment
            {
                CurrentUserId = context.CurrentUserId,
                FindMember = workspace.FindMember,
                Activities = workspace.Activities,
                ActivitiesServerTime = workspace.ActivitiesServerTime,
                ServerNow = TaskPlannerStatusService.Current.GetServerNow(),
                Today = DateTime.Today,
                Culture = System.Globalization.CultureInfo.CurrentCulture,
                Zone = TimeZoneInfo.Local,
                IsGroupedByProject = isGroupedByProject,
                GetProjectPeople = projectId => projectPeople.TryGetValue(projectId, out List<int> people) ? people : null,
                GetBlockSubtaskCount = taskService.GetBlockSubtaskCount
            };
        }

        private void UpdateEmptyStates(List<BoardColumnLayout> layout)
        {
            // Nothing is shown without a context or while the workspace has no Settings.
            bool shown = context != null && context.Workspace.Settings != null;
            bool hasColumns = shown && context.Workspace.Columns.Count > 0;
            bool canManage = shown && TaskPlannerPermissions.CanManageColumns(context.Role);

            // The empty-board panel shows only when the board has no columns at all.
            EmptyBoardPanel.Visibility = shown && !hasColumns ? Visibility.Visible : Visibility.Collapsed;
            // Template buttons appear only for roles that may manage columns; the text below swaps
            // in the same way.
            TemplateButtonsPanel.Visibility = canManage ? Visibility.Visible : Visibility.Collapsed;
            EmptyBoardText.Text = canManage
                ? TaskPlannerText.Get("Board.EmptyBoardManagerText", "Start with a template or create the columns yourself.")
                : TaskPlannerText.Get("Board.EmptyBoardMemberText", "Ask the owner or a manager to set them up.");

            // The no-results panel needs tasks, an active filter and every column empty; for
            // example twelve tasks with a filter that matches none of them.
            bool filtered = shown && context.Workspace.Tasks.Count > 0 && !context.Filter.IsEmpty
                            && layout.All(column => column.Tasks.Count == 0);
            NoResultsPanel.Visibility = filtered && hasColumns ? Visibility.Visible : Visibility.Collapsed;
        }

        private async void TemplatePicker_TemplateChosen(object sender, string templateKey)
        {
            if (context == null || string.IsNullOrEmpty(templateKey))
            {
                return;
            }

            // Disabled so a second template can't be applied while the first is awaited;
            // re-enabled either way because RunBoardActionAsync catches failures other than
            // running out of memory instead of throwing them.
            TemplateButtonsPanel.IsEnabled = false;

            await RunBoardActionAsync(
                () => new BoardColumnService(context.Workspace).ApplyTemplateAsync(templateKey),
                "PLANBOARD-001");

            TemplateButtonsPanel.IsEnabled = true;
        }

        private void ManualColumnsButton_Click(object sender, RoutedEventArgs e)
        {
            if (context != null)
            {
                // Opens the columns dialog over the owner window; the board updates through the
                // workspace change events.
                ColumnsDialog.ShowFor(GetOwnerWindow(), context);
            }
        }

        private void ClearFiltersButton_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the filter raises Filter.Changed, which schedules the render.
            context?.Filter.Clear();
        }

        private void AddTaskButton_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext identifies the column; read-only columns never
            // take a new task.
            if ((sender as FrameworkElement)?.DataContext is BoardColumnItem column && !column.IsReadOnly)
            {
                CreateTaskInColumn(column.ColumnId);
            }
        }

        #region Selection

        private void OnBoardLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once for one control, so the flag keeps the subscriptions
            // single.
            if (areSharedEventsSubscribed)
            {
                return;
            }

            LocalizationService.Current.LanguageChanged += Localization_LanguageChanged;
            BoardGroupingPreference.Changed += BoardGroupingPreference_Changed;
            areSharedEventsSubscribed = true;
        }

        private void OnBoardUnloaded(object sender, RoutedEventArgs e)
        {
            if (!areSharedEventsSubscribed)
            {
                return;
            }

            LocalizationService.Current.LanguageChanged -= Localization_LanguageChanged;
            BoardGroupingPreference.Changed -= BoardGroupingPreference_Changed;
            areSharedEventsSubscribed = false;
        }

        private void Localization_LanguageChanged(object sender, EventArgs e)
        {
            // LanguageChanged may arrive on another thread; the work is marshalled to the UI
            // thread unless the dispatcher is already shutting down.
            if (Dispatcher.CheckAccess())
            {
                ApplyLocalization();
            }
            else if (!Dispatcher.HasShutdownStarted)
            {
                Dispatcher.BeginInvoke(new Action(ApplyLocalization));
            }
        }

        internal void ApplyLocalization()
        {
            EmptyBoardTitle.Text = TaskPlannerText.Get("Board.EmptyBoardTitle", "This board has no columns yet");
            // The template picker holds its own texts and is told to refresh them.
            TemplatePicker.ApplyLocalization();
            ManualColumnsButton.Content = TaskPlannerText.Get("Board.ManualColumnsButton", "Create columns manually");
            NoResultsText.Text = TaskPlannerText.Get("Board.NoResultsText", "No tasks match the filters");
            ClearFiltersButton.Content = TaskPlannerText.Get("Filter.Clear", "Clear filters");

            // With a context the whole board is re-rendered so columns and cards are updated
            // again; without one only the empty-state panels are refreshed.
            if (context != null)
            {
                RenderBoard();
            }
            else
            {
                UpdateEmptyStates(new List<BoardColumnLayout>());
            }
        }

        private Window GetOwnerWindow()
        {
            // Falls back from the hosting window to the context's owner and then the application's
            // main window; the result can still be null.
            return Window.GetWindow(this) ?? context?.Owner ?? System.Windows.Application.Current?.MainWindow;
        }

        private void SelectCard(TaskCardItem card, bool bringIntoView)
        {
            // A null card clears the selection.
            selectedTaskId = card?.Id;
            ApplySelection();

            if (card != null && bringIntoView)
            {
                BringCardIntoView(card);
            }
        }

        private void ApplySelection()
        {
            // Sets the flag on every cached card, so a card that lost the selection is cleared in
            // the same pass.
            foreach (TaskCardItem card in cardsById.Values)
            {
                card.IsSelected = selectedTaskId == card.Id;
            }

            // A stale id matches no card above and is dropped here, so later lookups don't chase a
            // vanished task.
            if (selectedTaskId.HasValue && !cardsById.ContainsKey(selectedTaskId.Value))
            {
                selectedTaskId = null;
            }
        }

        private TaskCardItem GetSelectedCard()
        {
            return selectedTaskId.HasValue && cardsById.TryGetValue(selectedTaskId.Value, out TaskCardItem card)
                ? card
                : null;
        }

        private BoardColumnItem FindColumnOf(TaskCardItem card)
        {
            return card == null
                ? null
                : GetAllCells().FirstOrDefault(column => column.Cards.Contains(card));
        }

        private int? GetFocusedColumnId()
        {
            // The selected card's column wins; only with no selected card does the first writable
            // column step in.
            BoardColumnItem column = FindColumnOf(GetSelectedCard())
                                     ?? columnItems.FirstOrDefault(item => !item.IsReadOnly);

            // A read-only result yields null, so a card selected in a read-only column gives no
            // column rather than the first writable one.
            return column != null && !column.IsReadOnly ? (int?)column.ColumnId : null;
        }

        #endregion

        #region Card actions

        private void OpenCard(TaskCardItem card)
        {
            if (context == null || card == null)
            {
                return;
            }

            // Selects without scrolling, since the card was just clicked or chosen.
            SelectCard(card, false);
            TaskEditorDialog.ShowEdit(GetOwnerWindow(), context, card.Id);
        }

        private void CreateTaskInColumn(int? columnId)
        {
            if (context == null)
            {
                return;
            }

            // Only the composer's column differs from the focused card — reuse the
            // one defaults builder so new tasks open the same way everywhere.
            TaskEditorDefaults defaults = ((ITaskPlannerSubview)this).GetNewTaskDefaults();
            defaults.ColumnId = columnId;

            CreateTask(defaults);
        }

        private void CreateTask(TaskEditorDefaults defaults)
        {
            // Every create path ends here, so the permission check covers the N key, the add
            // buttons, the lane button and "Add subtask" alike.
            if (context == null || !TaskPlannerPermissions.CanCreateTask(context.Role, context.AssignmentPolicy))
            {
                return;
            }

            // Null means the dialog was cancelled or nothing was created.
            TaskPlannerTask created = TaskEditorDialog.ShowCreate(GetOwnerWindow(), context, defaults);

            if (created == null)
            {
                return;
            }

            // Rendered now instead of waiting for the scheduled pass, so the new card exists in
            // cardsById and can be selected.
            RenderBoard();

            // A task the filter hides has no card and stays unselected.
            if (cardsById.TryGetValue(created.Id, out TaskCardItem card))
            {
                SelectCard(card, true);
            }
        }

        private void CreateSubtask(TaskCardItem card)
        {
            // Only tasks that allow subtasks get one; the menu item is hidden for the rest.
            if (context == null || card == null || card.Task == null || !card.Task.CanHaveSubtasks)
            {
                return;
            }

            BoardColumnItem column = FindColumnOf(card);
            TaskEditorDefaults defaults = ((ITaskPlannerSubview)this).GetNewTaskDefaults();
            defaults.ParentId = card.Id;
            // The subtask starts in its parent's column when that column is writable, and with no
            // column otherwise.
            defaults.ColumnId = column != null && !column.IsReadOnly ? (int?)column.ColumnId : null;

            CreateTask(defaults);
        }

        private async Task DeleteCardAsync(TaskCardItem card)
        {
            if (context == null || card == null || card.Task == null || !card.CanEdit)
            {
                return;
            }

            // A refusal in the dialog ends here, before the card is marked busy.
            if (!ConfirmDelete(card.Task))
            {
                return;
            }

            await RunCardActionAsync(card,
                () => taskService.DeleteAsync(card.Task),
                "PLANBOARD-002");
        }

        private bool ConfirmDelete(TaskPlannerTask task)
        {
            // The subtask count decides which of the four wordings GetDeleteQuestion picks.
            string question = GetDeleteQuestion(task, taskService.GetSubtaskCount(task));

            // No is the default button, so pressing Enter without choosing keeps the task.
            return System.Windows.MessageBox.Show(
                GetOwnerWindow(),
                question,
                TaskPlannerText.Get("Board.DeleteCaption", "Delete"),
                System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Exclamation,
                System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes;
        }

        /// <summary>
        /// The "also delete its subtasks" question. Projects own their tasks, so a
        /// project never proposes leaving them behind.
        /// </summary>
        internal static string GetDeleteQuestion(TaskPlannerTask task, int subtaskCount)
        {
            // A project with 3 subtasks asks about "the project and its subtasks (3)"; with none,
            // the project alone is named; tasks follow the same split.
            if (task.IsProject)
            {
                return subtaskCount > 0
                    ? TaskPlannerText.Format("Board.DeleteProjectQuestion",
                        "Delete the project \"{0}\" and its subtasks ({1})?",
                        task.Title, subtaskCount)
                    : TaskPlannerText.Format("Board.DeleteEmptyProjectQuestion",
                        "Delete the project \"{0}\"?", task.Title);
            }

            return subtaskCount > 0
                ? TaskPlannerText.Format("Board.DeleteTaskWithSubtasksQuestion",
                    "Delete the task \"{0}\" and its subtasks ({1})?",
                    task.Title, subtaskCount)
                : TaskPlannerText.Format("Board.DeleteTaskQuestion",
                    "Delete the task \"{0}\"?", task.Title);
        }

        private Task ToggleTimerAsync(TaskCardItem card)
        {
            // Returns a finished task, so RunKeyAction can await it like any other.
            if (context == null || card == null || card.Task == null)
            {
                return Task.CompletedTask;
            }

            return RunCardActionAsync(card, () => taskService.ToggleTimerAsync(card.Task), "PLANBOARD-003");
        }

        private void OnCardTimerClick(object sender, RoutedEventArgs e)
        {
            if (!(e.OriginalSource is TaskCard card) || card.Item == null)
            {
                return;
            }

            // The card's own chip. It must not bubble further — the card's
            // mouse-up handler would otherwise open the card for editing.
            e.Handled = true;
            // Focus returns to the board, so keyboard shortcuts keep working after the chip is
            // clicked.
            Focus();

            RunKeyAction(() => ToggleTimerAsync(card.Item));
        }

        private Task AssignCardAsync(TaskCardItem card, int? userId)
        {
            // Choosing the current assignee, null for unassigned included, sends nothing.
            if (context == null || card == null || card.Task == null || card.Task.AssigneeUserId == userId)
            {
                return Task.CompletedTask;
            }

            return RunCardActionAsync(card, () => taskService.AssignAsync(card.Task, userId), "PLANBOARD-004");
        }

        private Task MoveCardAsync(TaskCardItem card, BoardColumnItem target, int gapIndex, bool isOnlyThisCard = false)
        {
            if (context == null || card == null || card.Task == null || target == null || target.IsReadOnly)
            {
                return Task.CompletedTask;
            }

            // A card the user can't edit sends nothing; the callers show the reason themselves.
            if (!card.CanEdit)
            {
                return Task.CompletedTask;
            }

            // Same helper as the drag indicator, so the line shown and the place the card lands
            // agree.
            BoardDropPlacement placement = GetDropPlacement(card, target, gapIndex);
            // A card dropped where it already sits makes no service call.
            if (!taskService.IsMoveNeeded(card.Task, target.ColumnId, placement))
            {
                return Task.CompletedTask;
            }

            List<TaskPlannerTask> subtasks = GetMovedSubtasks(card, target, isOnlyThisCard);

            // Set before the await, so the moved card is still selected when the board re-renders
            // with the result.
            selectedTaskId = card.Id;
            return RunCardActionAsync(card,
                () => taskService.MoveAsync(card.Task, target.ColumnId, placement, subtasks, RenderBoard),
                "PLANBOARD-005");
        }

        /// <summary>
        /// The block is cut only where both sides are nested columns — a tree lives there
        /// and nowhere else. In a flat column the card moves ALONE: its subtasks arrive
        /// repointed (they see their former parent under "Placed"), and cutting them into
        /// a column that does not nest would flatten the whole subtree onto one level.
        /// </summary>
        private List<TaskPlannerTask> GetMovedSubtasks(TaskCardItem card, BoardColumnItem target, bool isOnlyThisCard)
        {
            // For example, Alt held or a flat target column gives an empty list, and the card
            // moves alone.
            bool cutsTheBranch = !isOnlyThisCard && target.IsNestingEnabled;

            return cutsTheBranch
                ? taskService.GetBlockSubtasks(card.Task, target.ColumnId)
                : new List<TaskPlannerTask>();
        }

        /// <summary>
        /// The one place where an insertion gap turns into a drop placement — so the
        /// gap a drop indicator points at and the card that actually lands are the same.
        /// </summary>
        private static BoardDropPlacement GetDropPlacement(TaskCardItem card, BoardColumnItem target, int gapIndex)
        {
            return BoardTreeLayout.GetDropPlacement(target.Entries, gapIndex, card.Task, target.IsNestingEnabled);
        }

        /// <summary>
        /// Context-menu move: the whole block follows. In a flat column there is no block
        /// to speak of — the subtasks are repointed and cards say so — so the command
        /// moves the card on its own, or picking a column there would do something different.
        /// </summary>
        private Task MoveCardToColumnAsync(TaskCardItem card, BoardColumnItem target, bool isOnlyThisCard)
        {
            // Gap 0 asks for the top of the target column; GetDropPlacement decides the level
            // there.
            return MoveCardAsync(card, target, 0, isOnlyThisCard);
        }

        /// <summary>
        /// How many subtasks a column move would carry along — the same scope the
        /// move itself validates, so the menu tooltip and the result cannot disagree.
        /// Zero where the column is flat: there the card moves ALONE.
        /// </summary>
        private int GetBlockSubtaskCount(TaskCardItem card)
        {
            BoardColumnItem column = FindColumnOf(card);

            // Judged by the card's current column, so a flat source column reports 0 whatever the
            // targets do.
            return column != null && column.IsNestingEnabled && card.Task != null
                ? taskService.GetBlockSubtaskCount(card.Task)
                : 0;
        }

        private Task MoveCardToNeighborColumnAsync(TaskCardItem card, int direction)
        {
            BoardColumnItem current = FindColumnOf(card);
            // Read-only columns are skipped, so Ctrl+Right jumps over them to the next writable
            // one; in lane mode the list holds only the card's own lane.
            List<BoardColumnItem> cells = GetLaneCells(current).Where(column => !column.IsReadOnly).ToList();
            int index = cells.IndexOf(current);

            // A card in a read-only column is not in the list (index -1) and cannot be moved by
            // key.
            if (current == null || index < 0)
            {
                return Task.CompletedTask;
            }

            int targetIndex = index + direction;
            if (targetIndex < 0 || targetIndex >= cells.Count)
            {
                return Task.CompletedTask;
            }

            BoardColumnItem target = cells[targetIndex];
            // Keeps the card's row where it can: the fourth card (index 3) moving into a column of
            // 2 cards lands at gap 2, the end.
            return MoveCardAsync(card, target, Math.Min(current.Cards.IndexOf(card), target.Cards.Count));
        }

        /// <summary>
        /// Keyboard reorder: the branch steps over the whole subtree that follows the
        /// card, and moves to that subtree's own position — no level change.
        /// </summary>
        private Task MoveCardByOffsetAsync(TaskCardItem card, int offset)
        {
            BoardColumnItem column = FindColumnOf(card);

            if (column == null)
            {
                return Task.CompletedTask;
            }

            // Null means there is nothing to step over in that direction, and nothing is sent.
            int? gapIndex = BoardTreeLayout.GetReorderGapIndex(column.Entries, card.Id, offset);

            return gapIndex.HasValue
                ? MoveCardAsync(card, column, gapIndex.Value)
                : Task.CompletedTask;
        }

        /// <summary>
        /// Whether <see cref="MoveCardByOffsetAsync"/> would move the card —
        /// nesting columns step over subtrees, flat columns swap with neighbours.
        /// </summary>
        private bool CanMoveByOffset(TaskCardItem card, int offset)
        {
            BoardColumnItem column = FindColumnOf(card);

            // Mirrors MoveCardByOffsetAsync, read-only check included, so the menu item is enabled
            // only when the command would act.
            return column != null
                   && !column.IsReadOnly
                   && BoardTreeLayout.GetReorderGapIndex(column.Entries, card.Id, offset).HasValue;
        }

        /// <summary>
        /// Entry point for keyboard, menu and timer actions. Runs the action and
        /// logs any failure other than running out of memory.
        /// </summary>
        private static async void RunKeyAction(Func<Task> action)
        {
            try
            {
                // Async void so handlers can start it without awaiting; catching here keeps a
                // failure from escaping into the dispatcher.
                await action();
            }
            catch (Exception exception) when (!(exception is OutOfMemoryException))
            {
                System.Diagnostics.Trace.TraceWarning("[PLANBOARD-011] Task planner board command failed. " + exception.Message);
            }
        }

        /// <summary>
        /// Runs a per-card action, ignoring repeated invocations of the same card
        /// while it is in flight (rapid arrow keys do not split into racing writes).
        /// </summary>
        private async Task RunCardActionAsync<T>(TaskCardItem card, Func<Task<ChatOperationResult<T>>> action, string logCode)
        {
            // Add returns false when the id is already in the set, which is how a repeat is
            // spotted and dropped without any message.
            if (!busyTaskIds.Add(card.Id))
            {
                return;
            }

            try
            {
                await RunBoardActionAsync(action, logCode);
            }
            finally
            {
                // In finally, so a failed or thrown action still frees the card.
                busyTaskIds.Remove(card.Id);
            }
        }

        private async Task RunBoardActionAsync<T>(Func<Task<ChatOperationResult<T>>> action, string logCode)
        {
            ChatOperationResult<T> result;

            try
            {
                // The result type comes from the service; T is only passed through.
                result = await action();
            }
            catch (Exception exception) when (!(exception is OutOfMemoryException))
            {
                System.Diagnostics.Trace.TraceWarning("[PLANBOARD-010] Task planner board action " + logCode + " failed. " + exception.Message);
                // A thrown exception becomes a failure result, so both paths share the reporting
                // below.
                result = ChatOperationResult<T>.Failure(exception.Message, "");
            }

            // Errors are not shown once the view has been detached while the action ran.
            if (result.IsSuccessful || context == null)
            {
                return;
            }

            System.Diagnostics.Trace.TraceWarning("[" + logCode + "] Task planner board action was rejected. " + result.ErrorCode);
            // The context decides how the error reaches the user.
            context.ShowError(result.ErrorCode, result.ErrorMessage);
        }

        private string GetEditDeniedHint(TaskCardItem card, bool isMove)
        {
            // An empty string means no hint; ShowCardHint shows nothing for it.
            if (card == null || context == null)
            {
                return "";
            }

            return GetDeniedHint(card.Task, context.PastEdit, isMove);
        }

        /// <summary>
        /// Why the current user cannot edit this task. A done task reports its
        /// edit window when there is one, rather than a generic denial.
        /// </summary>
        internal static string GetDeniedHint(TaskPlannerTask task, TaskPlannerPastEdit pastEdit, bool isMove)
        {
            // An editable task needs no explanation, so it also yields the empty string.
            if (task == null || task.CanEdit)
            {
                return "";
            }

            // Only done tasks ask for the edit-window hint; an empty answer falls through to the
            // generic denial.
            string expiryHint = task.IsDone ? TaskPlannerPermissions.GetEditWindowHint(pastEdit) : "";
            if (expiryHint.Length > 0)
            {
                return expiryHint;
            }

            // The move and change wordings differ only in the verb, chosen by the caller.
            return isMove
                ? TaskPlannerText.Get("Board.MoveDeniedHint", "You can move only tasks you created or are assigned to")
                : TaskPlannerText.Get("Board.ChangeDeniedHint", "You can change only tasks you created or are assigned to");
        }

        #endregion

        #region Drag and drop

        private void OnBoardMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Takes focus so arrow keys and shortcuts reach OnBoardKeyDown after a click.
            Focus();
            // A new press forgets any Alt release still waiting to be swallowed from an earlier
            // drop.
            isAltReleaseSuppressed = false;

            TaskCard cardElement = FindAncestor<TaskCard>(e.OriginalSource as DependencyObject);
            if (cardElement == null || cardElement.Item == null)
            {
                ClearPress();
                return;
            }

            // Selection happens on press, before it is known whether the press becomes a click or
            // a drag.
            SelectCard(cardElement.Item, false);

            // A press on a button inside the card is left to that button: no drag and no open is
            // armed.
            if (CalendarVisuals.IsInsideButton(e.OriginalSource as DependencyObject, cardElement))
            {
                ClearPress();
                return;
            }

            pressPoint = e.GetPosition(BoardRoot);
            pressedCardElement = cardElement;
        }

        private void OnBoardMouseMove(object sender, MouseEventArgs e)
        {
            Point position = e.GetPosition(BoardRoot);

            if (drag != null)
            {
                // Alt is read again on each move, so the single-card mode follows the key between
                // key events.
                drag.IsOnlyThisCard = IsAltPressed();
                UpdateDrag(position);
                return;
            }

            // Nothing armed, a denial already shown, or the left button released: no drag starts.
            if (pressPoint == null || deniedToolTip != null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            Vector travel = position - pressPoint.Value;
            // Below the system drag distance on both axes the press still counts as a click.
            if (Math.Abs(travel.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(travel.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            TaskCardItem card = pressedCardElement.Item;

            // A card with an awaited action is refused too, so a second move can't overlap the
            // first.
            if (card == null || !card.CanEdit || busyTaskIds.Contains(card.Id))
            {
                ShowDragDenied(card);
                return;
            }

            StartDrag(position);
        }

        private void OnBoardMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (drag != null)
            {
                // Handled, so the drop is not also treated as a click on the card.
                e.Handled = true;
                bool isOnlyThisCard = IsAltPressed();
                // If Alt is still held at the drop, OnBoardKeyUp swallows its later release.
                isAltReleaseSuppressed = isOnlyThisCard;

                // The session is taken out and its visuals removed first; the move then runs on
                // that detached session.
                BoardDragSession finished = EndDrag();
                RunMove(finished, isOnlyThisCard);
                return;
            }

            // Read before ClearPress, which closes the denial tooltip.
            bool wasDenied = deniedToolTip != null;
            TaskCardItem card = pressPoint != null && pressedCardElement != null ? pressedCardElement.Item : null;

            ClearPress();

            // A press released without dragging opens the card, unless it was a refused drag.
            if (card != null && !wasDenied)
            {
                OpenCard(card);
            }
        }

        private void OnBoardLostMouseCapture(object sender, MouseEventArgs e)
        {
            // Losing capture mid-drag cancels the drag instead of dropping the card.
            if (drag != null)
            {
                CancelDrag();
            }

            HideDragDenied();
        }

        private void ClearPress()
        {
            pressPoint = null;
            pressedCardElement = null;
            HideDragDenied();
        }

        private void ShowDragDenied(TaskCardItem card)
        {
            if (deniedToolTip != null)
            {
                return;
            }

            // Placed at the mouse and explaining why this card can't be moved.
            deniedToolTip = new ToolTip
            {
                Content = GetEditDeniedHint(card, true),
                PlacementTarget = pressedCardElement,
                Placement = PlacementMode.Mouse
            };
            deniedToolTip.IsOpen = true;

            // Capture keeps the No cursor and the tooltip until the button is released anywhere;
            // the mouse-up then clears both through ClearPress.
            Mouse.OverrideCursor = Cursors.No;
            BoardRoot.CaptureMouse();
        }

        private void HideDragDenied()
        {
            if (deniedToolTip == null)
            {
                return;
            }

            deniedToolTip.IsOpen = false;
            deniedToolTip = null;
            // The cursor override is process-wide, so it is reset as soon as the denial ends.
            Mouse.OverrideCursor = null;

            if (BoardRoot.IsMouseCaptured)
            {
                BoardRoot.ReleaseMouseCapture();
            }
        }

        private void StartDrag(Point position)
        {
            TaskCardItem card = pressedCardElement.Item;
            // Without an adorner layer there is nothing to draw the drag on, so the press is
            // dropped.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(BoardRoot);

            if (layer == null || card == null)
            {
                ClearPress();
                return;
            }

            // The offset from the card's corner to the press point keeps the ghost under the
            // pointer where it was grabbed.
            Point cardInBoard = pressedCardElement.TranslatePoint(new Point(0, 0), BoardRoot);
            BoardColumnItem source = FindColumnOf(card);
            // Drop targets are limited to the source's cells: the card's own lane in lane mode,
            // the board columns otherwise.
            drag = new BoardDragSession(card, source, GetLaneCells(source))
            {
                Visual = new BoardDragAdorner(BoardRoot, pressedCardElement, pressPoint.Value - cardInBoard),
                Line = new BoardInsertionAdorner(BoardRoot, (Brush)FindResource("InsertionLineBrush")),
                Hint = new BoardDragHintAdorner(BoardRoot),
                BlockSubtaskCount = source != null && source.IsNestingEnabled ? taskService.GetBlockSubtaskCount(card.Task) : 0,
                IsOnlyThisCard = IsAltPressed()
            };
            // The visible descendants are dimmed along with the card.
            drag.BlockCards.AddRange(GetShownBranchCards(source, card));

            layer.Add(drag.Line);
            layer.Add(drag.Visual);
            layer.Add(drag.Hint);

            card.IsDragSource = true;

            // Capture keeps mouse moves coming while the pointer is outside the board.
            BoardRoot.CaptureMouse();
            StartAutoScroll();
            // An immediate update shows the target and line before the mouse moves again.
            UpdateDrag(position);
        }

        private void UpdateDrag(Point position)
        {
            drag.Pointer = position;
            drag.Visual.SetPointer(position);

            // Between cells the nearest one is picked; with no visible cell at all the previous
            // target stays.
            BoardColumnItem target = FindDropCellAt(position.X) ?? drag.Target;
            SetDropTarget(target);

            // Read-only targets, cards without a task and lists not loaded give no line and no
            // drop.
            ItemsControl cardsList = target == null || target.IsReadOnly || drag.Card.Task == null
                ? null
                : GetCardsList(target);

            if (cardsList == null)
            {
                // -1 makes RunMove treat a drop here as a no-op.
                drag.InsertionIndex = -1;
                drag.Line.Hide();
                UpdateBlockHint(null);
                return;
            }

            List<BoardCardSlot> slots = GetCardSlots(cardsList);
            // Turns the pointer's Y into a gap among the visible card slots, with the card count
            // as the end gap.
            int gapIndex = BoardLayout.GetDropIndex(slots, position.Y, target.Cards.Count);

            // The same placement the drop uses, on the same gap index —
            // so the line and the landing cannot disagree.
            BoardDropPlacement placement = GetDropPlacement(drag.Card, target, gapIndex);

            // The placement may adjust the gap; the adjusted value is what the drop sends on.
            drag.InsertionIndex = placement.GapIndex;
            ShowInsertionLine(cardsList, slots, placement);
            UpdateBlockHint(cardsList);
        }

        private void SetDragOnlyThisCard(bool isOnlyThisCard)
        {
            if (drag == null || drag.IsOnlyThisCard == isOnlyThisCard)
            {
                return;
            }

            drag.IsOnlyThisCard = isOnlyThisCard;
            // Redrawn at the last pointer position, since the mouse may not have moved.
            UpdateDrag(drag.Pointer);
        }

        private static bool IsAltPressed()
        {
            return (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt;
        }

        private void SetDropTarget(BoardColumnItem column)
        {
            if (ReferenceEquals(drag.Target, column))
            {
                return;
            }

            if (drag.Target != null)
            {
                drag.Target.IsDropTarget = false;
            }

            drag.Target = column;

            // A read-only cell can still be the target but is never highlighted.
            if (column != null && !column.IsReadOnly)
            {
                column.IsDropTarget = true;
            }
        }

        private void ShowInsertionLine(ItemsControl cardsList, List<BoardCardSlot> slots, BoardDropPlacement placement)
        {
            Rect bounds = GetBounds(cardsList);
            int insertionIndex = placement.GapIndex;
            // Each nesting level indents the line by 20 pixels; level 2 starts it 40 pixels in.
            double inset = placement.Level * 20;
            double y;

            // An empty list puts the line one gap below its top.
            if (slots.Count == 0)
            {
                y = bounds.Top + CardGap;
            }
            else if (insertionIndex <= slots[slots.Count - 1].Index)
            {
                // Half a gap above the first visible card at or after the gap; hidden containers
                // have no slot, so slot indices can skip.
                BoardCardSlot slot = slots.Find(candidate => candidate.Index >= insertionIndex);
                y = slot.Top - CardGap / 2;
            }
            else
            {
                // A gap past the last visible card puts the line under that card.
                BoardCardSlot last = slots[slots.Count - 1];
                y = last.Top + last.Height - CardGap / 2;
            }

            // Clamped 2 pixels inside the list, so the line never leaves it when the gap is
            // scrolled out of view.
            y = Math.Max(bounds.Top + 2, Math.Min(bounds.Bottom - 2, y));
            drag.Line.SetLine(bounds.Left + CardGap + inset, bounds.Right - CardGap - 4, y);
        }

        private void CancelDrag()
        {
            // EndDrag does nothing without a drag, and ClearPress still drops any armed press.
            EndDrag();
            ClearPress();
        }

        private BoardDragSession EndDrag()
        {
            BoardDragSession finished = drag;

            if (finished == null)
            {
                return null;
            }

            // Cleared before capture is released, so the LostMouseCapture raised by the release
            // sees no drag and doesn't cancel again.
            drag = null;
            StopAutoScroll();

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(BoardRoot);
            layer?.Remove(finished.Visual);
            layer?.Remove(finished.Line);
            layer?.Remove(finished.Hint);

            finished.Card.IsDragSource = false;
            // Block cards may have been un-dimmed by an Alt cross-column preview; every one is
            // reset here.
            foreach (TaskCardItem blockCard in finished.BlockCards)
            {
                blockCard.IsDragSource = false;
            }

            if (finished.Target != null)
            {
                finished.Target.IsDropTarget = false;
            }

            if (BoardRoot.IsMouseCaptured)
            {
                BoardRoot.ReleaseMouseCapture();
            }

            ClearPress();
            return finished;
        }

        private void RunMove(BoardDragSession finished, bool isOnlyThisCard)
        {
            // No target, or a last update that found no writable list (-1): the drop does nothing.
            if (finished == null || finished.Target == null || finished.InsertionIndex < 0)
            {
                return;
            }

            // The Alt state read at mouse-up decides the move, not the one last seen during the
            // drag.
            RunKeyAction(() => MoveCardAsync(finished.Card, finished.Target, finished.InsertionIndex, isOnlyThisCard));
        }

        /// <summary>
        /// The visible cards that travel with the dragged card: its descendants in the
        /// order they arrive, until the sibling that ends the subtree.
        /// </summary>
        private static List<TaskCardItem> GetShownBranchCards(BoardColumnItem source, TaskCardItem card)
        {
            List<TaskCardItem> branch = new List<TaskCardItem>();
            int index = source == null ? -1 : source.Cards.IndexOf(card);

            // A missing source or a card outside the entries gives no branch.
            if (index < 0 || index >= source.Entries.Count)
            {
                return branch;
            }

            // Deeper entries right after the card belong to it: with levels 1, 2, 3, 2, 1 starting
            // at the card, the next three travel and the fourth ends the branch.
            int rootLevel = source.Entries[index].Level;

            for (int next = index + 1;
                 next < source.Entries.Count && next < source.Cards.Count && source.Entries[next].Level > rootLevel;
                 next++)
            {
                branch.Add(source.Cards[next]);
            }

            return branch;
        }

        private void UpdateBlockHint(ItemsControl cardsList)
        {
            // The branch dims out the way a single dragged card does, unless Alt
            // leaves it behind on a move into another column.
            bool willMoveBlock = cardsList != null && drag.Source != null && drag.Target != null
                                 && drag.Target.ColumnId != drag.Source.ColumnId;
            bool staysBehind = willMoveBlock && drag.IsOnlyThisCard;

            foreach (TaskCardItem blockCard in drag.BlockCards)
            {
                // The block stays dimmed unless Alt leaves it behind on a move into another
                // column.
                blockCard.IsDragSource = !staysBehind;
            }

            // No subtasks in the block means no hint to show.
            if (!willMoveBlock || drag.BlockSubtaskCount == 0)
            {
                drag.Hint.Hide();
                return;
            }

            drag.Hint.Show(GetBlockHintTitle(), GetBlockHintNote(), GetVisibleBounds(cardsList), drag.Visual.Bounds);
        }

        private string GetBlockHintTitle()
        {
            // Title and note swap with Alt, so the note always names the other choice.
            return drag.IsOnlyThisCard
                ? TaskPlannerText.Get("Board.DragOnlyCardHint", "Moving only this card")
                : TaskPlannerText.Format("Board.DragWithSubtasksHint", "Moving with subtasks ({0})", drag.BlockSubtaskCount);
        }

        private string GetBlockHintNote()
        {
            return drag.IsOnlyThisCard
                ? TaskPlannerText.Format("Board.DragReleaseAltHint", "Release Alt to move it with subtasks ({0})", drag.BlockSubtaskCount)
                : TaskPlannerText.Get("Board.DragHoldAltHint", "Hold Alt to move only this card");
        }

        /// <summary>
        /// The part of a card list that is on screen. A dragged card can end above
        /// or below the lane's scroll area, and the callout belongs to that area.
        /// </summary>
        private Rect GetVisibleBounds(ItemsControl cardsList)
        {
            Rect bounds = GetBounds(cardsList);
            // In lane mode every cell scrolls inside the one lanes surface; in flat mode each
            // column has its own.
            ScrollViewer scroll = isGroupedByProject ? LanesScroll : GetCardsScroll(drag.Target);

            if (scroll == null)
            {
                return bounds;
            }

            Rect visible = Rect.Intersect(bounds, GetBounds(scroll));
            // A list scrolled fully out of view gives an empty intersection, and the full bounds
            // are used instead.
            return visible.IsEmpty ? bounds : visible;
        }

        private void StartAutoScroll()
        {
            if (autoScrollTimer == null)
            {
                // Created on first use and reused across drags; Input priority every 30 ms.
                autoScrollTimer = new DispatcherTimer(DispatcherPriority.Input) { Interval = TimeSpan.FromMilliseconds(30) };
                autoScrollTimer.Tick += AutoScrollTimer_Tick;
            }

            autoScrollTimer.Start();
        }

        private void StopAutoScroll()
        {
            autoScrollTimer?.Stop();
        }

        private void AutoScrollTimer_Tick(object sender, EventArgs e)
        {
            // A tick after the drag has ended stops the timer.
            if (drag == null)
            {
                StopAutoScroll();
                return;
            }

            Point position = drag.Pointer;

            // Grouped lanes scroll as one surface both ways.
            ScrollViewer boardScroll = isGroupedByProject ? LanesScroll : BoardScroll;
            Rect boardBounds = GetBounds(boardScroll);
            double horizontalStep = GetScrollStep(position.X, boardBounds.Left, boardBounds.Right, HorizontalScrollZone);
            if (horizontalStep != 0)
            {
                boardScroll.ScrollToHorizontalOffset(boardScroll.HorizontalOffset + horizontalStep);
            }

            // In flat mode vertical scrolling needs a target, whose own card list scrolls.
            ScrollViewer cardsScroll = isGroupedByProject ? LanesScroll : drag.Target == null ? null : GetCardsScroll(drag.Target);
            double verticalStep = cardsScroll == null
                ? 0
                : GetScrollStep(position.Y, GetBounds(cardsScroll).Top, GetBounds(cardsScroll).Bottom, VerticalScrollZone);
            if (verticalStep != 0)
            {
                cardsScroll.ScrollToVerticalOffset(cardsScroll.VerticalOffset + verticalStep);
            }

            // Scrolling moves the content under a still pointer, so the target and line are
            // computed again.
            if (horizontalStep != 0 || verticalStep != 0)
            {
                UpdateDrag(position);
            }
        }

        private static double GetScrollStep(double pointer, double start, double end, double zone)
        {
            // Areas narrower than two bands don't scroll, since the bands would overlap.
            if (end - start < zone * 2)
            {
                return 0;
            }

            // The step grows with depth into the band: with a band of 40 and a maximum of 24, a
            // pointer 10 pixels inside the left edge gives -24 × 30 / 40 = -18.
            if (pointer < start + zone)
            {
                return -MaxScrollStep * (start + zone - pointer) / zone;
            }

            // The same rule mirrored on the far edge gives a positive step.
            if (pointer > end - zone)
            {
                return MaxScrollStep * (pointer - (end - zone)) / zone;
            }

            return 0;
        }

        private BoardColumnItem FindDropCellAt(double x)
        {
            BoardColumnItem nearest = null;
            double nearestDistance = double.MaxValue;

            foreach (BoardColumnItem column in drag.Cells)
            {
                FrameworkElement list = GetCardsList(column);
                // Hidden lists, such as those in a collapsed lane, are skipped.
                if (list == null || !list.IsVisible)
                {
                    continue;
                }

                Rect bounds = GetBounds(list);
                // Only the X coordinate counts; the vertical position chooses a gap later.
                if (x >= bounds.Left && x < bounds.Right)
                {
                    return column;
                }

                // The distance to the nearer edge, so the closest cell wins when the pointer is in
                // a gap between cells.
                double distance = Math.Min(Math.Abs(x - bounds.Left), Math.Abs(x - bounds.Right));
                if (distance < nearestDistance)
                {
                    nearest = column;
                    nearestDistance = distance;
                }
            }

            return nearest;
        }

        private ScrollViewer GetCardsScroll(BoardColumnItem column)
        {
            ItemsControl list = GetCardsList(column);
            if (list == null || list.Template == null)
            {
                return null;
            }

            // The ScrollViewer named CardsScroll in the list's template; null when the template
            // has none by that name.
            return list.Template.FindName("CardsScroll", list) as ScrollViewer;
        }

        private List<BoardCardSlot> GetCardSlots(ItemsControl cardsList)
        {
            var slots = new List<BoardCardSlot>();

            for (int i = 0; i < cardsList.Items.Count; i++)
            {
                // Items without a visible container, such as virtualized ones, are skipped; each
                // slot keeps its item index.
                if (!(cardsList.ItemContainerGenerator.ContainerFromIndex(i) is FrameworkElement container) || !container.IsVisible)
                {
                    continue;
                }

                Rect bounds = GetBounds(container);
                slots.Add(new BoardCardSlot(i, bounds.Top, bounds.Height));
            }

            return slots;
        }

        private Rect GetBounds(FrameworkElement element)
        {
            // Every measurement in the drag code is in BoardRoot coordinates, the same space as
            // the pointer.
            return element.TransformToVisual(BoardRoot).TransformBounds(new Rect(element.RenderSize));
        }

        private static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            DependencyObject current = element;

            while (current != null && !(current is T))
            {
                // Visual parents where there are any, logical parents for content elements such as
                // a Run, which have no visual parent.
                current = current is Visual || current is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(current)
                    : LogicalTreeHelper.GetParent(current);
            }

            return current as T;
        }

        #endregion

        #region Keyboard navigation

        private void OnBoardKeyDown(object sender, KeyEventArgs e)
        {
            // During a drag only Escape and Alt are handled; other keys pass on.
            if (drag != null)
            {
                if (e.Key == Key.Escape)
                {
                    CancelDrag();
                    e.Handled = true;
                }
                else if (IsAltKey(e))
                {
                    // Pressing Alt mid-drag leaves the subtasks behind until Alt is released.
                    SetDragOnlyThisCard(true);
                    e.Handled = true;
                }

                return;
            }

            // Keys typed into text boxes belong to them.
            if (context == null || e.OriginalSource is TextBoxBase)
            {
                return;
            }

            // Alt-combinations arrive as Key.System; the real key is in SystemKey.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            ModifierKeys modifiers = Keyboard.Modifiers;

            // Exactly Ctrl goes to HandleControlKey; Ctrl+Shift+Up goes to HandlePlainKey, which
            // refuses every modifier but Shift with F10.
            e.Handled = modifiers == ModifierKeys.Control ? HandleControlKey(key) : HandlePlainKey(key, modifiers);
        }

        private void OnBoardKeyUp(object sender, KeyEventArgs e)
        {
            // An Alt release counts only during a drag or right after a drop made with Alt held.
            if (!IsAltKey(e) || (drag == null && !isAltReleaseSuppressed))
            {
                return;
            }

            // Releasing Alt returns the drag to moving the card with its subtasks.
            // After a drop the same release belongs to no drag and is swallowed here.
            isAltReleaseSuppressed = false;
            // Does nothing without a drag, so after a drop the release is only swallowed.
            SetDragOnlyThisCard(false);
            e.Handled = true;
        }

        private static bool IsAltKey(KeyEventArgs e)
        {
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            return key == Key.LeftAlt || key == Key.RightAlt;
        }

        private bool HandlePlainKey(Key key, ModifierKeys modifiers)
        {
            // Shift+F10 is the keyboard twin of right-click — both open the same menu.
            if (modifiers == ModifierKeys.Shift && key == Key.F10)
            {
                return OpenSelectedCardMenu();
            }

            // Any other modifier leaves the key unhandled, so it can reach the rest of the window.
            if (modifiers != ModifierKeys.None)
            {
                return false;
            }

            // Read once; each branch then acts on the same card.
            TaskCardItem selected = GetSelectedCard();
            switch (key)
            {
                case Key.Up:
                    return MoveSelection(0, -1);
                case Key.Down:
                    return MoveSelection(0, 1);
                case Key.Left:
                    return MoveSelection(-1, 0);
                case Key.Right:
                    return MoveSelection(1, 0);
                case Key.Enter:
                    // OpenCard ignores null; the key is handled only when a card was selected.
                    OpenCard(selected);
                    return selected != null;
                case Key.Delete:
                    return DeleteSelectedCard(selected);
                case Key.Space:
                    RunKeyAction(() => ToggleTimerAsync(selected));
                    return selected != null;
                case Key.N:
                    // N is always consumed, even when CreateTask then refuses for lack of
                    // permission.
                    CreateTaskInColumn(GetFocusedColumnId());
                    return true;
                case Key.Apps:
                    return OpenSelectedCardMenu();
                case Key.Escape:
                    // Clears the selection; the key is consumed only if something was selected.
                    SelectCard(null, false);
                    return selected != null;
                default:
                    return false;
            }
        }

        private bool HandleControlKey(Key key)
        {
            TaskCardItem selected = GetSelectedCard();
            bool isMove = key == Key.Left || key == Key.Right || key == Key.Up || key == Key.Down;

            // Ctrl with anything but an arrow, or with nothing selected, stays unhandled.
            if (selected == null || !isMove)
            {
                return false;
            }

            // A card the user can't edit gets a hint, and the key is still consumed.
            if (!selected.CanEdit)
            {
                ShowCardHint(selected, GetEditDeniedHint(selected, true));
                return true;
            }

            switch (key)
            {
                case Key.Left:
                    RunKeyAction(() => MoveCardToNeighborColumnAsync(selected, -1));
                    return true;
                case Key.Right:
                    RunKeyAction(() => MoveCardToNeighborColumnAsync(selected, 1));
                    return true;
                case Key.Up:
                    RunKeyAction(() => MoveCardByOffsetAsync(selected, -1));
                    return true;
                // Only Down reaches here, since the non-arrow keys returned above.
                default:
                    RunKeyAction(() => MoveCardByOffsetAsync(selected, 1));
                    return true;
            }
        }

        private bool DeleteSelectedCard(TaskCardItem selected)
        {
            if (selected == null)
            {
                return false;
            }

            // Deleting still asks for confirmation inside DeleteCardAsync; the hint path asks
            // nothing.
            if (selected.CanEdit)
            {
                RunKeyAction(() => DeleteCardAsync(selected));
            }
            else
            {
                ShowCardHint(selected, GetEditDeniedHint(selected, false));
            }

            return true;
        }

        /// <summary>
        /// Explains a denied key command. No delete dialog is shown — the
        /// card is not changed and no question is asked.
        /// </summary>
        private void ShowCardHint(TaskCardItem card, string hint)
        {
            // One hint at a time: a new one closes the last.
            HideCardHint();

            // The container is missing when the card isn't realized, and then no hint is shown.
            UIElement element = GetCardsList(FindColumnOf(card))?.ItemContainerGenerator
                .ContainerFromItem(card) as UIElement;

            if (element == null || string.IsNullOrEmpty(hint))
            {
                return;
            }

            hintToolTip = new ToolTip
            {
                Content = hint,
                PlacementTarget = element,
                Placement = PlacementMode.Bottom
            };
            hintToolTip.IsOpen = true;

            if (hintTimer == null)
            {
                hintTimer = new DispatcherTimer { Interval = HintDuration };
                hintTimer.Tick += (s, args) => HideCardHint();
            }

            // HideCardHint stopped the timer above, so each hint gets the full HintDuration.
            hintTimer.Start();
        }

        private void HideCardHint()
        {
            hintTimer?.Stop();

            if (hintToolTip != null)
            {
                hintToolTip.IsOpen = false;
            }

            // The field is dropped even when no tooltip was open, so the next hint starts clean.
            hintToolTip = null;
        }

        private void OnBoardMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer cardsScroll = FindAncestor<ScrollViewer>(e.OriginalSource as DependencyObject);
            // Over a card list that can scroll vertically the wheel belongs to that list unless
            // Shift is held; anywhere else it scrolls the board sideways.
            bool overCards = cardsScroll != null && !ReferenceEquals(cardsScroll, BoardScroll)
                             && cardsScroll.ScrollableHeight > 0;

            if (overCards && Keyboard.Modifiers != ModifierKeys.Shift)
            {
                return;
            }

            // A wheel-up Delta of 120 moves the board 120 pixels to the left.
            BoardScroll.ScrollToHorizontalOffset(BoardScroll.HorizontalOffset - e.Delta);
            e.Handled = true;
        }

        private bool MoveSelection(int columnOffset, int rowOffset)
        {
            TaskCardItem current = GetSelectedCard();
            BoardColumnItem column = FindColumnOf(current);

            // With nothing selected, any arrow selects the first shown card.
            if (current == null || column == null)
            {
                return SelectFirstCard();
            }

            int row = column.Cards.IndexOf(current);

            if (rowOffset != 0)
            {
                return MoveSelectionVertically(column, row, rowOffset);
            }

            IReadOnlyList<BoardColumnItem> cells = GetLaneCells(column);
            // Empty columns are skipped, so Left and Right land on the nearest column that has
            // cards.
            BoardColumnItem target = FindNonEmptyColumn(cells, IndexOf(cells, column), columnOffset);

            if (target != null)
            {
                // The row is kept and clamped: row 5 into a column of 3 cards picks index 2.
                SelectCard(target.Cards[Math.Min(row, target.Cards.Count - 1)], true);
            }

            // Consumed even at the board's edge, so the arrow doesn't move focus out of the board.
            return true;
        }

        /// <summary>
        /// Up/Down walk the cards of the focused cell and then cross the lane
        /// boundary into the neighbouring lane.
        /// </summary>
        private bool MoveSelectionVertically(BoardColumnItem column, int row, int offset)
        {
            int inCell = row + offset;
            if (inCell >= 0 && inCell < column.Cards.Count)
            {
                SelectCard(column.Cards[inCell], true);
                return true;
            }

            // In flat mode GetLane is null, so moving past the end of a column does nothing.
            BoardColumnItem neighbor = FindNeighborLaneCell(column, offset);

            if (neighbor != null)
            {
                // Climbing lands on the neighbor's last card, descending on its first.
                SelectCard(offset < 0 ? neighbor.Cards[neighbor.Cards.Count - 1] : neighbor.Cards[0], true);
            }

            return true;
        }

        private static BoardColumnItem FindNonEmptyColumn(IReadOnlyList<BoardColumnItem> columns, int fromIndex, int direction)
        {
            // Walks outward from the start index; -1 as a start makes a rightward walk begin at
            // index 0 and a leftward one stop at once.
            for (int index = fromIndex + direction; index >= 0 && index < columns.Count; index += direction)
            {
                if (columns[index].Cards.Count > 0)
                {
                    return columns[index];
                }
            }

            return null;
        }

        private static int IndexOf(IReadOnlyList<BoardColumnItem> columns, BoardColumnItem column)
        {
            for (int index = 0; index < columns.Count; index++)
            {
                // Reference comparison, matching how cells are kept and found elsewhere.
                if (ReferenceEquals(columns[index], column))
                {
                    return index;
                }
            }

            return -1;
        }

        private bool SelectFirstCard()
        {
            // Cards in collapsed lanes are skipped, so the first selection is always one the user
            // can see.
            BoardColumnItem column = GetAllCells().FirstOrDefault(item => item.Cards.Count > 0 && IsCellShown(item));

            if (column == null)
            {
                return false;
            }

            SelectCard(column.Cards[0], true);
            return true;
        }

        private void BringCardIntoView(TaskCardItem card)
        {
            BoardColumnItem column = FindColumnOf(card);
            if (column == null)
            {
                return;
            }

            // In lane mode every cell lives on the one lanes surface, so there is no column
            // container to scroll to first.
            if (!isGroupedByProject)
            {
                // Bring the column into the viewport first; its cards are looked up afterwards.
                if (!(ColumnsList.ItemContainerGenerator.ContainerFromItem(column) is FrameworkElement columnElement))
                {
                    return;
                }

                columnElement.BringIntoView();
            }

            // A virtualized card exists only once scrolled to — the panel brings its
            // index into view before the container itself is asked to.
            ItemsControl cell = GetCardsList(column);
            VirtualizingStackPanel panel = cell == null ? null : FindDescendant<VirtualizingStackPanel>(cell);
            int index = column.Cards.IndexOf(card);

            if (panel != null && index >= 0)
            {
                // Scrolls the virtualizing panel to the index, which creates the container the
                // next line asks for.
                panel.BringIndexIntoViewPublic(index);
            }

            (cell?.ItemContainerGenerator.ContainerFromItem(card) as FrameworkElement)?.BringIntoView();
        }

        private static T FindDescendant<T>(DependencyObject root) where T : DependencyObject
        {
            // Depth first over the visual tree; the first match wins.
            for (int index = 0; index < VisualTreeHelper.GetChildrenCount(root); index++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, index);
                T found = child as T ?? FindDescendant<T>(child);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Right-button mouse-up: pressing selects, releasing opens the menu.
        /// </summary>
        private void OnBoardRightMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A right-click during a drag is ignored.
            if (drag != null)
            {
                return;
            }

            TaskCard cardElement = FindAncestor<TaskCard>(e.OriginalSource as DependencyObject);
            if (cardElement == null || cardElement.Item == null)
            {
                return;
            }

            Focus();
            SelectCard(cardElement.Item, false);
            ShowCardMenu(cardElement.Item, cardElement, PlacementMode.MousePoint);
            e.Handled = true;
        }

        /// <summary>
        /// Shift+F10 / Menu key. The menu opens next to the selected card.
        /// </summary>
        private bool OpenSelectedCardMenu()
        {
            TaskCardItem selected = GetSelectedCard();
            if (selected == null)
            {
                return false;
            }

            // Scrolled into view first, so its container exists to anchor the menu.
            BringCardIntoView(selected);

            UIElement anchor = GetCardsList(FindColumnOf(selected))?.ItemContainerGenerator.ContainerFromItem(selected) as UIElement
                               ?? this;
            ShowCardMenu(selected, anchor, PlacementMode.Bottom);
            return true;
        }

        private void ShowCardMenu(TaskCardItem card, UIElement target, PlacementMode placement)
        {
            // A new menu per opening, so enablement and checks reflect the card as it is now.
            ContextMenu menu = CreateCardMenu(card);
            menu.PlacementTarget = target;
            menu.Placement = placement;
            menu.IsOpen = true;
        }

        private ContextMenu CreateCardMenu(TaskCardItem card)
        {
            var menu = new ContextMenu();

            // Gesture strings are display text only; the keys themselves are handled in
            // OnBoardKeyDown.
            menu.Items.Add(CreateItem(TaskPlannerText.Get("Board.MenuOpen", "Open"), "Enter", true, null, () => OpenCard(card)));
            menu.Items.Add(CreateTimerItem(card));

            // Hidden rather than disabled for tasks that can't have subtasks.
            if (card.Task != null && card.Task.CanHaveSubtasks)
            {
                menu.Items.Add(CreateAddSubtaskItem(card));
            }

            menu.Items.Add(new Separator());
            AddMoveToItems(menu, card);
            // Move up and down are enabled only when the card is editable and a gap exists in that
            // direction.
            menu.Items.Add(CreateItem(TaskPlannerText.Get("Board.MenuMoveUp", "Move up"), "Ctrl+Up",
                card.CanEdit && CanMoveByOffset(card, -1), GetEditDeniedHint(card, true),
                () => RunKeyAction(() => MoveCardByOffsetAsync(card, -1))));
            menu.Items.Add(CreateItem(TaskPlannerText.Get("Board.MenuMoveDown", "Move down"), "Ctrl+Down",
                card.CanEdit && CanMoveByOffset(card, 1), GetEditDeniedHint(card, true),
                () => RunKeyAction(() => MoveCardByOffsetAsync(card, 1))));
            menu.Items.Add(CreateAssignItem(card));

            menu.Items.Add(new Separator());
            MenuItem deleteItem = CreateItem(TaskPlannerText.Get("Board.MenuDelete", "Delete"), "Del",
                card.CanEdit, GetEditDeniedHint(card, false), () => RunKeyAction(() => DeleteCardAsync(card)));
            // The icon follows the same enabled state as the item.
            deleteItem.Icon = CreateDeleteIcon(card.CanEdit);
            menu.Items.Add(deleteItem);

            return menu;
        }

        private MenuItem CreateTimerItem(TaskCardItem card)
        {
            // Without a service the header offers to start the timer.
            string header = taskService != null && taskService.IsTimerRunningForMe(card.Task)
                ? TaskPlannerText.Get("Board.MenuStopTimer", "Stop timer")
                : TaskPlannerText.Get("Board.MenuStartTimer", "Start timer");

            return CreateItem(header, "Space", true, null, () => RunKeyAction(() => ToggleTimerAsync(card)));
        }

        /// <summary>
        /// Disabled, not hidden, for any role that may not create tasks — matching
        /// the board's "+" buttons, which show for everyone and are muted.
        /// </summary>
        private MenuItem CreateAddSubtaskItem(TaskCardItem card)
        {
            // Context is set whenever a card menu can open, since cards exist only while attached.
            bool canCreate = TaskPlannerPermissions.CanCreateTask(context.Role, context.AssignmentPolicy);
            return CreateItem(TaskPlannerText.Get("Board.MenuAddSubtask", "Add subtask"), null,
                canCreate, TaskPlannerText.Get("Command.CreateDeniedHint", "Only the owner and managers can create tasks in this business."),
                () => CreateSubtask(card));
        }

        private void AddMoveToItems(ContextMenu menu, TaskCardItem card)
        {
            // Zero for a flat source column, which leaves only the plain "Move to" item.
            int blockCount = GetBlockSubtaskCount(card);

            MenuItem moveTo = CreateMoveToItem(card, TaskPlannerText.Get("Board.MenuMoveTo", "Move to"), false);
            // The subtask tooltip is added only where the item can be used.
            if (blockCount > 0 && moveTo.IsEnabled)
            {
                moveTo.ToolTip = TaskPlannerText.Format("Board.MenuMoveWithSubtasksToolTip",
                    "Moves the card together with its subtasks ({0})", blockCount);
            }

            menu.Items.Add(moveTo);

            // "This card only" lives here, beside "Move to" — one level away from the
            // keyboard default above, which is always the whole block.
            if (blockCount == 0)
            {
                return;
            }

            menu.Items.Add(CreateMoveToItem(card,
                TaskPlannerText.Get("Board.MenuMoveOnlyCardTo", "Move only this card to"), true));
        }

        private MenuItem CreateMoveToItem(TaskCardItem card, string header, bool isOnlyThisCard)
        {
            BoardColumnItem current = FindColumnOf(card);
            // Only writable cells of the card's own lane (or the board columns) are offered.
            List<BoardColumnItem> cells = GetLaneCells(current).Where(column => !column.IsReadOnly).ToList();
            // At least two writable cells are needed, so there is somewhere else to go.
            MenuItem menuItem = CreateItem(header, null, card.CanEdit && cells.Count > 1, GetEditDeniedHint(card, true), null);

            foreach (BoardColumnItem column in cells)
            {
                BoardColumnItem target = column;
                // The current column is shown checked but disabled.
                MenuItem item = CreateItem(column.Name, null, !ReferenceEquals(column, current), null, () => RunKeyAction(() => MoveCardToColumnAsync(card, target, isOnlyThisCard)));
                item.IsChecked = ReferenceEquals(column, current);
                menuItem.Items.Add(item);
            }

            return menuItem;
        }

        private MenuItem CreateAssignItem(TaskCardItem card)
        {
            bool canAssign = TaskPlannerPermissions.CanChangeAssignee(card.Task, context.CurrentUserId,
                context.Role, context.AssignmentPolicy);
            // A card the user can't edit explains that; otherwise the denial comes from the
            // assignment policy.
            string denyHint = !card.CanEdit
                ? GetEditDeniedHint(card, false)
                : TaskPlannerText.Get("Board.AssignDeniedHint", "Only the owner and managers can change the assignee in this business");
            MenuItem menuItem = CreateItem(TaskPlannerText.Get("Board.MenuAssignTo", "Assign to"), null,
                canAssign, denyHint, null);

            // A disabled item gets no submenu.
            if (!canAssign)
            {
                return menuItem;
            }

            // "Unassigned" comes first, and only where the role and policy allow a task without
            // assignee.
            if (TaskPlannerPermissions.CanLeaveUnassigned(context.Role, context.AssignmentPolicy))
            {
                menuItem.Items.Add(CreateAssigneeItem(card, null, TaskPlannerText.Get("Filter.Unassigned", "Unassigned")));
            }

            foreach (TaskPlannerMember member in TaskPlannerPermissions.GetAssignableMembers(
                         context.Workspace.Members, context.CurrentUserId, context.Role, context.AssignmentPolicy))
            {
                menuItem.Items.Add(CreateAssigneeItem(card, member.UserId, member.DisplayName));
            }

            return menuItem;
        }

        private MenuItem CreateAssigneeItem(TaskCardItem card, int? userId, string name)
        {
            MenuItem item = CreateItem(name, null, true, null, () => RunKeyAction(() => AssignCardAsync(card, userId)));
            // Null matches the unassigned entry, so it is checked on an unassigned task.
            item.IsChecked = card.Task != null && card.Task.AssigneeUserId == userId;
            return item;
        }

        private static MenuItem CreateItem(string header, string gesture, bool isEnabled, string disabledHint, Action click)
        {
            MenuItem item = CalendarVisuals.CreateMenuItem(header, isEnabled, disabledHint, click);
            // A null gesture becomes an empty string, so no shortcut text shows.
            item.InputGestureText = gesture ?? "";
            return item;
        }

        /// <summary>
        /// Trash can, colored per value rather than per theme because it stands for
        /// the destructive command itself.
        /// </summary>
        private static UIElement CreateDeleteIcon(bool isEnabled)
        {
            // Stretch None draws the geometry at its own coordinates inside the 14 by 14 box.
            return new Path
            {
                Data = Geometry.Parse(DeleteIconData),
                Stroke = TaskCardItem.GetBrush(isEnabled ? DeleteIconColor : DisabledMenuIconColor, 1),
                StrokeThickness = 1.3,
                Width = 14,
                Height = 14,
                Stretch = Stretch.None
            };
        }

        #endregion

        #region Lanes

        /// <summary>
        /// Applies the saved grouping mode.
        /// </summary>
        private void ApplyGroupingMode()
        {
            // The saved preference is read at every render.
            bool shouldGroup = BoardGroupingPreference.IsGroupedByProject();

            if (shouldGroup != isGroupedByProject)
            {
                // Switching mode cancels a drag, whose cells belong to the old mode.
                CancelDrag();
                isGroupedByProject = shouldGroup;

                // Leaving lane mode drops all lane items; entering it keeps the column items,
                // which SyncColumn then empties into headers.
                if (!shouldGroup)
                {
                    ClearLanes();
                }
            }

            // Visibility is set on every pass, not only on a mode change.
            BoardScroll.Visibility = shouldGroup ? Visibility.Collapsed : Visibility.Visible;
            LanesRoot.Visibility = shouldGroup ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BoardGroupingPreference_Changed(object sender, EventArgs e)
        {
            ScheduleRender();
        }

        /// <summary>
        /// Lane mode: a header strip of columns, then one shared scroll surface with a
        /// row per project — each row a lane of cells, one per board column.
        /// </summary>
        private void RenderLanes(List<BoardColumnLayout> layout, bool canCreate, TaskCardEnvironment environment)
        {
            TaskPlannerWorkspace workspace = context.Workspace;
            // Lanes are built from the filtered layout, so they hold only tasks that match the
            // filter.
            List<BoardLane> lanes = BoardLaneLayout.Build(layout, workspace.Tasks);

            // Working-now badges: one grouping pass, not one scan per card.
            Dictionary<int, List<ralroto.Models.TaskPlanner.TaskPlannerActivity>> workingNow =
                BoardLaneLayout.GetActivitiesByLane(workspace.Tasks, workspace.Activities);

            List<BoardLaneItem> laneOrder = lanes.Select(lane => SyncLane(lane, canCreate, environment, workingNow)).ToList();
            BoardLayout.SyncItems(laneItems, laneOrder);

            // Lane items for projects gone from the layout are dropped; card items are pruned
            // separately by RemoveStaleItems.
            RemoveStaleLanes(lanes);
            // Lanes may have appeared or vanished, so the collapse-all button is refreshed.
            UpdateCollapseAllLanesButton();
        }

        private BoardLaneItem SyncLane(BoardLane lane, bool canCreate, TaskCardEnvironment environment,
                                       Dictionary<int, List<ralroto.Models.TaskPlanner.TaskPlannerActivity>> workingNow)
        {
            if (!lanesById.TryGetValue(lane.LaneId, out BoardLaneItem item))
            {
                item = new BoardLaneItem(lane.LaneId);
                lanesById[lane.LaneId] = item;
            }

            // The avatar strip lists the project's people through the environment's lookup; the
            // lane id is the project id.
            IReadOnlyList<int> projectPeople = environment.GetProjectPeople?.Invoke(lane.LaneId);
            item.Update(lane, PlannerAvatarStrip.Create(projectPeople, environment.FindMember), canCreate);

            workingNow.TryGetValue(lane.LaneId, out List<ralroto.Models.TaskPlanner.TaskPlannerActivity> working);
            item.SetWorkingNow(working, environment.FindMember);
            // Collapse state comes from the static set, so it survives re-renders and new views.
            item.SetCollapsed(collapsedLaneIds.Contains(lane.LaneId));

            List<BoardColumnItem> cells = lane.Columns
                .Select(column => SyncLaneCell(lane.LaneId, column, canCreate, environment))
                .ToList();
            BoardLayout.SyncItems(item.Columns, cells);

            return item;
        }

        private BoardColumnItem SyncLaneCell(int laneId, BoardColumnLayout layout, bool canCreate, TaskCardEnvironment environment)
        {
            if (!laneCellsByKey.TryGetValue((laneId, layout.ColumnId), out BoardColumnItem cell))
            {
                // The lane id marks this as a lane cell, which GetLaneCells and GetLane rely on.
                cell = new BoardColumnItem(layout.ColumnId, laneId);
                laneCellsByKey[(laneId, layout.ColumnId)] = cell;
            }

            // Lane cells get full cards through the same FillColumn as flat columns.
            FillColumn(cell, layout, canCreate, environment);
            return cell;
        }

        private void RemoveStaleLanes(List<BoardLane> lanes)
        {
            HashSet<int> laneIds = new HashSet<int>(lanes.Select(lane => lane.LaneId));
            // Cell keys are (lane id, column id) pairs, matching laneCellsByKey.
            HashSet<(int, int)> cellKeys = new HashSet<(int, int)>(
                lanes.SelectMany(lane => lane.Columns.Select(column => (lane.LaneId, column.ColumnId))));

            foreach (int id in lanesById.Keys.Where(id => !laneIds.Contains(id)).ToList())
            {
                lanesById.Remove(id);
            }

            foreach ((int, int) key in laneCellsByKey.Keys.Where(key => !cellKeys.Contains(key)).ToList())
            {
                laneCellsByKey.Remove(key);
            }
        }

        private void ClearLanes()
        {
            // Lists in cardsLists are removed as their controls unload, not here.
            laneItems.Clear();
            lanesById.Clear();
            laneCellsByKey.Clear();
        }

        private IEnumerable<BoardColumnItem> GetAllCells()
        {
            // Lane mode yields every cell of every lane, in lane order.
            return isGroupedByProject ? laneItems.SelectMany(lane => lane.Columns) : columnItems;
        }

        /// <summary>
        /// Per-lane column cells, so drag targeting, drop indices and arrow
        /// navigation work inside a lane exactly as they did in the flat modes.
        /// </summary>
        private IReadOnlyList<BoardColumnItem> GetLaneCells(BoardColumnItem cell)
        {
            // Flat columns and header items, which have no lane id, use the board's column list.
            if (cell == null || !cell.LaneId.HasValue)
            {
                return columnItems;
            }

            BoardLaneItem lane = GetLane(cell);
            // A lane no longer cached gives an empty array, so moves and navigation find nothing
            // to step to.
            return lane != null ? (IReadOnlyList<BoardColumnItem>)lane.Columns : new BoardColumnItem[0];
        }

        private BoardLaneItem GetLane(BoardColumnItem cell)
        {
            return cell != null && cell.LaneId.HasValue && lanesById.TryGetValue(cell.LaneId.Value, out BoardLaneItem lane)
                ? lane
                : null;
        }

        /// <summary>
        /// A cell is shown unless its lane is collapsed.
        /// </summary>
        private bool IsCellShown(BoardColumnItem cell)
        {
            BoardLaneItem lane = GetLane(cell);
            return lane == null || !lane.IsCollapsed;
        }

        /// <summary>
        /// The nearest lane that is not collapsed and still has the same
        /// column with cards — collapsed lanes are walked over.
        /// </summary>
        private BoardColumnItem FindNeighborLaneCell(BoardColumnItem cell, int direction)
        {
            BoardLaneItem lane = GetLane(cell);
            if (lane == null)
            {
                return null;
            }

            // Walks lanes in display order, skipping collapsed ones: from the third lane going up,
            // a collapsed second lane is passed over and the first is checked.
            for (int index = laneItems.IndexOf(lane) + direction; index >= 0 && index < laneItems.Count; index += direction)
            {
                if (laneItems[index].IsCollapsed)
                {
                    continue;
                }

                // The same board column in the neighbouring lane, matched by column id.
                BoardColumnItem candidate = laneItems[index].Columns
                    .FirstOrDefault(item => item.ColumnId == cell.ColumnId);

                if (candidate != null && candidate.Cards.Count > 0)
                {
                    return candidate;
                }
            }

            return null;
        }

        private ItemsControl GetCardsList(BoardColumnItem cell)
        {
            return cell != null && cardsLists.TryGetValue(cell, out ItemsControl list) ? list : null;
        }

        private void CardsList_Loaded(object sender, RoutedEventArgs e)
        {
            // Registered from the cards list template; a reloaded list for the same item replaces
            // the earlier one.
            if (sender is ItemsControl list && list.DataContext is BoardColumnItem column)
            {
                cardsLists[column] = list;
            }
        }

        private void CardsList_Unloaded(object sender, RoutedEventArgs e)
        {
            // Matched by the list instance; ToList snapshots the keys before removal.
            foreach (BoardColumnItem column in cardsLists.Where(pair => pair.Value == sender).Select(pair => pair.Key).ToList())
            {
                cardsLists.Remove(column);
            }
        }

        private void LaneCollapseButton_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is BoardLaneItem lane)
            {
                SetLaneCollapsed(lane, !lane.IsCollapsed);
            }
        }

        private void SetLaneCollapsed(BoardLaneItem lane, bool isCollapsed)
        {
            // Recorded in the static set, so the state outlives this render and this view.
            if (isCollapsed)
            {
                collapsedLaneIds.Add(lane.LaneId);
            }
            else
            {
                collapsedLaneIds.Remove(lane.LaneId);
            }

            lane.SetCollapsed(isCollapsed);

            // A lane hidden under a collapse must not keep the selection, or the
            // keyboard would navigate into a region the user cannot see.
            if (isCollapsed && ReferenceEquals(GetLane(FindColumnOf(GetSelectedCard())), lane))
            {
                SelectCard(null, false);
            }

            UpdateCollapseAllLanesButton();
        }

        /// <summary>
        /// If any lane is open the click closes them all; otherwise it opens
        /// them all — the command always does the same thing it promises.
        /// </summary>
        private void CollapseAllLanesButton_Click(object sender, RoutedEventArgs e)
        {
            // One open lane is enough to make the click collapse them all.
            bool collapseAll = laneItems.Any(lane => !lane.IsCollapsed);

            // A snapshot, since SetLaneCollapsed can change the selection while looping.
            foreach (BoardLaneItem lane in laneItems.ToList())
            {
                SetLaneCollapsed(lane, collapseAll);
            }
        }

        private void UpdateCollapseAllLanesButton()
        {
            // With no lanes, allCollapsed is false and the button is disabled below.
            bool allCollapsed = laneItems.Count > 0 && laneItems.All(lane => lane.IsCollapsed);
            string toolTip = allCollapsed
                ? TaskPlannerText.Get("Board.ExpandAllLanesToolTip", "Expand all projects")
                : TaskPlannerText.Get("Board.CollapseAllLanesToolTip", "Collapse all projects");

            CollapseAllLanesButton.ToolTip = toolTip;
            // The automation name matches the tooltip, so screen readers announce the same action.
            AutomationProperties.SetName(CollapseAllLanesButton, toolTip);
            CollapseAllLanesButton.IsEnabled = laneItems.Count > 0;
            // The glyph turns a quarter to the left when everything is collapsed.
            CollapseAllLanesGlyph.RenderTransform = allCollapsed ? new RotateTransform(-90) : Transform.Identity;
        }

        private void LaneTitle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Lanes without a project have nothing to open.
            if ((sender as FrameworkElement)?.DataContext is BoardLaneItem lane && context != null && lane.Project != null)
            {
                e.Handled = true;
                TaskEditorDialog.ShowEdit(GetOwnerWindow(), context, lane.Project.Id);
            }
        }

        private void LaneAddTaskButton_Click(object sender, RoutedEventArgs e)
        {
            BoardLaneItem lane = (sender as FrameworkElement)?.DataContext as BoardLaneItem;

            if (context == null || lane == null)
            {
                return;
            }

            // Opened first, so the new card can be selected and shown.
            SetLaneCollapsed(lane, false);

            TaskEditorDefaults defaults = ((ITaskPlannerSubview)this).GetNewTaskDefaults();
            // The focused column may be read-only right now — the first writable
            // one is where the task actually lands, and the parent is the project.
            defaults.ColumnId = columnItems.FirstOrDefault(column => !column.IsReadOnly)?.ColumnId;
            // Lane id 0 gets no parent; any other lane id becomes the parent.
            defaults.ParentId = lane.LaneId != 0 ? (int?)lane.LaneId : null;

            CreateTask(defaults);
        }

        private void ExpandLaneOf(TaskCardItem card)
        {
            BoardLaneItem lane = GetLane(FindColumnOf(card));

            // An open lane or a flat column is left as is.
            if (lane != null && lane.IsCollapsed)
            {
                SetLaneCollapsed(lane, false);
            }
        }

        /// <summary>
        /// The column headers follow the lanes sideways.
        /// </summary>
        private void LanesScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // ScrollChanged bubbles up from the cell scroll viewers inside the lanes; only the
            // lanes surface itself drives the headers.
            if (!ReferenceEquals(e.OriginalSource, LanesScroll))
            {
                return;
            }

            LaneHeaderScroll.ScrollToHorizontalOffset(LanesScroll.HorizontalOffset);
        }

        private void OnLanesMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Without Shift the wheel keeps its normal vertical scrolling.
            if (Keyboard.Modifiers != ModifierKeys.Shift)
            {
                return;
            }

            LanesScroll.ScrollToHorizontalOffset(LanesScroll.HorizontalOffset - e.Delta);
            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// State of one drag, created in StartDrag and handed back by EndDrag; the drop reads
        /// Target and InsertionIndex after the field has been cleared.
        /// </summary>
        private sealed class BoardDragSession
        {
            public BoardDragSession(TaskCardItem card, BoardColumnItem source, IReadOnlyList<BoardColumnItem> cells)
            {
                Card = card;
                Source = source;
                // A null cell list becomes empty, so FindDropCellAt finds no target.
                Cells = cells ?? new BoardColumnItem[0];
            }

            public List<TaskCardItem> BlockCards { get; } = new List<TaskCardItem>();

            /// <summary>
            /// Stays -1 until an update finds a writable list to drop into.
            /// </summary>
            public int InsertionIndex { get; set; } = -1;

            public TaskCardItem Card { get; }

            public BoardColumnItem Source { get; }

            public IReadOnlyList<BoardColumnItem> Cells { get; }

            /// <summary>
            /// Zero when the source column is flat, which keeps the block hint hidden.
            /// </summary>
            public int BlockSubtaskCount { get; set; }

            public bool IsOnlyThisCard { get; set; }

            public BoardDragAdorner Visual { get; set; }

            public BoardInsertionAdorner Line { get; set; }

            public BoardDragHintAdorner Hint { get; set; }

            public BoardColumnItem Target { get; set; }

            /// <summary>
            /// Last pointer position, reused by auto-scroll ticks and Alt toggles when the mouse
            /// hasn't moved.
            /// </summary>
            public Point Pointer { get; set; }
        }
    }
}
