/*
 * Shows a list of report strings in a window with a handler that closes it.
 */
using System.Collections.Generic;
using System.Windows;
using ralroto.Forms.Common;

namespace ralroto.Forms.Dialogs
{
    /// <summary>
    /// Shows a list of report messages.
    /// </summary>
    public partial class MessageListBox : DesktopWindow
    {
        public MessageListBox(List<string> report)
        {
            InitializeComponent();

            // A null report is bound as an empty list, so the window still opens with no rows.
            ReportList.ItemsSource = report ?? new List<string>();
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
