/*
 * Shows a paged, filterable list of planner change history and opens the related task or view when
 * an entry is clicked or activated with Enter. Pages come from the context's API using a "before
 * id" cursor: a reload replaces the list with the first page, and "Load more" appends the next
 * page. Each load takes a new version number, so a response that arrives after a newer load has
 * started, or after the context changed, is dropped. Live "planner.changed" events are debounced
 * through a one-second timer while the view is visible, and otherwise mark a reload as pending for
 * the next OnShown. The isUpdatingFilters flag stops picker changes made in code from starting
 * extra reloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ralroto.Models.TaskPlanner;
using ralroto.Services.Localization;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    /// <summary>
    /// Polnaya istoriya izmeneniy s filtrami, kursorom i obnovleniem v realnom
    /// vremeni. Klik po zapisi otkryvaet zadachu ili sootvetstvuyushchiy vid;
    /// ustarevshiy otvet zagruzki stranicy otbrasyvaetsya.
    /// </summary>
    public partial class TaskHistoryView : UserControl, ITaskPlannerSubview
    {
        /// <summary>
        /// Number of entries requested per page, and also the limit above which live reloads are
        /// skipped so that pages the user appended are kept.
        /// </summary>
        private const int PageSize = 50;

        /// <summary>
        /// Frozen brush shared by every entry whose actor is missing or is not found among the
        /// workspace members.
        /// </summary>
        private static readonly Brush SystemActorBrush = TaskPlannerBrushes.CreateFrozenBrush("#64748B");

        /// <summary>
        /// Choices for the entity type picker, in display order; the leading null is the "all
        /// changes" choice, which clearing the filters selects as index 0.
        /// </summary>
        private static readonly string[] FilterEntityTypes = new string[]
        {
            null,
            "task",
            "work_log",
            "vacation",
            "column",
            "message",
            "settings",
            "schedule",
            "module"
        };

        private readonly ObservableCollection<HistoryListItem> entries = new ObservableCollection<HistoryListItem>();
        private readonly DispatcherTimer liveReloadTimer;
        private TaskPlannerContext context;
        /// <summary>
        /// Cursor for the next older page as returned by the server; null means no further page,
        /// which hides the "Load more" button.
        /// </summary>
        private int? nextBeforeId;
        /// <summary>
        /// Incremented by each load and by DetachContext; a load compares its own number with this
        /// value after the await to detect that it is stale.
        /// </summary>
        private int loadVersion;
        private bool isLoading;
        private bool isUpdatingFilters;
        /// <summary>
        /// Starts true so the first OnShown after construction loads the history.
        /// </summary>
        private bool isReloadPending = true;
        /// <summary>
        /// Restricts the query to one record id within the selected entity type; shown to the user
        /// as a removable chip.
        /// </summary>
        private int? entityIdFilter;

        public TaskHistoryView()
        {
            InitializeComponent();
            HistoryList.ItemsSource = entries;
            // The timer is only started by live events and is stopped on its first tick, so it
            // acts as a one-shot debounce.
            liveReloadTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            liveReloadTimer.Tick += LiveReloadTimer_Tick;
            ApplyLocalization();
        }

        void ITaskPlannerSubview.Attach(TaskPlannerContext newContext)
        {
            // Unsubscribes from any previous context and clears its entries before the new one is
            // stored.
            DetachContext();
            context = newContext;
            if (context == null)
            {
                return;
            }

            context.Workspace.Changed += Workspace_Changed;
            context.LiveEventReceived += Context_LiveEventReceived;
            // Filters are rebuilt here, but loading waits until OnShown because only the pending
            // flag is set.
            RebuildFilterChoices();
            isReloadPending = true;
        }

        void ITaskPlannerSubview.Detach()
        {
            DetachContext();
        }

        void ITaskPlannerSubview.OnShown()
        {
            if (isReloadPending)
            {
                ReloadAsync();
            }
        }

        TaskEditorDefaults ITaskPlannerSubview.GetNewTaskDefaults()
        {
            return null;
        }

        void ITaskPlannerSubview.Navigate(TaskPlannerTarget target)
        {
            // Targets without a history entity type carry nothing for this view and are ignored.
            if (target == null || string.IsNullOrEmpty(target.HistoryEntityType))
            {
                return;
            }

            ApplyEntityFilter(target.HistoryEntityType, target.HistoryEntityId);
            ReloadAsync();
        }

        private void DetachContext()
        {
            if (context == null)
            {
                return;
            }

            context.Workspace.Changed -= Workspace_Changed;
            context.LiveEventReceived -= Context_LiveEventReceived;
            context = null;
            // Invalidates any load still awaiting the API so its result is not shown for a
            // detached view.
            loadVersion++;
            liveReloadTimer.Stop();
            entries.Clear();
            nextBeforeId = null;
            UpdateListState();
        }

        private async Task ReloadAsync()
        {
            // Cleared before loading so a live event arriving during the load can set it again.
            isReloadPending = false;
            await LoadPageAsync(null);
        }

        private async Task LoadPageAsync(int? beforeId)
        {
            // The context is captured so that a change of context during the await can be detected
            // by reference comparison.
            TaskPlannerContext current = context;
            if (current == null)
            {
                return;
            }

            int version = ++loadVersion;
            isLoading = true;
            UpdateListState();

            var result = await current.Api.GetHistoryAsync(
                current.BusinessAccountId,
                CreateQuery(beforeId),
                CancellationToken.None);
            // Example: a reload takes version 3, a filter change starts version 4; when version 3
            // returns, 3 differs from 4 and the result is discarded without touching isLoading,
            // which version 4 will reset.
            if (version != loadVersion || current != context)
            {
                return;
            }

            isLoading = false;
            // A failed call or an empty value shows the error banner and keeps the current entries
            // and cursor.
            if (!result.IsSuccessful || result.Value == null)
            {
                Trace.TraceWarning("[PLANHISTORY-001] History could not be loaded. " + result.ErrorCode);
                HistoryErrorText.Text = TaskPlannerText.GetErrorMessage(
                    result.ErrorCode,
                    result.ErrorMessage);
                HistoryErrorBanner.Visibility = Visibility.Visible;
                UpdateListState();
                return;
            }

            HistoryErrorBanner.Visibility = Visibility.Collapsed;
            // A non-null beforeId means the request was for an older page, so its entries are
            // appended instead of replacing the list.
            ShowPage(result.Value, beforeId != null);
        }

        private void ShowPage(TaskPlannerHistoryPage page, bool isAppend)
        {
            if (!isAppend)
            {
                entries.Clear();
            }

            // One formatter is created per page so member, column and task names are looked up
            // against the current workspace.
            HistoryEntryFormatter formatter = CreateFormatter();
            foreach (TaskPlannerHistoryEntry entry in page.Entries)
            {
                entries.Add(CreateListItem(entry, formatter));
            }
            nextBeforeId = page.NextBeforeId;

            // Only a fresh first page scrolls to the top; appended pages leave the scroll position
            // alone.
            if (!isAppend && entries.Count > 0)
            {
                HistoryList.ScrollIntoView(entries[0]);
            }

            UpdateListState();
        }

        private void UpdateListState()
        {
            // The button stays visible during a load but disabled, which also blocks a second
            // click from requesting the same cursor twice.
            LoadMoreButton.Visibility = nextBeforeId != null
                ? Visibility.Visible
                : Visibility.Collapsed;
            LoadMoreButton.IsEnabled = !isLoading;
            // The empty message is held back while loading and when no context is attached, so it
            // only appears after a load that returned nothing.
            HistoryEmptyText.Visibility = !isLoading && entries.Count == 0 && context != null
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void LoadMoreButton_Click(object sender, RoutedEventArgs e)
        {
            if (nextBeforeId != null && !isLoading)
            {
                LoadPageAsync(nextBeforeId);
            }
        }

        private void HistoryRetryButton_Click(object sender, RoutedEventArgs e)
        {
            ReloadAsync();
        }

        private void Context_LiveEventReceived(object sender, TaskPlannerLiveEventArgs e)
        {
            // Any other live event type is ignored; e.Event may be null, in which case the
            // comparison fails and the method returns.
            if (e.Event?.Event != "planner.changed")
            {
                return;
            }

            // A hidden view does not reload now; OnShown performs the load later.
            if (!IsVisible)
            {
                isReloadPending = true;
                return;
            }

            // Restarting the timer means a burst of events yields one reload, one second after the
            // last event.
            liveReloadTimer.Stop();
            liveReloadTimer.Start();
        }

        private void LiveReloadTimer_Tick(object sender, EventArgs e)
        {
            liveReloadTimer.Stop();
            // With more than PageSize entries, at least one extra page was appended; a reload
            // would replace them with only the first page, so the live update is skipped.
            if (entries.Count <= PageSize)
            {
                ReloadAsync();
            }
        }

        private void Workspace_Changed(object sender, TaskPlannerChangedEventArgs e)
        {
            // Only workspace and member changes affect the actor list and entity type labels.
            if (e.Entity == "workspace" || e.Entity == "member")
            {
                RebuildFilterChoices();
            }
        }

        private HistoryEntryFormatter CreateFormatter()
        {
            // The lookups read the context when called, so they return null if the view is
            // detached while formatting.
            return new HistoryEntryFormatter(TaskPlannerText.Get)
            {
                UserName = userId => context?.Workspace.FindMember(userId)?.DisplayName,
                ColumnName = columnId => context?.Workspace.FindColumn(columnId)?.Name,
                TaskTitle = taskId => context?.Workspace.FindTask(taskId)?.Title,
                Culture = CultureInfo.CurrentCulture,
                TimeZone = TimeZoneInfo.Local
            };
        }

        private HistoryListItem CreateListItem(
            TaskPlannerHistoryEntry entry,
            HistoryEntryFormatter formatter)
        {
            // An entry without a creation time is shown with the current local time.
            DateTime localTime = entry.CreatedAt != null
                ? TaskPlannerSchedule.ToLocal(entry.CreatedAt.Value)
                : DateTime.Now;
            // A null actor id or an id not found among members both produce a null actor, which
            // falls back to "?" and the system brush.
            TaskPlannerMember actor = entry.ActorUserId != null
                ? context.Workspace.FindMember(entry.ActorUserId.Value)
                : null;
            bool canOpen = CanOpen(entry);
            return new HistoryListItem
            {
                Entry = entry,
                TimeText = localTime.ToString("g", CultureInfo.CurrentCulture),
                TimeToolTip = localTime.ToString("F", CultureInfo.CurrentCulture),
                ActorInitials = actor?.Initials ?? "?",
                ActorBrush = actor == null
                    ? SystemActorBrush
                    : TaskPlannerBrushes.CreateFrozenBrush(actor.Color),
                Sentence = formatter.FormatSentence(entry),
                ChangesText = string.Join("\n", formatter.FormatChanges(entry)),
                CanOpen = canOpen,
                OpenToolTip = canOpen
                    ? TaskPlannerText.Get("History.OpenToolTip", "Click to open")
                    : null
            };
        }

        /// <summary>
        /// Decides which entries are clickable; OpenEntry relies on this, including the non-null
        /// EntityId for tasks.
        /// </summary>
        private static bool CanOpen(TaskPlannerHistoryEntry entry)
        {
            switch (entry.EntityType)
            {
                case "task":
                    // A deleted task has nothing left to open, and a task without an id cannot be
                    // opened.
                    return entry.EntityId != null && entry.Action != "deleted";
                case "work_log":
                case "vacation":
                case "column":
                    return true;
                default:
                    return false;
            }
        }

        private void OpenEntry(HistoryListItem item)
        {
            // Guards against items that are not history items, entries marked as not openable, and
            // a detached view.
            if (item == null || !item.CanOpen || context == null)
            {
                return;
            }

            TaskPlannerHistoryEntry entry = item.Entry;
            switch (entry.EntityType)
            {
                case "task":
                    // EntityId.Value is safe here because CanOpen returns true for tasks only when
                    // EntityId is set.
                    context.OpenTask(entry.EntityId.Value);
                    break;
                case "work_log":
                    context.Navigate(TaskPlannerTarget.ForView("reports"));
                    break;
                case "vacation":
                    context.Navigate(TaskPlannerTarget.ForView("team"));
                    break;
                // Reached for "column", the only remaining type for which CanOpen returns true.
                default:
                    context.Navigate(TaskPlannerTarget.ForView("board"));
                    break;
            }
        }

        private void HistoryItem_PreviewMouseLeftButtonUp(
            object sender,
            MouseButtonEventArgs e)
        {
            // The item is taken from the clicked element's DataContext, so any element inside the
            // item template works as sender.
            OpenEntry((sender as FrameworkElement)?.DataContext as HistoryListItem);
        }

        private void HistoryItem_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }

            // Marked handled so the Enter key is not processed further once the entry is opened.
            e.Handled = true;
            OpenEntry((sender as FrameworkElement)?.DataContext as HistoryListItem);
        }

        private void OnViewLoaded(object sender, RoutedEventArgs e)
        {
            // The language handler is attached only while the view is loaded, so an unloaded view
            // does not react to language changes.
            LocalizationService.Current.LanguageChanged += Localization_LanguageChanged;
        }

        private void OnViewUnloaded(object sender, RoutedEventArgs e)
        {
            LocalizationService.Current.LanguageChanged -= Localization_LanguageChanged;
            // Stops a pending debounce so no reload fires after the view leaves the visual tree.
            liveReloadTimer.Stop();
        }

        private void Localization_LanguageChanged(object sender, EventArgs e)
        {
            // Language change notifications may come from another thread; only ApplyLocalization
            // is posted to the UI thread in that case.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)ApplyLocalization);
                return;
            }

            ApplyLocalization();
            // Filter labels and formatted sentences depend on the language, so both the pickers
            // and the list are rebuilt.
            RebuildFilterChoices();
            ReloadAsync();
        }

        private void ApplyLocalization()
        {
            EntityTypeLabel.Text = TaskPlannerText.Get("History.EntityTypeLabel", "Show");
            ActorLabel.Text = TaskPlannerText.Get("History.ActorLabel", "Changed by");
            FromDateLabel.Text = TaskPlannerText.Get("History.FromLabel", "From");
            ToDateLabel.Text = TaskPlannerText.Get("History.ToLabel", "To");
            ClearHistoryFiltersButton.Content = TaskPlannerText.Get(
                "Filter.Clear",
                "Clear filters");
            ClearEntityFilterButton.ToolTip = TaskPlannerText.Get(
                "History.ClearEntityFilterToolTip",
                "Show the history of all records");
            // The automation name is set to the same text as the tooltip so screen readers can
            // name the icon button.
            AutomationProperties.SetName(ClearEntityFilterButton, (string)ClearEntityFilterButton.ToolTip);
            LoadMoreButton.Content = TaskPlannerText.Get("History.LoadMoreButton", "Load more");
            HistoryRetryButton.Content = TaskPlannerText.Get("Shell.RetryButton", "Retry");
            HistoryEmptyText.Text = TaskPlannerText.Get(
                "History.EmptyText",
                "No changes match the filters.");
            RetentionText.Text = TaskPlannerText.Get(
                "History.RetentionHint",
                "History is kept for one year.");
            UpdateEntityFilterChip();
            ApplyDateWatermarks();
        }

        private void RebuildFilterChoices()
        {
            // Replacing ItemsSource and SelectedItem raises selection changes; the flag makes
            // Filter_Changed ignore them.
            isUpdatingFilters = true;
            // The current choice is read before ItemsSource is replaced so it can be matched in
            // the new list.
            string entityType = GetSelectedEntityType();
            var entityChoices = FilterEntityTypes
                .Select(type => new HistoryFilterChoice(GetEntityTypeText(type), type, null))
                .ToList();
            EntityTypePicker.ItemsSource = entityChoices;
            // Choices are matched by entity type value rather than by object, since every choice
            // object is new; no match falls back to "all".
            EntityTypePicker.SelectedItem = entityChoices.FirstOrDefault(choice =>
                choice.EntityType == entityType) ?? entityChoices[0];

            // The selected actor is remembered by user id; if that member is no longer in the
            // workspace the selection falls back to "All".
            int? actorId = (ActorPicker.SelectedItem as HistoryFilterChoice)?.UserId;
            var actorChoices = new List<HistoryFilterChoice>
            {
                new HistoryFilterChoice(TaskPlannerText.Get("Filter.All", "All"), null, null)
            };
            if (context != null)
            {
                // Members are sorted by display name using the current culture and ignoring case.
                actorChoices.AddRange(context.Workspace.Members
                    .OrderBy(member => member.DisplayName, StringComparer.CurrentCultureIgnoreCase)
                    .Select(member => new HistoryFilterChoice(member.DisplayName, null, member.UserId)));
            }
            ActorPicker.ItemsSource = actorChoices;
            ActorPicker.SelectedItem = actorChoices.FirstOrDefault(choice =>
                choice.UserId == actorId) ?? actorChoices[0];
            isUpdatingFilters = false;
        }

        private static string GetEntityTypeText(string entityType)
        {
            if (entityType == null)
            {
                return TaskPlannerText.Get("History.AllEntities", "All changes");
            }

            // An entity type without a translation shows its raw type string.
            return TaskPlannerText.Get(
                "History.Entity." + entityType,
                entityType);
        }

        private string GetSelectedEntityType()
        {
            return (EntityTypePicker.SelectedItem as HistoryFilterChoice)?.EntityType;
        }

        private void Filter_Changed(object sender, EventArgs e)
        {
            if (isUpdatingFilters || context == null)
            {
                return;
            }

            // Changing the entity type clears the single-record filter, since a record id only has
            // meaning within its type.
            if (sender == EntityTypePicker)
            {
                // Filtr "tol'ko zapis' X" privyazan k konkretnomu tipu.
                entityIdFilter = null;
                UpdateEntityFilterChip();
            }

            ReloadAsync();
        }

        private TaskPlannerHistoryQuery CreateQuery(int? beforeId)
        {
            DateTime? from = FromDatePicker.SelectedDate;
            DateTime? to = ToDatePicker.SelectedDate;
            return new TaskPlannerHistoryQuery
            {
                EntityType = GetSelectedEntityType(),
                EntityId = entityIdFilter,
                ActorUserId = (ActorPicker.SelectedItem as HistoryFilterChoice)?.UserId,
                From = from == null ? (DateTimeOffset?)null : TaskPlannerSchedule.ToUtc(from.Value, TimeSpan.Zero),
                To = to == null
                    ? (DateTimeOffset?)null
                    : TaskPlannerSchedule.ToUtc(to.Value.AddDays(1), TimeSpan.Zero),
                BeforeId = beforeId,
                Limit = PageSize
            };
        }

        private void ApplyEntityFilter(string entityType, int? entityId)
        {
            // Every picker change below happens under the flag, and the record id is set
            // afterwards, so one reload is done by the caller instead of several.
            isUpdatingFilters = true;
            // If the requested type is not among the choices, the current selection is kept.
            EntityTypePicker.SelectedItem = (EntityTypePicker.ItemsSource as IEnumerable<HistoryFilterChoice>)
                ?.FirstOrDefault(choice => choice.EntityType == entityType)
                ?? EntityTypePicker.SelectedItem;
            ActorPicker.SelectedIndex = 0;
            FromDatePicker.SelectedDate = null;
            ToDatePicker.SelectedDate = null;
            isUpdatingFilters = false;
            entityIdFilter = entityId;
            UpdateEntityFilterChip();
        }

        private void UpdateEntityFilterChip()
        {
            EntityFilterChip.Visibility = entityIdFilter != null
                ? Visibility.Visible
                : Visibility.Collapsed;
            if (entityIdFilter == null)
            {
                return;
            }

            // Only task filters look up a title; other types, or a task not found in the
            // workspace, show the id as "#" plus the number in invariant culture, for example
            // "#42".
            string taskTitle = GetSelectedEntityType() == "task"
                ? context?.Workspace.FindTask(entityIdFilter.Value)?.Title
                : null;
            EntityFilterText.Text = TaskPlannerText.Format(
                "History.OnlyEntityFilter",
                "Only: {0}",
                taskTitle ?? "#" + entityIdFilter.Value.ToString(CultureInfo.InvariantCulture));
        }

        private void ApplyDateWatermarks()
        {
            string watermark = TaskPlannerText.Get("History.AnyDate", "Any date");
            PlannerDatePickerWatermark.SetText(FromDatePicker, watermark);
            PlannerDatePickerWatermark.SetText(ToDatePicker, watermark);
        }

        private void ClearEntityFilterButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the record restriction is removed; the entity type and other filters stay as
            // selected.
            entityIdFilter = null;
            UpdateEntityFilterChip();
            ReloadAsync();
        }

        private void ClearHistoryFiltersButton_Click(object sender, RoutedEventArgs e)
        {
            // All filter controls are reset under the flag so a single reload follows instead of
            // one per control.
            isUpdatingFilters = true;
            EntityTypePicker.SelectedIndex = 0;
            ActorPicker.SelectedIndex = 0;
            FromDatePicker.SelectedDate = null;
            ToDatePicker.SelectedDate = null;
            isUpdatingFilters = false;
            entityIdFilter = null;
            UpdateEntityFilterChip();
            ReloadAsync();
        }
    }
}
