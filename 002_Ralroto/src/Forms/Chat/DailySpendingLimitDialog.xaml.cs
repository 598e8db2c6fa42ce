/*
 * Asks for a personal daily spending limit in whole US dollars, or for no limit, and exposes the
 * saved value through DailySpendingLimitUsd. Save validates the text, then either closes the
 * dialog or shows the message and refocuses the box. Toggling the check box enables or disables
 * the input and hides the message.
 */
using System;
using System.Globalization;
using System.Windows;
using ralroto.Services.Localization;

namespace ralroto.Forms.Chat
{
    public partial class DailySpendingLimitDialog : Window, ILocalizableWindow
    {
        /// <summary>
        /// This is the inclusive range that TryGetDailySpendingLimit accepts; the message text
        /// states the same bounds in words, so the two must change together.
        /// </summary>
        private const int MinimumLimitUsd = 1;
        private const int MaximumLimitUsd = 1000000;

        private static readonly ResourceTextProvider textProvider = new ResourceTextProvider(
            "ralroto.Forms.Chat.DailySpendingLimitDialog");

        public DailySpendingLimitDialog()
        {
            InitializeComponent();
            LocalizationService.Current.LanguageChanged += LocalizationService_LanguageChanged;
            Closed += DailySpendingLimitDialog_Closed;
            ApplyLocalization();
            UpdateLimitInputState();
        }

        /// <summary>
        /// Null after a successful Save means no limit. It is also null if Save never succeeded, so
        /// callers need DialogResult to tell the two apart.
        /// </summary>
        public int? DailySpendingLimitUsd { get; private set; }

        public void ApplyLocalization()
        {
            Title = GetText("WindowTitle", "Personal daily spending limit");
            LimitLabel.Text = GetText("LimitLabel", "Personal daily spending limit, USD");
            NoLimitCheckBox.Content = GetText("NoLimitOption", "No personal daily limit");
            SaveButton.Content = GetText("SaveButton", "Save");
            CancelButton.Content = GetText("CancelButton", "Cancel");
            ValidationTextBlock.Text = GetText(
                "InvalidLimitMessage",
                "Enter a whole number from 1 to 1,000,000.");
        }

        private static string GetText(string key, string fallback)
        {
            return textProvider.GetString(key, fallback);
        }

        private void LocalizationService_LanguageChanged(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                ApplyLocalization();
                return;
            }

            Dispatcher.Invoke(new Action(ApplyLocalization));
        }

        private void NoLimitCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            UpdateLimitInputState();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!TryGetDailySpendingLimit(out int? limitUsd))
            {
                ShowValidationError();
                return;
            }

            DailySpendingLimitUsd = limitUsd;
            DialogResult = true;
        }

        private void DailySpendingLimitDialog_Closed(object sender, EventArgs e)
        {
            LocalizationService.Current.LanguageChanged -= LocalizationService_LanguageChanged;
        }

        /// <summary>
        /// If the box is checked, this returns null as a valid no-limit result. Otherwise the text
        /// is parsed in the current culture, allowing surrounding spaces, a sign and group
        /// separators but no decimal point. In en-US, " 1,500 " gives 1500 and passes; "1.5" and an
        /// empty box fail to parse; "-5" and "2000000" parse but fail the range check. limitUsd can
        /// hold an out-of-range number, but only when false is returned.
        /// </summary>
        private bool TryGetDailySpendingLimit(out int? limitUsd)
        {
            if (NoLimitCheckBox.IsChecked == true)
            {
                limitUsd = null;
                return true;
            }

            const NumberStyles numberStyles = NumberStyles.AllowLeadingWhite
                | NumberStyles.AllowTrailingWhite
                | NumberStyles.AllowLeadingSign
                | NumberStyles.AllowThousands;
            bool isParsed = int.TryParse(
                LimitTextBox.Text,
                numberStyles,
                CultureInfo.CurrentCulture,
                out int parsedLimitUsd);
            limitUsd = isParsed ? (int?)parsedLimitUsd : null;
            return isParsed && parsedLimitUsd >= MinimumLimitUsd && parsedLimitUsd <= MaximumLimitUsd;
        }

        /// <summary>
        /// Selects the rejected text so that the next keystrokes replace it.
        /// </summary>
        private void ShowValidationError()
        {
            ValidationTextBlock.Visibility = Visibility.Visible;
            LimitTextBox.Focus();
            LimitTextBox.SelectAll();
        }

        /// <summary>
        /// Returns quietly if InitializeComponent has not yet created these elements. An
        /// indeterminate check box counts as unchecked, so the input stays enabled.
        /// </summary>
        private void UpdateLimitInputState()
        {
            if (LimitTextBox == null || ValidationTextBlock == null)
            {
                return;
            }

            bool isLimitInputEnabled = NoLimitCheckBox.IsChecked != true;
            LimitTextBox.IsEnabled = isLimitInputEnabled;
            ValidationTextBlock.Visibility = Visibility.Collapsed;
        }
    }
}
