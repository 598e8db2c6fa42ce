using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ralroto.Models.ComponentNumbers;
using ralroto.Services;
using ralroto.Services.Chat;
using ralroto.Services.Localization;

namespace ralroto.Forms.ComponentNumbers
{
    /// <summary>Create/edit dialog for one number; the same validation guards both entry points.</summary>
    public partial class ComponentNumberEditDialog : Window, ILocalizableWindow
    {
        private static readonly Brush SimilarMatchBrush = CreateFrozenBrush(Color.FromRgb(194, 65, 12));
        private static readonly Brush FieldBorderBrush = CreateFrozenBrush(Color.FromRgb(203, 213, 225));
        private static readonly Brush FieldBackgroundBrush = CreateFrozenBrush(Colors.White);
        private static readonly Brush ErrorBorderBrush = CreateFrozenBrush(Color.FromRgb(185, 28, 28));
        private static readonly Brush ErrorBackgroundBrush = CreateFrozenBrush(Color.FromRgb(254, 226, 226));
        private static readonly Brush ErrorTextBrush = ErrorBorderBrush;
        private static readonly Brush InfoTextBrush = CreateFrozenBrush(Color.FromRgb(102, 112, 133));

        /// <summary>
        /// How long the dialog waits after the last edit before it asks the add-in for matches — long enough
        /// that a fast typist sends one request per pause rather than one per keystroke.
        /// </summary>
        private const int MatchCheckDelayMilliseconds = 1500;

        /// <summary>
        /// How dim the previous matches are while a fresh check runs, so a re-check reads as an update
        /// instead of the list silently blanking and reappearing.
        /// </summary>
        private const double OutdatedMatchesOpacity = 0.5;

        /// <summary>How many matches the dialog shows; the count behind them is shown separately.</summary>
        internal const int ShownMatchesLimit = 3;

        private const string RequiredMark = " *";

        private readonly ComponentNumberRecord record;
        private readonly Func<ComponentNumberInput, CancellationToken, Task<string>> saveNumber;
        private Func<string, string, CancellationToken, Task<ChatOperationResult<ComponentNumberMatchResult>>> findMatches;
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private DispatcherTimer matchCheckTimer;
        private CancellationTokenSource matchRequest;
        private string ralrotoId;
        private bool isSaving;
        private bool isClosed;
        private bool isValidationShown;
        internal ComponentNumberEditDialog(
            ComponentNumberRecord record,
            IEnumerable<string> projects,
            string defaultProject,
            Func<ComponentNumberInput, CancellationToken, Task<string>> saveNumber,
            Func<string, string, CancellationToken, Task<ChatOperationResult<ComponentNumberMatchResult>>> findMatches)
        {
            this.record = record;
            this.saveNumber = saveNumber;
            InitializeComponent();
            // A null project list becomes an empty list, so the combo box always has a source and
            // the default project can still be typed in.
            ProjectComboBox.ItemsSource = (projects ?? Enumerable.Empty<string>()).ToList();
            SetFieldValues(defaultProject);
            // Only a new number gets a finder; an edit dialog passes null, so it never builds the
            // timer and never checks for matches.
            InitializeMatchCheck(record == null ? findMatches : null);
            ApplyLocalization();
        }
        #region Match check while typing ComponentNumbers
        /// <summary>Connects the finder and builds the timer; a dialog without one checks nothing.</summary>
        private void InitializeMatchCheck(Func<string, string, CancellationToken, Task<ChatOperationResult<ComponentNumberMatchResult>>> finder)
        {
            findMatches = finder;
            if (finder == null)
                return;
            matchCheckTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(MatchCheckDelayMilliseconds) };
            matchCheckTimer.Tick += MatchCheckTimer_Tick;
        }

        /// <summary>Every edit restarts the pause timer and retires any match request still running for the old text.</summary>
        private void ScheduleMatchCheck()
        {
            if (matchCheckTimer == null)
                return;
            // Stopping before the request is cancelled means a tick from the old pause cannot
            // start a request after the old one has been retired.
            matchCheckTimer.Stop();
            CancelMatchRequest();
            // Blank or whitespace-only text hides the panel without starting a check, so an empty
            // number never reaches the finder.
            if (!IsFilled(NumberTextBox.Text))
            {
                NumberMatchesPanel.Visibility = Visibility.Collapsed;
                return;
            }
            // The old rows stay visible but dimmed until the next result or failure resets the
            // opacity to 1.
            NumberMatchesPanel.Opacity = OutdatedMatchesOpacity;
            matchCheckTimer.Start();
        }

        /// <summary>Closing the dialog mid-pause must not leave a check time out of a dialog nobody watches.</summary>
        private void StopMatchCheck()
        {
            if (matchCheckTimer != null)
                matchCheckTimer.Stop();
            CancelMatchRequest();
        }

