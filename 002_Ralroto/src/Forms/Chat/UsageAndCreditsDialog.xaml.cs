/*
 * Shows a read-only summary of an account's plan, credit balances, billing rates and limits from
 * one ChatUsageInfo, or a short unavailable message when none is given. ApplyLocalization sets all
 * labels and then calls UpdateValues, which fills the value fields through three helpers, so a
 * language change also reformats every number. The spending-limit label depends on the data, so it
 * is set once with the labels and again with the values.
 */
using System;
using System.Globalization;
using System.Windows;
using ralroto.Models.Chat;
using ralroto.Services.Access;
using ralroto.Services.Localization;

namespace ralroto.Forms.Chat
{
    public partial class UsageAndCreditsDialog : Window, ILocalizableWindow
    {
        private static readonly ResourceTextProvider textProvider = new ResourceTextProvider(
            "ralroto.Forms.Chat.UsageAndCreditsDialog");

        /// <summary>
        /// Null from the parameterless constructor or when null is passed in. UpdateValues then
        /// shows the unavailable message, and the value helpers below assume this field is
        /// non-null.
        /// </summary>
        private ChatUsageInfo usage;

        public UsageAndCreditsDialog()
        {
            InitializeComponent();
            LocalizationService.Current.LanguageChanged += LocalizationService_LanguageChanged;
            Closed += UsageAndCreditsDialog_Closed;
            // Runs while usage is still null, so the unavailable message shows until the other
            // constructor supplies data and calls UpdateValues again.
            ApplyLocalization();
        }

        internal UsageAndCreditsDialog(ChatUsageInfo usage)
            : this()
        {
            this.usage = usage;
            UpdateValues();
        }

        public void ApplyLocalization()
        {
            Title = GetText("WindowTitle", "Usage and credits");
            AccountSectionTextBlock.Text = GetText("AccountSection", "Account");
            AccountLabelTextBlock.Text = GetText("AccountLabel", "Account");
            PlanLabelTextBlock.Text = GetText("PlanLabel", "Plan");
            CreditsSectionTextBlock.Text = GetText("CreditsSection", "Credits");
            CreditsLabelTextBlock.Text = GetText("CreditsLabel", "Credits");
            SetBillingLabels();
            SetLimitLabels();
            OkButton.Content = GetText("OkButton", "OK");
            UnavailableTextBlock.Text = GetText(
                "UnavailableMessage",
                "Usage information is unavailable.");

            UpdateValues();
        }

        private void SetBillingLabels()
        {
            CreditsPerUsdLabelTextBlock.Text = GetText("CreditsPerUsdLabel", "Credits per USD");
            HourlyCreditsLabelTextBlock.Text = GetText("HourlyCreditsLabel", "Hourly credits");
            CreditSourceLabelTextBlock.Text = GetText("CreditSourceLabel", "Credit source");
            PersonalCreditsLabelTextBlock.Text = GetText("PersonalCreditsLabel", "Personal credits");
        }

