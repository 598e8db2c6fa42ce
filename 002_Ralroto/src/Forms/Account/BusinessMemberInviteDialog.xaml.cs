/*
 * Lets the user pick a business account, enter an email and choose a role, then sends an
 * invitation through BusinessAccountInvitationService. The Invite click runs InviteAsync through
 * RunDialogTask, which swallows cancellation and shows a generic error for other exceptions. On
 * success the dialog records the email, the account name and whether the email went out in
 * properties for the caller, then sets DialogResult to true. The Closed handler sets isClosed,
 * unsubscribes from language changes and cancels a shared token source, and the async paths check
 * isClosed after awaiting so they leave a closed window alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ralroto.Models.Chat;
using ralroto.Services.Account;
using ralroto.Services.Chat;
using ralroto.Services.Localization;

namespace ralroto.Forms.Account
{
    // Sends an invitation for the selected business account.
    public partial class BusinessMemberInviteDialog : Window, ILocalizableWindow
    {
        /// <summary>
        /// Freezing makes this static brush read-only, so every dialog instance can share it.
        /// </summary>
        private static readonly Brush InvalidInputBackground =
            CreateFrozenBrush(Color.FromRgb(254, 226, 226));

        private readonly BusinessAccountInvitationService invitationService =
            new BusinessAccountInvitationService();

        /// <summary>
        /// Cancelled and disposed in the Closed handler, which is why GetToken stops reading its
        /// Token once isClosed is set.
        /// </summary>
        private readonly CancellationTokenSource dialogCancellation =
            new CancellationTokenSource();

        /// <summary>
        /// Null entries are removed in the constructor, so lambdas over this list can read
        /// account.Id safely.
        /// </summary>
        private readonly List<ChatBusinessAccountOption> businessAccounts;
        private readonly int? preferredBusinessAccountId;

        /// <summary>
        /// Set only by the Closed handler; checked after each await and in the finally block before
        /// controls are touched.
        /// </summary>
        private bool isClosed;
        /// <summary>
        /// True while a request is in flight; InviteAsync returns early when it is set, which
        /// blocks a second send.
        /// </summary>
        private bool isSending;

        /// <summary>
        /// With no accounts the account combo stays empty, so InviteAsync always returns before
        /// sending.
        /// </summary>
        public BusinessMemberInviteDialog()
            : this(Enumerable.Empty<ChatBusinessAccountOption>(), null)
        {
        }

        internal BusinessMemberInviteDialog(
            IEnumerable<ChatBusinessAccountOption> businessAccounts,
            int? preferredBusinessAccountId)
        {
            // A null sequence is treated as empty.
            this.businessAccounts = (businessAccounts ??
                    Enumerable.Empty<ChatBusinessAccountOption>())
                .Where(account => account != null)
                .ToList();
            this.preferredBusinessAccountId = preferredBusinessAccountId;
            InitializeComponent();
            // Removed again in the Closed handler so the long-lived service does not keep this
            // window alive.
            LocalizationService.Current.LanguageChanged +=
                LocalizationService_LanguageChanged;
            ShowBusinessAccounts();
            // Also fills the role list, because ApplyLocalization calls ShowRoles.
            ApplyLocalization();
            Loaded += (sender, e) => EmailTextBox.Focus();
        }

        internal string InvitedEmail { get; private set; }
        internal string InvitedBusinessAccountName { get; private set; }
        /// <summary>
        /// Set only after a successful send; otherwise they stay null and false.
        /// </summary>
        internal bool IsInvitationEmailSent { get; private set; }

        public void ApplyLocalization()
        {
            Title = GetText("InviteDialogTitle", "Invite member");
            BusinessAccountLabelTextBlock.Text = GetText(
                "InviteBusinessAccountLabel", "Business account");
            EmailLabelTextBlock.Text = GetText("EmailLabel", "Email");
            RoleLabelTextBlock.Text = GetText("InviteRoleLabel", "Role");
            HintTextBlock.Text = GetText("InviteHint",
                "We'll email an invitation link. The person accepts it after " +
                "signing in to RALROTO with this email or creating an account.");
            InviteButton.Content = GetText("InviteButtonText", "Invite");
            CancelButton.Content = GetText("CancelButtonText", "Cancel");
            // Rebuilding the roles lets their texts follow the new language while keeping the
            // current choice.
            ShowRoles();
        }

        private static string GetText(string key, string fallback)
        {
            return AccountWindow.TextProvider.GetString(key, fallback);
        }

        private void ShowBusinessAccounts()
        {
            BusinessAccountComboBox.ItemsSource = businessAccounts;
            // Selects the account whose Id matches the preferred one, else the first entry; an
            // empty list leaves nothing selected.
            BusinessAccountComboBox.SelectedItem = businessAccounts.FirstOrDefault(
                account => account.Id == preferredBusinessAccountId) ??
                businessAccounts.FirstOrDefault();
        }

        private void ShowRoles()
        {
            // Falls back to "member" on the first call, when nothing is selected yet.
            string selectedRole = (RoleComboBox.SelectedItem as RoleOption)?.Role ??
                                  "member";

            List<RoleOption> roles = new List<RoleOption>
            {
                new RoleOption("member", AccountWindow.GetRoleText("member")),
                new RoleOption("manager", AccountWindow.GetRoleText("manager"))
            };

            RoleComboBox.ItemsSource = roles;
            // First cannot fail, since selectedRole is either "member" or the Role of an option
            // built here.
            RoleComboBox.SelectedItem = roles.First(role => role.Role == selectedRole);
        }

        private async Task InviteAsync()
        {
            ChatBusinessAccountOption account = BusinessAccountComboBox.SelectedItem
                as ChatBusinessAccountOption;
            RoleOption role = RoleComboBox.SelectedItem as RoleOption;
            string email = (EmailTextBox.Text ?? "").Trim();
            // An empty account or role selection makes the click do nothing.
            if (isSending || account == null || role == null)
            {
                return;
            }

            // A bad email only tints the box and shows a message; EmailTextBox_TextChanged clears
            // both on the next edit.
            if (!BusinessAccountInvitationService.IsValidEmail(email))
            {
                ShowInvalidEmail();
                return;
            }

            // Inputs are locked before the await so the values sent cannot change mid-request.
            SetSending(true);
            try
            {
                ChatOperationResult<ChatBusinessInvitationDelivery> result =
                    await invitationService.InviteAsync(
                        account.Id, email, role.Role, GetToken());
                // If the window closed during the await, it returns without touching controls; the
                // finally block skips them too.
                if (isClosed)
                {
                    return;
                }

                // On failure the error text is shown and the dialog stays open; the finally block
                // re-enables the inputs.
                if (!result.IsSuccessful)
                {
                    StatusTextBlock.Text =
                        AccountWindow.GetInvitationErrorText(result);
                    return;
                }

                InvitedEmail = email;
                InvitedBusinessAccountName = account.Name;
                IsInvitationEmailSent = result.Value.IsEmailSent;
                // For a dialog shown with ShowDialog this closes the window, so the Closed handler
                // runs and the finally block skips SetSending.
                DialogResult = true;
            }
            finally
            {
                if (!isClosed)
                {
                    SetSending(false);
                }
            }
        }

        /// <summary>
        /// The status text is only written when locking; unlocking leaves any error message in
        /// place.
        /// </summary>
        private void SetSending(bool isActive)
        {
            isSending = isActive;
            InviteButton.IsEnabled = !isActive;
            BusinessAccountComboBox.IsEnabled = !isActive;
            EmailTextBox.IsReadOnly = isActive;
            RoleComboBox.IsEnabled = !isActive;
            if (isActive)
            {
                StatusTextBlock.Text =
                    GetText("InviteSending", "Sending invitation...");
            }
        }

        private void ShowInvalidEmail()
        {
            EmailTextBox.Background = InvalidInputBackground;
            StatusTextBlock.Text = GetText("InviteEmailInvalid",
                "Enter a valid email address.");
            EmailTextBox.Focus();
        }

        private CancellationToken GetToken()
        {
            // Once closed the source is disposed, so an already-cancelled token is returned
            // instead of reading it.
            return isClosed ? new CancellationToken(true) : dialogCancellation.Token;
        }

        /// <summary>
        /// async void lets button handlers start the task; every exception is caught here so none
        /// reaches the dispatcher.
        /// </summary>
        private async void RunDialogTask(Task task)
        {
            try
            {
                await task;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
                if (!isClosed)
                {
                    StatusTextBlock.Text =
                        GetText("StatusUnexpectedError", "Unexpected account error.");
                }
            }
        }

        private void InviteButton_Click(object sender, RoutedEventArgs e)
        {
            RunDialogTask(InviteAsync());
        }

        private void EmailTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // While sending, the "Sending invitation..." status stays in place.
            if (isSending)
            {
                return;
            }

            // ClearValue drops the invalid tint and restores the styled background instead of
            // setting a new brush.
            EmailTextBox.ClearValue(BackgroundProperty);
            StatusTextBlock.Text = "";
        }

        private void LocalizationService_LanguageChanged(
            object sender,
            EventArgs e)
        {
            // The event may arrive on another thread, so a closed window or a stopping dispatcher
            // is skipped.
            if (isClosed || Dispatcher.HasShutdownStarted)
            {
                return;
            }

            if (Dispatcher.CheckAccess())
            {
                ApplyLocalization();
            }
            else
            {
                try
                {
                    // Queues the update on the UI thread; a failure to queue is ignored.
                    Dispatcher.BeginInvoke(
                        (Action)ApplyLocalization);
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        private void BusinessMemberInviteDialog_Closed(object sender, EventArgs e)
        {
            // Set first so any await that resumes afterwards sees the window as closed.
            isClosed = true;
            LocalizationService.Current.LanguageChanged -=
                LocalizationService_LanguageChanged;
            // Cancelling aborts an in-flight invitation before the source is disposed.
            dialogCancellation.Cancel();
            dialogCancellation.Dispose();
        }

        private static Brush CreateFrozenBrush(Color color)
        {
            SolidColorBrush brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Pairs the role key sent to the service with its localized display text.
        /// </summary>
        private sealed class RoleOption
        {
            public RoleOption(string role, string text)
            {
                Role = role;
                Text = text;
            }

            public string Role { get; private set; }
            public string Text { get; private set; }
        }
    }
}
