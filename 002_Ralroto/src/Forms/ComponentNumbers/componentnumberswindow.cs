/*
 * Manages a component-number registry for the signed-in account. It loads the available scopes
 * (personal or business registries) through the API client and picks the one that matches the
 * working account. For that scope it then loads the numbers, the member permissions and the shared
 * registry cache. Numbers can be searched with a debounced text box, filtered by project locally,
 * and created, edited or deleted through dialogs. A separate "remember" flow collects candidates
 * from the host context, refreshes the cache, previews a plan, runs the remember service and
 * writes ralroto_ids back to the documents. Every async operation starts through RunWindowTask,
 * and each request kind keeps its own CancellationTokenSource so that a newer request replaces an
 * older one; after each await, results are dropped if the window has closed or a newer request
 * took over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DataGridTextColumn = System.Windows.Controls.DataGridTextColumn;
using RoutedEventArgs = System.Windows.RoutedEventArgs;
using ralroto.Models.ComponentNumbers;
using ralroto.Properties;
using ralroto.Services;
using ralroto.Services.Account;
using ralroto.Services.Chat;
using ralroto.Services.ComponentNumbers;
using ralroto.Services.Localization;
using WpfMessageBox = System.Windows.MessageBox;
using WpfBrushes = System.Windows.Media.Brushes;

namespace ralroto.Forms.ComponentNumbers
{
    using Settings = ralroto.Properties.Settings;
    public partial class ComponentNumbersWindow : Window, ILocalizableWindow
    {
        /// <summary>
        /// Error code that ShowFailure treats as a lost session: instead of showing the error text,
        /// the window falls back to the signed-out state.
        /// </summary>
        private const string UnauthenticatedErrorCode = "UNAUTHENTICATED";

        /// <summary>
        /// One API client per window, shared by the scope, number, member and match-finder calls.
        /// </summary>
        private readonly ComponentNumberApiClient apiClient = new ComponentNumberApiClient();
        /// <summary>
        /// Host side of the window: it supplies remember candidates and receives the written
        /// ralroto_ids; the constructor guarantees it is not null.
        /// </summary>
        private readonly ComponentNumberHostContext context;
        /// <summary>
        /// Cancelled and disposed in the Closed handler; GetToken hands out its token only while
        /// the window is open.
        /// </summary>
        private readonly CancellationTokenSource windowCancellation = new CancellationTokenSource();
        /// <summary>
        /// Set first when the window closes; every continuation after an await checks it before
        /// touching controls or state.
        /// </summary>
        private bool isClosed;

        /// <summary>
        /// Scopes from the last successful load, with null entries removed; emptied in the
        /// signed-out state.
        /// </summary>
        private List<ComponentNumberScope> scopes = new List<ComponentNumberScope>();
        /// <summary>
        /// True while a delete, account switch or remember step runs; it disables the commands and
        /// stops Escape from closing the window.
        /// </summary>
        private bool isCommandRunning;

        /// <summary>
        /// Role strings as they come from the server, matched in GetRoleText; any other role is
        /// shown as received.
        /// </summary>
        private const string OwnerRole = "owner";
        private const string ManagerRole = "manager";
        private const string MemberRole = "member";

        /// <summary>
        /// Scope every load, dialog and command works against; null when signed out or when no
        /// registry is available.
        /// </summary>
        private ComponentNumberScope selectedScope;
        /// <summary>
        /// Raised while ShowScopeOptions rebinds the combo box, so that a programmatic selection
        /// does not start an account switch.
        /// </summary>
        private bool isUpdatingScopes;

        /// <summary>
        /// Only the first page is requested, at offset 0. A registry with more records shows a
        /// partial list, and the counter then reads, for example, "500 of 1200".
        /// </summary>
        private const int NumbersPageSize = 500;
        /// <summary>
        /// Quiet time after the last keystroke before a search request is sent.
        /// </summary>
        private const int SearchDelayMilliseconds = 300;

        private DispatcherTimer searchTimer;
        /// <summary>
        /// Identifies the newest numbers load. It is replaced on every start, and a load compares
        /// its own source with this field after the await to find out whether it is still current.
        /// </summary>
        private CancellationTokenSource numbersRequest;
        private List<ComponentNumberRecord> numbers = new List<ComponentNumberRecord>();
        /// <summary>
        /// Total count reported by the server, which can be larger than the number of loaded
        /// records.
        /// </summary>
        private int numbersTotal;
        private bool isNumbersLoading;
        /// <summary>
        /// Raised while ShowProjectOptions rebinds the project filter, so that its SelectionChanged
        /// handler ignores the rebinding.
        /// </summary>
        private bool isUpdatingProjects;
        /// <summary>
        /// Written by SaveNumberAsync from the dialog input and read by the status texts after the
        /// dialog closes; it holds the last attempted number, including attempts that failed.
        /// </summary>
        private string lastSavedNumber = "";

        /// <summary>
        /// Identifies the current members load, in the same way as numbersRequest.
        /// </summary>
        private CancellationTokenSource membersRequest;
        private List<ComponentNumberMember> members = new List<ComponentNumberMember>();

        /// <summary>
        /// Source for the remember step that is running now; a new one is created per step, and the
        /// Cancel button of the progress panel cancels it.
        /// </summary>
        private CancellationTokenSource rememberCancellation;

        /// <summary>
        /// Static brushes are frozen by CreateFrozenBrush, so one instance can be shared by all
        /// windows.
        /// </summary>
        private static readonly Brush StatusInfoBrush = CreateFrozenBrush(Color.FromRgb(102, 112, 133));
        private static readonly Brush StatusErrorBrush = CreateFrozenBrush(Color.FromRgb(185, 28, 28));

        internal ComponentNumbersWindow(ComponentNumberHostContext context)
        {
            // A null context is replaced by a host context built from a null candidate function,
            // so later calls through context need no null check.
            this.context = context ?? new ComponentNumberHostContext((Func<IReadOnlyList<ComponentNumberCandidate>>)null);
            InitializeComponent();
            // InitializeComponent runs before the timer exists, which is why
            // SearchTextBox_TextChanged accepts a null timer.
            InitializeSearch();
            InitializeLegend();

            // These services outlive the window; the Closed handler removes the same three
            // handlers so that the window is not kept alive or updated after closing.
            AccountSessionService.Current.SessionChanged += AccountSessionService_SessionChanged;
            WorkingAccountService.Current.Changed += WorkingAccountService_Changed;
            LocalizationService.Current.LanguageChanged += LocalizationService_LanguageChanged;
            // Besides setting the static texts, ApplyLocalization renders the data views once
            // through ShowLocalizedData, so the window starts in a consistent signed-in or
            // signed-out state.
            ApplyLocalization();
        }

        private void ComponentNumbersWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The property link is read synchronously from settings before the first scope request
            // starts.
            LoadPropertyLink();
            // Scope loading is started only after Loaded, once the controls exist and the window
            // has an owner for dialogs.
            RunWindowTask(LoadScopesAsync());
        }

        private void ComponentNumbersWindow_Closed(object sender, EventArgs e)
        {
            // The flag is set before anything is cancelled, so continuations resumed by the
            // cancellations below already see the window as closed.
            isClosed = true;
            AccountSessionService.Current.SessionChanged -= AccountSessionService_SessionChanged;
            WorkingAccountService.Current.Changed -= WorkingAccountService_Changed;
            LocalizationService.Current.LanguageChanged -= LocalizationService_LanguageChanged;
            // Stops a pending debounced search so that its Tick cannot start a load after closing.
            searchTimer.Stop();
            CancelAndDispose(ref numbersRequest);
            CancelAndDispose(ref membersRequest);
            CancelRemember();
            // The window source is cancelled last; once it is disposed, GetToken returns an
            // already-cancelled token instead of reading the disposed source.
            windowCancellation.Cancel();
            windowCancellation.Dispose();
        }

        private void AccountSessionService_SessionChanged(object sender, EventArgs e)
        {
            // Session events can arrive on any thread, so the reload is marshalled to the
            // dispatcher.
            BeginOnUiThread((Action)ReloadAfterSessionChange);
        }

        private void WorkingAccountService_Changed(object sender, EventArgs e)
        {
            BeginOnUiThread((Action)ShowWorkingAccount);
        }

        private void LocalizationService_LanguageChanged(object sender, EventArgs e)
        {
            BeginOnUiThread((Action)ApplyLocalization);
        }

        private void CloseOnEscape(object sender, KeyEventArgs e)
        {
            // Escape is ignored while a command runs, so that the window cannot be closed in the
            // middle of a delete, switch or remember step.
            if (e.Key != Key.Escape || isCommandRunning)
            {
                return;
            }

            e.Handled = true;
            Close();
        }

        private CancellationToken GetToken()
        {
            // Reading Token from a disposed CancellationTokenSource throws
            // ObjectDisposedException, so after closing a pre-cancelled token is returned instead.
            return isClosed ? new CancellationToken(true) : windowCancellation.Token;
        }

        /// <summary>
        /// Fire-and-forget entry point for every async operation, so exceptions from those tasks
        /// end here. Cancellations are ignored silently, and other exceptions appear in the status
        /// bar unless the window has already closed.
        /// </summary>
        private async void RunWindowTask(Task task)
        {
            try
            {
                await task;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                if (isClosed)
                {
                    return;
                }

                ShowUnexpectedError(exception);
            }
        }

        private void BeginOnUiThread(Action action)
        {
            // Nothing runs after closing or while the dispatcher is shutting down.
            if (isClosed || action == null || Dispatcher.HasShutdownStarted)
            {
                return;
            }

            // On the UI thread the action runs synchronously; from other threads it is queued with
            // BeginInvoke.
            if (Dispatcher.CheckAccess())
            {
                action();
                return;
            }

            try
            {
                // If the dispatcher refuses the queued call with InvalidOperationException, the
                // action is dropped.
                Dispatcher.BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// The field is passed by ref so it is cleared together with cancelling and disposing; a
        /// second call on the cleared field does nothing.
        /// </summary>
        private static void CancelAndDispose(ref CancellationTokenSource request)
        {
            if (request == null)
            {
                return;
            }

            request.Cancel();
            request.Dispose();
            request = null;
        }

        private void ShowStatus(string text, bool isError)
        {
            // A null text clears the status line.
            StatusTextBlock.Text = text ?? "";
            StatusTextBlock.Foreground = isError ? StatusErrorBrush : StatusInfoBrush;
        }

        private void ShowUnexpectedError(Exception exception)
        {
            ShowStatus(FormatText("StatusUnexpectedError", "Unexpected registry error: {0}", exception.Message), true);
        }

        private void ShowFailure(string errorCode, string errorMessage)
        {
            // An unauthenticated error clears all registry state instead of showing a message;
            // every other code shows its message in the error colour.
            if (errorCode == UnauthenticatedErrorCode)
            {
                ShowSignedOutState();
                return;
            }

            ShowStatus(errorMessage, true);
        }

        private void SetCommandRunning(bool isRunning)
        {
            isCommandRunning = isRunning;
            UpdateCommandStates();
        }

        private void UpdateCommandStates()
        {
            // Without a selected scope this is a default-constructed permissions object, so the
            // buttons follow its default flags.
            ComponentNumberPermissions permissions = GetSelectedPermissions();
            // Any command needs a scope and no other command running; edit and delete also need a
            // selected row.
            bool canWork = selectedScope != null && !isCommandRunning;
            bool hasSelection = GetSelectedRecord() != null;

            NewButton.IsEnabled = canWork && permissions.CanCreate;
            EditButton.IsEnabled = canWork && hasSelection && permissions.CanUpdate;
            DeleteButton.IsEnabled = canWork && hasSelection && permissions.CanDelete;
            // Remembering creates registry records, so it requires the create permission.
            RememberButton.IsEnabled = canWork && permissions.CanCreate;
            // Refresh depends only on sign-in, not on a selected scope, so an empty scope list can
            // still be reloaded.
            RefreshButton.IsEnabled = !isCommandRunning && IsSignedIn();
            ScopeComboBox.IsEnabled = !isCommandRunning && selectedScope != null;
        }

        private ComponentNumberPermissions GetSelectedPermissions()
        {
            // A missing scope or a scope without permissions yields a new default permissions
            // object, so callers never get null.
            return selectedScope == null || selectedScope.Permissions == null
                ? new ComponentNumberPermissions()
                : selectedScope.Permissions;
        }

        private static Brush CreateFrozenBrush(Color color)
        {
            var brush = new SolidColorBrush(color);
            // Freezing makes the brush immutable and usable from any thread, which allows it to be
            // shared through static fields.
            brush.Freeze();
            return brush;
        }

        public void ApplyLocalization()
        {
            // Static labels are set first; ShowLocalizedData then re-renders the data views whose
            // texts are built from localized strings, such as scope captions, role names, the
            // counter and "All projects".
            Title = GetText("WindowTitle", "Numbers");
            ApplyHeaderTexts();
            ApplyNumbersTexts();
            ApplyNumberColumnTexts();
            ApplyPropertyLinkTexts();
            ApplyMembersTexts();
            ShowLocalizedData();
        }

        private void ApplyHeaderTexts()
        {
            RegistryLabel.Text = GetText("RegistryLabel", "Registry");
            RefreshButton.Content = GetText("RefreshButton", "Refresh");
            SignInBannerTextBlock.Text = GetText("SignInBanner", "Sign in to work with the number registry.");
            NumbersTab.Header = GetText("NumbersTab", "Numbers");
            PropertyLinkTab.Header = GetText("PropertyLinkTab", "Property link");
            MembersTab.Header = GetText("MembersTab", "Member permissions");
            CancelRememberButton.Content = GetText("CancelButton", "Cancel");
        }

        private void ApplyNumbersTexts()
        {
            SearchLabel.Text = GetText("SearchLabel", "Search");
            SearchTextBox.ToolTip = GetText("SearchToolTip", "Search by number, name, description or ralroto_id");
            ProjectFilterLabel.Text = GetText("ProjectLabel", "Project");
            NewButton.Content = GetText("NewButton", "New");
            EditButton.Content = GetText("EditButton", "Edit");
            DeleteButton.Content = GetText("DeleteButton", "Delete");
            RememberButton.Content = GetText("RememberButton", "Remember numbers");
            RememberButton.ToolTip = GetText("RememberToolTip", "Save the numbers of the table documents to the registry");
        }

        private void ApplyNumberColumnTexts()
        {
            NumberColumn.Header = GetText("NumberLabel", "Number");
            ProjectColumn.Header = GetText("ProjectLabel", "Project");
            NameColumn.Header = GetText("NameLabel", "Name");
            DescriptionColumn.Header = GetText("DescriptionLabel", "Description");
            PathColumn.Header = GetText("PathLabel", "Last known path");
            // Column headers treat a single underscore as an access-key marker and hide it, so
            // doubling it shows "ralroto_id" literally.
            RalrotoIdColumn.Header = "ralroto_id".Replace("_", "__");
            CreatedByColumn.Header = GetText("CreatedByColumn", "Created by");
            CreatedAtColumn.Header = GetText("CreatedAtColumn", "Created at");
            UpdatedAtColumn.Header = GetText("UpdatedAtColumn", "Updated at");
        }

        private void ApplyPropertyLinkTexts()
        {
            PropertyLinkDescriptionTextBlock.Text = GetText("PropertyLinkDescription", "Choose the properties that hold the component number in models and drawings.");
            ModelPropertyLabel.Text = GetText("ModelPropertyLabel", "Model property");
            DrawingPropertyLabel.Text = GetText("DrawingPropertyLabel", "Drawing property");
            PropertyLinkEmptyHintTextBlock.Text = GetText("PropertyLinkEmptyHint", "Leave a field empty to turn off highlighting for that document type.");
            LegendTitleTextBlock.Text = GetText("LegendTitle", "After linking, the tables mark number cells with a corner:");
            RegisteredLegendTextBlock.Text = GetText("RegisteredLegend", "Blue: the number is in the registry and bound to this model.");
            UnboundLegendTextBlock.Text = GetText("UnboundLegend", "Orange: the number is in the registry but not bound to a model yet.");
            ConflictLegendTextBlock.Text = GetText("ConflictLegend", "Red: the number in the registry belongs to another model (different ralroto_id).");
            ApplyPropertyLinkButton.Content = GetText("ApplyButton", "Apply");
        }

        private void ApplyMembersTexts()
        {
            MembersHintTextBlock.Text = GetText("MembersHint", "Owners and managers always have all permissions. Changes are saved immediately.");
            MemberNameColumn.Header = GetText("MemberColumn", "Member");
            MemberEmailColumn.Header = GetText("EmailColumn", "Email");
            MemberRoleColumn.Header = GetText("RoleColumn", "Role");
            CanCreateColumn.Header = GetText("CreatingPermission", "Creating");
            CanReadColumn.Header = GetText("ViewingPermission", "Viewing");
            CanUpdateColumn.Header = GetText("EditingPermission", "Editing");
            CanDeleteColumn.Header = GetText("DeletingPermission", "Deleting");
        }

        /// <summary>
        /// Passing the current scope keeps the combo selection while the captions are rebuilt in
        /// the new language.
        /// </summary>
        private void ShowLocalizedData()
        {
            ShowAccountState();
            ShowScopeOptions(selectedScope);
            ShowProjectOptions();
            ShowNumbers();
            ShowMembers();
        }

        private static string GetText(string key, string fallback)
        {
            // Every window text goes through ComponentNumbersText with a key and an English
            // fallback literal; some keys are shared, such as ProjectLabel for the filter label
            // and the column header.
            return ComponentNumbersText.Get(key, fallback);
        }

        private static string FormatText(string key, string fallback, params object[] arguments)
        {
            return ComponentNumbersText.Format(key, fallback, arguments);
        }

        private static bool IsSignedIn()
        {
            return AccountSessionService.Current.IsSignedIn();
        }

        /// <summary>
        /// After a session change the scopes are reloaded when signed in; otherwise all registry
        /// state is cleared.
        /// </summary>
        private void ReloadAfterSessionChange()
        {
            if (IsSignedIn())
            {
                RunWindowTask(LoadScopesAsync());
                return;
            }

            ShowSignedOutState();
        }

        private async Task LoadScopesAsync()
        {
            // LoadScopesAsync also runs on Refresh and session changes, so it checks sign-in
            // itself rather than relying on its caller.
            if (!IsSignedIn())
            {
                ShowSignedOutState();
                return;
            }

            // The header is updated before the request, so the sign-in banner and the account
            // caption are correct while loading.
            ShowAccountState();
            ShowStatus(GetText("StatusLoading", "Loading..."), false);
            ChatOperationResult<List<ComponentNumberScope>> result = await apiClient.GetScopesAsync(GetToken());
            // The window may have closed during the request; controls are no longer touched then.
            if (isClosed)
            {
                return;
            }

            if (!result.IsSuccessful)
            {
                ShowFailure(result.ErrorCode, result.ErrorMessage);
                return;
            }

            ShowStatus("", false);
            // A successful result with no value is treated as an empty scope list.
            SetScopes(result.Value ?? new List<ComponentNumberScope>());
        }

        private void SetScopes(List<ComponentNumberScope> loadedScopes)
        {
            // Null scopes are removed here, so later lookups by Key never meet a null entry.
            scopes = loadedScopes.Where(scope => scope != null).ToList();
            // ComponentNumberScope.GetPreferred chooses the scope using the key of the working
            // account's credit source, and the combo box and the loads follow that choice.
            ComponentNumberScope preferred = ComponentNumberScope.GetPreferred(scopes, GetWorkingAccountKey());
            ShowScopeOptions(preferred);
            SelectScope(preferred);
        }

        private static string GetWorkingAccountKey()
        {
            return ComponentNumberScope.GetKey(WorkingAccountService.Current.GetCreditSource());
        }

        private void ShowWorkingAccount()
        {
            ShowAccountState();
            ShowWorkingAccountScope();
        }

        /// <summary>
        /// Keeps the selected scope in step with the working account. It stops when signed out,
        /// when there is no key or scope list, or when the selection already matches. When the key
        /// is not among the loaded scopes, the whole list is reloaded from the server instead.
        /// </summary>
        private void ShowWorkingAccountScope()
        {
            string workingAccountKey = GetWorkingAccountKey();
            if (!IsSignedIn() || workingAccountKey == null || scopes.Count == 0)
            {
                return;
            }

            if (selectedScope != null && selectedScope.Key == workingAccountKey)
            {
                return;
            }

            ComponentNumberScope scope = scopes.FirstOrDefault(
                candidate => candidate.Key == workingAccountKey);
            if (scope == null)
            {
                RunWindowTask(LoadScopesAsync());
                return;
            }

            ShowScopeOptions(scope);
            SelectScope(scope);
        }

        /// <summary>
        /// Choosing a scope in the combo box switches the working account on the server; the local
        /// selection follows only afterwards, through ShowWorkingAccountScope.
        /// </summary>
        private async Task SwitchWorkingAccountAsync(ComponentNumberScope scope)
        {
            SetCommandRunning(true);
            ShowStatus(GetText("StatusLoading", "Loading..."), false);
            ChatOperationResult<Models.Chat.ChatUsageInfo> result;
            try
            {
                // Business scopes send "business_account" with their account id; personal scopes
                // send "personal" with the scope's BusinessAccountId as it stands.
                result = await WorkingAccountService.Current.SwitchAsync(
                    scope.IsBusiness ? "business_account" : "personal",
                    scope.BusinessAccountId,
                    GetToken());
            }
            finally
            {
                // Commands are re-enabled in finally, so that an exception from SwitchAsync does
                // not leave them disabled; this is skipped after closing.
                if (!isClosed)
                {
                    SetCommandRunning(false);
                }
            }

            if (isClosed)
            {
                return;
            }

            if (!result.IsSuccessful)
            {
                // On failure the combo box is reset to the scope that is still selected, because
                // the user's choice was not applied.
                ShowScopeOptions(selectedScope);
                ShowFailure(result.ErrorCode, result.ErrorMessage);
                return;
            }

            ShowStatus("", false);
            // On success the new working account key is matched against the loaded scopes; a key
            // that is not known there triggers a full scope reload.
            ShowWorkingAccountScope();
        }

        /// <summary>
        /// Resets the number state and starts up to three independent loads for the new scope:
        /// members, numbers and the registry cache. ClearNumbers first cancels any numbers load
        /// that is still running for the previous scope.
        /// </summary>
        private void SelectScope(ComponentNumberScope scope)
        {
            selectedScope = scope;
            ShowAccountState();
            ClearNumbers();
            // The members load is started before the null check, so a null scope still clears the
            // member list and hides the members tab.
            RunWindowTask(LoadMembersAsync());

            if (scope == null)
            {
                ShowStatus(GetText("StatusNoRegistries", "No registries are available for this account."), false);
                return;
            }

            RunWindowTask(LoadNumbersAsync());
            // The cache refresh runs alongside the numbers load; when it succeeds it rebuilds the
            // project options from the cached records.
            RunWindowTask(RefreshRegistryCacheAsync(scope));
        }

        /// <summary>
        /// Clears only local state and the controls; no request is sent to the server.
        /// </summary>
        private void ShowSignedOutState()
        {
            scopes = new List<ComponentNumberScope>();
            selectedScope = null;
            ShowScopeOptions(null);
            ClearNumbers();
            ClearMembers();
            ShowMembersTab(false);
            ShowAccountState();
            ShowStatus("", false);
        }

        private void ShowAccountState()
        {
            bool signedIn = IsSignedIn();
            string caption = WorkingAccountService.Current.GetAccountCaption();
            // An empty account caption turns the button into a sign-in button.
            AccountButton.Content = caption.Length > 0
                ? caption
                : GetText("SignInButton", "Sign in");
            SignInBanner.Visibility = signedIn ? Visibility.Collapsed : Visibility.Visible;

            Visibility visibility = signedIn ? Visibility.Visible : Visibility.Collapsed;
            RegistryLabel.Visibility = visibility;
            ScopeComboBox.Visibility = visibility;
            RefreshButton.Visibility = visibility;

            // Signed in, the caption names the selected registry (empty when there is none);
            // signed out, it asks the user to sign in.
            AccountStateTextBlock.Text = signedIn ? GetScopeText(selectedScope) : GetText("SignInRequired", "Sign in required");
            bool isBusinessRegistry = selectedScope != null && selectedScope.IsBusiness;
            // The permission summary is shown only for business registries; personal registries
            // hide it.
            PermissionsTextBlock.Text = isBusinessRegistry ? GetPermissionsText(GetSelectedPermissions()) : "";
            PermissionsTextBlock.Visibility = isBusinessRegistry
                ? Visibility.Visible
                : Visibility.Collapsed;
            UpdateCommandStates();
        }

        private void ShowScopeOptions(ComponentNumberScope selected)
        {
            // The options are rebuilt on every call so captions follow the current language. The
            // selection is matched by reference, so a scope that is not in the list leaves the
            // combo box empty.
            List<ComponentNumberScopeOption> options = scopes
                .Select(scope => new ComponentNumberScopeOption(scope, GetScopeText(scope)))
                .ToList();
            isUpdatingScopes = true;
            ScopeComboBox.ItemsSource = options;
            ScopeComboBox.SelectedItem = options.FirstOrDefault(option => option.Scope == selected);
            isUpdatingScopes = false;
        }

        /// <summary>
        /// For example, a personal scope gives "Personal account", and a business scope named
        /// Design with role owner gives "Business account: Design (Owner)". With an empty role, the
        /// same scope gives "Business account: Design".
        /// </summary>
        private static string GetScopeText(ComponentNumberScope scope)
        {
            if (scope == null)
            {
                return "";
            }

            if (!scope.IsBusiness)
            {
                return GetText("PersonalScope", "Personal account");
            }

            string role = GetRoleText(scope.Role);
            return role.Length == 0
                ? FormatText("BusinessScopeShortFormat", "Business account: {0}", scope.Name)
                : FormatText("BusinessScopeFormat", "Business account: {0} ({1})", scope.Name, role);
        }

        private static string GetRoleText(string role)
        {
            switch (role)
            {
                case OwnerRole:
                    return GetText("RoleOwner", "Owner");
                case ManagerRole:
                    return GetText("RoleManager", "Manager");
                case MemberRole:
                    return GetText("RoleMember", "Member");
                default:
                    // Roles outside the three known ones are shown unchanged, and a null role
                    // becomes "", which selects the short business caption.
                    return role ?? "";
            }
        }

        /// <summary>
        /// Lists the granted permissions in a fixed order. For example, create and read allowed
        /// gives "Your permissions: Creating, Viewing", and no permission gives "Your permissions:
        /// none".
        /// </summary>
        private static string GetPermissionsText(ComponentNumberPermissions permissions)
        {
            var names = new List<string>();
            if (permissions.CanCreate)
            {
                names.Add(GetText("CreatingPermission", "Creating"));
            }
            if (permissions.CanRead)
            {
                names.Add(GetText("ViewingPermission", "Viewing"));
            }
            if (permissions.CanUpdate)
            {
                names.Add(GetText("EditingPermission", "Editing"));
            }
            if (permissions.CanDelete)
            {
                names.Add(GetText("DeletingPermission", "Deleting"));
            }

            string list = names.Count == 0
                ? GetText("PermissionNone", "none")
                : string.Join(", ", names);
            return FormatText("PermissionsFormat", "Your permissions: {0}", list);
        }

        private void ScopeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes made by ShowScopeOptions itself are ignored.
            if (isUpdatingScopes)
            {
                return;
            }

            var option = ScopeComboBox.SelectedItem as ComponentNumberScopeOption;
            // Picking the scope that is already selected does nothing.
            if (option == null || option.Scope == selectedScope)
            {
                return;
            }

            // The switch is started on the server; the local selection changes only once it
            // succeeds.
            RunWindowTask(SwitchWorkingAccountAsync(option.Scope));
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            RunWindowTask(LoadScopesAsync());
        }

        private void AccountButton_Click(object sender, RoutedEventArgs e)
        {
            // The account window is shown with this window as its owner; a later sign-in or
            // account change comes back through the session and working-account events.
            Account.AccountWindowPresenter.Show(this);
        }

        private void InitializeSearch()
        {
            searchTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(SearchDelayMilliseconds)
            };
            searchTimer.Tick += SearchTimer_Tick;
        }

        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged can fire during InitializeComponent, before InitializeSearch has created
            // the timer.
            if (searchTimer == null)
            {
                return;
            }

            // Restarting the timer on each keystroke sends the search 300 ms after the last
            // change; typing "abc" quickly produces one request, not three.
            searchTimer.Stop();
            searchTimer.Start();
        }

        private void SearchTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped so that each pause in typing triggers a single load.
            searchTimer.Stop();
            RunWindowTask(LoadNumbersAsync());
        }

        /// <summary>
        /// Loads the first page of numbers for the selected scope with the trimmed search text.
        /// Each call replaces any pending request, and a stale response is discarded without
        /// touching the grid or the loading flag. The project filter combo box is not read here;
        /// filtering by project happens locally in GetFilteredNumbers.
        /// </summary>
        private async Task LoadNumbersAsync()
        {
            // The scope is read once, so a later change of selectedScope cannot mix scopes within
            // one load.
            ComponentNumberScope scope = selectedScope;
            if (scope == null || isClosed)
            {
                return;
            }

            CancellationTokenSource request = StartNumbersRequest();
            SetNumbersLoading(true);
            ChatOperationResult<ComponentNumberListResult> result;
            try
            {
                result = await apiClient.GetNumbersAsync(scope, null, SearchTextBox.Text.Trim(), NumbersPageSize, 0, request.Token);
            }
            finally
            {
                // The loading indicator is cleared in finally, so it also clears when the call
                // throws; only the current request clears it, because a replaced request leaves
                // the flag to its successor.
                if (IsCurrentNumbersRequest(request))
                {
                    SetNumbersLoading(false);
                }
            }

            // A newer search, a scope change or closing has replaced this request, so its result
            // is dropped.
            if (!IsCurrentNumbersRequest(request))
            {
                return;
            }

            if (!result.IsSuccessful)
            {
                ShowFailure(result.ErrorCode, result.ErrorMessage);
                return;
            }

            SetNumbers(result.Value);
        }

        private CancellationTokenSource StartNumbersRequest()
        {
            // Cancelling the previous request first makes its continuation see a different
            // numbersRequest and stop.
            CancelAndDispose(ref numbersRequest);
            numbersRequest = new CancellationTokenSource();
            return numbersRequest;
        }

        private bool IsCurrentNumbersRequest(CancellationTokenSource request)
        {
            // Compared by reference: only the source created by the newest StartNumbersRequest
            // call counts as current.
            return !isClosed && numbersRequest == request;
        }

        private void SetNumbersLoading(bool isLoading)
        {
            isNumbersLoading = isLoading;
            ShowCounter();
        }

        private void SetNumbers(ComponentNumberListResult result)
        {
            // A null result or a null list becomes an empty list, and null records are removed so
            // that the rows and project lookups can read each record.
            numbers = result == null || result.Numbers == null
                ? new List<ComponentNumberRecord>()
                : result.Numbers.Where(record => record != null).ToList();
            numbersTotal = result == null ? 0 : result.Total;
            // The project options are rebuilt before the rows, because GetFilteredNumbers reads
            // the selected project from that combo box.
            ShowProjectOptions();
            ShowNumbers();
        }

        /// <summary>
        /// Used on scope changes and sign-out: it cancels the pending load, drops the loading flag
        /// and shows an empty list with a total of 0.
        /// </summary>
        private void ClearNumbers()
        {
            CancelAndDispose(ref numbersRequest);
            isNumbersLoading = false;
            SetNumbers(null);
        }

        private void ShowNumbers()
        {
            // The selection is restored by record Id after the rows are rebuilt; if the record is
            // no longer present, nothing is selected.
            ComponentNumberRecord selected = GetSelectedRecord();
            List<ComponentNumberRow> rows = GetFilteredNumbers()
                .Select(record => new ComponentNumberRow(record))
                .ToList();
            NumbersGrid.ItemsSource = rows;
            NumbersGrid.SelectedItem = selected == null
                ? null
                : rows.FirstOrDefault(row => row.Record.Id == selected.Id);
            ShowCounter();
            UpdateCommandStates();
        }

        private IEnumerable<ComponentNumberRecord> GetFilteredNumbers()
        {
            string project = GetSelectedProject();
            // Null means "All projects" and returns every loaded record; otherwise projects match
            // ignoring case, so "p1" matches "P1".
            return project == null
                ? numbers
                : numbers.Where(record => string.Equals(record.Project, project, StringComparison.OrdinalIgnoreCase));
        }

        private void ShowCounter()
        {
            // The counter compares the rows visible after the project filter with the server
            // total; for example, 40 matching rows with a total of 1200 read "40 of 1200".
            CounterTextBlock.Text = isNumbersLoading
                ? GetText("StatusLoading", "Loading...")
                : FormatText("CounterFormat", "{0} of {1}", NumbersGrid.Items.Count, numbersTotal);
        }

        private void ShowProjectOptions()
        {
            // The current project choice is kept across the rebuild.
            string selectedProject = GetSelectedProject();
            var options = new List<ComponentNumberProjectOption>
            {
                new ComponentNumberProjectOption(null, GetText("AllProjects", "All projects"))
            };
            options.AddRange(GetKnownProjects().Select(project => new ComponentNumberProjectOption(project, project)));
            isUpdatingProjects = true;
            ProjectFilterComboBox.ItemsSource = options;
            // The "All projects" entry is excluded from matching, so a null selection and a
            // project that is no longer listed both fall back to options[0], which is "All
            // projects".
            ProjectFilterComboBox.SelectedItem = options.FirstOrDefault(option =>
                !option.IsAllProjects && string.Equals(option.Project, selectedProject, StringComparison.OrdinalIgnoreCase)) ?? options[0];
            isUpdatingProjects = false;
            // Each rebuild also pushes the chosen project, or null for all projects, to the shared
            // cache as the highlight project.
            ApplyHighlightProject();
        }

        /// <summary>
        /// Projects from the loaded page and from the cached registry are merged. Blank names are
        /// dropped, duplicates that differ only in case are merged keeping the first spelling met,
        /// and the list is sorted by the current culture ignoring case.
        /// </summary>
        private List<string> GetKnownProjects()
        {
            IEnumerable<string> fromRows = numbers.Select(record => record.Project ?? "");
            IEnumerable<string> fromCache = GetCachedProjects();
            return fromRows
                .Concat(fromCache)
                .Where(project => project.Trim().Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(project => project, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// The registry cache is shared; its records are used only while it holds the same scope
        /// key as the selected scope.
        /// </summary>
        private IEnumerable<string> GetCachedProjects()
        {
            ComponentNumberRegistryCache cache = ComponentNumberRegistryCache.Current;
            ComponentNumberScope cachedScope = cache.Scope;
            if (selectedScope == null || cachedScope == null || cachedScope.Key != selectedScope.Key)
            {
                return Enumerable.Empty<string>();
            }

            return cache.Records.Where(record => record != null).Select(record => record.Project ?? "");
        }

        private void ApplyHighlightProject()
        {
            ComponentNumberRegistryCache.Current.SetHighlightProject(GetSelectedProject());
        }

        private string GetSelectedProject()
        {
            var option = ProjectFilterComboBox.SelectedItem as ComponentNumberProjectOption;
            return option == null ? null : option.Project;
        }

        private ComponentNumberRecord GetSelectedRecord()
        {
            var row = NumbersGrid.SelectedItem as ComponentNumberRow;
            return row == null ? null : row.Record;
        }

        private void ProjectFilterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes made by ShowProjectOptions itself are ignored; it already applies the
            // highlight.
            if (isUpdatingProjects)
            {
                return;
            }

            // Only the visible rows change here; the project filter does not cause a new server
            // request.
            ShowNumbers();
            ApplyHighlightProject();
        }

        private void NumbersGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateCommandStates();
        }

        private void NumbersGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var source = e.OriginalSource as DependencyObject;
            // Only double-clicks on a data row open the editor; clicks on headers or empty grid
            // space are ignored.
            if (source == null || ItemsControl.ContainerFromElement(NumbersGrid, source) as DataGridRow == null)
            {
                return;
            }

            // The Edit button's enabled state already combines a scope, a selected row, no running
            // command and the update permission.
            if (!EditButton.IsEnabled)
            {
                return;
            }

            OpenEditDialog(GetSelectedRecord());
        }

        /// <summary>
        /// A null record opens the dialog for creating a number, a non-null record for editing it.
        /// The scope is captured when the dialog opens, so saving always targets that scope. The
        /// dialog calls SaveNumberAsync itself and shows any error text it returns; only when it
        /// closes with true is the success follow-up started.
        /// </summary>
        private void OpenEditDialog(ComponentNumberRecord record)
        {
            ComponentNumberScope scope = selectedScope;
            if (scope == null)
            {
                return;
            }

            var dialog = new ComponentNumberEditDialog(
                record,
                GetKnownProjects(),
                GetSelectedProject() ?? "",
                (input, token) => SaveNumberAsync(scope, record, input, token),
                CreateMatchFinder(scope));
            if (!WpfWindowService.ShowDialog(dialog, this).GetValueOrDefault())
            {
                return;
            }

            // A null record means a number was created, which selects the "added" status text
            // instead of "updated".
            RunWindowTask(CompleteNumberSaveAsync(scope, record == null));
        }

        private Func<string, string, CancellationToken, Task<ChatOperationResult<ComponentNumberMatchResult>>> CreateMatchFinder(
            ComponentNumberScope scope)
        {
            // Without the read permission no finder is passed, so the dialog gets null instead of
            // a lookup function.
            if (!GetSelectedPermissions().CanRead)
            {
                return null;
            }

            // The finder captures the scope, so lookups from the dialog query the registry the
            // dialog was opened for.
            return (project, number, token) => apiClient.FindMatchesAsync(scope, project, number, 3, token);
        }

        /// <summary>
        /// Returns "" on success or an error text that the dialog shows. The number is stored in
        /// lastSavedNumber before any request, so the later status message can name it.
        /// </summary>
        private async Task<string> SaveNumberAsync(
            ComponentNumberScope scope,
            ComponentNumberRecord record,
            ComponentNumberInput input,
            CancellationToken token)
        {
            lastSavedNumber = input.Number ?? "";

            // Existing records are updated by their Id; the scope is used only when creating.
            if (record != null)
            {
                ChatOperationResult<ComponentNumberRecord> updateResult =
                    await apiClient.UpdateAsync(record.Id, input, token);
                return updateResult.IsSuccessful ? "" : updateResult.ErrorMessage;
            }

            ChatOperationResult<ComponentNumberCreateResult> createResult =
                await apiClient.CreateAsync(scope, input, token);
            if (!createResult.IsSuccessful)
            {
                return createResult.ErrorMessage;
            }

            // A successful create without a value or with Created false is reported as a
            // duplicate; for example, number 12 gives "Number 12 is already in the registry."
            if (createResult.Value == null || !createResult.Value.Created)
            {
                return FormatText("ExactDuplicateError", "Number {0} is already in the registry.", lastSavedNumber);
            }

            return "";
        }

        /// <summary>
        /// The status is shown first; then the numbers and the cache reload one after the other, so
        /// the cache refresh starts only after the grid has been reloaded.
        /// </summary>
        private async Task CompleteNumberSaveAsync(ComponentNumberScope scope, bool isCreated)
        {
            ShowStatus(isCreated
                ? FormatText("StatusCreated", "Number {0} added to the registry.", lastSavedNumber)
                : FormatText("StatusUpdated", "Number {0} updated.", lastSavedNumber), false);
            await LoadNumbersAsync();
            await RefreshRegistryCacheAsync(scope);
        }

        /// <summary>
        /// Deletes the selected number after confirmation, with commands disabled while the request
        /// runs. The reloads at the end are reached only after a successful delete, because the
        /// failure and closed paths return from inside the try block.
        /// </summary>
        private async Task DeleteSelectedNumberAsync()
        {
            ComponentNumberScope scope = selectedScope;
            ComponentNumberRecord record = GetSelectedRecord();
            if (scope == null || record == null)
            {
                return;
            }

            if (!ConfirmDelete(record))
            {
                return;
            }

            SetCommandRunning(true);
            try
            {
                // The window token is used, so closing the window cancels the delete request.
                ChatOperationResult<bool> result = await apiClient.DeleteAsync(record.Id, GetToken());
                if (isClosed)
                {
                    return;
                }

                if (!result.IsSuccessful)
                {
                    ShowFailure(result.ErrorCode, result.ErrorMessage);
                    return;
                }

                ShowStatus(FormatText("StatusDeleted", "Number {0} deleted from the registry.", record.Number), false);
            }
            finally
            {
                // Commands are re-enabled in finally, also when the request throws, unless the
                // window has closed.
                if (!isClosed)
                {
                    SetCommandRunning(false);
                }
            }

            await LoadNumbersAsync();
            await RefreshRegistryCacheAsync(scope);
        }

        private bool ConfirmDelete(ComponentNumberRecord record)
        {
            string question = FormatText("DeleteConfirmFormat", "Delete number {0} of project {1} from the registry?", record.Number, record.Project);
            // Only an explicit Yes confirms the delete; No or closing the message box keeps the
            // record.
            return WpfMessageBox.Show(this, question, Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Refreshes the shared registry cache for the given scope. Success rebuilds the project
        /// options from the new records, a failure is shown, and a null result is ignored.
        /// </summary>
        private async Task RefreshRegistryCacheAsync(ComponentNumberScope scope)
        {
            ChatOperationResult<bool> result = await ComponentNumberRegistryCache.Current.RefreshAsync(scope, GetToken());
            if (isClosed || result == null)
            {
                return;
            }

            if (result.IsSuccessful)
            {
                ShowProjectOptions();
                return;
            }

            ShowFailure(result.ErrorCode, result.ErrorMessage);
        }

        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            OpenEditDialog(null);
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            ComponentNumberRecord record = GetSelectedRecord();
            if (record == null)
            {
                return;
            }

            OpenEditDialog(record);
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            RunWindowTask(DeleteSelectedNumberAsync());
        }

        /// <summary>
        /// The members tab is offered only for business scopes where the user may manage members.
        /// </summary>
        private static bool IsMembersScope(ComponentNumberScope scope)
        {
            return scope != null
                && scope.IsBusiness
                && scope.CanManageMembers;
        }

        /// <summary>
        /// Cancels any previous members load through ClearMembers, shows or hides the tab for the
        /// current scope and, where allowed, loads the members. A response whose request was
        /// replaced in the meantime is dropped.
        /// </summary>
        private async Task LoadMembersAsync()
        {
            ComponentNumberScope scope = selectedScope;
            ClearMembers();
            ShowMembersTab(IsMembersScope(scope));
            if (!IsMembersScope(scope))
            {
                return;
            }

            // A new source is created after ClearMembers has cancelled and cleared the previous
            // one.
            membersRequest = new CancellationTokenSource();
            CancellationTokenSource request = membersRequest;
            ChatOperationResult<List<ComponentNumberMember>> result =
                await apiClient.GetMembersAsync(scope.BusinessAccountId.Value, request.Token);
            // A later SelectScope replaces membersRequest, so this older response no longer
            // applies.
            if (isClosed || membersRequest != request)
            {
                return;
            }

            if (!result.IsSuccessful)
            {
                ShowFailure(result.ErrorCode, result.ErrorMessage);
                return;
            }

            // A successful result with no value shows an empty member list.
            members = result.Value ?? new List<ComponentNumberMember>();
            ShowMembers();
        }

        private void ClearMembers()
        {
            CancelAndDispose(ref membersRequest);
            members = new List<ComponentNumberMember>();
            ShowMembers();
        }

        private void ShowMembersTab(bool isVisible)
        {
            // The members tab is deselected before it is collapsed, so the tab control never keeps
            // a hidden tab selected.
            if (!isVisible && MainTabControl.SelectedItem == MembersTab)
            {
                MainTabControl.SelectedItem = NumbersTab;
            }

            MembersTab.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowMembers()
        {
            // Role names are localized per row, and the rows are rebuilt on every language change.
            MembersGrid.ItemsSource = members
                .Where(member => member != null)
                .Select(member => new ComponentNumberMemberRow(member, GetRoleText(member.Role)))
                .ToList();
        }

        /// <summary>
        /// Runs on each permission checkbox click. The row is marked as saving while the request
        /// runs; a failure resets the row's permissions and shows the error, and a success stores
        /// the member returned by the server.
        /// </summary>
        private async Task SaveMemberPermissionsAsync(ComponentNumberMemberRow row)
        {
            ComponentNumberScope scope = selectedScope;
            // Nothing is sent when the scope no longer allows member management or the row is not
            // editable.
            if (!IsMembersScope(scope) || !row.IsEditable)
            {
                return;
            }

            row.SetSaving(true);
            try
            {
                ChatOperationResult<ComponentNumberMember> result =
                    await apiClient.UpdateMemberPermissionsAsync(
                        scope.BusinessAccountId.Value,
                        row.Member.Id,
                        row.GetPermissions(),
                        GetToken());
                if (isClosed)
                {
                    return;
                }

                if (!result.IsSuccessful)
                {
                    row.ResetPermissions();
                    ShowFailure(result.ErrorCode, result.ErrorMessage);
                    return;
                }

                SetSavedMember(row, result.Value);
                ShowStatus(
                    FormatText("StatusPermissionsSaved", "Permissions saved: {0}.", row.UserName),
                    false);
            }
            finally
            {
                // The saving mark is removed in finally, including on failure and after the window
                // has closed.
                row.SetSaving(false);
            }
        }

        /// <summary>
        /// Without a returned member, the row commits its own current values. Otherwise the stored
        /// member is replaced and the row is rebound to the server's version.
        /// </summary>
        private void SetSavedMember(ComponentNumberMemberRow row, ComponentNumberMember savedMember)
        {
            if (savedMember == null)
            {
                row.CommitPermissions();
                return;
            }

            // The member is found by reference; if the list was reloaded in the meantime, IndexOf
            // returns -1 and only the row is updated.
            int index = members.IndexOf(row.Member);
            if (index >= 0)
            {
                members[index] = savedMember;
            }

            row.SetMember(savedMember);
        }

        private void MemberPermissionCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox's DataContext is the member row it belongs to; clicks from any other
            // element are ignored.
            var checkBox = sender as FrameworkElement;
            var row = checkBox == null ? null : checkBox.DataContext as ComponentNumberMemberRow;
            if (row == null)
            {
                return;
            }

            RunWindowTask(SaveMemberPermissionsAsync(row));
        }

        /// <summary>
        /// The legend swatches take the same colours as the table corners from
        /// ComponentNumberSyncColors, converted from System.Drawing to WPF colours.
        /// </summary>
        private void InitializeLegend()
        {
            RegisteredSwatchCorner.Fill = CreateFrozenBrush(ToMediaColor(ComponentNumberSyncColors.Registered));
            UnboundSwatchCorner.Fill = CreateFrozenBrush(ToMediaColor(ComponentNumberSyncColors.Unbound));
            ConflictSwatchCorner.Fill = CreateFrozenBrush(ToMediaColor(ComponentNumberSyncColors.Conflict));
        }

        private static Color ToMediaColor(System.Drawing.Color color)
        {
            // All four channels are copied one to one, alpha included.
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Errors from reading settings are shown in the status bar and do not stop the rest of the
        /// Loaded handler.
        /// </summary>
        private void LoadPropertyLink()
        {
            try
            {
                ShowPropertyLink(GetPropertyNameSuggestions(), ComponentNumberSettingsService.GetPropertyLink());
            }
            catch (Exception exception)
            {
                ShowUnexpectedError(exception);
            }
        }

        private void ShowPropertyLink(
            List<string> suggestions,
            ComponentNumberPropertyLink link)
        {
            // Both editable combo boxes share one suggestion list; the user can still type a name
            // that is not in it.
            ModelPropertyComboBox.ItemsSource = suggestions;
            DrawingPropertyComboBox.ItemsSource = suggestions;
            // Without a saved link, both fields keep their current text.
            if (link == null)
            {
                return;
            }

            ModelPropertyComboBox.Text = link.ModelPropertyName;
            DrawingPropertyComboBox.Text = link.DrawingPropertyName;
        }

        /// <summary>
        /// Suggestions are the five built-in field names from settings plus the names of saved
        /// additional property rows whose IsWrittenToSolidWorks flag is set. Blank names are
        /// dropped, and names that differ only in case are merged, keeping the first spelling.
        /// </summary>
        private static List<string> GetPropertyNameSuggestions()
        {
            Settings settings = Settings.Default;
            string[] builtIn = new[]
            {
                settings.name_for_field_description,
                settings.name_for_field_nomination,
                settings.name_for_field_position,
                settings.name_for_field_project,
                settings.name_for_field_file_number
            };
            IEnumerable<string> additional = Services.Windows.AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows()
                .Where(row => row != null && row.IsWrittenToSolidWorks)
                .Select(row => row.Name);
            return builtIn
                .Concat(additional)
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Returns false after showing the error, so the caller shows no success message.
        /// </summary>
        private bool SavePropertyLink(ComponentNumberPropertyLink link)
        {
            try
            {
                ComponentNumberSettingsService.SetPropertyLink(link);
                return true;
            }
            catch (Exception exception)
            {
                ShowUnexpectedError(exception);
                return false;
            }
        }

        private void ApplyPropertyLinkButton_Click(object sender, RoutedEventArgs e)
        {
            // Both names are taken exactly as they appear in the combo boxes.
            var link = new ComponentNumberPropertyLink(ModelPropertyComboBox.Text, DrawingPropertyComboBox.Text);
            if (!SavePropertyLink(link))
            {
                return;
            }

            ShowStatus(GetText("StatusPropertyLinkSaved", "Property link saved."), false);
        }

        /// <summary>
        /// Order matters: choose candidates, refresh the cache so the preview plan sees current
        /// registry data, confirm, remember, then write ralroto_ids back. Each step can stop the flow,
        /// and cancelling the progress panel only affects the step currently running.
        /// </summary>
        private async Task RememberNumbersAsync()
        {
            // The scope is captured once, so every step of the flow uses the same registry even if
            // the selection changes.
            ComponentNumberScope scope = selectedScope;
            if (scope == null)
            {
                return;
            }

            // This step may ask the user about drawings without a model; an empty list means the
            // user cancelled or there is nothing to remember.
            List<ComponentNumberCandidate> candidates = SelectRememberCandidates();
            if (candidates.Count == 0)
            {
                return;
            }

            // False means the read was cancelled, the window closed or the refresh failed; the
            // message has already been shown.
            if (!await RefreshRegistryForPreviewAsync(scope))
            {
                return;
            }

            // Null means the preview dialog was cancelled.
            ComponentNumberRememberChoice choice = ConfirmRemember(scope, candidates);
            if (choice == null)
            {
                return;
            }

            // Only the candidates the user kept in the preview are sent, together with the project
            // chosen there.
            ComponentNumberRememberReport report = await RunRememberAsync(
                scope,
                choice.Project,
                choice.GetIncludedCandidates(candidates));
            // The ralroto_ids are written to the open documents before the closed check, so documents
            // are updated even if the window closed during the run.
            if (report != null)
            {
                ApplyRalrotoIdsToHost(report);
            }

            if (isClosed)
            {
                return;
            }

            if (report != null)
            {
                ShowRememberReport(report);
            }

            // The numbers are reloaded so that the grid shows the newly created records.
            await LoadNumbersAsync();
        }

        /// <summary>
        /// Null candidates are dropped. Drawings without a model that carry a number are listed in
        /// a question dialog: Yes keeps every candidate, No keeps only candidates that have a
        /// model, and Cancel ends the flow with an empty list. For example, with three candidates
        /// of which one is a modelless drawing numbered 7, No leaves two.
        /// </summary>
        private List<ComponentNumberCandidate> SelectRememberCandidates()
        {
            List<ComponentNumberCandidate> candidates = context.GetCandidates()
                .Where(candidate => candidate != null)
                .ToList();
            List<ComponentNumberCandidate> withNumber = candidates
                .Where(candidate => !candidate.HasModel && !string.IsNullOrWhiteSpace(candidate.Number))
                .ToList();
            MessageBoxResult answer = withNumber.Count == 0
                ? MessageBoxResult.Yes
                : AskAboutDrawingsWithoutModel(withNumber);
            if (answer == MessageBoxResult.Cancel)
            {
                return new List<ComponentNumberCandidate>();
            }

            if (answer == MessageBoxResult.No)
            {
                candidates = candidates.Where(candidate => candidate.HasModel).ToList();
            }

            // An empty result gets a status message explaining why nothing can be remembered.
            if (candidates.Count == 0)
            {
                ShowNoCandidatesStatus();
            }

            return candidates;
        }

        private void ShowNoCandidatesStatus()
        {
            ComponentNumberPropertyLink link = ComponentNumberSettingsService.GetPropertyLink();
            // With at least one link set there are simply no table documents; with neither set,
            // the status points to the link and the Property link tab is opened.
            if (link.IsModelLinked || link.IsDrawingLinked)
            {
                ShowStatus(GetText("RememberNoCandidates", "There are no table documents to remember."), false);
                return;
            }

            ShowStatus(GetText(
                "RememberPropertyLinkMissing",
                "The property link is not set. Choose the properties that hold the component number."), false);
            MainTabControl.SelectedItem = PropertyLinkTab;
        }

        private MessageBoxResult AskAboutDrawingsWithoutModel(List<ComponentNumberCandidate> drawings)
        {
            return ComponentNumberMessageDialog.ShowQuestion(
                this,
                GetText("DrawingsWithoutModelTitle", "Drawings without a model"),
                GetText("DrawingsWithoutModelMessage", "These drawings do not reference a model. Create registry records for them? The ralroto_id will be written to the drawing only."),
                drawings.Select(GetCandidateText).ToList(),
                GetText("CreateRecordsButton", "Create records"),
                GetText("SkipDrawingsButton", "Skip these drawings"));
        }

        private static string GetCandidateText(ComponentNumberCandidate candidate)
        {
            // For example, number 7 of a document shown as Bracket gives "7 — Bracket".
            return candidate.Number + " — " + candidate.GetVisibleName();
        }

        /// <summary>
        /// Gives the cache read its own cancellation source, so the Cancel button of the progress
        /// panel can stop it. The panel is shown for the duration, and the source is cancelled and
        /// disposed in finally.
        /// </summary>
        private async Task<bool> RefreshRegistryForPreviewAsync(ComponentNumberScope scope)
        {
            rememberCancellation = new CancellationTokenSource();
            CancellationToken token = rememberCancellation.Token;
            SetRememberRunning(true);
            try
            {
                return await RefreshRegistryBeforeRememberAsync(scope, token);
            }
            finally
            {
                SetRememberRunning(false);
                CancelRemember();
            }
        }

        private ComponentNumberRememberChoice ConfirmRemember(
            ComponentNumberScope scope,
            IReadOnlyList<ComponentNumberCandidate> candidates)
        {
            // The preview dialog calls this factory for each project it considers; a null plan
            // becomes an empty plan.
            Func<string, ComponentNumberRememberPlan> createPlan = project =>
                ComponentNumberRememberService.CreatePlan(scope, project, candidates) ??
                new ComponentNumberRememberPlan();
            return ComponentNumberRememberPreviewDialog.Confirm(
                this,
                GetScopeText(scope),
                GetKnownProjects(),
                GetSelectedProject() ?? "default",
                createPlan);
        }

        private async Task<bool> RefreshRegistryBeforeRememberAsync(ComponentNumberScope scope, CancellationToken token)
        {
            ShowRememberProgress(GetText("StatusReadingRegistry", "Reading the registry..."));
            ChatOperationResult<bool> result = await ComponentNumberRegistryCache.Current.RefreshAsync(scope, token);
            // The checks run in order: a closed window, a cancelled read (with a status message),
            // a successful read, and otherwise a failure. A null result is reported with an empty
            // code and message.
            if (isClosed)
            {
                return false;
            }

            if (token.IsCancellationRequested)
            {
                ShowStatus(GetText("RememberCancelled", "The operation was cancelled."), false);
                return false;
            }

            if (result != null && result.IsSuccessful)
            {
                return true;
            }

            ShowFailure(result == null ? "" : result.ErrorCode, result == null ? "" : result.ErrorMessage);
            return false;
        }

        private async Task<ComponentNumberRememberReport> RunRememberAsync(
            ComponentNumberScope scope,
            string project,
            IReadOnlyList<ComponentNumberCandidate> candidates)
        {
            // A fresh source for this step, independent of the one used for the preview read.
            rememberCancellation = new CancellationTokenSource();
            CancellationToken token = rememberCancellation.Token;
            SetRememberRunning(true);
            try
            {
                ShowRememberProgress(GetText("StatusRemembering", "Remembering numbers..."));
                // Progress<T> captures the UI synchronization context when it is created here, so
                // reports from the remember service update the panel text on the UI thread.
                var progress = new Progress<string>(ShowRememberProgress);
                return await new ComponentNumberRememberService().RememberAsync(
                    scope,
                    project,
                    candidates,
                    progress,
                    token);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                if (!isClosed)
                {
                    ShowStatus(GetText("RememberCancelled", "The operation was cancelled."), false);
                }

                return null;
            }
            finally
            {
                // The panel is hidden and the source disposed in finally, whichever way the step
                // ends.
                SetRememberRunning(false);
                CancelRemember();
            }
        }

        private void SetRememberRunning(bool isRunning)
        {
            // After closing, the controls are left alone.
            if (isClosed)
            {
                return;
            }

            // While a step runs, the progress panel is shown, its text is cleared and the tab
            // control is disabled so the user cannot switch tabs; the end of the step reverses all
            // of this.
            RememberProgressPanel.Visibility = isRunning ? Visibility.Visible : Visibility.Collapsed;
            RememberProgressTextBlock.Text = "";
            CancelRememberButton.IsEnabled = isRunning;
            MainTabControl.IsEnabled = !isRunning;
            // The command flag also disables the toolbar buttons and blocks Escape from closing
            // the window during the step.
            SetCommandRunning(isRunning);
        }

        private void ShowRememberProgress(string text)
        {
            if (isClosed)
            {
                return;
            }

            // Null progress text clears the line.
            RememberProgressTextBlock.Text = text ?? "";
        }

        private void CancelRemember()
        {
            // After this, rememberCancellation is null, so a click on Cancel outside a step does
            // nothing.
            CancelAndDispose(ref rememberCancellation);
        }

        /// <summary>
        /// Exceptions from the host are added to the report's error lines, so the summary counts
        /// them instead of aborting the flow.
        /// </summary>
        private void ApplyRalrotoIdsToHost(ComponentNumberRememberReport report)
        {
            try
            {
                // The host receives the report's mapping from path to ralroto_id.
                context.ApplyRalrotoIds(report.RalrotoIdsByPath);
            }
            catch (Exception exception)
            {
                report.Errors.Add(FormatText("StatusUnexpectedError", "Unexpected registry error: {0}", exception.Message));
            }
        }

        private void ShowRememberReport(ComponentNumberRememberReport report)
        {
            string summary = GetRememberSummary(report);
            // A report that is not successful is shown in the error colour.
            ShowStatus(summary, !report.IsSuccessful);
            ComponentNumberMessageDialog.ShowInformation(
                this,
                GetText("RememberButton", "Remember numbers"),
                summary,
                CreateRememberReportLines(report));
        }

        /// <summary>
        /// For example, 2 created, 1 skipped and no errors gives "Created: 2. Skipped: 1. Errors:
        /// 0."; a cancelled run adds "The operation was cancelled." in front.
        /// </summary>
        private static string GetRememberSummary(ComponentNumberRememberReport report)
        {
            string summary = FormatText(
                "RememberSummaryFormat",
                "Created: {0}. Skipped: {1}. Errors: {2}.",
                report.Created.Count,
                report.Skipped.Count,
                report.Errors.Count);
            if (!report.IsCancelled)
            {
                return summary;
            }

            return GetText("RememberCancelled", "The operation was cancelled.") + " " + summary;
        }

        /// <summary>
        /// The first line always gives the count of written ralroto_ids; the created, skipped and
        /// error sections follow only when they have items.
        /// </summary>
        private static List<string> CreateRememberReportLines(ComponentNumberRememberReport report)
        {
            var lines = new List<string>
            {
                FormatText("RalrotoIdWrittenFormat", "ralroto_id written to files: {0}", report.WrittenRalrotoIdCount)
            };
            AddReportSection(
                lines,
                FormatText("CreatedSectionFormat", "Created ({0}):", report.Created.Count),
                report.Created
                    .Where(record => record != null)
                    .Select(FormatRecordLine));
            AddReportSection(
                lines,
                FormatText("SkippedSectionFormat", "Skipped ({0}):", report.Skipped.Count),
                report.Skipped
                    .Where(skipped => skipped != null)
                    .Select(FormatSkippedLine));
            AddReportSection(
                lines,
                FormatText("ErrorsSectionFormat", "Errors ({0}):", report.Errors.Count),
                report.Errors);
            return lines;
        }

        private static void AddReportSection(
            List<string> lines,
            string title,
            IEnumerable<string> items)
        {
            // The items are materialized once; an empty section is left out completely, with no
            // blank line and no title.
            List<string> itemList = items.ToList();
            if (itemList.Count == 0)
            {
                return;
            }

            // A blank line separates the sections, and each item is indented by four spaces under
            // its title.
            lines.Add("");
            lines.Add(title);
            lines.AddRange(itemList.Select(item => "    " + item));
        }

        private static string FormatSkippedLine(ComponentNumberSkipped skipped)
        {
            // The reason text comes from ComponentNumbersText; when a number is present it is
            // prefixed, as in "7: " followed by the reason.
            string reason = ComponentNumbersText.GetSkipReasonText(skipped.Reason);
            if (string.IsNullOrWhiteSpace(skipped.Number))
            {
                return reason;
            }

            return skipped.Number + ": " + reason;
        }

        private static string FormatRecordLine(ComponentNumberRecord record)
        {
            // For example, number 12 named Bracket in project P1 gives "12 — Bracket (P1)";
            // without a name it gives "12 (P1)".
            string name = string.IsNullOrWhiteSpace(record.Name) ? "" : " — " + record.Name;
            return record.Number + name + " (" + record.Project + ")";
        }

        private void RememberButton_Click(object sender, RoutedEventArgs e)
        {
            RunWindowTask(RememberNumbersAsync());
        }

        private void CancelRememberButton_Click(object sender, RoutedEventArgs e)
        {
            // Outside a running remember step there is no source to cancel.
            if (rememberCancellation == null)
            {
                return;
            }

            rememberCancellation.Cancel();
            // The button stays disabled until the next step is started through SetRememberRunning;
            // the running step sees the cancellation through its token.
            CancelRememberButton.IsEnabled = false;
        }

    }
}