        /// <summary>The pause elapsed: ask the add-in which stored numbers the typed text looks like.</summary>
        private async void RunMatchCheck()
        {
            // The timer is one-shot in effect: it is stopped on every tick, and only the next edit
            // starts it again.
            matchCheckTimer.Stop();
            // Starting a request cancels and disposes the previous one, so at most one match
            // request is ever current.
            var request = StartMatchRequest();
            try
            {
                await CheckMatchesAsync(request);
            }
            catch (OperationCanceledException)
            {
                // a newer number or project was typed, or the dialog closed — that check owns the panel now
            }
            catch (Exception exception)
            {
                // A failure from a request that has been replaced, or that arrives after closing,
                // is dropped so it cannot overwrite a newer result.
                if (IsCurrentMatchRequest(request))
                    ShowMatchesFailure(exception.Message);
            }
        }

        private async Task CheckMatchesAsync(CancellationTokenSource request)
        {
            ShowMatchesHeader(ComponentNumbersText.Get("NumberMatchesChecking", "Checking the registry..."), InfoTextBrush);
            // The texts are read when the request starts; any later edit cancels this request, so
            // a result is never shown for text the user has since changed.
            var result = await findMatches(ProjectComboBox.Text, NumberTextBox.Text, request.Token);
            // Cancellation is cooperative, so a finder may still complete after being replaced;
            // the identity check discards that late result.
            if (!IsCurrentMatchRequest(request))
                return;
            if (result.IsSuccessful)
                ShowMatches(result.Value);
            else
                ShowMatchesFailure(result.ErrorMessage);
        }

        private CancellationTokenSource StartMatchRequest()
        {
            CancelMatchRequest();
            matchRequest = new CancellationTokenSource();
            return matchRequest;
        }

        private bool IsCurrentMatchRequest(CancellationTokenSource request)
        {
            // Reference equality with the stored source identifies the latest request;
            // CancelMatchRequest sets the field to null, which makes every older request stale.
            return !isClosed && matchRequest == request;
        }

        private void CancelMatchRequest()
        {
            if (matchRequest == null)
                return;
            // Cancel comes before Dispose so anyone awaiting the token still sees the
            // cancellation; the field is cleared so a disposed source is never reused.
            matchRequest.Cancel();
            matchRequest.Dispose();
            matchRequest = null;
        }

        /// <summary>Shows the named matches under the count line; none of them stops saving, so this informs and never blocks.</summary>
        private void ShowMatches(ComponentNumberMatchResult result)
        {
            // A null result or null list is treated as no matches, which shows the "none" header
            // and an empty row list.
            var matches = result == null || result.Matches == null ? new List<ComponentNumberMatch>() : result.Matches;
            var total = result == null ? 0 : result.Total;
            var header = total == 0
                ? ComponentNumbersText.Get("NumberMatchesNone", "No matches in this project.")
                : ComponentNumbersText.Format("NumberMatchesFoundFormat", "Matches in this project: {0}", total);
            // The header turns red when any match is exact, even if that match falls outside the
            // three rows shown.
            ShowMatchesHeader(header, matches.Any(match => match.IsExact) ? ErrorTextBrush : InfoTextBrush);
            // Only the first ShownMatchesLimit matches get rows; for example, 7 matches show 3
            // rows under the header "Matches in this project: 7".
            var rows = matches.Take(ShownMatchesLimit).Select(CreateMatchRow).ToList();
            ShowMatchRows(rows);
        }

        /// <summary>A failed lookup says why and leaves the fields untouched — the entered number stays usable.</summary>
        private void ShowMatchesFailure(string message)
        {
            ShowMatchesHeader(
                ComponentNumbersText.Format("NumberMatchesFailedFormat", "Could not check the registry: {0}", message),
                InfoTextBrush);
            ShowMatchRows(new List<ComponentNumberMatchRow>());
        }

        private void ShowMatchesHeader(string text, Brush foreground)
        {
            NumberMatchesHeaderTextBlock.Text = text ?? "";
            NumberMatchesHeaderTextBlock.Foreground = foreground;
            NumberMatchesPanel.Visibility = Visibility.Visible;
        }

        /// <summary>Rows are rebuilt from the settled result, so a fresh check replaces the previous one outright.</summary>
        private void ShowMatchRows(List<ComponentNumberMatchRow> rows)
        {
            NumberMatchesItemsControl.ItemsSource = rows;
            NumberMatchesPanel.Opacity = 1;
        }

