/*
 * Shows a start failure message and reports whether the user chose to open settings. Only the
 * settings button sets a true result, and ShowAndAskForSettings turns every other outcome,
 * including a null result, into false.
 */
using System.Windows;
using ralroto.Forms.Common;
using ralroto.Services;

namespace ralroto.Forms.Dialogs
{
    internal partial class SolidWorksStartFailureDialog : DesktopWindow
    {
        public SolidWorksStartFailureDialog(string message)
        {
            InitializeComponent();
            MessageTextBlock.Text = message ?? "";
        }

        public static bool ShowAndAskForSettings(Window owner, string message)
        {
            using (SolidWorksStartFailureDialog dialog = new SolidWorksStartFailureDialog(message))
            {
                return WpfWindowService.ShowDialog(dialog, owner) == true;
            }
        }

        private void OpenSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
