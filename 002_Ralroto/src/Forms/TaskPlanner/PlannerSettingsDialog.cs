/*
 * Drives the business planner settings dialog: it loads the account's settings and the date
 * exceptions for this year and next, shows them as editable or view-only, and on OK sends only
 * what changed. Loading fetches settings first, then exceptions over a range derived from the
 * settings' business today, while the storage section loads alongside on its own path. The loaded
 * settings and exceptions are kept as a baseline. The OK path validates every section, diffs the
 * edits against that baseline, saves settings, then deletes and saves exceptions in turn. Flags
 * for loading, saving, editor updates and storage work gate the handlers, so programmatic changes
 * and overlapping requests don't re-enter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ralroto.Forms.Common;
using ralroto.Models.TaskPlanner;
using ralroto.Services;
using ralroto.Services.Chat;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    /// <summary>
    /// Lets the business owner change the planner rules for the whole account: who can own tasks, business working time and past-edit rules.
    /// Members only see the dialog read-only.
    /// </summary>
    public partial class PlannerSettingsDialog : DesktopWindow
    {
        /// <summary>
        /// Frozen brushes are shared by every instance of the dialog; error notices use the red one
        /// and state notices the blue one.
        /// </summary>
        private static readonly Brush ErrorTextBrush = TaskPlannerBrushes.CreateFrozenBrush("#B91C1C");
        private static readonly Brush NoticeTextBrush = TaskPlannerBrushes.CreateFrozenBrush("#1E40AF");
        /// <summary>
        /// Weekdays that CopyMondayButton_Click overwrites with Monday's hours; Monday itself and
        /// the weekend are left as they are.
        /// </summary>
        private static readonly DayOfWeek[] CopiedWeekdays =
        {
            DayOfWeek.Tuesday,
            DayOfWeek.Wednesday,
            DayOfWeek.Thursday,
            DayOfWeek.Friday
        };
        /// <summary>
        /// Applied by SetDaysBoxInvalid to mark the past-edit days box; clearing them restores the
        /// style's own values.
        /// </summary>
        private static readonly Brush InvalidBorderBrush = TaskPlannerBrushes.CreateFrozenBrush("#DC2626");
        private static readonly Brush InvalidBackgroundBrush = TaskPlannerBrushes.CreateFrozenBrush("#FEF2F2");

        /// <summary>
        /// Supplies the API, the business account id, the owner and manager flags, the open
        /// workspace and the attachment service used throughout.
        /// </summary>
        private readonly TaskPlannerContext context;

        /// <summary>
        /// Starts true so nothing is editable until ApplyLoadedSettings decides from the server's
        /// CanUpdate flag and the owner flag.
        /// </summary>
        private bool isReadOnly = true;
        private bool isLoading = true;
        private bool isSaving;
        /// <summary>
        /// Baseline that CreateSettingsChanges diffs against; replaced by the server's reply after
        /// a successful update, so pressing OK again after a later failure sends no repeat changes.
        /// </summary>
        private TaskPlannerSettings originalSettings;
        /// <summary>
        /// Seven day rows in the culture's week order, rebuilt by RenderWeek and read back by
        /// GetEditedWorkWeek.
        /// </summary>
        private List<PlannerWorkDayRow> weekRows = new List<PlannerWorkDayRow>();

        // Exceptions: the loaded ones as the server holds them,
        // the edited map is what the owner is about to save (sorted by date).
        private readonly Dictionary<DateTime, TaskPlannerScheduleException> originalExceptions = new Dictionary<DateTime, TaskPlannerScheduleException>();
        /// <summary>
        /// Because this map is sorted, the list built from its values shows exceptions in calendar
        /// order. Both maps are keyed by the date part only.
        /// </summary>
        private readonly SortedDictionary<DateTime, TaskPlannerScheduleException> editedExceptions = new SortedDictionary<DateTime, TaskPlannerScheduleException>();
        /// <summary>
        /// The day row shown in the exception hours editor; a new row replaces it each time the
        /// editor is loaded or cleared.
        /// </summary>
        private PlannerWorkDayRow exceptionEditorRow;
        /// <summary>
        /// Raised while code sets the list selection, date picker or kind combo, so their change
        /// handlers ignore those events and don't reload the editor.
        /// </summary>
        private bool isEditorUpdating;

        // Past edit
        private const int DefaultPastEditDays = 30;

        // Storage
        private readonly ObservableCollection<PlannerStorageFileRow> storageFiles = new ObservableCollection<PlannerStorageFileRow>();
        /// <summary>
        /// Paging cursor returned with the last page of largest files; null or empty means there is
        /// no further page and the More button is hidden.
        /// </summary>
        private string nextFilesCursor;
        /// <summary>
        /// Blocks a second More or Delete request while one is running.
        /// </summary>
        private bool isStorageBusy;

        /// <summary>
        /// Starts in the loading state: with isReadOnly still true, every panel is disabled and the
        /// loading text is shown.
        /// </summary>
        public PlannerSettingsDialog()
        {
            this.InitializeComponent();
            this.SetLoadingState(true);
        }

        /// <summary>
        /// Chains to the parameterless constructor for control setup, then defers all loading to
        /// the Loaded event.
        /// </summary>
        private PlannerSettingsDialog(TaskPlannerContext context) : this()
        {
            this.context = context;
            this.Loaded += this.OnDialogLoaded;
        }

        /// <summary>
        /// Shows the planner settings as a properly modal desktop dialog.
        /// </summary>
        internal static void ShowFor(Window owner, TaskPlannerContext context)
        {
            // Without a context there is no API or account to load from, so no dialog is shown.
            if (context == null)
            {
                return;
            }

            PlannerSettingsDialog dialog = new PlannerSettingsDialog(context);
            // When no owner window is passed, the context's own owner is used.
            WpfWindowService.ShowDialog(dialog, owner ?? context.Owner);
        }

        private async void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            // Detaches itself so the loading below runs only once for this dialog.
            this.Loaded -= this.OnDialogLoaded;
            // Not awaited: storage loads alongside the settings and reports its own failures in
            // the storage section, so a storage error never blocks the settings.
            this.LoadStorageSafelyAsync();
            try
            {
                await this.LoadAsync();
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                // Any failure other than out of memory leaves the dialog in its loading state,
                // with the network error shown in the banner in place of the loading text.
                Trace.TraceWarning("[PLANSETTINGS-001] Planner settings could not be loaded. " + ex.Message);
                this.ShowNotice(TaskPlannerText.GetErrorMessage("NETWORK_ERROR", ex.Message), true);
            }
        }

        private async Task LoadAsync()
        {
            // Settings come first because the exception range depends on their business today.
            Task<ChatOperationResult<TaskPlannerSettings>> settingsTask = this.context.Api.GetSettingsAsync(this.context.BusinessAccountId);
            ChatOperationResult<TaskPlannerSettings> settings = await settingsTask.ConfigureAwait(true);
            // A successful result without a value counts as a failure; the dialog then stays
            // locked in the loading state with the error shown.
            if (!settings.IsSuccessful || settings.Value == null)
            {
                this.ShowNotice(TaskPlannerText.GetErrorMessage(settings.ErrorCode, settings.ErrorMessage), true);
                return;
            }

            (DateTime rangeFrom, DateTime rangeTo) = GetExceptionRange(settings.Value);
            Task<ChatOperationResult<List<TaskPlannerScheduleException>>> exceptionsTask = this.context.Api.GetScheduleExceptionsAsync(this.context.BusinessAccountId, rangeFrom, rangeTo);
            ChatOperationResult<List<TaskPlannerScheduleException>> exceptions = await exceptionsTask.ConfigureAwait(true);
            // A success with no list is accepted here; ApplyLoadedSettings turns a null list into
            // no exceptions.
            if (!exceptions.IsSuccessful)
            {
                this.ShowNotice(TaskPlannerText.GetErrorMessage(exceptions.ErrorCode, exceptions.ErrorMessage), true);
                return;
            }

            // The user may close the dialog while the requests run; nothing is rendered into a
            // closed window.
            if (this.IsClosed)
            {
                return;
            }

            this.ApplyLoadedSettings(settings.Value, exceptions.Value);
        }

        private void ApplyLoadedSettings(TaskPlannerSettings settings, List<TaskPlannerScheduleException> exceptions)
        {
            this.originalSettings = settings;
            // Editing needs both the server's CanUpdate permission and the owner flag; if either
            // is missing, the whole dialog becomes view-only.
            this.isReadOnly = !settings.CanUpdate || !this.context.IsOwner;
            this.RenderAssignmentPolicy(settings.AssignmentPolicy);
            this.RenderTimeZone(settings);
            // A null work week is shown as the default week, but originalSettings.WorkWeek stays
            // null, so IsSameWorkWeek reports a difference and the first OK sends the week.
            this.RenderWeek(settings.WorkWeek ?? TaskPlannerWorkWeek.CreateDefault());
            this.RenderExceptions(exceptions ?? new List<TaskPlannerScheduleException>());
            this.RenderPastEdit(settings.PastEdit);
            // Unlocking runs last, after every section has been filled from the loaded values.
            this.SetLoadingState(false);
        }

        private static (DateTime From, DateTime To) GetExceptionRange(TaskPlannerSettings settings)
        {
            // Uses the server's business today so the range follows the business calendar; without
            // past-edit data the PC's date is used.
            DateTime businessToday = settings.PastEdit?.BusinessToday ?? DateTime.Today;
            // Spans this year and next: if business today falls in year Y, the range runs from 1
            // January of Y to 31 December of Y+1. RenderExceptions limits the date picker to the
            // same span.
            return (new DateTime(businessToday.Year, 1, 1), new DateTime(businessToday.Year + 1, 12, 31));
        }

        private void SetLoadingState(bool value)
        {
            this.isLoading = value;
            // Editable only once loaded and not read-only; during loading everything is disabled
            // but still visible.
            bool isEditable = !this.isLoading && !this.isReadOnly;
            this.AssignmentPanel.IsEnabled = isEditable;
            this.WorkingTimePanel.IsEnabled = isEditable;
            this.ExceptionEditorPanel.IsEnabled = isEditable;
            this.PastEditPanel.IsEnabled = isEditable;
            // View-only applies only after loading: the exception editor and OK button are hidden,
            // and Cancel becomes Close.
            bool isViewOnly = !this.isLoading && this.isReadOnly;
            this.ExceptionEditorPanel.Visibility = isViewOnly ? Visibility.Collapsed : Visibility.Visible;
            this.OkButton.Visibility = isViewOnly ? Visibility.Collapsed : Visibility.Visible;
            // Also honours isSaving, so re-applying the state during a save keeps OK disabled.
            this.OkButton.IsEnabled = isEditable && !this.isSaving;
            this.CancelButton.Content = isViewOnly
                ? this.GetText("CloseButton.Text", "Close")
                : this.GetText("CancelButton.Text", "Cancel");
            // Replaces whatever the banner held; an empty state text hides the banner.
            this.ShowNotice(this.GetStateNotice(), false);
        }

        private string GetStateNotice()
        {
            if (this.isLoading)
            {
                return this.GetText("LoadingText", "Loading settings…");
            }

            return this.isReadOnly
                ? this.GetText("ReadOnlyText", "Only the business owner can change these settings.")
                : string.Empty;
        }

        private void ShowNotice(string text, bool isError)
        {
            this.NoticeText.Text = text ?? string.Empty;
            this.NoticeText.Foreground = isError ? ErrorTextBrush : NoticeTextBrush;
            // Null or empty text collapses the banner.
            this.NoticeBanner.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }

        private async void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks while the dialog cannot or should not save, including a second click
            // during a save.
            if (this.isLoading || this.isReadOnly || this.isSaving || this.originalSettings == null)
            {
                return;
            }

            // Old section errors are cleared first so only this attempt's problems show.
            this.ClearSectionErrors();
            if (!this.ValidateAll())
            {
                return;
            }

            // Disables OK and Cancel and, through OnClosing, blocks closing until the save
            // finishes.
            this.SetSaving(true);
            try
            {
                // Settings are saved before exceptions; if the settings update fails, no exception
                // is touched.
                if (!await this.SaveSettingsAsync().ConfigureAwait(true))
                {
                    return;
                }

                if (!await this.SaveExceptionsAsync().ConfigureAwait(true))
                {
                    return;
                }

                // Reached only when both steps succeeded; the refresh runs in the background and
                // is not awaited.
                this.RefreshPlannerStateInBackground();
                if (!this.IsClosed)
                {
                    // isSaving must be cleared before DialogResult is set, because setting it
                    // closes the window and OnClosing would cancel that close while a save is in
                    // flight.
                    this.SetSaving(false);
                    this.DialogResult = true;
                }
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Trace.TraceWarning("[PLANSETTINGS-002] Planner settings could not be saved. " + ex.Message);
                // Unexpected failures are shown under the assignment section, the same section
                // GetErrorSection uses for unknown codes.
                ShowSectionError(this.AssignmentErrorText, TaskPlannerText.GetErrorMessage("NETWORK_ERROR", ex.Message));
            }
            finally
            {
                // Runs on every exit path, so a failed step re-enables OK and Cancel and the user
                // can retry.
                this.SetSaving(false);
            }
        }

        private bool ValidateAll()
        {
            // Both validators run before their results are combined, so errors in both sections
            // appear together instead of stopping at the first.
            bool isPastEditValid = this.ValidatePastEdit();
            bool isWeekValid = this.ValidateWeek();
            if (!isPastEditValid)
            {
                ShowSectionError(this.PastEditErrorText, GetText("DaysRangeError", "Enter a whole number of days from 1 to 365."));
            }

            if (!isWeekValid)
            {
                ShowSectionError(this.WorkingTimeErrorText, GetText("WeekInvalidError", "Fix the highlighted working hours."));
            }

            return isPastEditValid && isWeekValid;
        }

        private async Task<bool> SaveSettingsAsync()
        {
            // Only fields that differ from originalSettings are set in the input.
            TaskPlannerSettingsInput changes = this.CreateSettingsChanges();
            // When changes.Fields is empty, no request is made and this step counts as success.
            if (changes.Fields.Count == 0)
            {
                return true;
            }

            ChatOperationResult<TaskPlannerSettings> result = await this.context.Api
                .UpdateSettingsAsync(this.context.BusinessAccountId, changes)
                .ConfigureAwait(true);
            if (!result.IsSuccessful)
            {
                // The server's error code picks the section that shows the message.
                ShowSectionError(this.GetErrorSection(result.ErrorCode), TaskPlannerText.GetErrorMessage(result.ErrorCode, result.ErrorMessage));
                return false;
            }

            // A success without a value keeps the previous baseline.
            this.originalSettings = result.Value ?? this.originalSettings;
            return true;
        }

        private TaskPlannerSettingsInput CreateSettingsChanges()
        {
            TaskPlannerSettingsInput changes = new TaskPlannerSettingsInput();

            // A null selection, when no radio is checked, never counts as a change.
            string policy = this.GetSelectedAssignmentPolicy();
            if (policy != null && policy != this.originalSettings.AssignmentPolicy)
            {
                changes.AssignmentPolicy = policy;
            }

            // If the stored zone has no match on this PC and the user picks none, the selected id
            // is null and the stored zone is left unchanged.
            string timeZoneId = this.GetSelectedTimeZoneId();
            if (timeZoneId != null && timeZoneId != this.originalSettings.TimeZoneWindowsId)
            {
                changes.TimeZoneWindowsId = timeZoneId;
            }

            // The edited week holds every day row; days not marked as working carry an empty
            // interval list.
            TaskPlannerWorkWeek editedWeek = this.GetEditedWorkWeek();
            if (!IsSameWorkWeek(editedWeek, this.originalSettings.WorkWeek))
            {
                changes.WorkWeek = editedWeek;
            }

            // Past edit rules: only changed fields are sent; days only travel with the last_days policy.
            this.AddPastEditChanges(changes);

            return changes;
        }

        private TextBlock GetErrorSection(string errorCode)
        {
            // Maps server validation codes to the section where the problem lies; every other code
            // lands under the assignment section.
            switch (errorCode)
            {
                case "PLANNER_TIME_ZONE_INVALID":
                case "PLANNER_WORK_WEEK_INVALID":
                    return this.WorkingTimeErrorText;
                case "PLANNER_SCHEDULE_EXCEPTION_INVALID":
                    return this.ExceptionsErrorText;
                case "PLANNER_PAST_EDIT_INVALID":
                    return this.PastEditErrorText;
                default:
                    return this.AssignmentErrorText;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (this.isSaving)
            {
                // Don't strand a save in flight.
                e.Cancel = true;
            }

            base.OnClosing(e);
        }

        private void SetSaving(bool value)
        {
            this.isSaving = value;
            // OK is enabled again only when the dialog has loaded and is editable.
            this.OkButton.IsEnabled = !value && !this.isLoading && !this.isReadOnly;
            this.CancelButton.IsEnabled = !value;
        }

        private void RefreshPlannerStateInBackground()
        {
            // Best-effort refresh of the open workspace and the member statuses; the settings are already saved.
            TaskPlannerWorkspace workspace = this.context.Workspace;
            // The workspace is read into a local before the lambdas are built. Both refreshes
            // start at once and neither is awaited.
            RunInBackground(() => workspace.RefreshSettingsAsync(), "PLANSETTINGS-003");
            RunInBackground(() => TaskPlannerStatusService.Current.RefreshNowAsync(), "PLANSETTINGS-004");
        }

        /// <summary>
        /// async void so callers can fire and forget; the catch only logs a failed refresh under
        /// the given code, so it does not surface as an unhandled exception.
        /// </summary>
        private static async void RunInBackground(Func<Task> action, string logCode)
        {
            try
            {
                await action().ConfigureAwait(true);
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Trace.TraceWarning("[" + logCode + "] Planner state could not be refreshed. " + ex.Message);
            }
        }

        private void ClearSectionErrors()
        {
            // Resets all four section error lines, including ones this attempt may not touch.
            foreach (TextBlock target in new[] { this.AssignmentErrorText, this.WorkingTimeErrorText, this.ExceptionsErrorText, this.PastEditErrorText })
            {
                target.Text = string.Empty;
                target.Visibility = Visibility.Collapsed;
            }
        }

        private static void ShowSectionError(TextBlock target, string text)
        {
            target.Text = text ?? string.Empty;
            target.Visibility = Visibility.Visible;
            // Scrolls the message into view when its section lies outside the visible part of the
            // dialog.
            target.BringIntoView();
        }

        public override void ApplyLocalization()
        {
            // Localized labels, exception texts and the past-edit preview are refreshed first,
            // whether or not the window has loaded.
            base.ApplyLocalization();
            this.ApplyPolicyNames();
            this.ApplyExceptionTexts();
            this.ApplyPastEditPreview();
            // Before the window has loaded, the state is left as the constructor set it;
            // afterwards it is re-applied so the Cancel or Close caption and the notice pick up
            // the new language.
            if (!this.IsLoaded)
            {
                return;
            }

            this.SetLoadingState(this.isLoading);
        }

        private void RenderTimeZone(TaskPlannerSettings settings)
        {
            // This PC offers its Windows time zones; the stored business zone is matched by its Windows id.
            this.TimeZoneCombo.ItemsSource = TimeZoneInfo.GetSystemTimeZones();
            // Matching is by exact Windows id; a missing or blank id yields no selection.
            TimeZoneInfo current = FindTimeZone(settings.TimeZoneWindowsId);
            this.TimeZoneCombo.SelectedItem = current;
            // The business zone may not map to any Windows id on this PC; times stay in the stored zone.
            this.TimeZoneWarning.Visibility = current == null ? Visibility.Visible : Visibility.Collapsed;
            // The warning text is filled even when hidden, using the stored zone name; a null name
            // becomes an empty string.
            this.TimeZoneWarningText.Text = string.Format(
                CultureInfo.CurrentCulture,
                this.GetText("UnknownTimeZoneFormat", "The business time zone {0} has no matching Windows time zone. It stays in use until you choose another one."),
                settings.TimeZone ?? string.Empty);
        }

        private static TimeZoneInfo FindTimeZone(string windowsId)
        {
            if (string.IsNullOrWhiteSpace(windowsId))
            {
                return null;
            }

            // Reads the system list again rather than the combo's items, and compares ids
            // case-sensitively.
            return TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(zone => zone.Id == windowsId);
        }

        private string GetSelectedTimeZoneId()
        {
            TimeZoneInfo selected = this.TimeZoneCombo.SelectedItem as TimeZoneInfo;
            // Null when nothing is selected, which CreateSettingsChanges reads as no change.
            return selected?.Id;
        }

        private void RenderWeek(TaskPlannerWorkWeek week)
        {
            // Rows follow the current culture's first day of week. With Monday (1), offsets 0 to 5
            // give Monday through Saturday, then (1 + 6) % 7 = 0 gives Sunday.
            DayOfWeek firstDay = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            this.weekRows = Enumerable.Range(0, 7)
                .Select(offset => (DayOfWeek)(((int)firstDay + offset) % 7))
                .Select(day => new PlannerWorkDayRow(day, week.Get(day)))
                .ToList();
            // Bound directly; each render replaces the list rather than changing it.
            this.WeekList.ItemsSource = this.weekRows;
        }

        private bool ValidateWeek()
        {
            bool isValid = true;
            foreach (PlannerWorkDayRow row in this.weekRows)
            {
                // The loop does not stop at the first invalid row, so every row gets validated.
                if (!row.Validate().IsValid)
                {
                    isValid = false;
                }
            }

            return isValid;
        }

        private TaskPlannerWorkWeek GetEditedWorkWeek()
        {
            TaskPlannerWorkWeek week = new TaskPlannerWorkWeek();
            foreach (PlannerWorkDayRow row in this.weekRows)
            {
                // Called after ValidateAll has passed, so each working row's Validate yields its
                // parsed intervals.
                week.Set(row.Day, row.IsWorking ? row.Validate().Intervals : new List<TaskPlannerWorkInterval>());
            }

            return week;
        }

        private static bool IsSameWorkWeek(TaskPlannerWorkWeek first, TaskPlannerWorkWeek second)
        {
            // Two nulls count as the same; one null against a week counts as different.
            if (first == null || second == null)
            {
                return first == second;
            }

            // Compares all seven days, whatever order the grid shows them in.
            return ((DayOfWeek[])Enum.GetValues(typeof(DayOfWeek))).All(day =>
                IsSameIntervals(first.Get(day), second.Get(day)));
        }

        private static bool IsSameIntervals(List<TaskPlannerWorkInterval> first, List<TaskPlannerWorkInterval> second)
        {
            // Order matters: the same intervals listed in another order count as different. Zip
            // only runs when the counts already match.
            return first.Count == second.Count
                && first.Zip(second, (left, right) => left.Start == right.Start && left.End == right.End)
                    .All(isSame => isSame);
        }

        private void AddInterval_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the day row it sits in; anything else is ignored.
            PlannerWorkDayRow row = (sender as FrameworkElement)?.DataContext as PlannerWorkDayRow;
            if (row == null)
            {
                return;
            }

            row.AddInterval();
            // Clears the row's old validation marks, since its intervals just changed.
            row.ClearValidation();
        }

        private void RemoveInterval_Click(object sender, RoutedEventArgs e)
        {
            PlannerWorkIntervalRow interval = (sender as FrameworkElement)?.DataContext as PlannerWorkIntervalRow;
            // An interval row does not know its day, so the owning row is searched for; an unknown
            // interval is ignored.
            PlannerWorkDayRow row = this.FindDayRow(interval);
            if (row == null)
            {
                return;
            }

            row.RemoveInterval(interval);
            row.ClearValidation();
        }

        private PlannerWorkDayRow FindDayRow(PlannerWorkIntervalRow interval)
        {
            if (interval == null)
            {
                return null;
            }

            // The exception editor borrows the same day model as the weekly grid.
            if (this.exceptionEditorRow != null && this.exceptionEditorRow.Intervals.Contains(interval))
            {
                return this.exceptionEditorRow;
            }

            // Otherwise the weekly rows are searched for the interval; null if no row holds it.
            return this.weekRows.FirstOrDefault(row => row.Intervals.Contains(interval));
        }

        private void CopyMondayButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a Monday row, as before RenderWeek has run, nothing is copied.
            PlannerWorkDayRow monday = this.weekRows.FirstOrDefault(row => row.Day == DayOfWeek.Monday);
            if (monday == null)
            {
                return;
            }

            foreach (PlannerWorkDayRow row in this.weekRows.Where(row => CopiedWeekdays.Contains(row.Day)))
            {
                // Each of Tuesday to Friday takes Monday's setup through CopyFrom; the copies are
                // validated again only on OK.
                row.CopyFrom(monday);
                row.ClearValidation();
            }
        }

        private void RenderExceptions(List<TaskPlannerScheduleException> exceptions)
        {
            // Both maps start from the same loaded objects; edits put new objects into the edited
            // map, so the originals stay unchanged for IsExceptionChanged.
            this.originalExceptions.Clear();
            this.editedExceptions.Clear();
            // Null entries are skipped; when two entries share a date, the later one is kept.
            foreach (TaskPlannerScheduleException exception in exceptions.Where(item => item != null))
            {
                this.originalExceptions[exception.Date.Date] = exception;
                this.editedExceptions[exception.Date.Date] = exception;
            }

            // Same span as GetExceptionRange, so the picker offers only dates that were loaded and
            // that TryCreateEditedException accepts.
            DateTime businessToday = this.originalSettings?.PastEdit?.BusinessToday ?? DateTime.Today;
            this.ExceptionDatePicker.DisplayDateStart = new DateTime(businessToday.Year, 1, 1);
            this.ExceptionDatePicker.DisplayDateEnd = new DateTime(businessToday.Year + 1, 12, 31);

            // Nothing is selected after a reload, and the editor starts empty.
            this.RenderExceptionList(null);
            this.ClearExceptionEditor();
        }

        private void RenderExceptionList(DateTime? selectedDate)
        {
            // New row wrappers are built on every render from the sorted edited map.
            List<PlannerScheduleExceptionRow> rows = this.editedExceptions.Values
                .Select(exception => new PlannerScheduleExceptionRow(exception))
                .ToList();
            // Setting ItemsSource and SelectedItem raises SelectionChanged; the flag keeps that
            // from reloading the editor.
            this.isEditorUpdating = true;
            this.ExceptionsList.ItemsSource = rows;
            // A null date, or a date not in the map, leaves nothing selected.
            this.ExceptionsList.SelectedItem = rows.FirstOrDefault(row => row.Exception.Date.Date == selectedDate);
            this.isEditorUpdating = false;
            // An empty map shows the empty text in place of the list.
            this.ExceptionsEmptyText.Visibility = rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            this.ExceptionsList.Visibility = rows.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ExceptionsList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            PlannerScheduleExceptionRow row = this.ExceptionsList.SelectedItem as PlannerScheduleExceptionRow;
            // Programmatic selections and a cleared selection leave the editor untouched.
            if (this.isEditorUpdating || row == null)
            {
                return;
            }

            this.LoadExceptionIntoEditor(row.Exception);
        }

        private void LoadExceptionIntoEditor(TaskPlannerScheduleException exception)
        {
            // Setting the picker and combo fires their handlers; the flag makes them return early,
            // so loading does not recurse through ExceptionDatePicker_SelectedDateChanged.
            this.isEditorUpdating = true;
            this.ExceptionDatePicker.SelectedDate = exception.Date.Date;
            // Any kind other than working_day shows as a day off.
            this.ExceptionKindCombo.SelectedItem = exception.Kind == "working_day"
                ? this.ExceptionWorkingDayItem
                : this.ExceptionDayOffItem;
            this.ExceptionNoteBox.Text = exception.Note ?? string.Empty;
            this.SetEditorIntervals(exception.Intervals);
            this.isEditorUpdating = false;
            this.SetEditorError(string.Empty);
            // Runs after the flag is lowered to set the hours panel, the Add or Update caption and
            // the Remove button for the loaded date.
            this.UpdateExceptionEditorState();
        }

        private void ClearExceptionEditor()
        {
            this.isEditorUpdating = true;
            // Also drops the list selection, so the same exception can be picked again later.
            this.ExceptionsList.SelectedItem = null;
            this.ExceptionDatePicker.SelectedDate = null;
            this.ExceptionKindCombo.SelectedItem = this.ExceptionDayOffItem;
            this.ExceptionNoteBox.Text = string.Empty;
            this.SetEditorIntervals(null);
            this.isEditorUpdating = false;
            this.SetEditorError(string.Empty);
            this.UpdateExceptionEditorState();
        }

        private void SetEditorIntervals(IEnumerable<TaskPlannerWorkInterval> intervals)
        {
            // IsWorking is forced on so validating the editor row yields its intervals. The editor
            // content switches to the new row, and FindDayRow checks this row first.
            this.exceptionEditorRow = new PlannerWorkDayRow(DayOfWeek.Monday, intervals) { IsWorking = true };
            this.ExceptionHoursEditor.Content = this.exceptionEditorRow;
        }

        private string GetEditorKind()
        {
            // Decides by reference to the working-day item; any other selection, including none,
            // counts as a day off.
            return ReferenceEquals(this.ExceptionKindCombo.SelectedItem, this.ExceptionWorkingDayItem)
                ? "working_day"
                : "day_off";
        }

        private void UpdateExceptionEditorState()
        {
            this.ExceptionHoursPanel.Visibility = this.GetEditorKind() == "working_day"
                ? Visibility.Visible
                : Visibility.Collapsed;
            DateTime? editedDate = this.ExceptionDatePicker.SelectedDate?.Date;
            // Update mode means the picked date already has an edited exception, and only then can
            // it be removed.
            bool isUpdate = editedDate != null && this.editedExceptions.ContainsKey(editedDate.Value);
            this.SaveExceptionButton.Content = isUpdate
                ? this.GetText("UpdateDayButton.Text", "Update day")
                : this.GetText("SaveExceptionButton.Text", "Add day");
            this.RemoveExceptionButton.IsEnabled = isUpdate;
        }

        private void ExceptionDatePicker_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.isEditorUpdating)
            {
                return;
            }

            DateTime? selected = this.ExceptionDatePicker.SelectedDate?.Date;
            // Picking a date that already has an exception selects it in the list and loads it; a
            // free date only refreshes the editor state and keeps what was typed.
            if (selected != null && this.editedExceptions.TryGetValue(selected.Value, out TaskPlannerScheduleException existing))
            {
                this.RenderExceptionList(selected);
                this.LoadExceptionIntoEditor(existing);
                return;
            }

            this.UpdateExceptionEditorState();
        }

        private void ExceptionKindCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The combo can raise selection changes while XAML is still loading, before the editor
            // controls are ready.
            if (this.isEditorUpdating || !this.IsInitialized)
            {
                return;
            }

            this.UpdateExceptionEditorState();
        }

        private void SetEditorError(string text)
        {
            this.ExceptionEditorErrorText.Text = text ?? string.Empty;
            this.ExceptionEditorErrorText.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void SaveExceptionButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.TryCreateEditedException(out TaskPlannerScheduleException exception, out string error))
            {
                this.SetEditorError(error);
                return;
            }

            // Saving updates an existing day: the map is keyed by date, so the older exception is replaced.
            this.editedExceptions[exception.Date] = exception;
            // The list is rebuilt to include the day, then the editor is emptied for the next
            // entry; clearing also drops the list selection.
            this.RenderExceptionList(exception.Date);
            this.ClearExceptionEditor();
        }

        private bool TryCreateEditedException(out TaskPlannerScheduleException exception, out string error)
        {
            exception = null;
            error = string.Empty;

            DateTime? date = this.ExceptionDatePicker.SelectedDate?.Date;
            // A null date or one outside the picker's display range fails; that range is this year
            // and next, as RenderExceptions set it.
            if (date == null
                || (this.ExceptionDatePicker.DisplayDateStart != null && date < this.ExceptionDatePicker.DisplayDateStart.Value)
                || (this.ExceptionDatePicker.DisplayDateEnd != null && date > this.ExceptionDatePicker.DisplayDateEnd.Value))
            {
                error = this.GetText("ExceptionDateError", "Choose a date in this year or next year.");
                return false;
            }

            List<TaskPlannerWorkInterval> intervals = null;
            string kind = this.GetEditorKind();
            if (kind == "working_day")
            {
                // Only a working day needs hours; a day off is saved with no interval list.
                WorkDayValidation validation = this.exceptionEditorRow.Validate();
                if (!validation.IsValid)
                {
                    error = this.GetText("WeekInvalidError", "Fix the highlighted working hours.");
                    return false;
                }

                intervals = validation.Intervals;
            }

            // Notes of only whitespace are saved as no note.
            string note = this.ExceptionNoteBox.Text.Trim();
            exception = new TaskPlannerScheduleException
            {
                Date = date.Value,
                Kind = kind,
                Intervals = intervals,
                Note = note.Length == 0 ? null : note
            };
            return true;
        }

        private void RemoveExceptionButton_Click(object sender, RoutedEventArgs e)
        {
            DateTime? date = this.ExceptionDatePicker.SelectedDate?.Date;
            // Remove returns false for a date with no exception, and then there is nothing to
            // re-render.
            if (date == null || !this.editedExceptions.Remove(date.Value))
            {
                return;
            }

            this.RenderExceptionList(null);
            this.ClearExceptionEditor();
        }

        private void ClearExceptionButton_Click(object sender, RoutedEventArgs e)
        {
            this.ClearExceptionEditor();
        }

        private async Task<bool> SaveExceptionsAsync()
        {
            // The displayed range is saved as a whole: removed days first, then new or changed days.
            foreach (DateTime date in this.originalExceptions.Keys.Where(item => !this.editedExceptions.ContainsKey(item)).ToList())
            {
                // Dates loaded from the server but missing from the edited map are deleted. The
                // keys are copied with ToList first because the loop removes keys from
                // originalExceptions.
                ChatOperationResult<bool> result = await this.context.Api
                    .DeleteScheduleExceptionAsync(this.context.BusinessAccountId, date)
                    .ConfigureAwait(true);
                // A day already gone on the server counts as deleted. Any other failure stops the
                // save, and the message names the date.
                if (!result.IsSuccessful && result.ErrorCode != "PLANNER_NOT_FOUND")
                {
                    this.ShowExceptionSaveError(date, result.ErrorCode, result.ErrorMessage);
                    return false;
                }

                // Each finished delete updates the baseline, so a retry after a later failure does
                // not send it again.
                this.originalExceptions.Remove(date);
            }

            foreach (TaskPlannerScheduleException exception in this.editedExceptions.Values.Where(this.IsExceptionChanged).ToList())
            {
                // Only new or changed days are sent, one request per day, in date order from the
                // sorted map.
                ChatOperationResult<TaskPlannerScheduleException> result = await this.context.Api
                    .SaveScheduleExceptionAsync(this.context.BusinessAccountId, exception)
                    .ConfigureAwait(true);
                if (!result.IsSuccessful)
                {
                    this.ShowExceptionSaveError(exception.Date, result.ErrorCode, result.ErrorMessage);
                    return false;
                }

                // The sent object, not the server's reply, becomes the new baseline for that date.
                this.originalExceptions[exception.Date] = exception;
            }

            return true;
        }

        private bool IsExceptionChanged(TaskPlannerScheduleException edited)
        {
            // A date with no loaded exception is new and is always sent.
            if (!this.originalExceptions.TryGetValue(edited.Date, out TaskPlannerScheduleException original))
            {
                return true;
            }

            // Null and empty notes match, and a missing interval list matches an empty one;
            // intervals are compared in order.
            return original.Kind != edited.Kind
                || (original.Note ?? string.Empty) != (edited.Note ?? string.Empty)
                || !IsSameIntervals(original.Intervals ?? new List<TaskPlannerWorkInterval>(), edited.Intervals ?? new List<TaskPlannerWorkInterval>());
        }

        private void ShowExceptionSaveError(DateTime date, string errorCode, string serverMessage)
        {
            // The date appears in the current culture's short date form ahead of the message.
            ShowSectionError(
                this.ExceptionsErrorText,
                date.ToString("d", CultureInfo.CurrentCulture) + ": " + TaskPlannerText.GetErrorMessage(errorCode, serverMessage));
        }

        private void ApplyExceptionTexts()
        {
            // The server stores English keys; the labels are localized here.
            this.ExceptionDayOffItem.Content = TaskPlannerText.GetEnumText("ScheduleExceptionKind", "day_off");
            this.ExceptionWorkingDayItem.Content = TaskPlannerText.GetEnumText("ScheduleExceptionKind", "working_day");
            // Refreshes the Add or Update caption in the new language.
            this.UpdateExceptionEditorState();
            // The list is rebuilt only when it has exceptions, so row texts pick up the new
            // language; the picked date stays selected if it has one.
            if (this.editedExceptions.Count > 0)
            {
                this.RenderExceptionList(this.ExceptionDatePicker.SelectedDate?.Date);
            }
        }

        private void RenderAssignmentPolicy(string policy)
        {
            // Radios carry their policy key in Tag; an unknown or null policy falls back to the
            // everyone radio.
            RadioButton selected = this.GetAssignmentRadios().FirstOrDefault(radio => (string)radio.Tag == policy)
                ?? this.PolicyEveryoneRadio;
            selected.IsChecked = true;
        }

        private string GetSelectedAssignmentPolicy()
        {
            RadioButton selected = this.GetAssignmentRadios().FirstOrDefault(radio => radio.IsChecked == true);
            // Null when no radio is checked or the tag isn't a string.
            return selected?.Tag as string;
        }

        private RadioButton[] GetAssignmentRadios()
        {
            return new[]
            {
                this.PolicyEveryoneRadio,
                this.PolicyExceptManagersRadio,
                this.PolicySelfOnlyRadio,
                this.PolicyManagersOnlyRadio
            };
        }

        private void ApplyPolicyNames()
        {
            // The server stores English policy keys; the names are localized here.
            this.PolicyEveryoneText.Text = TaskPlannerText.GetEnumText("Policy", "everyone");
            this.PolicyExceptManagersText.Text = TaskPlannerText.GetEnumText("Policy", "everyone_except_managers");
            this.PolicySelfOnlyText.Text = TaskPlannerText.GetEnumText("Policy", "self_only");
            this.PolicyManagersOnlyText.Text = TaskPlannerText.GetEnumText("Policy", "managers_only");
            this.PastEditCurrentMonthText.Text = TaskPlannerText.GetEnumText("PastEditPolicy", "current_month");
            this.PastEditUnlimitedText.Text = TaskPlannerText.GetEnumText("PastEditPolicy", "unlimited");
        }

        private void RenderPastEdit(TaskPlannerPastEdit pastEdit)
        {
            // Missing past-edit data shows the last N days policy.
            string policy = pastEdit?.Policy ?? "last_days";
            // Zero or negative days from the server show as the default of 30.
            int days = pastEdit != null && pastEdit.Days > 0 ? pastEdit.Days : DefaultPastEditDays;
            this.PastEditDaysBox.Text = days.ToString(CultureInfo.InvariantCulture);
            // An unknown policy falls back to the last-days radio.
            RadioButton selected = this.GetPastEditRadios().FirstOrDefault(radio => (string)radio.Tag == policy)
                ?? this.PastEditLastDaysRadio;
            selected.IsChecked = true;
            // Enables or disables the days controls for the chosen policy and refreshes the
            // preview.
            this.UpdatePastEditState();
        }

        private RadioButton[] GetPastEditRadios()
        {
            return new[]
            {
                this.PastEditDisabledRadio,
                this.PastEditLastDaysRadio,
                this.PastEditCurrentMonthRadio,
                this.PastEditUnlimitedRadio
            };
        }

        private string GetSelectedPastEditPolicy()
        {
            RadioButton selected = this.GetPastEditRadios().FirstOrDefault(radio => radio.IsChecked == true);
            // When no radio is checked, the policy reads as last_days, the same fallback
            // RenderPastEdit uses.
            return selected?.Tag as string ?? "last_days";
        }

        private bool ValidatePastEdit()
        {
            // The number is only required when the last N days policy is chosen.
            bool isValid = this.GetSelectedPastEditPolicy() != "last_days"
                || PastEditWindowPreview.TryParseDays(this.PastEditDaysBox.Text, out int days);
            // Marks or unmarks the box, so its look matches the latest check.
            this.SetDaysBoxInvalid(!isValid);
            return isValid;
        }

        private void AddPastEditChanges(TaskPlannerSettingsInput changes)
        {
            string policy = this.GetSelectedPastEditPolicy();
            TaskPlannerPastEdit original = this.originalSettings.PastEdit;
            // Without loaded past-edit data, any selected policy counts as a change.
            if (policy != original?.Policy)
            {
                changes.PastEditPolicy = policy;
            }

            // Days travel only with the last N days policy and only when the number actually changed.
            if (policy == "last_days"
                && PastEditWindowPreview.TryParseDays(this.PastEditDaysBox.Text, out int days)
                && days != original?.Days)
            {
                changes.PastEditDays = days;
            }
        }

        private void PastEditOption_Checked(object sender, RoutedEventArgs e)
        {
            // Radios raise Checked while XAML sets their initial state, before the dialog is
            // initialized.
            if (!this.IsInitialized)
            {
                return;
            }

            this.UpdatePastEditState();
        }

        private void PastEditDaysBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (!this.IsInitialized)
            {
                return;
            }

            // Typing clears the invalid mark at once; validity is checked again on OK.
            this.SetDaysBoxInvalid(false);
            this.ApplyPastEditPreview();
        }

        private void PastEditDaysDownButton_Click(object sender, RoutedEventArgs e)
        {
            this.ChangePastEditDays(-1);
        }

        private void PastEditDaysUpButton_Click(object sender, RoutedEventArgs e)
        {
            this.ChangePastEditDays(1);
        }

        private void ChangePastEditDays(int step)
        {
            // An unparsable box stays as it is; the buttons only step from a valid number.
            if (!PastEditWindowPreview.TryParseDays(this.PastEditDaysBox.Text, out int days))
            {
                return;
            }

            // Clamped to 1 through 365: from 365 a step up stays at 365, and from 1 a step down
            // stays at 1.
            int next = Math.Max(1, Math.Min(365, days + step));
            // Setting Text raises TextChanged, which refreshes the preview.
            this.PastEditDaysBox.Text = next.ToString(CultureInfo.InvariantCulture);
        }

        private void UpdatePastEditState()
        {
            // Days can be edited only with the last N days policy; other policies keep the number
            // but ignore it.
            bool isDaysEditable = this.GetSelectedPastEditPolicy() == "last_days";
            this.PastEditDaysBox.IsEnabled = isDaysEditable;
            this.PastEditDaysDownButton.IsEnabled = isDaysEditable;
            this.PastEditDaysUpButton.IsEnabled = isDaysEditable;
            this.ApplyPastEditPreview();
        }

        private void SetDaysBoxInvalid(bool isInvalid)
        {
            if (isInvalid)
            {
                this.PastEditDaysBox.BorderBrush = InvalidBorderBrush;
                this.PastEditDaysBox.Background = InvalidBackgroundBrush;
                return;
            }

            // ClearValue removes the local values so the style's border and background show again.
            this.PastEditDaysBox.ClearValue(System.Windows.Controls.Control.BorderBrushProperty);
            this.PastEditDaysBox.ClearValue(System.Windows.Controls.Control.BackgroundProperty);
        }

        private void ApplyPastEditPreview()
        {
            // Called from ApplyLocalization and from change handlers that can run during XAML
            // loading, before initialization completes.
            if (!this.IsInitialized)
            {
                return;
            }

            string policy = this.GetSelectedPastEditPolicy();
            bool hasDays = PastEditWindowPreview.TryParseDays(this.PastEditDaysBox.Text, out int days);
            // Before settings load, the PC's date is used as business today.
            DateTime businessToday = this.originalSettings?.PastEdit?.BusinessToday ?? DateTime.Today;
            this.PastEditPreviewText.Text = this.GetPastEditPreviewText(policy, hasDays ? days : (int?)null, businessToday);
        }

        private string GetPastEditPreviewText(string policy, int? days, DateTime businessToday)
        {
            // Fixed texts cover disabled and unlimited, last_days without a valid number shows
            // nothing, and every other policy falls through to a computed start date.
            switch (policy)
            {
                case "disabled":
                    return this.GetText("PreviewDisabledText", "Members can add time only for today and can't change past entries.");
                case "unlimited":
                    return this.GetText("PreviewUnlimitedText", "Members can edit all their past entries.");
                case "last_days":
                    if (days == null)
                    {
                        return string.Empty;
                    }

                    break;
            }

            // When days is null, the default of 30 is passed; for last_days it is never null at
            // this point.
            DateTime? allowedFrom = PastEditWindowPreview.GetAllowedFrom(policy, days ?? DefaultPastEditDays, businessToday);
            // A null start date leaves the date blank in the sentence.
            return string.Format(
                CultureInfo.CurrentCulture,
                this.GetText("PreviewFromDateFormat", "Members can edit entries from {0}."),
                allowedFrom != null ? allowedFrom.Value.ToString("D", CultureInfo.CurrentCulture) : string.Empty);
        }

        private async Task LoadStorageSafelyAsync()
        {
            try
            {
                // Errors from the whole storage path, including the first page of largest files,
                // end up in the storage error line and never in the settings banner.
                await this.LoadStorageAsync().ConfigureAwait(true);
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Trace.TraceWarning("[PLANSETTINGS-005] Planner storage could not be loaded. " + ex.Message);
                this.ShowStorageError(TaskPlannerText.GetErrorMessage("NETWORK_ERROR", ex.Message));
            }
        }

        private async Task LoadStorageAsync()
        {
            // Binds the shared collection once, so later pages and deletions show up without
            // rebinding.
            this.LargestFilesList.ItemsSource = this.storageFiles;
            this.StorageUsageText.Text = this.GetText("StorageLoadingText", "Loading storage…");
            ChatOperationResult<TaskPlannerStorage> result = await this.context.Api
                .GetStorageAsync(this.context.BusinessAccountId)
                .ConfigureAwait(true);
            if (this.IsClosed)
            {
                return;
            }

            if (!result.IsSuccessful || result.Value == null)
            {
                this.StorageUsageText.Text = string.Empty;
                this.ShowStorageError(TaskPlannerText.GetErrorMessage(result.ErrorCode, result.ErrorMessage));
                return;
            }

            // The attachment service keeps the shared storage figures fresh.
            this.context.Attachments.ApplyStorage(result.Value);
            // The figures are rendered from the loaded value itself.
            this.RenderStorage(result.Value);
            // Only managers go on to load the largest-files list, whose panel is made visible
            // here.
            if (!this.context.IsManager)
            {
                return;
            }

            this.LargestFilesPanel.Visibility = Visibility.Visible;
            // A null cursor asks for the first page.
            await this.LoadLargestFilesAsync(null).ConfigureAwait(true);
        }

        private void RenderStorage(TaskPlannerStorage storage)
        {
            if (storage == null)
            {
                return;
            }

            // The bar takes the used fraction from the attachment rules.
            this.StorageBar.Value = MessageAttachmentRules.GetUsedFraction(storage);
            // Negative available bytes are shown as zero free.
            this.StorageUsageText.Text = string.Format(
                CultureInfo.CurrentCulture,
                this.GetText("StorageUsageFormat", "{0} used, {1} free. One file can be up to {2}."),
                MessageAttachmentRules.FormatUsage(storage),
                MessageAttachmentRules.FormatSize(Math.Max(0, storage.AvailableBytes)),
                MessageAttachmentRules.FormatSize(storage.MaxAttachmentBytes));
        }

        /// <summary>
        /// Fetches one page of the largest files; before is the cursor returned with the previous
        /// page.
        /// </summary>
        private async Task LoadLargestFilesAsync(string before)
        {
            ChatOperationResult<TaskPlannerAttachmentPage> result = await this.context.Api
                .GetLargestAttachmentsAsync(this.context.BusinessAccountId, before)
                .ConfigureAwait(true);
            if (this.IsClosed)
            {
                return;
            }

            if (!result.IsSuccessful || result.Value == null)
            {
                this.ShowStorageError(TaskPlannerText.GetErrorMessage(result.ErrorCode, result.ErrorMessage));
                return;
            }

            // The first page replaces the list, and later pages append to it.
            if (before == null)
            {
                this.storageFiles.Clear();
            }

            // Deleted attachments are left out, so a page can add fewer rows than it returned.
            foreach (TaskPlannerAttachment attachment in result.Value.Attachments.Where(attachment => !attachment.IsDeleted))
            {
                this.storageFiles.Add(this.CreateStorageFileRow(attachment));
            }

            // Stored after the rows are added, so UpdateLargestFilesState sees the new cursor.
            this.nextFilesCursor = result.Value.Next;
            this.UpdateLargestFilesState();
        }

        private PlannerStorageFileRow CreateStorageFileRow(TaskPlannerAttachment attachment)
        {
            // The owner name comes from the workspace members; a missing id or unknown user gives
            // no name.
            string owner = attachment.UserId.HasValue
                ? this.context.Workspace.FindMember(attachment.UserId.Value)?.DisplayName
                : null;
            string uploaded = attachment.CreatedAt.HasValue
                ? TaskPlannerText.FormatShortDate(TaskPlannerSchedule.ToLocal(attachment.CreatedAt.Value), true, CultureInfo.CurrentCulture)
                : null;
            // Empty parts are dropped: with only an upload date the details are that date alone,
            // and with neither part they are empty.
            string details = string.Join(" · ", new[] { owner, uploaded }.Where(text => !string.IsNullOrEmpty(text)));
            return new PlannerStorageFileRow(attachment, details, this.GetText("DeleteFileButton", "Delete"));
        }

        private void UpdateLargestFilesState()
        {
            this.LargestFilesEmptyText.Visibility = this.storageFiles.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            this.MoreFilesButton.Visibility = string.IsNullOrEmpty(this.nextFilesCursor) ? Visibility.Collapsed : Visibility.Visible;
        }

        private async void MoreFilesButton_Click(object sender, RoutedEventArgs e)
        {
            // There is nothing to fetch without a cursor, and no second request starts while
            // another storage call runs.
            if (this.isStorageBusy || string.IsNullOrEmpty(this.nextFilesCursor))
            {
                return;
            }

            this.isStorageBusy = true;
            try
            {
                await this.LoadLargestFilesAsync(this.nextFilesCursor).ConfigureAwait(true);
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Trace.TraceWarning("[PLANSETTINGS-006] More planner files could not be loaded. " + ex.Message);
                this.ShowStorageError(TaskPlannerText.GetErrorMessage("NETWORK_ERROR", ex.Message));
            }
            finally
            {
                this.isStorageBusy = false;
            }
        }

        private async void DeleteStorageFileButton_Click(object sender, RoutedEventArgs e)
        {
            PlannerStorageFileRow row = (sender as FrameworkElement)?.DataContext as PlannerStorageFileRow;
            // Clicks during another storage call are ignored before any confirmation is shown.
            if (row == null || this.isStorageBusy)
            {
                return;
            }

            // The box defaults to No, so only an explicit Yes deletes.
            if (!this.ConfirmDeleteStorageFile(row.Name))
            {
                return;
            }

            this.isStorageBusy = true;
            try
            {
                await this.DeleteStorageFileAsync(row).ConfigureAwait(true);
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Trace.TraceWarning("[PLANSETTINGS-007] Planner file could not be deleted. " + ex.Message);
                this.ShowStorageError(TaskPlannerText.GetErrorMessage("NETWORK_ERROR", ex.Message));
            }
            finally
            {
                this.isStorageBusy = false;
            }
        }

        private async Task DeleteStorageFileAsync(PlannerStorageFileRow row)
        {
            // Hides any earlier storage error before the new attempt.
            this.StorageErrorText.Visibility = Visibility.Collapsed;
            ChatOperationResult<TaskPlannerAttachmentResult> result = await this.context.Attachments
                .DeleteAsync(row.Attachment.Id)
                .ConfigureAwait(true);
            if (this.IsClosed)
            {
                return;
            }

            if (!result.IsSuccessful)
            {
                this.ShowStorageError(TaskPlannerText.GetErrorMessage(result.ErrorCode, result.ErrorMessage));
                return;
            }

            // On success the row is removed locally instead of reloading the page, and usage is
            // redrawn from the attachment service's current figures.
            this.storageFiles.Remove(row);
            this.RenderStorage(this.context.Attachments.Storage);
            this.UpdateLargestFilesState();
        }

        private void ShowStorageError(string text)
        {
            this.StorageErrorText.Text = text ?? string.Empty;
            // Unlike the settings notice, the storage error stays visible until a later delete
            // attempt hides it.
            this.StorageErrorText.Visibility = Visibility.Visible;
        }

        private bool ConfirmDeleteStorageFile(string name)
        {
            string question = string.Format(
                CultureInfo.CurrentCulture,
                this.GetText("DeleteFileConfirmText", "Delete \"{0}\"? It disappears from the conversation for everyone, and the space is freed."),
                name);
            // Owned by this dialog, so the box stays on top of it.
            MessageBoxResult result = System.Windows.MessageBox.Show(
                this,
                question,
                this.GetText("DeleteFileConfirmTitle", "Delete file"),
                System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Warning,
                System.Windows.MessageBoxResult.No);
            return result == System.Windows.MessageBoxResult.Yes;
        }
    }
}