        private static ComponentNumberMatchRow CreateMatchRow(ComponentNumberMatch match)
        {
            switch (match.MatchType)
            {
                case "exact":
                    return new ComponentNumberMatchRow(
                        ComponentNumbersText.Get("NumberMatchExact", "Duplicate:"),
                        ErrorTextBrush,
                        match.Record);
                case "similar":
                    return new ComponentNumberMatchRow(
                        ComponentNumbersText.Get("NumberMatchSimilar", "Similar:"),
                        SimilarMatchBrush,
                        match.Record);
                // Any match type other than "exact" or "similar", including null, is shown as a
                // "Contains" row.
                default:
                    return new ComponentNumberMatchRow(
                        ComponentNumbersText.Get("NumberMatchContains", "Contains:"),
                        InfoTextBrush,
                        match.Record);
            }
        }
        #endregion
        #region Localization
        /// <summary>Re-applys every label and hint so switching the UI language does not leave the dialog half-translated.</summary>
        public void ApplyLocalization()
        {
            Title = record == null
                ? ComponentNumbersText.Get("NewNumberTitle", "New number")
                : ComponentNumbersText.Get("EditNumberTitle", "Edit number");
            ProjectLabel.Text = ComponentNumbersText.Get("ProjectLabel", "Project") + RequiredMark;
            NumberLabel.Text = ComponentNumbersText.Get("NumberLabel", "Number") + RequiredMark;
            NameLabel.Text = ComponentNumbersText.Get("NameLabel", "Name");
            DescriptionLabel.Text = ComponentNumbersText.Get("DescriptionLabel", "Description");
            PathLabel.Text = ComponentNumbersText.Get("PathLabel", "Last known path");
            // The field name stays untranslated on purpose, in every language.
            RalrotoIdLabel.Text = "ralroto_id";
            ApplyHintTexts();
            CancelButton.Content = ComponentNumbersText.Get("CancelButton", "Cancel");
            SaveButton.Content = ComponentNumbersText.Get("SaveButton", "Save");
        }

        private void ApplyHintTexts()
        {
            var requiredMessage = ComponentNumbersText.Get("RequiredFieldError", "Required field.");
            ProjectErrorTextBlock.Text = requiredMessage;
            NumberErrorTextBlock.Text = requiredMessage;
            RalrotoIdEmptyTextBlock.Text = ComponentNumbersText.Get("RalrotoIdEmpty", "Not linked to a model");
            ClearRalrotoIdButton.Content = ComponentNumbersText.Get("ClearButton", "Clear");
            RalrotoIdHintTextBlock.Text = ComponentNumbersText.Get(
                "RalrotoIdHint",
                "Links the number to a model. Clear it to free the number for another model.");
        }
        #endregion
        #region Fields
        /// <summary>Editing loads the stored values; a new number starts empty in the default project.</summary>
        private void SetFieldValues(string defaultProject)
        {
            // Null values from the record or a null default project become empty strings, so later
            // length checks and ordinal comparisons never meet null.
            ProjectComboBox.Text = record == null ? defaultProject ?? "" : record.Project ?? "";
            NumberTextBox.Text = record == null ? "" : record.Number ?? "";
            NameTextBox.Text = record == null ? "" : record.Name ?? "";
            DescriptionTextBox.Text = record == null ? "" : record.Description ?? "";
            PathTextBox.Text = record == null ? "" : record.LastKnownFullPath ?? "";
            ralrotoId = record == null ? "" : record.RalrotoId ?? "";
            ShowRalrotoId();
        }

        private ComponentNumberInput CreateInput()
        {
            return new ComponentNumberInput
            {
                Project = ProjectComboBox.Text,
                Number = NumberTextBox.Text,
                Name = NameTextBox.Text,
                Description = DescriptionTextBox.Text,
                LastKnownFullPath = PathTextBox.Text,
                RalrotoId = GetChangedRalrotoId(),
            };
        }
        #endregion
        #region ralroto_id
        private void ClearRalrotoIdButton_Click(object sender, RoutedEventArgs e)
        {
            ralrotoId = "";
            ShowRalrotoId();
        }

        private void ShowRalrotoId()
        {
            RalrotoIdTextBox.Text = ralrotoId;
            RalrotoIdEmptyTextBlock.Visibility = ralrotoId.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            // Clearing is blocked while a save runs, so the id sent with the input cannot change
            // under it.
            ClearRalrotoIdButton.IsEnabled = ralrotoId.Length > 0 && !isSaving;
        }

