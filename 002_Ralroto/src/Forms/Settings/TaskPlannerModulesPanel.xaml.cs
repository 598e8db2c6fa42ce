/*
 * Shows the Task planner module for each business on the account and lets the owner install or
 * uninstall it. Loaded subscribes to the shared status, session and language events, and Unloaded
 * detaches them and cancels pending work. Any of those events re-renders through ApplyLocalization
 * on the UI thread. Render derives a state message from the sign-in and status data and builds
 * rows only when that message is empty. Install and uninstall go through ChangeModuleAsync, which
 * marks one business busy, calls the API and then refreshes the shared status.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ralroto.Forms.Dialogs;
using ralroto.Models.TaskPlanner;
using ralroto.Services;
using ralroto.Services.Account;
using ralroto.Services.Chat;
using ralroto.Services.TaskPlanner;
using ralroto.Services.Localization;

namespace ralroto.Forms.Settings
{
    public partial class TaskPlannerModulesPanel : UserControl, ILocalizableWindow
    {
        private readonly TaskPlannerApiClient api = new TaskPlannerApiClient();
        /// <summary>
        /// One source serves each loaded period. It is cancelled on unload and replaced on the next
        /// load, so requests started earlier stay cancelled.
        /// </summary>
        private CancellationTokenSource cancellation = new CancellationTokenSource();
        /// <summary>
        /// This is non-null while a change request runs. It blocks further install or uninstall
        /// clicks and disables the actions on every row.
        /// </summary>
        private int? busyBusinessId;
        /// <summary>
        /// Guards against repeated Loaded or Unloaded events, which would otherwise
        /// double-subscribe or double-detach the handlers.
        /// </summary>
        private bool isSubscribed;

        public TaskPlannerModulesPanel()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // Rendering here already shows the signed-out or loading text before the panel is
            // loaded.
            ApplyLocalization();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (isSubscribed)
            {
                return;
            }
            isSubscribed = true;
            // A source cancelled by an earlier unload cannot be reused, so a fresh one is created.
            if (cancellation.IsCancellationRequested)
            {
                cancellation = new CancellationTokenSource();
            }
            TaskPlannerStatusService.Current.StatusChanged += OnStateChanged;
            AccountSessionService.Current.SessionChanged += OnStateChanged;
            LocalizationService.Current.LanguageChanged += OnStateChanged;
            Render();
            RefreshStatusIfMissing();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (!isSubscribed)
            {
                return;
            }
            isSubscribed = false;
            cancellation.Cancel();
            TaskPlannerStatusService.Current.StatusChanged -= OnStateChanged;
            AccountSessionService.Current.SessionChanged -= OnStateChanged;
            LocalizationService.Current.LanguageChanged -= OnStateChanged;
        }

        /// <summary>
        /// These events may be raised off the UI thread, so the work is marshalled to the
        /// dispatcher unless this thread already owns it.
        /// </summary>
        private void OnStateChanged(object sender, EventArgs e)
        {
            if (Dispatcher.HasShutdownStarted)
            {
                return;
            }
            if (Dispatcher.CheckAccess())
            {
                ApplyLocalization();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(ApplyLocalization));
            }
        }

        private async void RefreshStatusIfMissing()
        {
            // A fetch is made only when there is no status yet and a user is signed in; otherwise
            // Render already has what it needs.
            if (TaskPlannerStatusService.Current.Status != null ||
                !AccountSessionService.Current.IsSignedIn())
            {
                return;
            }
            try
            {
                // ConfigureAwait(true) resumes on the UI thread.
                await TaskPlannerStatusService.Current.RefreshNowAsync(cancellation.Token)
                    .ConfigureAwait(true);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                System.Diagnostics.Trace.TraceWarning(
                    $"[PLANMODULES-001] Task planner status could not be loaded. {ex.Message}");
            }
        }

        public void ApplyLocalization()
        {
            ModulesTitle.Text = TaskPlannerText.Get("Modules.Title", "Modules");
            ModulesHelpText.Text = TaskPlannerText.Get(
                "Modules.HelpText",
                "Modules are built-in RALROTO features that the business owner turns on for the whole team.");
            Render();
        }

        private void Render()
        {
            var status = TaskPlannerStatusService.Current.Status;
            var stateText = GetStateText(status, AccountSessionService.Current.IsSignedIn());
            ModulesStateText.Text = stateText;
            ModulesStateText.Visibility = stateText.Length == 0 ? Visibility.Collapsed : Visibility.Visible;

            // The state text is empty only when the user is signed in and status holds at least
            // one business, so status is non-null here.
            ModulesList.ItemsSource = stateText.Length == 0
                ? status.Businesses.Select(CreateRow).ToList()
                : new System.Collections.Generic.List<TaskPlannerModuleRow>();
        }

        private static string GetStateText(TaskPlannerStatus status, bool isSignedIn)
        {
            // The sign-in check runs first, so a signed-out user never sees the loading or
            // no-business text even if a status is cached.
            if (!isSignedIn)
            {
                return TaskPlannerText.Get("Modules.SignedOutText", "Sign in to manage modules.");
            }
            if (status == null)
            {
                return TaskPlannerText.Get("Modules.LoadingText", "Loading modules…");
            }
            if (status.Businesses.Count == 0)
            {
                return TaskPlannerText.Get(
                    "Modules.NoBusinessesText",
                    "Modules are available for business accounts.");
            }
            return "";
        }

        private TaskPlannerModuleRow CreateRow(TaskPlannerBusinessStatus business)
        {
            // Actions are disabled on every row, not only the busy business's row, while any
            // change is in flight.
            return new TaskPlannerModuleRow(business, !busyBusinessId.HasValue);
        }

        private async void InstallModule(object sender, RoutedEventArgs e)
        {
            var row = (sender as FrameworkElement)?.DataContext as TaskPlannerModuleRow;
            // The busy check prevents a second request from starting while one is pending.
            if (row == null || busyBusinessId.HasValue)
            {
                return;
            }
            await ChangeModuleAsync(row, true).ConfigureAwait(true);
        }

        private async void UninstallModule(object sender, RoutedEventArgs e)
        {
            var row = (sender as FrameworkElement)?.DataContext as TaskPlannerModuleRow;
            // The busy check comes first, so the confirmation prompt is shown only when a change
            // could actually start.
            if (row == null || busyBusinessId.HasValue || !IsUninstallConfirmed(row))
            {
                return;
            }
            await ChangeModuleAsync(row, false).ConfigureAwait(true);
        }

        private bool IsUninstallConfirmed(TaskPlannerModuleRow row)
        {
            var message = TaskPlannerText.Format(
                "Modules.UninstallQuestionFormat",
                "Uninstall Task planner for {0}? Members lose access; all data is kept and returns after reinstalling.",
                row.BusinessName);
            var owner = Window.GetWindow(this);
            // Without an owning window, the box opens unowned. Both variants default to No.
            var result = owner == null
                ? MessageBox.Show(
                    message,
                    row.ModuleName,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning,
                    MessageBoxResult.No)
                : MessageBox.Show(
                    owner,
                    message,
                    row.ModuleName,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning,
                    MessageBoxResult.No);
            return result == MessageBoxResult.Yes;
        }

        private async Task ChangeModuleAsync(TaskPlannerModuleRow row, bool isInstall)
        {
            // The token is captured before any await. A later reload then creates a new source,
            // and this request still sees its own source's cancellation.
            var token = cancellation.Token;
            // Busy is set before the call, which re-renders every row with its actions disabled.
            SetBusy(row.BusinessAccountId);
            try
            {
                // Only enabling sends the local time zone Id.
                var result = isInstall
                    ? await api.EnableModuleAsync(
                        row.BusinessAccountId,
                        TimeZoneInfo.Local.Id,
                        token).ConfigureAwait(true)
                    : await api.DisableModuleAsync(row.BusinessAccountId, token).ConfigureAwait(true);
                // Once the panel has unloaded, the result is dropped so the detached panel shows
                // nothing.
                if (token.IsCancellationRequested)
                {
                    return;
                }
                if (!result.IsSuccessful)
                {
                    ShowError(result.ErrorCode, result.ErrorMessage);
                    return;
                }
                // The success text is shown before the refresh, so it stays visible even if the
                // refresh fails and reports an error.
                ModulesStatusText.Text = GetResultText(row, isInstall);
                await TaskPlannerStatusService.Current.RefreshNowAsync(token).ConfigureAwait(true);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                System.Diagnostics.Trace.TraceWarning(
                    $"[PLANMODULES-002] Task planner module could not be changed. {ex.Message}");
                ShowError("NETWORK_ERROR", ex.Message);
            }
            finally
            {
                // Busy is cleared on every path, including cancellation, which re-enables row
                // actions through Render.
                SetBusy(null);
            }
        }

        private void SetBusy(int? businessAccountId)
        {
            busyBusinessId = businessAccountId;
            if (businessAccountId.HasValue)
            {
                // Any previous result message is cleared when a new request starts. Clearing busy
                // keeps the message just written.
                ModulesStatusText.Text = "";
            }
            Render();
        }

        private static string GetResultText(TaskPlannerModuleRow row, bool isInstall)
        {
            return isInstall
                ? TaskPlannerText.Format(
                    "Modules.InstalledStatusFormat",
                    "Task planner is installed for {0}.",
                    row.BusinessName)
                : TaskPlannerText.Format(
                    "Modules.UninstalledStatusFormat",
                    "Task planner is uninstalled for {0}. Its data is kept.",
                    row.BusinessName);
        }

        private void ShowError(string errorCode, string serverMessage)
        {
            var dialog = new ErrorDetailsDialog(
                errorCode,
                TaskPlannerText.GetErrorMessage(errorCode, serverMessage));
            // When the panel has no window, the dialog falls back to the application's main
            // window, or to no owner.
            var owner = Window.GetWindow(this) ?? Application.Current?.MainWindow;
            WpfWindowService.ShowDialog(dialog, owner);
        }
    }

    /// <summary>
    /// An immutable snapshot of one business's module state, rebuilt on each Render. Its texts and
    /// visibilities derive only from the owner and enabled flags.
    /// </summary>
    internal sealed class TaskPlannerModuleRow
    {
        public TaskPlannerModuleRow(TaskPlannerBusinessStatus business, bool isActionEnabled)
        {
            BusinessAccountId = business.BusinessAccountId;
            BusinessName = business.Name ?? "";
            ModuleName = LocalizationText.Common("TaskPlannerMode", "Task planner");
            Title = TaskPlannerText.Format(
                "Modules.RowTitleFormat",
                "{0} — {1}",
                ModuleName,
                BusinessName);
            IsOwner = business.CanManageModule;
            IsEnabled = business.IsModuleEnabled;
            IsActionEnabled = isActionEnabled;
        }

        public int BusinessAccountId { get; }
        public string BusinessName { get; }
        public string ModuleName { get; }
        public string Title { get; }
        public bool IsOwner { get; }
        public bool IsEnabled { get; }
        public bool IsActionEnabled { get; }

        /// <summary>
        /// Non-owners see who controls the module, and owners see the plain installed state. For
        /// example, an owner with the module enabled gets "Installed".
        /// </summary>
        public string StateText
        {
            get
            {
                if (!IsOwner)
                {
                    return IsEnabled
                        ? TaskPlannerText.Get("Modules.InstalledByOwnerText", "Installed by the business owner")
                        : TaskPlannerText.Get("Modules.AvailableToOwnerText", "Available to the business owner");
                }
                return IsEnabled
                    ? TaskPlannerText.Get("Modules.InstalledText", "Installed")
                    : TaskPlannerText.Get("Modules.NotInstalledText", "Not installed");
            }
        }

        public string Description
        {
            get
            {
                return TaskPlannerText.Get(
                    "Modules.Description",
                    "Shared board, calendar, time tracking and team chat. Free.");
            }
        }

        public Visibility DescriptionVisibility
        {
            get { return IsOwner ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// For an owner, exactly one of the install and uninstall buttons is visible. For a
        /// non-owner, neither is.
        /// </summary>
        public Visibility InstallVisibility
        {
            get { return IsOwner && !IsEnabled ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility UninstallVisibility
        {
            get { return IsOwner && IsEnabled ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string InstallText
        {
            get { return TaskPlannerText.Get("Modules.InstallButton", "Install"); }
        }

        public string UninstallText
        {
            get { return TaskPlannerText.Get("Modules.UninstallButton", "Uninstall"); }
        }

        /// <summary>
        /// Appending the row title gives each row's buttons a distinct automation name, for example
        /// "Install Task planner — Acme".
        /// </summary>
        public string InstallAutomationName => $"{InstallText} {Title}";
        public string UninstallAutomationName => $"{UninstallText} {Title}";
    }
}
