/*
 * Shows a modal message box with an optional list of lines and reports which button closed it.
 * ShowQuestion sets the Yes and No labels from its arguments and returns the stored result.
 * ShowInformation reuses the Yes button as the only visible OK button and discards the result. The
 * Yes and No click handlers record their answer before closing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ralroto.Services;

namespace ralroto.Forms.ComponentNumbers
{
    /// <summary>Question/message box with Yes/No/Cancel results and an optional list of lines.</summary>
    public partial class ComponentNumberMessageDialog : Window
    {
        /// <summary>
        /// Stays Cancel unless Yes or No is clicked, so closing the dialog any other way reports
        /// Cancel.
        /// </summary>
        private MessageBoxResult result = MessageBoxResult.Cancel;

        private ComponentNumberMessageDialog(string title, string message, IEnumerable<string> lines)
        {
            InitializeComponent();
            Title = title ?? "";
            MessageTextBlock.Text = message ?? "";
            var items = (lines ?? Enumerable.Empty<string>()).ToList();
            LinesListBox.ItemsSource = items;
            // A null or empty list hides the list box entirely, leaving just the message.
            LinesListBox.Visibility = items.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        internal static MessageBoxResult ShowQuestion(
            Window owner,
            string title,
            string message,
            IEnumerable<string> lines,
            string yesText,
            string noText)
        {
            var dialog = new ComponentNumberMessageDialog(title, message, lines);
            dialog.YesButton.Content = yesText;
            dialog.NoButton.Content = noText;
            dialog.CancelButton.Content = ComponentNumbersText.Get("CancelButton", "Cancel");
            WpfWindowService.ShowDialog(dialog, owner);
            return dialog.result;
        }

        internal static void ShowInformation(Window owner, string title, string message, IEnumerable<string> lines)
        {
            var dialog = new ComponentNumberMessageDialog(title, message, lines);
            dialog.YesButton.Content = ComponentNumbersText.Get("OkButton", "OK");
            // Marking the lone OK button as cancel lets Escape activate it as well.
            dialog.YesButton.IsCancel = true;
            dialog.NoButton.Visibility = Visibility.Collapsed;
            dialog.CancelButton.Visibility = Visibility.Collapsed;
            WpfWindowService.ShowDialog(dialog, owner);
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            result = MessageBoxResult.Yes;
            // Setting DialogResult closes the modal window once the answer is stored.
            DialogResult = true;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            result = MessageBoxResult.No;
            DialogResult = true;
        }
    }
}
