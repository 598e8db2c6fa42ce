/*
 * Shows the own-risk warning with a don't-show-again checkbox, whose state callers read through
 * DoNotShowAgain after the dialog closes.
 */
using System.Windows;
using ralroto.Forms.Common;
using ralroto.Resources;
using ralroto.Services.Localization;

namespace ralroto.Forms.Dialogs
{
    internal partial class TestVersionWarningDialog : DesktopWindow
    {
        public TestVersionWarningDialog()
        {
            InitializeComponent();
        }

        public bool DoNotShowAgain
        {
            // An unchecked or indeterminate checkbox counts as false.
            get { return DoNotShowAgainCheckBox.IsChecked == true; }
        }

        public override void ApplyLocalization()
        {
            base.ApplyLocalization();
            WarningTextBlock.Text = Globalization.YourOwnRisk;
            DoNotShowAgainCheckBox.Content = LocalizationText.Common("DoNotShowAgain", "Don't show again");
        }
    }
}
