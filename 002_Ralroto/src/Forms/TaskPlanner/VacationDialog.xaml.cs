/*
 * Lets a user create, view, change or delete one absence of a planner member in a WPF dialog.
 * ShowCreate and ShowEdit build the window and call Initialize, which fills the inputs while
 * isInitializing is set. It then runs ApplyAccess, which enables inputs from the permission check
 * for the selected member, and UpdateValidation, which sets error text, red borders, the Save
 * state and the day counter. Saving sends a full input for a new absence, or only the changed
 * fields of an existing one, through the workspace. Delete asks for confirmation first, and
 * RunSafelyAsync turns thrown exceptions into failed results. SetBusy wraps each request so
 * repeated clicks are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using ralroto.Forms.Dialogs;
using ralroto.Forms.Common;
using ralroto.Models.TaskPlanner;
using ralroto.Services.Chat;
using ralroto.Services;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    /// <summary>Adds, edits, and deletes one absence</summary>
    public partial class VacationDialog : DesktopWindow
    {
        /// <summary>
        /// SetInvalid assigns this frozen brush to mark a date picker red, and clears the local
        /// value to restore the normal border.
        /// </summary>
        private static readonly Brush InvalidBorderBrush = TaskPlannerBrushes
            .CreateFrozenBrush("#DC2626");
        /// <summary>
        /// Upper limit for the inclusive day count from GetDayCount. For example, 1 Jan to 31 Dec
        /// of a leap year counts 366 days and is allowed, but one more day is rejected.
        /// </summary>
        private const int MaxAbsenceDays = 366;

        /// <summary>
        /// Stays null until Initialize runs. CanEdit returns false while it is null, and the Show
        /// methods never open the dialog without it.
        /// </summary>
        private TaskPlannerContext context;
        /// <summary>
        /// Null means a new absence is being created; otherwise it is the stored absence that
        /// CreateChanges compares against and DeleteButton_Click removes.
        /// </summary>
        private TaskPlannerVacation vacation;
        /// <summary>
        /// The member passed in by the Show methods. It is used for the fixed name and as the
        /// fallback when the member list is hidden or has nothing selected.
        /// </summary>
        private int userId;
        /// <summary>
        /// True while a save or delete request is running. It blocks new clicks and keeps Save
        /// disabled.
        /// </summary>
        private bool isBusy;
        /// <summary>
        /// Set while Initialize fills the controls, so UpdateValidation and
        /// MemberList_SelectionChanged ignore the change events this raises.
        /// </summary>
        private bool isInitializing;

        /// <summary>
        /// Creates an absence dialog
        /// </summary>
        public VacationDialog()
        {
            InitializeComponent();

            // Uses the current culture's language for the window, so date pickers and formatted
            // text follow the user's regional format instead of the WPF default.
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(
                System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag);

            // Focus is chosen on Loaded because it depends on which controls ended up visible and
            // enabled.
            Loaded += VacationDialog_Loaded;
        }

        /// <summary>
        /// Shows a dialog for a new absence, starting on a given day
        /// </summary>
        /// <param name="owner">Window used as the dialog owner</param>
        /// <param name="context">Service and permission context</param>
        /// <param name="userId">Member the absence belongs to</param>
        /// <param name="startDate">First day, or the current day when null</param>
        internal static void ShowCreate(
            Window owner,
            TaskPlannerContext context,
            int userId,
            DateTime? startDate)
        {
            // Without a context, nothing can be checked or saved, so no dialog is shown.
            if (context == null)
                return;

            // The time part is dropped, and the same day is used as both first and last day. A new
            // absence therefore starts as one day, and the counter shows 1.
            DateTime defaultDate = (startDate ?? DateTime.Today).Date;
            VacationDialog dialog = new VacationDialog();
            dialog.Initialize(
                context,
                null,
                userId,
                defaultDate,
                defaultDate,
                "vacation",
                "");
            WpfWindowService.ShowDialog(dialog, owner);
        }

        /// <summary>
        /// Shows a dialog for an existing absence
        /// </summary>
        /// <param name="owner">Window used as the dialog owner</param>
        /// <param name="context">Service and permission context</param>
        /// <param name="vacation">Absence to view or change</param>
        internal static void ShowEdit(
            Window owner,
            TaskPlannerContext context,
            TaskPlannerVacation vacation)
        {
            // Both the context and the stored absence are needed to fill and check the form.
            if (context == null || vacation == null)
                return;

            VacationDialog dialog = new VacationDialog();
            // Unknown kind names fall back to the vacation button in GetKindButton.
            dialog.Initialize(
                context,
                vacation,
                vacation.UserId,
                vacation.StartDate,
                vacation.EndDate,
                vacation.Kind,
                vacation.Note);
            WpfWindowService.ShowDialog(dialog, owner);
        }

        /// <summary>
        /// Applies initial form data without calling the server
        /// </summary>
        private void Initialize(
            TaskPlannerContext newContext,
            TaskPlannerVacation existing,
            int memberId,
            DateTime start,
            DateTime end,
            string kind,
            string note)
        {
            // The flag is cleared before ApplyAccess and UpdateValidation, so those run once, on
            // the final field values.
            isInitializing = true;
            this.context = newContext;
            this.vacation = existing;
            this.userId = memberId;
            // Must come after vacation and userId are assigned, because ShowMemberChoice reads
            // both.
            ShowMemberChoice();
            GetKindButton(kind).IsChecked = true;
            StartDatePicker.SelectedDate = start.Date;
            EndDatePicker.SelectedDate = end.Date;
            NoteBox.Text = note ?? "";
            isInitializing = false;

            ApplyAccess();
            UpdateValidation();
        }

        /// <summary>
        /// Chooses the fixed name or the member list for a new absence
        /// </summary>
        private void ShowMemberChoice()
        {
            // Only a manager creating a new absence can pick the member. Every other case shows a
            // fixed name.
            bool memberCanBeChosen = vacation == null && context.IsManager;
            MemberList.Visibility = memberCanBeChosen
                ? Visibility.Visible
                : Visibility.Collapsed;
            MemberNameText.Visibility = memberCanBeChosen
                ? Visibility.Collapsed
                : Visibility.Visible;

            // A member that can't be found is shown as a former member.
            TaskPlannerMember member = context.Workspace.FindMember(userId);
            MemberNameText.Text = member == null
                ? TaskPlannerText.Get("Calendar.FormerMember", "Former member")
                : member.DisplayName;

            if (!memberCanBeChosen)
                return;

            // Only active members are listed. Selection prefers the given member, then the current
            // user. If neither is active, nothing is selected and validation asks for a member.
            List<TaskPlannerMember> members = context.Workspace.Members
                .Where(item => item.IsActive)
                .ToList();
            MemberList.ItemsSource = members;
            MemberList.SelectedItem = members.FirstOrDefault(item => item.UserId == userId)
                ?? members.FirstOrDefault(item => item.UserId == context.CurrentUserId);
        }

        private void VacationDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the member list if it can be used, then to the checked kind button,
            // and otherwise to Cancel, which read-only users can still reach.
            if (MemberList.IsVisible && MemberList.IsEnabled)
            {
                MemberList.Focus();
                return;
            }

            RadioButton checkedKind = GetKindButtons()
                .FirstOrDefault(button => button.IsChecked == true);
            if (checkedKind?.IsEnabled == true)
            {
                checkedKind.Focus();
                return;
            }

            CancelButton.Focus();
        }

        /// <summary>
        /// Gets the member whose absence is being saved
        /// </summary>
        private int GetSelectedUserId()
        {
            // A selection in the hidden list is ignored. An empty selection in a visible list also
            // falls back to userId.
            TaskPlannerMember selectedMember = MemberList.Visibility == Visibility.Visible
                ? MemberList.SelectedItem as TaskPlannerMember
                : null;
            if (selectedMember != null)
                return selectedMember.UserId;

            return userId;
        }

        /// <summary>
        /// Gets whether the current user can change the member shown
        /// </summary>
        private bool CanEdit
        {
            get
            {
                // Evaluated on every read from the current selection, so picking another member in
                // the list can change the rights.
                return context != null && TaskPlannerPermissions.CanEditVacation(
                    GetSelectedUserId(),
                    context.CurrentUserId,
                    context.Role);
            }
        }

        /// <summary>
        /// Applies owner-or-manager rights
        /// </summary>
        private void ApplyAccess()
        {
            // Every input, including the member list and the kind buttons, is enabled or disabled
            // together.
            bool canEdit = CanEdit;
            foreach (UIElement input in GetInputs())
            {
                input.IsEnabled = canEdit;
            }

            // Delete appears only for a stored absence that the user may change.
            DeleteButton.Visibility = vacation != null && canEdit
                ? Visibility.Visible
                : Visibility.Collapsed;
            SaveButton.Visibility = canEdit
                ? Visibility.Visible
                : Visibility.Collapsed;
            // A read-only view offers Close instead of Cancel, since nothing can be discarded.
            CancelButton.Content = canEdit
                ? GetText("CancelButton.Text", "Cancel")
                : TaskPlannerText.Get("Shell.CloseButton", "Close");
            // The hint is only shown when editing is denied and a context exists.
            HintText.Text = canEdit || context == null
                ? ""
                : GetText(
                    "ReadOnlyHint",
                    "Only the owner and managers can change absences of other members.");
            HintText.Visibility = HintText.Text.Length > 0
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        /// <summary>
        /// Gets all form inputs that follow access changes
        /// </summary>
        private IEnumerable<UIElement> GetInputs()
        {
            return new UIElement[]
            {
                    MemberList,
                    StartDatePicker,
                    EndDatePicker,
                    NoteBox
                }.Concat(GetKindButtons());
        }

        /// <summary>
        /// Gets all absence kind buttons
        /// </summary>
        private IEnumerable<RadioButton> GetKindButtons()
        {
            return new[]
            {
                    VacationKindButton,
                    SickLeaveKindButton,
                    DayOffKindButton
                };
        }

        /// <summary>
        /// Gets the button for a server kind name
        /// </summary>
        private RadioButton GetKindButton(string kind)
        {
            // Matches the kind name against each button's Tag. A null or unknown kind selects the
            // vacation button.
            return GetKindButtons().FirstOrDefault(
                button => object.Equals(button.Tag, kind))
                ?? VacationKindButton;
        }

        /// <summary>
        /// Gets the checked server kind name
        /// </summary>
        private string GetSelectedKind()
        {
            RadioButton button = GetKindButtons()
                .FirstOrDefault(item => item.IsChecked == true);
            // Falls back to "vacation" when no kind button is checked.
            return button == null ? "vacation" : (string)button.Tag;
        }

        /// <summary>
        /// Shared handler for date, note and kind changes.
        /// </summary>
        private void Input_Changed(object sender, RoutedEventArgs e)
        {
            UpdateValidation();
        }

        private void MemberList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting ItemsSource and SelectedItem during Initialize raises this event. Skipping
            // it keeps ApplyAccess from running before the fields are filled.
            if (isInitializing)
                return;

            // Rights depend on the selected member, so access is recalculated before validation.
            ApplyAccess();
            UpdateValidation();
        }

        /// <summary>
        /// Shows field and range errors and days counter
        /// </summary>
        private void UpdateValidation()
        {
            if (isInitializing)
                return;

            DateTime? start = StartDatePicker.SelectedDate;
            DateTime? end = EndDatePicker.SelectedDate;
            string range = GetValidationError(start, end);
            // The start picker is marked only when it is empty. Once a start is set, any
            // validation message, including the member message, also marks the end picker.
            SetInvalid(StartDatePicker, !start.HasValue);
            SetInvalid(EndDatePicker, start.HasValue && (!end.HasValue || range != null));
            ShowError(range);

            // Save needs a valid form, no running request, and edit rights.
            SaveButton.IsEnabled = range == null && !isBusy && CanEdit;

            // For example, 3 Mar to 5 Mar shows "Calendar days: 3". The counter is blank while any
            // error exists.
            DaysSummaryText.Text = range == null && start.HasValue && end.HasValue
                ? string.Format(
                    System.Globalization.CultureInfo.CurrentCulture,
                    GetText("DaysFormat", "Calendar days: {0}"),
                    GetDayCount(start.Value, end.Value))
                : "";
        }

        /// <summary>
        /// Gets the first validation problem in the date range
        /// </summary>
        private string GetValidationError(DateTime? start, DateTime? end)
        {
            // Checks run in order and only the first problem is returned. The member check applies
            // only when the list is visible.
            if (MemberList.Visibility == Visibility.Visible
                && MemberList.SelectedItem == null)
            {
                return GetText("MemberRequired", "Choose a member.");
            }
            if (start == null)
                return GetText("StartRequired", "Choose the first day.");
            if (end == null)
                return GetText("EndRequired", "Choose the last day.");
            // Only dates are compared, so times of day can't make a same-day range invalid.
            if (end.Value.Date < start.Value.Date)
                return GetText(
                    "EndBeforeStart",
                    "The last day can't be earlier than the first day.");
            // For example, 1 Jan 2024 to 1 Jan 2025 counts 367 days and is rejected.
            if (GetDayCount(start.Value, end.Value) > MaxAbsenceDays)
                return GetText("TooLong", "An absence can't be longer than 366 days.");

            return null;
        }

        private static int GetDayCount(DateTime start, DateTime end)
        {
            // The difference between two dates is a whole number of days. Adding 1 counts both
            // ends, so a single day gives 1.
            return (int)(end.Date - start.Date).TotalDays + 1;
        }

        private static void SetInvalid(Control input, bool isInvalid)
        {
            // ClearValue removes the local brush, so the style or template border takes effect
            // again.
            if (isInvalid) input.BorderBrush = InvalidBorderBrush;
            else input.ClearValue(Control.BorderBrushProperty);
        }

        private void ShowError(string message)
        {
            ErrorText.Text = message ?? "";
            ErrorPanel.Visibility = string.IsNullOrEmpty(message)
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        /// <summary>
        /// Save is recomputed from validation and rights instead of simply re-enabled, so ending a
        /// request can't enable an invalid form.
        /// </summary>
        private void SetBusy(bool value)
        {
            isBusy = value;
            DeleteButton.IsEnabled = !value;
            CancelButton.IsEnabled = !value;
            SaveButton.IsEnabled = !value
                && GetValidationError(
                    StartDatePicker.SelectedDate,
                    EndDatePicker.SelectedDate) == null
                && CanEdit;
        }

        /// <summary>
        /// Saves a new absence, or only changed fields of an existing one
        /// </summary>
        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // A second click while a request is running returns here.
            if (context == null || isBusy || !CanEdit)
                return;
            // The form is checked again right before sending, because SaveAsync and CreateInput
            // read both dates with .Value.
            if (GetValidationError(
                StartDatePicker.SelectedDate,
                EndDatePicker.SelectedDate) != null)
            {
                return;
            }

            SetBusy(true);
            // A thrown exception comes back as a failed result, so SetBusy(false) below is always
            // reached.
            ChatOperationResult<TaskPlannerVacation> result = await RunSafelyAsync(
                () => SaveAsync(),
                "[PLANVACATION-001]");
            SetBusy(false);

            // SaveAsync returns null when an existing absence has no changed fields. That case
            // closes the dialog like a success.
            if (result == null || result.IsSuccessful)
            {
                Close();
                return;
            }

            ShowServerError(
                result.ErrorCode,
                result.ErrorMessage,
                "[PLANVACATION-002] Absence could not be saved. ");
        }

        private Task<ChatOperationResult<TaskPlannerVacation>> SaveAsync()
        {
            // A new absence sends every field, including the chosen member.
            if (vacation == null)
                return context.Workspace.CreateVacationAsync(CreateInput());

            TaskPlannerVacationInput changes = CreateChanges();
            // Nothing is sent when no field differs.
            if (changes.Fields.Count == 0)
                return Task.FromResult<ChatOperationResult<TaskPlannerVacation>>(null);
            return context.Workspace.UpdateVacationAsync(vacation.Id, changes);
        }

        private TaskPlannerVacationInput CreateInput()
        {
            // The note is sent as typed here, while CreateChanges compares trimmed text.
            return new TaskPlannerVacationInput
            {
                UserId = GetSelectedUserId(),
                Kind = GetSelectedKind(),
                StartDate = StartDatePicker.SelectedDate.Value.Date,
                EndDate = EndDatePicker.SelectedDate.Value.Date,
                Note = NoteBox.Text
            };
        }

        private TaskPlannerVacationInput CreateChanges()
        {
            // Only fields that differ from the stored absence are assigned, and the member is
            // never part of an update. SaveAsync checks changes.Fields to decide whether anything
            // needs sending.
            TaskPlannerVacationInput changes = new TaskPlannerVacationInput();
            // Both notes are trimmed and a stored null counts as empty, so whitespace-only edits
            // produce no change.
            string note = NoteBox.Text.Trim();
            if (!GetSelectedKind().Equals(vacation.Kind))
                changes.Kind = GetSelectedKind();
            if (!StartDatePicker.SelectedDate.Value.Date.Equals(vacation.StartDate.Date))
                changes.StartDate = StartDatePicker.SelectedDate.Value.Date;
            if (!EndDatePicker.SelectedDate.Value.Date.Equals(vacation.EndDate.Date))
                changes.EndDate = EndDatePicker.SelectedDate.Value.Date;
            if (!note.Equals((vacation.Note ?? "").Trim()))
                changes.Note = note;

            return changes;
        }

        /// <summary>
        /// Deletes the current absence after confirmation
        /// </summary>
        private async void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Confirmation is asked last, so the question only appears once every other check has
            // passed.
            if (context == null || vacation == null || isBusy || !CanEdit
                || !ConfirmDelete())
            {
                return;
            }

            SetBusy(true);
            ChatOperationResult<bool> result = await RunSafelyAsync(
                () => context.Workspace.DeleteVacationAsync(vacation.Id),
                "[PLANVACATION-003]");
            SetBusy(false);

            // Unlike saving, a null result counts as a failure here, and the error is shown with a
            // null code.
            if (result != null && result.IsSuccessful)
            {
                Close();
                return;
            }

            ShowServerError(
                result?.ErrorCode,
                result?.ErrorMessage,
                "[PLANVACATION-004] Absence could not be deleted. ");
        }

        private bool ConfirmDelete()
        {
            // Falls back to the name already shown in the dialog when the member can't be found.
            TaskPlannerMember member = context.Workspace.FindMember(vacation.UserId);
            string name = member == null ? MemberNameText.Text : member.DisplayName;
            string absenceText = CalendarVisuals.GetAbsenceText(vacation, name);
            string question = GetText(
                    "DeleteQuestion",
                    "Delete this absence? This can't be undone.")
                + Environment.NewLine + Environment.NewLine + absenceText;

            // No is the default result, so pressing Enter keeps the absence.
            return MessageBox.Show(
                this,
                question,
                GetText("DeleteTitle", "Delete absence"),
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning,
                MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        private void ShowServerError(string code, string message, string logMessage)
        {
            // A null code adds nothing to the logged text.
            Trace.TraceWarning(logMessage + code);
            string text = TaskPlannerText.GetErrorMessage(code, message);

            // These two codes are shown inline, with both date pickers marked red, and the dialog
            // stays open for correction. The next input change clears the marks through
            // UpdateValidation. Any other code opens a separate error dialog.
            if (code == "PLANNER_VACATION_OVERLAP"
                || code == "VALIDATION_ERROR")
            {
                ShowError(text);
                SetInvalid(StartDatePicker, true);
                SetInvalid(EndDatePicker, true);
                return;
            }

            WpfWindowService.ShowDialog(
                new ErrorDetailsDialog(code ?? "", text),
                this);
        }

        /// <summary>
        /// Calls a workspace operation and keeps UI free of raw exceptions
        /// </summary>
        private static async Task<ChatOperationResult<T>> RunSafelyAsync<T>(
            Func<Task<ChatOperationResult<T>>> action,
            string logCode)
        {
            try
            {
                return await action();
            }
            catch (Exception exception) when (!(exception is OutOfMemoryException))
            {
                Trace.TraceWarning(logCode + " Absence request failed. "
                    + exception.Message);
                return ChatOperationResult<T>.Failure(exception.Message, "");
            }
        }

        /// <summary>
        /// Re-applies localized dialog texts
        /// </summary>
        public override void ApplyLocalization()
        {
            // ApplyAccess and UpdateValidation run again because they also set localized texts:
            // the Cancel label, the hint and the day counter.
            base.ApplyLocalization();
            Title = GetDialogTitle();
            SaveButton.Content = GetText("SaveButton.Text", "Save");
            DeleteButton.Content = GetText("DeleteButton.Text", "Delete");
            ApplyKindTexts(VacationKindText, VacationSwatch, "vacation");
            ApplyKindTexts(SickLeaveKindText, SickLeaveSwatch, "sick_leave");
            ApplyKindTexts(DayOffKindText, DayOffSwatch, "day_off");
            ApplyAccess();
            UpdateValidation();
        }

        /// <summary>
        /// The title depends on the mode and rights: add for a new absence, a view title when
        /// read-only, and edit otherwise.
        /// </summary>
        private string GetDialogTitle()
        {
            if (vacation == null)
                return TaskPlannerText.Get("Command.AddVacation", "Add vacation");
            if (!CanEdit)
                return GetText("ViewTitle", "Absence");

            return GetText("EditTitle", "Edit absence");
        }

        /// <summary>
        /// Gives each kind its localized name and the same hatch fill and stroke that
        /// CalendarVisuals uses for that kind.
        /// </summary>
        private static void ApplyKindTexts(TextBlock text, Border swatch, string kind)
        {
            text.Text = TaskPlannerText.GetEnumText("AbsenceKind", kind);
            swatch.Background = CalendarVisuals.GetAbsenceHatch(kind);
            swatch.BorderBrush = CalendarVisuals.GetAbsenceStroke(kind);
        }
    }
}
