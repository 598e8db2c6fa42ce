/*
 * Asks a yes/no question about loading configurations and forces an explicit answer, because the
 * window refuses to close until Yes or No is clicked. Either button records the choice in
 * IncludeConfigurations, marks the dialog answered and closes it with a true result. Callers
 * therefore read the choice from the property, not from DialogResult. DoNotShowAgain reads the
 * checkbox at the moment it is asked.
 */
using System.ComponentModel;
using System.Windows;
using ralroto.Resources;
using ralroto.Services.Localization;

namespace ralroto.Forms.Dialogs
{
    public partial class ConfigurationLoadPromptDialog : Window, ILocalizableWindow
    {
        /// <summary>
        /// Stays false until a button is clicked; OnClosing uses it to refuse every close attempt
        /// before then.
        /// </summary>
        private bool _isAnswered;

        public ConfigurationLoadPromptDialog()
        {
            InitializeComponent();
            ApplyLocalization();
        }

        public bool IncludeConfigurations { get; private set; }

        public bool DoNotShowAgain
        {
            get { return DoNotShowAgainCheckBox.IsChecked == true; }
        }

        public void ApplyLocalization()
        {
            Title = Globalization.LoadAllConfigQuestion;
            QuestionTextBlock.Text = Globalization.LoadConfigAsRow;
            DoNotShowAgainCheckBox.Content = LocalizationText.Common("DoNotShowAgain", "Don't show again");
            YesButton.Content = LocalizationText.Common("YesButton", "Yes");
            NoButton.Content = LocalizationText.Common("NoButton", "No");
        }

        private void ConfigurationLoadPromptDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus starts on No, so an accidental keypress declines instead of loading.
            NoButton.Focus();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            CompleteSelection(true);
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            CompleteSelection(false);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!_isAnswered)
            {
                // Cancels any close before an answer is given. The DialogResult assignment in
                // CompleteSelection closes the window again once _isAnswered is true.
                e.Cancel = true;
            }

            base.OnClosing(e);
        }

        private void CompleteSelection(bool includeConfigurations)
        {
            IncludeConfigurations = includeConfigurations;
            // Must be set before DialogResult, because assigning DialogResult closes the window
            // and runs OnClosing immediately.
            _isAnswered = true;
            DialogResult = true;
        }
    }
}
