/*
 * Previews a "remember numbers" run and lets the user confirm it. For the project typed in the
 * combo box, the dialog asks the supplied createPlan callback for a plan. It shows the planned
 * numbers in a grid with checkboxes, and the skipped documents with their reasons in a second
 * grid. Unticking a planned row adds all of its candidates to an excluded set, and Confirm hands
 * back the project and that set. The other classes are row and option wrappers for grids and lists
 * that turn null fields into empty strings. The member row keeps editable permission flags apart
 * from its member until CommitPermissions copies them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ralroto.Models.ComponentNumbers;
using ralroto.Services;

namespace ralroto.Forms.ComponentNumbers
{
    /// <summary>
    /// Окно подтверждения запоминания номеров.
    /// Пользователь видит все номера, которые попадут в реестр, и при желании
    /// убирает отдельные записи из последовательности.
    /// </summary>
    public partial class ComponentNumberRememberPreviewDialog : Window
    {
        /// <summary>
        /// Star weights for the two grid rows. When both sections are visible, planned numbers get
        /// two thirds of the shared height and skipped documents get one third.
        /// </summary>
        private const double PlannedRowWeight = 2.0;
        private const double SkippedRowWeight = 1.0;

        /// <summary>
        /// Freezing makes the brush unmodifiable, so one static instance can be shared by every
        /// dialog.
        /// </summary>
        private static readonly Brush ErrorBorderBrush = CreateFrozenBrush(Color.FromRgb(185, 28, 28));

        /// <summary>
        /// Called with the trimmed, non-empty project name. If it is null, the plan is never
        /// rebuilt and stays empty.
        /// </summary>
        private readonly Func<string, ComponentNumberRememberPlan> createPlan;
        private readonly string scopeText;
        /// <summary>
        /// Candidates the user has unticked. The set survives plan rebuilds, so rows recreated
        /// after the project text changes start unticked again. It may still hold candidates from a
        /// previously typed project.
        /// </summary>
        private readonly HashSet<ComponentNumberCandidate> excludedCandidates = new HashSet<ComponentNumberCandidate>();
        private ComponentNumberRememberPlan plan = new ComponentNumberRememberPlan();
        private List<ComponentNumberPlannedRow> plannedRows = new List<ComponentNumberPlannedRow>();
        /// <summary>
        /// Trimmed project text from the latest UpdatePlan. Confirm returns this value, not the raw
        /// combo box text.
        /// </summary>
        private string plannedProject = "";

        /// <summary>
        /// Fields are stored before InitializeComponent. UpdatePlan runs last so the grids, texts
        /// and buttons match the initial project before any edit.
        /// </summary>
        ComponentNumberRememberPreviewDialog(string scopeText,
            IEnumerable<string> projects, string project,
            Func<string, ComponentNumberRememberPlan> createPlan)
        {
            this.scopeText = scopeText ?? "";
            this.createPlan = createPlan;

            InitializeComponent();
            ProjectComboBox.ItemsSource = (projects ?? Enumerable.Empty<string>()).ToList();
            ProjectComboBox.Text = project ?? "";
            ApplyTexts();
            UpdatePlan();
        }

        /// <summary>
        /// Returns null when the dialog closes without a true result or when CanRemember is false
        /// at that moment. Otherwise the choice receives its own copy of the excluded set.
        /// </summary>
        internal static ComponentNumberRememberChoice Confirm(Window owner, string scopeText,
            IEnumerable<string> projects, string project,
            Func<string, ComponentNumberRememberPlan> createPlan)
        {
            var window = new ComponentNumberRememberPreviewDialog(scopeText, projects, project, createPlan);
            if (WpfWindowService.ShowDialog(window, owner) != true || !window.CanRemember) return null;
            return new ComponentNumberRememberChoice(window.plannedProject, window.excludedCandidates);
        }

        /// <summary>
        /// Depends only on the plan, not on what is ticked. It decides whether the Remember button
        /// is shown at all.
        /// </summary>
        bool HasNumbers
        {
            get { return plan.Numbers.Count > 0; }
        }

        int SelectedCount
        {
            get { return plannedRows.Count(row => row.IsSelected); }
        }

        /// <summary>
        /// For example, project "A" with three planned rows gives true; if all three are then
        /// unticked, it gives false and the button is disabled.
        /// </summary>
        bool CanRemember
        {
            get { return plannedProject.Length > 0 && SelectedCount > 0; }
        }

        /// <summary>
        /// An empty project marks the field as invalid and clears plannedProject. The plan is not
        /// rebuilt in that case, so the previous rows stay visible while CanRemember stays false. A
        /// callback that returns null yields an empty plan.
        /// </summary>
        void UpdatePlan()
        {
            var project = (ProjectComboBox.Text ?? "").Trim();
            ShowProjectState(project.Length > 0);
            plannedProject = project;
            if (project.Length > 0 && createPlan != null)
                plan = createPlan(project) ?? new ComponentNumberRememberPlan();
            ShowPlan();
        }

        /// <summary>
        /// Rows are rebuilt from scratch on every call, so tick state comes from excludedCandidates
        /// rather than from earlier row objects.
        /// </summary>
        void ShowPlan()
        {
            plannedRows = plan.Numbers.Select(CreatePlannedRow).ToList();
            PlannedGrid.ItemsSource = plannedRows;
            SkippedGrid.ItemsSource = plan.Skipped.Select(CreateSkippedRow).ToList();

            ShowSection(PlannedPanel, PlannedRow, PlannedRowWeight, HasNumbers);
            ShowSection(SkippedPanel, SkippedRow, SkippedRowWeight, plan.Skipped.Count > 0);
            ApplySelectionState();
        }

        ComponentNumberPlannedRow CreatePlannedRow(ComponentNumberPlannedNumber planned)
        {
            // A row starts unticked if any one of its candidates was excluded. For example, with a
            // number shared by two documents where one was excluded earlier, the whole row is
            // unticked; ticking it again removes both candidates from the set. A null planned
            // number counts as not excluded.
            var excluded = planned != null && planned.Candidates.Any(excludedCandidates.Contains);
            var row = new ComponentNumberPlannedRow(planned,
                GetText("RalrotoIdWillBeCreated", "New, will be written to the files"), !excluded);
            row.PropertyChanged += PlannedRow_PropertyChanged;
            return row;
        }

        /// <summary>
        /// A missing candidate or skip record is replaced by empty values. The reason code is
        /// turned into readable text, and the number is trimmed.
        /// </summary>
        static ComponentNumberSkippedRow CreateSkippedRow(ComponentNumberSkippedDocument document)
        {
            var candidate = document.Candidate ?? new ComponentNumberCandidate();
            var reason = document.Skipped == null ? "" : document.Skipped.Reason;
            return new ComponentNumberSkippedRow(candidate.GetVisibleName(),
                (candidate.Number ?? "").Trim(), ComponentNumbersText.GetSkipReasonText(reason));
        }

        /// <summary>
        /// A hidden section's row switches to Auto height, so its collapsed panel takes no space
        /// and the other star row fills the rest.
        /// </summary>
        static void ShowSection(FrameworkElement panel, RowDefinition row,
            double weight, bool isVisible)
        {
            panel.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            row.Height = isVisible ? new GridLength(weight, GridUnitType.Star) : GridLength.Auto;
        }

        void ShowProjectState(bool isValid)
        {
            ProjectFieldBorder.BorderBrush = isValid ? Brushes.Transparent : ErrorBorderBrush;
            ProjectErrorTextBlock.Visibility = isValid ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// When there is nothing to save, Remember is hidden and Cancel becomes the default button
        /// labelled OK, so Enter closes the dialog.
        /// </summary>
        void ApplyButtonStates()
        {
            RememberButton.Visibility = HasNumbers ? Visibility.Visible : Visibility.Collapsed;
            RememberButton.IsEnabled = CanRemember;
            CancelButton.IsDefault = !HasNumbers;
            CancelButton.Content = HasNumbers
                ? GetText("CancelButton", "Cancel")
                : GetText("OkButton", "OK");
        }

        /// <summary>
        /// Each changed row raises PropertyChanged, which updates the excluded set through
        /// PlannedRow_PropertyChanged. The final refresh covers the case where no row changed, such
        /// as an empty list.
        /// </summary>
        void SetAllRowsSelected(bool isSelected)
        {
            foreach (var row in plannedRows)
                row.IsSelected = isSelected;
            ApplySelectionState();
        }

        /// <summary>
        /// Every candidate behind the row is added or removed together. Because the storage is a
        /// hash set, repeating the same state has no effect.
        /// </summary>
        void UpdateExcludedCandidates(ComponentNumberPlannedRow row)
        {
            foreach (var candidate in row.Candidates)
            {
                if (row.IsSelected) excludedCandidates.Remove(candidate);
                else excludedCandidates.Add(candidate);
            }
        }

        void ApplySelectionState()
        {
            ApplyPlanTexts();
            ApplyButtonStates();
            ShowSelectAllState();
        }

        /// <summary>
        /// Three-state display: all ticked gives checked, none gives unchecked, and a mix gives
        /// indeterminate (null). For example, 2 of 5 ticked gives null. An empty list counts as all
        /// ticked, because 0 equals 0.
        /// </summary>
        void ShowSelectAllState()
        {
            var selectedCount = SelectedCount;
            if (selectedCount == plannedRows.Count) SelectAllPlannedCheckBox.IsChecked = true;
            else if (selectedCount == 0) SelectAllPlannedCheckBox.IsChecked = false;
            else SelectAllPlannedCheckBox.IsChecked = null;
        }

        void ApplyTexts()
        {
            // The window title reuses the Remember button's text key.
            Title = GetText("RememberButton", "Remember numbers");
            RegistryTextBlock.Text = ComponentNumbersText.Format("RememberRegistryFormat",
                "Registry: {0}", scopeText);
            ProjectLabel.Text = GetText("ProjectLabel", "Project");
            ProjectErrorTextBlock.Text = GetText("RequiredFieldError", "Required field.");
            ProjectHintTextBlock.Text = GetText("RememberProjectHint",
                "Numbers are unique within a project. Choose an existing project or type a new name.");
            ApplyColumnTexts();
            RememberButton.Content = GetText("RememberButton", "Remember numbers");
        }

        /// <summary>
        /// These texts depend on the plan and the selection, so they are refreshed on every
        /// selection change, unlike ApplyTexts.
        /// </summary>
        void ApplyPlanTexts()
        {
            MessageTextBlock.Text = HasNumbers
                ? GetText("RememberPreviewMessage", "These numbers will be saved to the registry. A new ralroto_id is written to the document files first.")
                : GetText("RememberNothingToSave", "There are no new numbers to save. The reasons are listed below.");
            // The count shows ticked rows, not every planned number. For example, 5 planned with 2
            // unticked shows 3.
            PlannedTitleTextBlock.Text = ComponentNumbersText.Format("PlannedSectionFormat",
                "Will be saved ({0}):", SelectedCount);
            SkippedTitleTextBlock.Text = ComponentNumbersText.Format("SkippedSectionFormat",
                "Skipped ({0}):", plan.Skipped.Count);
        }

        void ApplyColumnTexts()
        {
            PlannedProjectColumn.Header = GetText("ProjectLabel", "Project");
            PlannedNumberColumn.Header = GetText("NumberLabel", "Number");
            PlannedNameColumn.Header = GetText("NameLabel", "Name");
            PlannedPathColumn.Header = GetText("PathLabel", "Last known path");
            // WPF treats a single underscore in header text as an access-key marker and hides it.
            // Doubling it makes the column show "ralroto_id" literally.
            PlannedRalrotoIdColumn.Header = "ralroto_id".Replace("_", "__");
            SkippedDocumentColumn.Header = GetText("DocumentColumn", "Document");
            SkippedNumberColumn.Header = GetText("NumberLabel", "Number");
            SkippedReasonColumn.Header = GetText("ReasonColumn", "Reason");
        }

        static string GetText(string key, string fallback)
        {
            return ComponentNumbersText.Get(key, fallback);
        }

        static Brush CreateFrozenBrush(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Every text edit calls createPlan again, so the callback runs once per change of the
        /// combo box text.
        /// </summary>
        void ProjectComboBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdatePlan();
        }

        /// <summary>
        /// Enter is marked as handled while the project box has focus.
        /// </summary>
        void ProjectComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) e.Handled = true;
        }

        /// <summary>
        /// Only IsSelected changes matter. This keeps the excluded set in step with checkbox edits
        /// made directly in the grid.
        /// </summary>
        void PlannedRow_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var row = sender as ComponentNumberPlannedRow;
            if (row == null || e.PropertyName != "IsSelected") return;
            UpdateExcludedCandidates(row);
            ApplySelectionState();
        }

        /// <summary>
        /// Only a true value after the click ticks all rows. Unchecked or indeterminate unticks
        /// every row.
        /// </summary>
        void SelectAllPlannedCheckBox_Click(object sender, RoutedEventArgs e)
        {
            SetAllRowsSelected(SelectAllPlannedCheckBox.IsChecked == true);
        }

        /// <summary>
        /// Setting DialogResult closes the window and makes ShowDialog return true; Confirm still
        /// checks CanRemember afterwards.
        /// </summary>
        void RememberButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }

    /// <summary>
    /// Looks up localized strings for the component number forms, with English fallbacks and
    /// skip-reason mapping.
    /// </summary>
    internal static class ComponentNumbersText
    {
        /// <summary>
        /// A single provider, shared by all callers, reads strings from the resource named by this
        /// base name.
        /// </summary>
        static readonly Services.Localization.ResourceTextProvider TextProvider =
            new Services.Localization.ResourceTextProvider("ralroto.Forms.ComponentNumbers.ComponentNumbersWindow");

        public static string Get(string key, string fallback)
        {
            return TextProvider.GetString(key, fallback);
        }

        /// <summary>
        /// Formats with the current culture. For example, "Skipped ({0}):" with 3 gives "Skipped
        /// (3):".
        /// </summary>
        public static string Format(string key, string fallback, params object[] arguments)
        {
            return string.Format(System.Globalization.CultureInfo.CurrentCulture,
                Get(key, fallback), arguments);
        }

        /// <summary>
        /// Maps known reason codes to localized text. An unknown code is shown as it is, and null
        /// becomes an empty string.
        /// </summary>
        public static string GetSkipReasonText(string reason)
        {
            switch (reason)
            {
                case "already_registered":
                    return Get("ReasonAlreadyRegistered", "already in the registry");
                case "conflict":
                    return Get("ReasonConflict", "the number in the registry belongs to another model");
                case "ralroto_id_taken":
                    return Get("ReasonRalrotoIdTaken", "the model's ralroto_id is linked to another number");
                case "already_exists":
                    return Get("ReasonAlreadyExists", "the number already exists in the project");
                case "write_failed":
                    return Get("ReasonWriteFailed", "ralroto_id could not be written to the file");
                case "empty_number":
                    return Get("ReasonEmptyNumber", "the number is empty");
                case "invalid_ralroto_id":
                    return Get("ReasonInvalidRalrotoId", "the ralroto_id in the file is not a valid UUID");
                default:
                    return reason ?? "";
            }
        }
    }

    /// <summary>
    /// Строка реестра: обёртка над записью реестра.
    /// </summary>
    internal sealed class ComponentNumberRow
    {
        /// <summary>
        /// A null record is replaced by an empty one, so the string getters below never dereference
        /// null.
        /// </summary>
        public ComponentNumberRow(ComponentNumberRecord record)
        {
            Record = record ?? new ComponentNumberRecord();
        }

        public ComponentNumberRecord Record { get; }

        public string Number { get { return Record.Number ?? ""; } }
        public string Project { get { return Record.Project ?? ""; } }
        public string Name { get { return Record.Name ?? ""; } }
        public string Description { get { return Record.Description ?? ""; } }
        public string LastKnownFullPath { get { return Record.LastKnownFullPath ?? ""; } }
        public string RalrotoId { get { return Record.RalrotoId ?? ""; } }
        public string CreatedByName { get { return Record.CreatedByName ?? ""; } }

        public DateTimeOffset? CreatedAt { get { return Record.CreatedAt; } }
        public DateTimeOffset? UpdatedAt { get { return Record.UpdatedAt; } }

        /// <summary>
        /// Даты в местном времени в краткой записи текущей культуры.
        /// </summary>
        public string CreatedAtText { get { return FormatMoment(Record.CreatedAt); } }
        public string UpdatedAtText { get { return FormatMoment(Record.UpdatedAt); } }

        /// <summary>
        /// Returns an empty string when there is no value. Otherwise it converts to local time and
        /// uses the "g" pattern, which is the culture's short date followed by short time.
        /// </summary>
        static string FormatMoment(DateTimeOffset? moment)
        {
            if (!moment.HasValue) return "";
            return moment.Value.ToLocalTime().ToString("g", System.Globalization.CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// Planned row for the preview grid. It raises a change notification for IsSelected so the
    /// dialog can update its excluded set.
    /// </summary>
    internal sealed class ComponentNumberPlannedRow : System.ComponentModel.INotifyPropertyChanged
    {
        private bool isSelected;

        public ComponentNumberPlannedRow(ComponentNumberPlannedNumber planned, string newRalrotoIdText,
            bool isSelected)
        {
            // A null planned number is replaced by one built from nulls, so Candidates and Input
            // come from that object instead.
            var source = planned ?? new ComponentNumberPlannedNumber(null, null);
            var input = source.Input;
            Candidates = source.Candidates;
            Project = input.Project ?? "";
            Number = input.Number ?? "";
            Name = input.Name ?? "";
            LastKnownFullPath = input.LastKnownFullPath ?? "";
            // Without an existing ralroto_id, the localized "will be created" text is shown
            // instead, so this column is display text, not always an identifier.
            RalrotoId = !string.IsNullOrEmpty(input.RalrotoId) ? input.RalrotoId : newRalrotoIdText ?? "";
            this.isSelected = isSelected;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public IReadOnlyList<ComponentNumberCandidate> Candidates { get; }

        /// <summary>
        /// Notifies only on a real change, so setting the same value again does not trigger the
        /// dialog's handler.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsSelected"));
            }
        }

        public string Project { get; }
        public string Number { get; }
        public string Name { get; }
        public string LastKnownFullPath { get; }
        public string RalrotoId { get; }
    }

    internal sealed class ComponentNumberSkippedRow
    {
        public ComponentNumberSkippedRow(string document, string number, string reason)
        {
            Document = document ?? "";
            Number = number ?? "";
            Reason = reason ?? "";
        }

        public string Document { get; }
        public string Number { get; }
        public string Reason { get; }
    }

    /// <summary>Подтверждённое пользователем запоминание: проект и исключённые кандидаты.</summary>
    internal sealed class ComponentNumberRememberChoice
    {
        /// <summary>
        /// A copy taken at construction, so later edits to the dialog's set do not affect this
        /// choice.
        /// </summary>
        private readonly HashSet<ComponentNumberCandidate> excludedCandidates;

        public ComponentNumberRememberChoice(string project,
            IEnumerable<ComponentNumberCandidate> excludedCandidates)
        {
            Project = project ?? "";
            this.excludedCandidates = new HashSet<ComponentNumberCandidate>(excludedCandidates ?? Enumerable.Empty<ComponentNumberCandidate>());
        }

        public string Project { get; }

        /// <summary>
        /// Keeps the order of the given sequence and drops only the excluded candidates. A null
        /// input yields an empty list.
        /// </summary>
        public List<ComponentNumberCandidate> GetIncludedCandidates(IEnumerable<ComponentNumberCandidate> candidates)
        {
            return (candidates ?? Enumerable.Empty<ComponentNumberCandidate>())
                .Where(candidate => !excludedCandidates.Contains(candidate))
                .ToList();
        }
    }

    /// <summary>Вариант отбора документов для запоминания.</summary>
    internal sealed class ComponentNumberScopeOption
    {
        public ComponentNumberScopeOption(ComponentNumberScope scope, string displayText)
        {
            Scope = scope;
            DisplayText = displayText ?? "";
        }

        public ComponentNumberScope Scope { get; }
        public string DisplayText { get; }
    }

    /// <summary>
    /// Вариант фильтра проекта. Проект null означает все проекты.
    /// </summary>
    internal sealed class ComponentNumberProjectOption
    {
        public ComponentNumberProjectOption(string project, string displayText)
        {
            Project = project;
            DisplayText = displayText ?? "";
        }

        public string Project { get; }
        public string DisplayText { get; }
        /// <summary>
        /// Only null means all projects; an empty string is treated as a concrete project name.
        /// </summary>
        public bool IsAllProjects { get { return Project == null; } }
    }

    /// <summary>
    /// Строка таблицы «Открытые документы»: тип документа и номер с наименованием.
    /// </summary>
    internal sealed class ComponentNumberMatchRow
    {
        public ComponentNumberMatchRow(string typeText, System.Windows.Media.Brush typeBrush,
            ComponentNumberRecord record)
        {
            var source = record ?? new ComponentNumberRecord();
            TypeText = typeText ?? "";
            TypeBrush = typeBrush;
            // A blank name gives the number alone; otherwise the text is "number — name". For
            // example, Number "A-12" and Name "Bracket" give "A-12 — Bracket".
            Text = string.IsNullOrWhiteSpace(source.Name)
                ? source.Number ?? ""
                : source.Number + " — " + source.Name;
        }

        public string TypeText { get; }
        public System.Windows.Media.Brush TypeBrush { get; }
        public string Text { get; }
    }

    /// <summary>
    /// Grid row for a registry member. The four permission flags are edited here and are written to
    /// the member only by CommitPermissions.
    /// </summary>
    internal sealed class ComponentNumberMemberRow : System.ComponentModel.INotifyPropertyChanged
    {
        private ComponentNumberMember member;
        private bool canCreate;
        private bool canRead;
        private bool canUpdate;
        private bool canDelete;
        private bool isSaving;

        public ComponentNumberMemberRow(ComponentNumberMember member, string roleText)
        {
            RoleText = roleText ?? "";
            SetMember(member);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public ComponentNumberMember Member { get { return member; } }
        public string UserName { get { return member.UserName ?? ""; } }
        public string UserEmail { get { return member.UserEmail ?? ""; } }
        public string RoleText { get; }

        /// <summary>
        /// Managers are never editable, and every row is locked while its save is in progress.
        /// </summary>
        public bool IsEditable
        {
            get { return !member.IsManager && !isSaving; }
        }

        public bool CanCreate
        {
            get { return canCreate; }
            set { SetFlag(ref canCreate, value, "CanCreate"); }
        }

        public bool CanRead
        {
            get { return canRead; }
            set { SetFlag(ref canRead, value, "CanRead"); }
        }

        public bool CanUpdate
        {
            get { return canUpdate; }
            set { SetFlag(ref canUpdate, value, "CanUpdate"); }
        }

        public bool CanDelete
        {
            get { return canDelete; }
            set { SetFlag(ref canDelete, value, "CanDelete"); }
        }

        /// <summary>
        /// Builds a new permissions object from the current flags, without changing the member.
        /// </summary>
        public ComponentNumberPermissions GetPermissions()
        {
            return new ComponentNumberPermissions
            {
                CanCreate = canCreate,
                CanRead = canRead,
                CanUpdate = canUpdate,
                CanDelete = canDelete
            };
        }

        /// <summary>
        /// A null member is replaced by an empty one, and the flags are reloaded from it at once.
        /// </summary>
        public void SetMember(ComponentNumberMember value)
        {
            member = value ?? new ComponentNumberMember();
            ResetPermissions();
        }

        /// <summary>
        /// Copies the current flags onto the member. After this, ResetPermissions reproduces the
        /// same values.
        /// </summary>
        public void CommitPermissions()
        {
            member.Permissions = GetPermissions();
        }

        /// <summary>
        /// Re-reads the flags from the member and gives managers all four rights, whatever their
        /// stored permissions are. IsEditable is raised because a new member may differ in
        /// IsManager.
        /// </summary>
        public void ResetPermissions()
        {
            var permissions = member.Permissions ?? new ComponentNumberPermissions();
            var isManager = member.IsManager;
            CanCreate = isManager || permissions.CanCreate;
            CanRead = isManager || permissions.CanRead;
            CanUpdate = isManager || permissions.CanUpdate;
            CanDelete = isManager || permissions.CanDelete;
            OnPropertyChanged("IsEditable");
        }

        /// <summary>
        /// Raises IsEditable on every call, even if the value did not change.
        /// </summary>
        public void SetSaving(bool value)
        {
            isSaving = value;
            OnPropertyChanged("IsEditable");
        }

        /// <summary>
        /// Writes the value and notifies only when it differs, so resetting to the same flags
        /// raises no events.
        /// </summary>
        void SetFlag(ref bool field, bool value, string propertyName)
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged(propertyName);
        }

        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
