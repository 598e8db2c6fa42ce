/*
 * Lets the user choose whether credits come from the personal balance or from one business
 * account, and reports the choice through properties without applying it. Everything shown is
 * built from the overview field. UpdateSourceOptions rebuilds the combo-box list, reselects an
 * entry, and refreshes the current-source text and the invitation notice; it runs at construction
 * and again on every language change. Apply and Manage online both close the dialog with
 * DialogResult true, so callers tell them apart by ShouldSwitchCreditSource and
 * ShouldOpenWebAccount.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using ralroto.Models.Chat;
using ralroto.Services.Localization;

namespace ralroto.Forms.Chat
{
    public partial class CreditSourceDialog : Window, ILocalizableWindow
    {
        private static readonly ResourceTextProvider textProvider = new ResourceTextProvider(
            "ralroto.Forms.Chat.CreditSourceDialog");

        /// <summary>
        /// Kept non-null: both constructors substitute an empty personal-only overview, because the
        /// option list and labels read it without checks.
        /// </summary>
        private ChatBusinessAccountOverview overview;

        public CreditSourceDialog()
        {
            // Must be set before ApplyLocalization below, which rebuilds the options from this
            // field.
            overview = CreateEmptyOverview();
            InitializeComponent();
            LocalizationService.Current.LanguageChanged += LocalizationService_LanguageChanged;
            Closed += CreditSourceDialog_Closed;
            ApplyLocalization();
        }

        internal CreditSourceDialog(ChatBusinessAccountOverview overview)
            : this()
        {
            this.overview = overview ?? CreateEmptyOverview();
            // The base constructor ran UpdateSourceOptions with the empty overview; its pick is
            // cleared and the options are rebuilt from the real one.
            SourceComboBox.SelectedItem = null;
            UpdateSourceOptions();
        }

        internal bool ShouldOpenWebAccount { get; private set; }
        /// <summary>
        /// True only after Apply, which also fills the two properties below; otherwise they stay
        /// null.
        /// </summary>
        internal bool ShouldSwitchCreditSource { get; private set; }
        internal string SelectedCreditSourceType { get; private set; }
        internal int? SelectedBusinessAccountId { get; private set; }

        /// <summary>
        /// Ends by rebuilding the options, so balances and the invitation count take the new
        /// language's formats while the user's current pick is kept.
        /// </summary>
        public void ApplyLocalization()
        {
            Title = GetText("WindowTitle", "Credit source");
            DescriptionTextBlock.Text = GetText(
                "Description",
                "Choose which balance RALROTO uses for paid access and AI chat.");
            CurrentSourceLabel.Text = GetText("CurrentSourceLabel", "Current source");
            SourceLabel.Text = GetText("SourceLabel", "Use credits from");
            ManagementHintTextBlock.Text = GetText(
                "ManagementHint",
                "Create accounts, accept invitations, and manage members on the website.");
            OpenWebButton.Content = GetText("OpenWebButton", "Manage online");
            CancelButton.Content = GetText("CancelButton", "Cancel");
            ApplyButton.Content = GetText("ApplyButton", "Apply");

            UpdateSourceOptions();
        }

        private static string GetText(string key, string fallback)
        {
            return textProvider.GetString(key, fallback);
        }

        private static string FormatText(string key, string fallback, params object[] arguments)
        {
            return string.Format(CultureInfo.CurrentCulture, GetText(key, fallback), arguments);
        }

        /// <summary>
        /// When the event arrives from another thread, Invoke runs ApplyLocalization synchronously
        /// on the dispatcher thread, because WPF controls can only be changed from the thread that
        /// owns them.
        /// </summary>
        private void LocalizationService_LanguageChanged(object sender, EventArgs eventArgs)
        {
            if (Dispatcher.CheckAccess())
            {
                ApplyLocalization();
                return;
            }

            Dispatcher.Invoke(new Action(ApplyLocalization));
        }

        private void UpdateSourceOptions()
        {
            if (SourceComboBox == null)
            {
                return;
            }

            // Read before ItemsSource is replaced so that the pick survives the rebuild.
            CreditSourceOption previousSelection = SourceComboBox.SelectedItem as CreditSourceOption;
            List<CreditSourceOption> options = CreateSourceOptions();
            SourceComboBox.ItemsSource = options;
            SourceComboBox.SelectedItem = GetSelectedOption(options, previousSelection);
            CurrentSourceValue.Text = GetCurrentSourceText();
            UpdateInvitationNotice();
        }

        private List<CreditSourceOption> CreateSourceOptions()
        {
            var options = new List<CreditSourceOption>();
            // The personal option is always first, and GetSelectedOption relies on that for its
            // fallback.
            options.Add(CreditSourceOption.CreatePersonal(FormatText(
                "PersonalSourceFormat",
                "Personal credits ({0})",
                overview.CreditSource.PersonalCreditsBalance)));
            options.AddRange(overview.BusinessAccounts.Select(account => CreditSourceOption.CreateBusiness(
                account,
                FormatText(
                    "BusinessSourceFormat",
                    "{0} — {1} credits",
                    account.Name,
                    account.CreditsBalance))));
            return options;
        }

        /// <summary>
        /// Each rebuild creates new option objects, so the old pick is matched by value rather than
        /// by reference, using Type and BusinessAccountId. With no previous pick, the overview's
        /// active source is matched instead. For example, a previous pick of business account 7 is
        /// reselected if account 7 is still listed. If nothing matches, the first option, personal,
        /// is chosen, and First cannot throw because that option always exists.
        /// </summary>
        private CreditSourceOption GetSelectedOption(
            IEnumerable<CreditSourceOption> options,
            CreditSourceOption previousSelection)
        {
            var type = previousSelection == null
                ? overview.CreditSource.Type
                : previousSelection.Type;
            int? accountId = previousSelection == null
                ? overview.CreditSource.BusinessAccountId
                : previousSelection.BusinessAccountId;
            return options.FirstOrDefault(option =>
                           option.Type == type && option.BusinessAccountId == accountId)
                ?? options.First();
        }

        /// <summary>
        /// Reflects the overview's active source, not the combo-box pick.
        /// </summary>
        private string GetCurrentSourceText()
        {
            ChatCreditSourceInfo source = overview.CreditSource;
            return source.IsBusinessAccount
                ? FormatText(
                    "CurrentBusinessSourceFormat",
                    "{0} ({1} credits)",
                    source.BusinessAccountName,
                    source.BusinessCreditsBalance)
                : FormatText(
                    "CurrentPersonalSourceFormat",
                    "Personal credits ({0})",
                    source.PersonalCreditsBalance);
        }

        private void UpdateInvitationNotice()
        {
            // The text is set even while hidden; only a positive count makes it visible.
            bool arePendingInvitationSet = overview.PendingInvitationCount > 0;
            PendingInvitationsTextBlock.Visibility = arePendingInvitationSet
                ? Visibility.Visible
                : Visibility.Collapsed;
            PendingInvitationsTextBlock.Text = FormatText(
                "PendingInvitationsFormat",
                "Pending business account invitations: {0}.",
                overview.PendingInvitationCount);
        }

        /// <summary>
        /// With nothing selected, the click is ignored and the dialog stays open.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            CreditSourceOption selectedOption = SourceComboBox.SelectedItem as CreditSourceOption;
            if (selectedOption == null)
            {
                return;
            }

            SelectedCreditSourceType = selectedOption.Type;
            SelectedBusinessAccountId = selectedOption.BusinessAccountId;
            ShouldSwitchCreditSource = true;
            DialogResult = true;
        }

        /// <summary>
        /// Leaves ShouldSwitchCreditSource false, which is how a caller tells this exit from Apply.
        /// </summary>
        private void OpenWebButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            ShouldOpenWebAccount = true;
            DialogResult = true;
        }

        /// <summary>
        /// Unsubscribes so the shared service neither keeps this window alive nor updates it after
        /// it closes.
        /// </summary>
        private void CreditSourceDialog_Closed(object sender, EventArgs eventArgs)
        {
            LocalizationService.Current.LanguageChanged -= LocalizationService_LanguageChanged;
        }

        private static ChatBusinessAccountOverview CreateEmptyOverview()
        {
            return new ChatBusinessAccountOverview
            {
                CreditSource = new ChatCreditSourceInfo { Type = "personal" },
                BusinessAccounts = new List<ChatBusinessAccountOption>()
            };
        }

        /// <summary>
        /// One list entry; Type and BusinessAccountId identify the source, both for matching and
        /// for the result properties.
        /// </summary>
        private sealed class CreditSourceOption
        {
            public string Type { get; private set; }
            public int? BusinessAccountId { get; private set; }
            public string DisplayText { get; private set; }

            public static CreditSourceOption CreatePersonal(string displayText)
            {
                return new CreditSourceOption
                {
                    Type = "personal",
                    DisplayText = displayText
                };
            }

            public static CreditSourceOption CreateBusiness(
                ChatBusinessAccountOption account,
                string displayText)
            {
                return new CreditSourceOption
                {
                    Type = "business_account",
                    BusinessAccountId = account.Id,
                    DisplayText = displayText
                };
            }
        }
    }
}