        private void SetLimitLabels()
        {
            LimitsSectionTextBlock.Text = GetText("LimitsSection", "Limits");
            ModelLimitLabelTextBlock.Text = GetText("ModelLimitLabel", "3D model limit");
            SpendingLimitLabelTextBlock.Text = GetSpendingLimitLabel();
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
        /// Marshals to the UI thread when the event arrives from another thread, since the controls
        /// can only be changed there.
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

        private void UpdateValues()
        {
            // Guards against a call made before InitializeComponent has created the controls.
            if (DetailsScrollViewer == null)
            {
                return;
            }

            bool hasUsage = usage != null;
            DetailsScrollViewer.Visibility = hasUsage ? Visibility.Visible : Visibility.Collapsed;
            UnavailableTextBlock.Visibility = hasUsage ? Visibility.Collapsed : Visibility.Visible;

            if (!hasUsage)
            {
                return;
            }

            SetAccountValues();
            SetCreditValues();
            SetLimitValues();
        }

        private void SetAccountValues()
        {
            AccountValueTextBlock.Text = GetTextOrPlaceholder(usage.Email);
            PlanValueTextBlock.Text = GetTextOrPlaceholder(usage.Plan);
        }

        private void SetCreditValues()
        {
            CreditsValueTextBlock.Text = FormatCreditBalance(
                usage.CreditsBalance,
                usage.CreditsPerUsd);
            CreditsPerUsdValueTextBlock.Text = FormatNumber(usage.CreditsPerUsd);
            HourlyCreditsValueTextBlock.Text = FormatNumber(usage.HourlyCredits);
            CreditSourceValueTextBlock.Text = GetCreditSourceText();
            PersonalCreditsValueTextBlock.Text = FormatCreditBalance(
                GetPersonalCreditsBalance(),
                usage.CreditsPerUsd);
        }

        private void SetLimitValues()
        {
            // Set again here because ApplyLocalization in the constructor chose this label before
            // usage was set; a business source switches it to the rolling 24-hour wording.
            SpendingLimitLabelTextBlock.Text = GetSpendingLimitLabel();
            SpendingLimitValueTextBlock.Text = GetSpendingLimitText();
            ModelLimitValueTextBlock.Text = GetModelLimitText();
        }

        /// <summary>
        /// A missing CreditSource counts as personal. A business source without a usable name gets
        /// a generic label instead of an empty one.
        /// </summary>
        private string GetCreditSourceText()
        {
            ChatCreditSourceInfo source = usage.CreditSource;
            if (source == null ||
                !source.IsBusinessAccount)
            {
                return GetText("PersonalCreditSourceValue", "Personal credits");
            }

            var accountName = string.IsNullOrWhiteSpace(source.BusinessAccountName)
                ? GetText("BusinessCreditSourceFallback", "Business account")
                : source.BusinessAccountName;
            return FormatText(
                "BusinessCreditSourceFormat",
                "{0} (business account)",
                accountName);
        }

        /// <summary>
        /// Without CreditSource details, the account balance itself is treated as the personal
        /// balance.
        /// </summary>
        private int GetPersonalCreditsBalance()
        {
            return usage.CreditSource == null
                ? usage.CreditsBalance
                : usage.CreditSource.PersonalCreditsBalance;
        }

        private string GetSpendingLimitLabel()
        {
            if (usage != null &&
                usage.CreditSource != null &&
                usage.CreditSource.IsBusinessAccount)
            {
                return GetText("BusinessSpendingLimitLabel", "AI chat limit (rolling 24 hours)");
            }

            return GetText("PersonalSpendingLimitLabel", "Daily spending limit");
        }

        private string GetSpendingLimitText()
        {
            // The dollar sign is fixed while the digits follow the culture, so 1500 becomes
            // "$1,500" in en-US.
            return usage.DailySpendingLimitUsd.HasValue
                ? "$" + FormatNumber(usage.DailySpendingLimitUsd.Value)
                : GetText("NoLimitValue", "No limit");
        }

        private string GetModelLimitText()
        {
            // A null limit from the access service is shown as unlimited.
            int? limit = DesktopAccessService.GetModelLimit(usage);
            return limit.HasValue
                ? FormatNumber(limit.Value)
                : GetText("UnlimitedValue", "Unlimited");
        }

        private static string GetTextOrPlaceholder(string value)
        {
            // Null, empty or whitespace-only values show as a dash so that the row isn't left
            // blank.
            return string.IsNullOrWhiteSpace(value) ? "-" : value;
        }

        private static string FormatNumber(int value)
        {
            return value.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// This method is internal, so other classes can use it. A rate of zero or less shows only
        /// the credit count, which avoids dividing by zero. Otherwise decimal division gives the
        /// dollar value rounded to two places: 2500 credits at 1000 per USD give "2,500 (≈ $2.50)"
        /// in en-US, and 1 credit at 300 per USD gives "1 (≈ $0.00)".
        /// </summary>
        internal static string FormatCreditBalance(int balance, int creditsPerUsd)
        {
            var creditsText = FormatNumber(balance);
            if (creditsPerUsd <= 0)
            {
                return creditsText;
            }

            decimal cost = (decimal)balance / creditsPerUsd;
            return string.Format(CultureInfo.CurrentCulture, "{0} (≈ ${1:N2})", creditsText, cost);
        }

        private void UsageAndCreditsDialog_Closed(object sender, EventArgs eventArgs)
        {
            // Unsubscribes so the shared localization service stops holding and updating a closed
            // window.
            LocalizationService.Current.LanguageChanged -= LocalizationService_LanguageChanged;
        }
    }
}