        /// <summary>Null tells the add-in to keep the stored id; only newly created or cleared links are submitted.</summary>
        private string GetChangedRalrotoId()
        {
            var stored = record == null ? "" : record.RalrotoId ?? "";
            // Ordinal comparison against the stored id: an unchanged id returns null, a cleared
            // one returns "". For example, stored "abc" and current "abc" gives null; stored "abc"
            // and current "" gives "".
            return string.Equals(stored, ralrotoId, StringComparison.Ordinal) ? null : ralrotoId;
        }
        #endregion
        #region Validation
        /// <summary>Dynamically colours required inputs: mandatory fields get red frame/background and hint text while invalid.</summary>
        private bool ValidateFields()
        {
            var projectValid = IsFilled(ProjectComboBox.Text);
            var numberValid = IsFilled(NumberTextBox.Text);
            ShowProjectState(projectValid);
            ShowFieldState(NumberTextBox, NumberErrorTextBlock, numberValid);
            return projectValid && numberValid;
        }

        /// <summary>The project combo box is framed by a surrounding border, which turns red while the project is missing.</summary>
        private void ShowProjectState(bool isValid)
        {
            ProjectFieldBorder.BorderBrush = isValid ? Brushes.Transparent : ErrorBorderBrush;
            ProjectErrorTextBlock.Visibility = isValid ? Visibility.Collapsed : Visibility.Visible;
        }

        private static bool IsFilled(string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        private static void ShowFieldState(System.Windows.Controls.Control field, System.Windows.Controls.TextBlock errorText, bool isValid)
        {
            field.BorderBrush = isValid ? FieldBorderBrush : ErrorBorderBrush;
            field.Background = isValid ? FieldBackgroundBrush : ErrorBackgroundBrush;
            errorText.Visibility = isValid ? Visibility.Collapsed : Visibility.Visible;
        }
        #endregion
        #region Save
        /// <summary>Validates the fields, hands the input to the save callback and closes on success or shows the returned error.</summary>
        private async Task SaveAsync()
        {
            // From the first save attempt on, every edit validates again, so the red marks clear
            // as soon as a field is filled.
            isValidationShown = true;
            // A second click during a save, or invalid fields, returns before the callback is
            // called, so the number is never submitted twice at once.
            if (isSaving || !ValidateFields())
                return;
            SetSaving(true);
            try
            {
                // The callback returns null or an empty string on success and an error message
                // otherwise.
                var error = await saveNumber(CreateInput(), cancellation.Token);
                // The dialog may close while the save is awaited; after that, setting DialogResult
                // or touching controls is skipped.
                if (isClosed)
                    return;
                if (string.IsNullOrEmpty(error))
                    DialogResult = true;
                else
                    ShowSaveState(error, true);
            }
            finally
            {
                // On success DialogResult closes the window, which sets isClosed, so the controls
                // are only re-enabled while the dialog is still open.
                if (!isClosed)
                    SetSaving(false);
            }
        }

        private void SetSaving(bool value)
        {
            isSaving = value;
            SaveButton.IsEnabled = !value;
            ShowRalrotoId();
            if (value)
                ShowSaveState(ComponentNumbersText.Get("StatusSaving", "Saving..."), false);
        }

        private void ShowSaveState(string text, bool isError)
        {
            SaveStateTextBlock.Text = text ?? "";
            SaveStateTextBlock.Foreground = isError ? ErrorTextBrush : InfoTextBrush;
            // An empty text hides the status line instead of leaving an empty gap.
            SaveStateTextBlock.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }
        #endregion
        #region Events
        private void Field_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Before the first save, typing never shows errors, so a new, still empty form does
            // not start out red.
            if (isValidationShown)
                ValidateFields();
            ScheduleMatchCheck();
        }

        /// <summary>An async void entry point from the button handler, so every exception is caught and shown in the dialog.</summary>
        private async void RunSave()
        {
            try
            {
                await SaveAsync();
            }
            catch (OperationCanceledException)
            {
                // the dialog closed
            }
            catch (Exception exception)
            {
                // An exception after closing is dropped, since the controls it would update belong
                // to a closed window.
                if (isClosed)
                    return;
                ShowSaveState(
                    ComponentNumbersText.Format("StatusUnexpectedError", "Unexpected registry error: {0}", exception.Message),
                    true);
            }
        }

        private void MatchCheckTimer_Tick(object sender, EventArgs e)
        {
            RunMatchCheck();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            RunSave();
        }

        private void ComponentNumberEditDialog_Closed(object sender, EventArgs e)
        {
            // The flag is set first so that awaits finishing after cancellation see the dialog as
            // closed and leave the panels alone.
            isClosed = true;
            StopMatchCheck();
            // Cancels a running save through its token; the source is disposed right after, which
            // is safe because it is never used again once the window has closed.
            cancellation.Cancel();
            cancellation.Dispose();
        }

        private static Brush CreateFrozenBrush(Color color)
        {
            var brush = new SolidColorBrush(color);
            // Frozen brushes are immutable and can be shared as static fields across every dialog
            // instance.
            brush.Freeze();
            return brush;
        }
        #endregion
    }
}
