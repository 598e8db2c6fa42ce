/*
 * Lets a guest sign in through the embedded login view and lets a signed-in user see and edit
 * their profile name, pick the working account for credits, answer business-account invitations
 * and manage invitations they sent. Changes in the shared session, working-account and language
 * services reach the window through events, which BeginOnUiThread moves onto the UI thread before
 * UpdateAccountView or the display methods run. Every network call goes through RunWindowTask with
 * a token from GetToken, and after each await the code checks isClosed before touching controls.
 * After any change to invitations or membership, LoadWorkingAccountsAsync is called again and
 * rebuilds all business-account lists from the fresh accountsOverview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ralroto.Models.Chat;
using ralroto.Services.Account;
using ralroto.Services.Chat;
using ralroto.Services.Localization;

namespace ralroto.Forms.Account
{
    /// <summary>
    /// Shows login for guests, or account details plus logout for logged-in users.
    /// </summary>
    public partial class AccountWindow : Window, ILocalizableWindow
    {
        /// <summary>
        /// Shared with other account dialogs through the internal static helpers below, which read
        /// their texts from this window's resource set.
        /// </summary>
        internal static readonly ResourceTextProvider TextProvider = new ResourceTextProvider(typeof(AccountWindow).FullName);
        /// <summary>
        /// A frozen brush cannot be changed, so this one static instance can serve as the warning
        /// background for every window.
        /// </summary>
        private static readonly System.Windows.Media.Brush InvalidInputBackground = CreateFrozenBrush(System.Windows.Media.Color.FromRgb(254, 226, 226));
        /// <summary>
        /// Cancelled and disposed in AccountWindow_Closed; GetToken stops handing out its token
        /// once isClosed is set.
        /// </summary>
        private readonly System.Threading.CancellationTokenSource windowCancellation = new System.Threading.CancellationTokenSource();
        private readonly BusinessAccountInvitationService invitationService = new BusinessAccountInvitationService();
        private readonly AccountProfileService profileService = new AccountProfileService();
        /// <summary>
        /// Set first thing on close; every continuation and finally block checks it so that no
        /// control is touched after the window has gone.
        /// </summary>
        private bool isClosed;
        /// <summary>
        /// Latest successful result of LoadWorkingAccountsAsync, or null before the first load and
        /// after sign-out; a failed load keeps the previous value.
        /// </summary>
        private ChatBusinessAccountOverview accountsOverview;
        /// <summary>
        /// Makes a second call to LoadWorkingAccountsAsync return at once while a call is still
        /// running, so the request is dropped, not queued.
        /// </summary>
        private bool isLoadingAccounts;
        /// <summary>
        /// Raised while the code itself replaces the combo box items or selection, so that
        /// WorkingAccountComboBox_SelectionChanged does not start a switch.
        /// </summary>
        private bool isUpdatingAccountOptions;
        /// <summary>
        /// Name last read from or saved to the profile; null means no name is loaded, which
        /// disables editing.
        /// </summary>
        private string savedName;
        private bool isLoadingName;
        private bool isSavingName;
        /// <summary>
        /// Raised while BeginNameEdit fills the text box, so NameTextBox_TextChanged ignores that
        /// change.
        /// </summary>
        private bool isShowingName;

        public AccountWindow()
        {
            InitializeComponent();
            // The subscriptions are made before the first view update, and AccountWindow_Closed
            // removes each of them; the static services would otherwise keep a closed window
            // alive.
            LoginView.SignedIn += LoginView_SignedIn;
            AccountSessionService.Current.SessionChanged += AccountSessionService_SessionChanged;
            WorkingAccountService.Current.Changed += WorkingAccountService_Changed;
            Services.Localization.LocalizationService.Current.LanguageChanged += LocalizationService_LanguageChanged;

            ApplyLocalization();
            // An empty status lets GetSignedOutStatus put in the sign-in prompt when nobody is
            // signed in.
            UpdateAccountView(string.Empty);
        }

        public void ApplyLocalization()
        {
            Title = GetText("WindowTitle", "Account");
            SignedInTitleTextBlock.Text = GetText("AccountTitle", "RALROTO Account");
            ApplyNameLocalization();
            EmailLabelTextBlock.Text = GetText("EmailLabel", "Email");
            WorkingAccountLabelTextBlock.Text = GetText("WorkingAccountLabel", "Working account");
            WorkingAccountComboBox.ToolTip = GetText("WorkingAccountHint", "AI chat credits come from this account, and its number registry is used.");
            ModelLimitLabelTextBlock.Text = GetText("ModelLimitLabel", "Model uploads");
            InvitationsLabelTextBlock.Text = GetText("InvitationsLabel", "Invitations");
            SentInvitationsLabelTextBlock.Text = GetText("SentInvitationsLabel", "Sent invitations");
            InviteMemberButton.Content = GetText("InviteMemberButtonText", "Invite member...");
            SignOutButton.Content = GetText("SignOutButtonText", "Sign out");
            CloseButton.Content = GetText("CloseButtonText", "Close");
            LoginView.ApplyLocalization();
            // Option and row texts are baked in when the lists are built, so they are rebuilt here
            // to pick up the new language.
            UpdateSignedInValues();
        }

        private static string GetText(string key, string fallback)
        {
            return TextProvider.GetString(key, fallback);
        }

        private static string FormatText(string key, string fallback, params object[] arguments)
        {
            // Formats with the current culture, so numbers and dates in the arguments follow the
            // user's locale.
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, GetText(key, fallback), arguments);
        }

        /// <summary>
        /// Switches between the signed-in panel and the login view; when signed in it starts the
        /// name load and the account load side by side as separate window tasks, and when signed
        /// out it drops all cached account data first.
        /// </summary>
        private void UpdateAccountView(string status)
        {
            bool isSignedIn = AccountSessionService.Current.IsSignedIn();

            SignedInPanel.Visibility = isSignedIn ? Visibility.Visible : Visibility.Collapsed;
            LoginView.Visibility = isSignedIn ? Visibility.Collapsed : Visibility.Visible;

            if (isSignedIn)
            {
                UpdateSignedInValues();
                // The signed-in view takes the status as it is, so an empty status clears the
                // status line.
                SignedInStatusTextBlock.Text = status ?? string.Empty;
                RunWindowTask(LoadNameAsync());
                RunWindowTask(LoadWorkingAccountsAsync());
            }
            else
            {
                ClearName();
                ClearWorkingAccounts();
                LoginView.PrepareForSignIn(GetSignedOutStatus(status));
            }
        }

        /// <summary>
        /// Keeps a caller's status and only replaces a null or empty one with the sign-in prompt.
        /// </summary>
        private static string GetSignedOutStatus(string status)
        {
            if (!string.IsNullOrEmpty(status))
            {
                return status;
            }

            return GetText("StatusSignInRequired", "Sign in required");
        }

        private void UpdateSignedInValues()
        {
            EmailValueTextBlock.Text = AccountSessionService.Current.GetEmail();
            ModelLimitValueTextBlock.Text = GetModelLimitText();
            ShowBusinessAccounts();
        }

        /// <summary>
        /// Redraws every account-dependent part from accountsOverview without any network call; the
        /// invite button and sent invitations both depend on which accounts allow managing members.
        /// </summary>
        private void ShowBusinessAccounts()
        {
            ShowWorkingAccounts();
            ShowInvitations();
            ShowSentInvitations();
            UpdateInviteMemberButton();
        }

        /// <summary>
        /// A null limit means no limit and is shown as the unlimited text; a limit of 5 is shown as
        /// "5".
        /// </summary>
        private static string GetModelLimitText()
        {
            int? modelLimit = ralroto.Services.Access.DesktopAccessService.Current.GetCurrentModelLimit();
            return modelLimit == null ?
                GetText("ModelLimitUnlimited", "Unlimited") :
                modelLimit.Value.ToString();
        }

        /// <summary>
        /// Fetches the accounts overview, shows it and passes its credit source back to the
        /// working-account service; the combo box stays disabled during the request and is enabled
        /// afterwards only if some overview has ever loaded.
        /// </summary>
        private async System.Threading.Tasks.Task LoadWorkingAccountsAsync()
        {
            if (isLoadingAccounts)
            {
                return;
            }

            isLoadingAccounts = true;
            WorkingAccountComboBox.IsEnabled = false;

            try
            {
                ChatOperationResult<ChatBusinessAccountOverview> result = await WorkingAccountService.Current.GetAccountsAsync(GetToken()).ConfigureAwait(true);
                // The window may have closed while the request ran; after that no control may be
                // touched.
                if (isClosed)
                {
                    return;
                }

                if (!result.IsSuccessful)
                {
                    // On failure the previous accountsOverview and the lists drawn from it stay on
                    // screen.
                    SignedInStatusTextBlock.Text = result.ErrorMessage;
                    return;
                }

                accountsOverview = result.Value;
                // The lists are rebuilt before SetCreditSource; if that call raises Changed,
                // ShowCurrentWorkingAccount then finds the options already in place.
                ShowBusinessAccounts();
                WorkingAccountService.Current.SetCreditSource(accountsOverview.CreditSource);
            }
            finally
            {
                isLoadingAccounts = false;

                if (!isClosed)
                {
                    WorkingAccountComboBox.IsEnabled = accountsOverview != null;
                }
            }
        }

        /// <summary>
        /// Asks the service to move credits to the chosen account; the combo box is locked while
        /// the request runs so that no second switch can start.
        /// </summary>
        private async System.Threading.Tasks.Task SwitchWorkingAccountAsync(WorkingAccountOption option)
        {
            WorkingAccountComboBox.IsEnabled = false;
            SignedInStatusTextBlock.Text = string.Empty;

            try
            {
                ChatOperationResult<ChatUsageInfo> result = await WorkingAccountService.Current.SwitchAsync(
                    option.CreditSourceType,
                    option.BusinessAccountId,
                    GetToken())
                    .ConfigureAwait(true);

                if (isClosed)
                {
                    return;
                }

                if (!result.IsSuccessful)
                {
                    SignedInStatusTextBlock.Text = result.ErrorMessage;
                }

                // Runs on success and failure alike; ShowWorkingAccounts reselects the option that
                // matches GetShownCreditSource, so the combo box ends up on whatever source the
                // service reports once the switch has finished.
                UpdateSignedInValues();
            }
            finally
            {
                if (!isClosed)
                {
                    WorkingAccountComboBox.IsEnabled = accountsOverview != null;
                }
            }
        }

        /// <summary>
        /// Rebuilds the options and selects the one that matches the shown credit source; if none
        /// matches, the selection stays empty.
        /// </summary>
        private void ShowWorkingAccounts()
        {
            if (accountsOverview == null)
            {
                return;
            }

            List<WorkingAccountOption> options = CreateWorkingAccountOptions(accountsOverview);
            // The guard must cover both the new ItemsSource and the new SelectedItem, because each
            // can raise SelectionChanged.
            isUpdatingAccountOptions = true;
            WorkingAccountComboBox.ItemsSource = options;
            WorkingAccountComboBox.SelectedItem = options.FirstOrDefault(
                delegate (WorkingAccountOption option) {
                    return option.IsSameAccount(GetShownCreditSource());
                });
            isUpdatingAccountOptions = false;
        }

        private void ClearWorkingAccounts()
        {
            accountsOverview = null;
            // Emptying the items can raise SelectionChanged too, so the same guard is used.
            isUpdatingAccountOptions = true;
            WorkingAccountComboBox.ItemsSource = null;
            isUpdatingAccountOptions = false;
            WorkingAccountComboBox.IsEnabled = false;
        }

        /// <summary>
        /// Prefers the working-account service's current source and falls back to the one from the
        /// last overview; null if neither is known.
        /// </summary>
        private ChatCreditSourceInfo GetShownCreditSource()
        {
            ChatCreditSourceInfo source = WorkingAccountService.Current.GetCreditSource();
            return source ?? (accountsOverview == null ? null : accountsOverview.CreditSource);
        }

        /// <summary>
        /// The personal option always comes first and each business account follows in overview
        /// order; for example, accounts A with id 3 and B with id 7 give Personal (no id),
        /// "Business account: A" (3) and "Business account: B" (7).
        /// </summary>
        private static List<WorkingAccountOption> CreateWorkingAccountOptions(ChatBusinessAccountOverview overview)
        {
            List<WorkingAccountOption> options = new List<WorkingAccountOption>
            {
                new WorkingAccountOption("personal", null, GetText("PersonalAccountOption", "Personal account"))
            };

            // A null account list yields only the personal option.
            IEnumerable<ChatBusinessAccountOption> accounts = overview.BusinessAccounts ?? Enumerable.Empty<ChatBusinessAccountOption>();
            options.AddRange(accounts.Select(
                delegate (ChatBusinessAccountOption account) {
                    return new WorkingAccountOption(
                        "business_account",
                        account.Id,
                        FormatText("BusinessAccountOptionFormat", "Business account: {0}", account.Name));
                }));

            return options;
        }

        /// <summary>
        /// Called when the shared selection changes elsewhere; it only redraws from the service's
        /// value and never sends a switch of its own.
        /// </summary>
        private void ShowCurrentWorkingAccount()
        {
            if (accountsOverview == null || !AccountSessionService.Current.IsSignedIn())
            {
                return;
            }

            // Chat can switch the shared selection while this window is open; reselecting it would send a new switch.
            UpdateSignedInValues();

            // An empty selection means the service names an account that is not among the loaded
            // options, so the list is fetched again.
            if (WorkingAccountComboBox.SelectedItem == null)
            {
                RunWindowTask(LoadWorkingAccountsAsync());
            }
        }

        /// <summary>
        /// Once sign-out finishes, the session service's SessionChanged event is what brings the
        /// login view back; this method only locks the button while the call runs.
        /// </summary>
        private async System.Threading.Tasks.Task SignOutAsync()
        {
            SignOutButton.IsEnabled = false;
            SignedInStatusTextBlock.Text = GetText("StatusSigningOut", "Signing out...");

            try
            {
                await AccountSessionService.Current.SignOutAsync(GetToken()).ConfigureAwait(true);
            }
            finally
            {
                if (!isClosed)
                {
                    SignOutButton.IsEnabled = true;
                }
            }
        }

        private System.Threading.CancellationToken GetToken()
        {
            // After close, a token that is already cancelled is returned, so the disposed source
            // is never read and any late request is cancelled at once.
            return isClosed ? new System.Threading.CancellationToken(true) : windowCancellation.Token;
        }

        /// <summary>
        /// async void on purpose: button and event handlers start tasks through it and never await
        /// them. Cancellation, which closing the window causes, is ignored, and any other error is
        /// shown as a generic message unless the window has closed.
        /// </summary>
        private async void RunWindowTask(System.Threading.Tasks.Task task)
        {
            try
            {
                await task.ConfigureAwait(true);
            }
            catch (System.OperationCanceledException)
            {
            }
            catch (Exception)
            {
                if (isClosed)
                {
                    return;
                }

                SignedInStatusTextBlock.Text = GetText("StatusUnexpectedError", "Unexpected account error.");
            }
        }

        private void LoginView_SignedIn(object sender, EventArgs e)
        {
            UpdateAccountView(GetText("StatusSignedIn", "Signed in."));
        }

        private void AccountSessionService_SessionChanged(object sender, EventArgs e)
        {
            // The session service can raise this event from a background thread.
            BeginOnUiThread(delegate () {
                UpdateAccountView(GetSessionChangedStatus());
            });
        }

        private static string GetSessionChangedStatus()
        {
            return AccountSessionService.Current.IsSignedIn() ?
                GetText("StatusSignedIn", "Signed in.") :
                GetText("StatusSignedOut", "Signed out.");
        }

        private void WorkingAccountService_Changed(object sender, EventArgs e)
        {
            BeginOnUiThread(ShowCurrentWorkingAccount);
        }

        private void LocalizationService_LanguageChanged(object sender, EventArgs e)
        {
            BeginOnUiThread(ApplyLocalization);
        }

        /// <summary>
        /// Starts a switch only for a change the user made that actually picks a different account;
        /// selecting the current account again does nothing.
        /// </summary>
        private void WorkingAccountComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (isUpdatingAccountOptions)
            {
                return;
            }

            WorkingAccountOption option = WorkingAccountComboBox.SelectedItem as WorkingAccountOption;
            if (option == null || option.IsSameAccount(GetShownCreditSource()))
            {
                return;
            }

            RunWindowTask(SwitchWorkingAccountAsync(option));
        }

        private void SignOutButton_Click(object sender, RoutedEventArgs e)
        {
            RunWindowTask(SignOutAsync());
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// isClosed is set before anything else so that continuations which resume during this
        /// teardown see it. The token source is cancelled before it is disposed, which lets pending
        /// requests end with cancellation.
        /// </summary>
        private void AccountWindow_Closed(object sender, EventArgs e)
        {
            isClosed = true;
            LoginView.SignedIn -= LoginView_SignedIn;
            AccountSessionService.Current.SessionChanged -= AccountSessionService_SessionChanged;
            WorkingAccountService.Current.Changed -= WorkingAccountService_Changed;
            Services.Localization.LocalizationService.Current.LanguageChanged -= LocalizationService_LanguageChanged;
            LoginView.CancelPendingOperations();
            windowCancellation.Cancel();
            windowCancellation.Dispose();
        }

        /// <summary>
        /// Runs the action at once when already on the UI thread, otherwise queues it; nothing runs
        /// once the window has closed or the dispatcher is shutting down.
        /// </summary>
        private void BeginOnUiThread(Action action)
        {
            if (isClosed || action == null || Dispatcher.HasShutdownStarted)
            {
                return;
            }

            if (Dispatcher.CheckAccess())
            {
                action();
                return;
            }

            // A dispatcher that fails to take the queued call is ignored; the window is going away
            // in that case.
            try
            {
                Dispatcher.BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Only users who can manage members of at least one business account see the invite
        /// button.
        /// </summary>
        private void UpdateInviteMemberButton()
        {
            InviteMemberButton.Visibility = GetManagedBusinessAccounts().Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Returns a new list every time, empty when no overview or account list is loaded, so
        /// callers can count or enumerate it without null checks.
        /// </summary>
        private List<ChatBusinessAccountOption> GetManagedBusinessAccounts()
        {
            if (accountsOverview == null || accountsOverview.BusinessAccounts == null)
            {
                return new List<ChatBusinessAccountOption>();
            }

            return accountsOverview.BusinessAccounts.Where(
                delegate (ChatBusinessAccountOption account) {
                    return account.CanManageMembers;
                }).ToList();
        }

        /// <summary>
        /// Opens the invite dialog with the managed accounts and preselects the current business
        /// account when credits come from one; a personal source passes null.
        /// </summary>
        private void ShowInviteMemberDialog()
        {
            ChatCreditSourceInfo source = GetShownCreditSource();
            int? currentId = source != null && source.IsBusinessAccount ? source.BusinessAccountId : null;
            BusinessMemberInviteDialog dialog = new BusinessMemberInviteDialog(GetManagedBusinessAccounts(), currentId)
            {
                Owner = this
            };

            // A cancelled dialog, or a window that closed while the modal dialog was open, leaves
            // the status untouched.
            if (!dialog.ShowDialog().GetValueOrDefault() || isClosed)
            {
                return;
            }

            SignedInStatusTextBlock.Text = GetInvitationSentText(dialog);
            // Reloading brings the new invitation into the sent list.
            RunWindowTask(LoadWorkingAccountsAsync());
        }

        /// <summary>
        /// The two messages differ: without email delivery the user is told to copy the link from
        /// Sent invitations and pass it on.
        /// </summary>
        private static string GetInvitationSentText(BusinessMemberInviteDialog dialog)
        {
            return dialog.IsInvitationEmailSent ?
                FormatText("StatusInvitationSent", "Invitation sent to {0}. They join {1} after accepting it.", dialog.InvitedEmail, dialog.InvitedBusinessAccountName) :
                FormatText("StatusInvitationNotEmailed", "Invitation for {0} is created, but RALROTO couldn't email it. Copy the link in Sent invitations and send it yourself.", dialog.InvitedEmail);
        }

        /// <summary>
        /// The two known roles are localized; any other value is shown as it is, and null becomes
        /// empty.
        /// </summary>
        internal static string GetRoleText(string role)
        {
            switch (role)
            {
                case "manager":
                    return GetText("RoleManager", "Manager");
                case "member":
                    return GetText("RoleMember", "Member");
                default:
                    return role ?? string.Empty;
            }
        }

        /// <summary>
        /// Shared by the invite dialog and this window; known server error codes get localized
        /// text, and any other code shows the server's message, or the generic error if that is
        /// blank.
        /// </summary>
        internal static string GetInvitationErrorText<T>(ChatOperationResult<T> result)
        {
            switch (result.ErrorCode)
            {
                case "MEMBER_ALREADY_EXISTS":
                    return GetText("InviteErrorAlreadyMember", "This person is already a member of the business account.");
                case "INVITATION_ALREADY_EXISTS":
                    return GetText("InviteErrorAlreadyInvited", "This person already has a pending invitation.");
                case "INVITATION_NOT_FOUND":
                    return GetText("InvitationErrorNotFound", "This invitation is no longer available.");
                case "INVITATION_RATE_LIMITED":
                    return GetText("InviteErrorRateLimited", "Too many invitation emails. Try again in an hour.");
                case "BUSINESS_ACCOUNT_FORBIDDEN":
                    return GetText("InviteErrorForbidden", "Only the owner or a manager can invite members.");
                default:
                    return string.IsNullOrWhiteSpace(result.ErrorMessage) ? GetText("StatusUnexpectedError", "Unexpected account error.") : result.ErrorMessage;
            }
        }

        private void ShowInvitations()
        {
            // A missing overview or a null pending list gives an empty list, which hides the
            // invitations panel.
            List<InvitationRow> rows = accountsOverview == null || accountsOverview.PendingInvitations == null ?
                new List<InvitationRow>() :
                accountsOverview.PendingInvitations.Select(CreateInvitationRow).ToList();

            InvitationsItemsControl.ItemsSource = rows;
            InvitationsPanel.Visibility = rows.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private static InvitationRow CreateInvitationRow(ChatBusinessInvitation invitation)
        {
            return new InvitationRow
            {
                Invitation = invitation,
                Text = FormatText("InvitationFormat", "{0} ({1})", invitation.BusinessAccountName, GetRoleText(invitation.Role)),
                ToolTipText = GetInvitedByText(invitation),
                AcceptText = GetText("AcceptInvitationButtonText", "Accept"),
                DeclineText = GetText("DeclineInvitationButtonText", "Decline")
            };
        }

        /// <summary>
        /// A name N and email E give "N &lt;E&gt;"; with only one of them just that one is used;
        /// with neither the result is null and the row has no tooltip.
        /// </summary>
        private static string GetInvitedByText(ChatBusinessInvitation invitation)
        {
            string name = (invitation.InvitedByName ?? string.Empty).Trim();
            string email = (invitation.InvitedByEmail ?? string.Empty).Trim();
            string who = name.Length > 0 && email.Length > 0 ? name + " <" + email + ">" : name + email;
            return who.Length == 0 ? null : FormatText("InvitedByFormat", "Invited by: {0}", who);
        }

        /// <summary>
        /// Accepts or declines one pending invitation; the invitation list is locked while the
        /// request runs, and the accounts are reloaded afterwards so that the answered invitation
        /// leaves the list and a joined account appears among the options.
        /// </summary>
        private async System.Threading.Tasks.Task RespondToInvitationAsync(InvitationRow row, bool isAccepted)
        {
            InvitationsItemsControl.IsEnabled = false;
            SignedInStatusTextBlock.Text = string.Empty;

            ChatOperationResult<bool> result;
            try
            {
                result = isAccepted ?
                    await invitationService.AcceptAsync(row.Invitation.Id, GetToken()).ConfigureAwait(true) :
                    await invitationService.DeclineAsync(row.Invitation.Id, GetToken()).ConfigureAwait(true);
            }
            finally
            {
                // The list is unlocked even if the request throws; that exception then reaches
                // RunWindowTask and the code below is skipped.
                if (!isClosed)
                {
                    InvitationsItemsControl.IsEnabled = true;
                }
            }

            if (isClosed)
            {
                return;
            }

            SignedInStatusTextBlock.Text = GetInvitationResponseText(row.Invitation, isAccepted, result);
            await LoadWorkingAccountsAsync().ConfigureAwait(true);
        }

        private static string GetInvitationResponseText(ChatBusinessInvitation invitation, bool isAccepted, ChatOperationResult<bool> result)
        {
            if (!result.IsSuccessful)
            {
                return GetInvitationErrorText(result);
            }

            return isAccepted ?
                FormatText("StatusInvitationAccepted", "You joined {0}. Choose it in Working account to work on its behalf.", invitation.BusinessAccountName) :
                FormatText("StatusInvitationDeclined", "Invitation to {0} declined.", invitation.BusinessAccountName);
        }

        private void InviteMemberButton_Click(object sender, RoutedEventArgs e)
        {
            ShowInviteMemberDialog();
        }

        private void AcceptInvitationButton_Click(object sender, RoutedEventArgs e)
        {
            InvitationRow row = GetInvitationRow(sender);
            if (row != null)
            {
                RunWindowTask(RespondToInvitationAsync(row, true));
            }
        }

        private void DeclineInvitationButton_Click(object sender, RoutedEventArgs e)
        {
            InvitationRow row = GetInvitationRow(sender);
            if (row != null)
            {
                RunWindowTask(RespondToInvitationAsync(row, false));
            }
        }

        /// <summary>
        /// The buttons sit inside item templates, so their DataContext is the row they belong to;
        /// any other sender gives null and the click is ignored.
        /// </summary>
        private static InvitationRow GetInvitationRow(object sender)
        {
            FrameworkElement element = sender as FrameworkElement;
            return element == null ? null : element.DataContext as InvitationRow;
        }

        private void ApplyNameLocalization()
        {
            NameLabelTextBlock.Text = GetText("NameLabel", "Name");
            SetIconButtonText(EditNameButton, GetText("EditNameButtonToolTip", "Change name"));
            SetIconButtonText(SaveNameButton, GetText("SaveNameButtonText", "Save"));
            SetIconButtonText(CancelNameButton, GetText("CancelButtonText", "Cancel"));
        }

        /// <summary>
        /// Gives the icon-only buttons a tooltip and an accessible name from the same text.
        /// </summary>
        private static void SetIconButtonText(System.Windows.Controls.Button button, string text)
        {
            button.ToolTip = text;

            // The icon has no text of its own, hence UIA needs the name explicitly.
            System.Windows.Automation.AutomationProperties.SetName(button, text);
        }

        /// <summary>
        /// Skips when a load is already running or a save is in progress, so a late load cannot
        /// overwrite a name that is being saved.
        /// </summary>
        private async System.Threading.Tasks.Task LoadNameAsync()
        {
            if (isLoadingName || isSavingName)
            {
                return;
            }

            isLoadingName = true;
            try
            {
                ChatOperationResult<string> result = await profileService.GetNameAsync(GetToken()).ConfigureAwait(true);
                if (isClosed)
                {
                    return;
                }

                if (!result.IsSuccessful)
                {
                    // On failure savedName keeps its value, so the view and the edit button stay
                    // as they were.
                    SignedInStatusTextBlock.Text = result.ErrorMessage;
                    return;
                }

                ShowName(result.Value);
            }
            finally
            {
                isLoadingName = false;
            }
        }

        /// <summary>
        /// Always leaves edit mode, so calling it during an edit throws away the entered text.
        /// </summary>
        private void ShowName(string name)
        {
            savedName = name;
            NameValueTextBlock.Text = name ?? string.Empty;

            // No name means the profile could not be read, hence editing has nothing to return to.
            EditNameButton.IsEnabled = name != null;
            ShowNameView();
        }

        private void ClearName()
        {
            ShowName(null);
        }

        private void ShowNameView()
        {
            NameEditPanel.Visibility = Visibility.Collapsed;
            NameViewPanel.Visibility = Visibility.Visible;
            NameTextBox.ClearValue(System.Windows.Controls.Control.BackgroundProperty);
        }

        /// <summary>
        /// Copies the saved name into the text box, switches to edit mode and selects all text so
        /// the user can type over it at once.
        /// </summary>
        private void BeginNameEdit()
        {
            if (savedName == null || isSavingName)
            {
                return;
            }

            // The programmatic fill must not trip the validation warning of the edited text.
            isShowingName = true;
            NameTextBox.Text = savedName;
            isShowingName = false;

            NameViewPanel.Visibility = Visibility.Collapsed;
            NameEditPanel.Visibility = Visibility.Visible;
            UpdateNameInputState();
            NameTextBox.Focus();
            NameTextBox.SelectAll();
        }

        /// <summary>
        /// A save in progress cannot be cancelled; the text box is read-only at that time and the
        /// result will arrive anyway.
        /// </summary>
        private void CancelNameEdit()
        {
            if (isSavingName)
            {
                return;
            }

            ShowNameView();
            SignedInStatusTextBlock.Text = string.Empty;
        }

        /// <summary>
        /// Marks the text box red when the text is invalid; saving needs valid text and no save in
        /// progress, and Cancel is locked only during a save.
        /// </summary>
        private void UpdateNameInputState()
        {
            bool isInvalid = IsNameInvalid();
            if (isInvalid)
            {
                NameTextBox.Background = InvalidInputBackground;
            }
            else
            {
                NameTextBox.ClearValue(System.Windows.Controls.Control.BackgroundProperty);
            }

            SaveNameButton.IsEnabled = !isInvalid && !isSavingName;
            CancelNameButton.IsEnabled = !isSavingName;
        }

        private bool IsNameInvalid()
        {
            // Unchanged text is never reported as invalid, so opening the editor on the current
            // name shows no warning.
            return IsNameChanged() && !AccountProfileService.IsValidName(NameTextBox.Text);
        }

        private bool IsNameChanged()
        {
            // Compares the trimmed input ordinally, so "Ann" saved and "  Ann " typed count as
            // unchanged, while "ann" counts as changed.
            return savedName != null && !string.Equals(GetEnteredName(), savedName, StringComparison.Ordinal);
        }

        private string GetEnteredName()
        {
            return (NameTextBox.Text ?? string.Empty).Trim();
        }

        /// <summary>
        /// The number fills the placeholder in the localized message.
        /// </summary>
        private static string GetNameInvalidText()
        {
            return FormatText("NameInvalid", "Enter a name up to {0} characters.", 255);
        }

        /// <summary>
        /// Invalid text only shows the warning; unchanged text just closes the editor without a
        /// request; only a real change is saved, trimmed.
        /// </summary>
        private async System.Threading.Tasks.Task ConfirmNameEditAsync()
        {
            if (isSavingName || savedName == null)
            {
                return;
            }

            if (IsNameInvalid())
            {
                SignedInStatusTextBlock.Text = GetNameInvalidText();
                return;
            }

            if (!IsNameChanged())
            {
                ShowNameView();
                return;
            }

            await SaveNameAsync(GetEnteredName()).ConfigureAwait(true);
        }

        /// <summary>
        /// Sends the new name and, on success, shows the name the service returns instead of the
        /// one typed in.
        /// </summary>
        private async System.Threading.Tasks.Task SaveNameAsync(string name)
        {
            SetNameSaving(true);

            ChatOperationResult<string> result;
            try
            {
                result = await profileService.UpdateNameAsync(name, GetToken()).ConfigureAwait(true);
            }
            finally
            {
                // The saving state is cleared even when the request throws, so the editor is
                // usable again.
                if (!isClosed)
                {
                    SetNameSaving(false);
                }
            }

            if (isClosed)
            {
                return;
            }

            // A failure keeps the editor open with the entered text, so the user can correct it
            // and try again.
            SignedInStatusTextBlock.Text = GetNameSaveResultText(result);

            if (result.IsSuccessful)
            {
                ShowName(result.Value);
            }
        }

        /// <summary>
        /// Makes the text box read-only while saving and recomputes the button states; the "saving"
        /// status is later replaced by the result text.
        /// </summary>
        private void SetNameSaving(bool isActive)
        {
            isSavingName = isActive;
            NameTextBox.IsReadOnly = isActive;
            if (isActive)
            {
                SignedInStatusTextBlock.Text = GetText("StatusSavingName", "Saving name...");
            }
            UpdateNameInputState();
        }

        private static string GetNameSaveResultText(ChatOperationResult<string> result)
        {
            if (result.IsSuccessful)
            {
                return GetText("StatusNameSaved", "Name saved.");
            }

            // A validation error from the server is shown with the same text as the local check;
            // other errors show the server message or the generic error.
            return result.ErrorCode == "VALIDATION_ERROR" ?
                GetNameInvalidText() :
                string.IsNullOrWhiteSpace(result.ErrorMessage) ? GetText("StatusUnexpectedError", "Unexpected account error.") : result.ErrorMessage;
        }

        private void EditNameButton_Click(object sender, RoutedEventArgs e)
        {
            BeginNameEdit();
        }

        private void SaveNameButton_Click(object sender, RoutedEventArgs e)
        {
            RunWindowTask(ConfirmNameEditAsync());
        }

        private void CancelNameButton_Click(object sender, RoutedEventArgs e)
        {
            CancelNameEdit();
        }

        /// <summary>
        /// Ignores changes the code makes itself and changes during a save; otherwise it updates
        /// the warning and shows or clears the invalid-name status as the user types.
        /// </summary>
        private void NameTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (isShowingName || isSavingName)
            {
                return;
            }

            UpdateNameInputState();
            SignedInStatusTextBlock.Text = IsNameInvalid() ? GetNameInvalidText() : string.Empty;
        }

        private void NameTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return confirms the edit and Escape cancels it; marking the key handled keeps it
            // from reaching other handlers.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                RunWindowTask(ConfirmNameEditAsync());
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
                CancelNameEdit();
            }
        }

        private static System.Windows.Media.Brush CreateFrozenBrush(System.Windows.Media.Color color)
        {
            System.Windows.Media.SolidColorBrush brush = new System.Windows.Media.SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// One entry of the working-account combo box: the credit-source type and the business id
        /// to pass to SwitchAsync, and the text to display.
        /// </summary>
        private sealed class WorkingAccountOption
        {
            public WorkingAccountOption(string creditSourceType, int? businessAccountId, string text)
            {
                CreditSourceType = creditSourceType;
                BusinessAccountId = businessAccountId;
                Text = text;
            }

            public string CreditSourceType { get; private set; }

            public int? BusinessAccountId { get; private set; }

            public string Text { get; private set; }

            /// <summary>
            /// A null source matches nothing. A personal source matches only the option without an
            /// id; a business source matches when both ids are present and equal, or both are
            /// absent. The HasValue check keeps an option with id 0 from matching a source with no
            /// id, even though both default to 0.
            /// </summary>
            public bool IsSameAccount(ChatCreditSourceInfo source)
            {
                if (source == null)
                {
                    return false;
                }

                return !source.IsBusinessAccount
                    ? BusinessAccountId == null
                    : BusinessAccountId.GetValueOrDefault() == source.BusinessAccountId.GetValueOrDefault() && BusinessAccountId.HasValue == source.BusinessAccountId.HasValue;
            }
        }

        /// <summary>
        /// Lists sent invitations only for accounts the user can manage, flattened in account order
        /// and then invitation order.
        /// </summary>
        private void ShowSentInvitations()
        {
            List<SentInvitationRow> rows = GetManagedBusinessAccounts()
                .SelectMany(delegate (ChatBusinessAccountOption account) {
                    return account.SentInvitations.Select(
                        delegate (ChatBusinessSentInvitation invitation) {
                            return CreateSentInvitationRow(account, invitation);
                        });
                })
                .ToList();

            SentInvitationsItemsControl.ItemsSource = rows;
            SentInvitationsPanel.Visibility = rows.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private static SentInvitationRow CreateSentInvitationRow(ChatBusinessAccountOption account, ChatBusinessSentInvitation invitation)
        {
            string details = GetSentInvitationDetailsText(account.Name, invitation);
            return new SentInvitationRow
            {
                BusinessAccountId = account.Id,
                Invitation = invitation,
                DetailsText = details,
                ToolTipText = GetSentInvitationToolTip(invitation, details),
                IsExpired = invitation.IsExpired,
                CopyLinkVisibility = IsLinkCopyable(invitation) ? Visibility.Visible : Visibility.Hidden,
                CopyLinkText = GetText("CopyInvitationLinkToolTip", "Copy link"),
                ResendText = GetText("ResendInvitationToolTip", "Resend"),
                CancelText = GetText("CancelInvitationToolTip", "Cancel invitation")
            };
        }

        /// <summary>
        /// An expired invitation or a blank link gives nothing to copy.
        /// </summary>
        private static bool IsLinkCopyable(ChatBusinessSentInvitation invitation)
        {
            return !invitation.IsExpired && !string.IsNullOrWhiteSpace(invitation.InviteUrl);
        }

        /// <summary>
        /// Expired takes precedence over any date; without an expiry date the pending-invitation
        /// format is reused; otherwise the expiry time is converted to local time and shown as a
        /// short date in the current culture.
        /// </summary>
        internal static string GetSentInvitationDetailsText(string businessAccountName, ChatBusinessSentInvitation invitation)
        {
            string role = GetRoleText(invitation.Role);
            if (invitation.IsExpired)
            {
                return FormatText("SentInvitationExpiredFormat", "{0} · {1} · expired", role, businessAccountName);
            }

            if (!invitation.ExpiresAt.HasValue)
            {
                return FormatText("InvitationFormat", "{0} ({1})", businessAccountName, role);
            }

            string expiresAt = invitation.ExpiresAt.Value.ToLocalTime().ToString("d", System.Globalization.CultureInfo.CurrentCulture);
            return FormatText("SentInvitationDetailsFormat", "{0} · {1} · expires {2}", role, businessAccountName, expiresAt);
        }

        /// <summary>
        /// The tooltip has the invited email and the details on separate lines, with an inviter
        /// line only when the inviter's name is not blank.
        /// </summary>
        private static string GetSentInvitationToolTip(ChatBusinessSentInvitation invitation, string details)
        {
            string who = (invitation.InvitedByName ?? string.Empty).Trim();
            List<string> lines = new List<string> { invitation.Email, details };
            if (who.Length > 0)
            {
                lines.Add(FormatText("InvitedByFormat", "Invited by: {0}", who));
            }

            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Copying is local only, so no reload follows and the list stays enabled.
        /// </summary>
        private void CopyInvitationLink(SentInvitationRow row)
        {
            SignedInStatusTextBlock.Text = TryCopyToClipboard(row.Invitation.InviteUrl) ?
                GetText("StatusInvitationLinkCopied", "Link copied.") :
                GetText("StatusClipboardBusy", "The clipboard is busy. Try copying again.");
        }

        private static bool TryCopyToClipboard(string text)
        {
            try
            {
                System.Windows.Clipboard.SetText(text);
                return true;
            }
            catch (System.Runtime.InteropServices.ExternalException swallowed)
            {
                // Another process holds the clipboard; copying is best effort.
                System.Diagnostics.Trace.TraceWarning("[ACCOUNTWIN-002] Invitation link could not be copied to the clipboard. " + swallowed.Message);
                return false;
            }
        }

        /// <summary>
        /// Resend and cancel both go through ChangeSentInvitationAsync; each passes only its
        /// request and the text to show for its result.
        /// </summary>
        private System.Threading.Tasks.Task ResendInvitationAsync(SentInvitationRow row)
        {
            return ChangeSentInvitationAsync(
                delegate (System.Threading.CancellationToken token) {
                    return invitationService.ResendInvitationAsync(row.BusinessAccountId, row.Invitation.Id, token);
                },
                delegate (ChatOperationResult<ChatBusinessInvitationDelivery> result) {
                    return GetResendResultText(row.Invitation, result);
                });
        }

        private System.Threading.Tasks.Task CancelInvitationAsync(SentInvitationRow row)
        {
            return ChangeSentInvitationAsync(
                delegate (System.Threading.CancellationToken token) {
                    return invitationService.CancelInvitationAsync(row.BusinessAccountId, row.Invitation.Id, token);
                },
                delegate (ChatOperationResult<bool> result) {
                    return result.IsSuccessful ?
                        FormatText("StatusInvitationCancelled", "Invitation to {0} is cancelled.", row.Invitation.Email) :
                        GetInvitationErrorText(result);
                });
        }

        /// <summary>
        /// Locks the sent list while the request runs, shows the text built from the result, then
        /// reloads the accounts so that the list reflects the change; an exception skips the text
        /// and the reload and goes to RunWindowTask.
        /// </summary>
        private async System.Threading.Tasks.Task ChangeSentInvitationAsync<T>(
            Func<System.Threading.CancellationToken, System.Threading.Tasks.Task<ChatOperationResult<T>>> request,
            Func<ChatOperationResult<T>, string> getResultText)
        {
            SentInvitationsItemsControl.IsEnabled = false;
            SignedInStatusTextBlock.Text = string.Empty;

            ChatOperationResult<T> result;
            try
            {
                result = await request(GetToken()).ConfigureAwait(true);
            }
            finally
            {
                if (!isClosed)
                {
                    SentInvitationsItemsControl.IsEnabled = true;
                }
            }

            if (isClosed)
            {
                return;
            }

            SignedInStatusTextBlock.Text = getResultText(result);
            await LoadWorkingAccountsAsync().ConfigureAwait(true);
        }

        private static string GetResendResultText(ChatBusinessSentInvitation invitation, ChatOperationResult<ChatBusinessInvitationDelivery> result)
        {
            if (!result.IsSuccessful)
            {
                return GetInvitationErrorText(result);
            }

            // A successful resend can still fail to send its email, and then the user is told to
            // pass the link on themselves.
            return result.Value.IsEmailSent ?
                FormatText("StatusInvitationResent", "Invitation sent again to {0}.", invitation.Email) :
                FormatText("StatusInvitationResentNotEmailed", "Invitation for {0} is renewed, but RALROTO couldn't email it. Copy the link and send it yourself.", invitation.Email);
        }

        private void CopyInvitationLinkButton_Click(object sender, RoutedEventArgs e)
        {
            SentInvitationRow row = GetSentInvitationRow(sender);
            if (row != null)
            {
                CopyInvitationLink(row);
            }
        }

        private void ResendInvitationButton_Click(object sender, RoutedEventArgs e)
        {
            SentInvitationRow row = GetSentInvitationRow(sender);
            if (row != null)
            {
                RunWindowTask(ResendInvitationAsync(row));
            }
        }

        private void CancelInvitationButton_Click(object sender, RoutedEventArgs e)
        {
            SentInvitationRow row = GetSentInvitationRow(sender);
            if (row != null)
            {
                RunWindowTask(CancelInvitationAsync(row));
            }
        }

        private static SentInvitationRow GetSentInvitationRow(object sender)
        {
            FrameworkElement element = sender as FrameworkElement;
            return element == null ? null : element.DataContext as SentInvitationRow;
        }

        /// <summary>
        /// Bound by the pending-invitation item template; the texts are fixed when the row is built
        /// and change only when the rows are rebuilt.
        /// </summary>
        private sealed class InvitationRow
        {
            public ChatBusinessInvitation Invitation { get; set; }

            public string Text { get; set; }

            public string ToolTipText { get; set; }

            public string AcceptText { get; set; }

            public string DeclineText { get; set; }
        }

        /// <summary>
        /// Bound by the sent-invitation item template; BusinessAccountId is kept because resend and
        /// cancel need the account as well as the invitation id.
        /// </summary>
        private sealed class SentInvitationRow
        {
            public int BusinessAccountId { get; set; }

            public ChatBusinessSentInvitation Invitation { get; set; }

            public string Email
            {
                // Returns an empty string for a row with no invitation, so the binding never gets
                // null.
                get { return Invitation == null ? string.Empty : Invitation.Email; }
            }

            public string DetailsText { get; set; }

            public string ToolTipText { get; set; }

            public bool IsExpired { get; set; }

            public Visibility CopyLinkVisibility { get; set; }

            public string CopyLinkText { get; set; }

            public string ResendText { get; set; }

            public string CancelText { get; set; }
        }
    }
}
