using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Ralroto.SolidWorksAddIn.TextEditing
{
    /// <summary>
    /// Gives every text box of a WPF window the same edit menu as the WinForms dialogs, with the
    /// same localized item texts. The menu is set when a text box is first right-clicked or
    /// focused, so text boxes inside templates get it too.
    /// </summary>
    internal static class WpfTextBoxEditMenu
    {
        public static void Attach(Window window)
        {
            window.AddHandler(UIElement.PreviewMouseRightButtonDownEvent, new MouseButtonEventHandler(HandleTextBoxEvent), true);
            window.AddHandler(Keyboard.PreviewGotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(HandleTextBoxEvent), true);
        }

        private static void HandleTextBoxEvent(object sender, RoutedEventArgs e)
        {
            TextBox textBox = FindTextBox(e.OriginalSource as DependencyObject);
            // A text box that already has its own context menu keeps it.
            if (textBox != null && textBox.ContextMenu == null)
            {
                textBox.ContextMenu = CreateMenu();
            }
        }

        /// <summary>
        /// The event starts at a part inside the text box (its text view or a run of text).
        /// </summary>
        private static TextBox FindTextBox(DependencyObject element)
        {
            while (element != null && !(element is TextBox))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }

            return element as TextBox;
        }

        private static ContextMenu CreateMenu()
        {
            var menu = new ContextMenu();
            menu.Items.Add(CreateItem(ApplicationCommands.Undo, "Undo", "Undo"));
            menu.Items.Add(new Separator());
            menu.Items.Add(CreateItem(ApplicationCommands.Cut, "Cut", "Cut"));
            menu.Items.Add(CreateItem(ApplicationCommands.Copy, "Copy", "Copy"));
            menu.Items.Add(CreateItem(ApplicationCommands.Paste, "Paste", "Paste"));
            menu.Items.Add(CreateItem(EditingCommands.Delete, "Delete", "Delete"));
            menu.Items.Add(new Separator());
            menu.Items.Add(CreateItem(ApplicationCommands.SelectAll, "SelectAll", "Select All"));
            return menu;
        }

        /// <summary>
        /// The command routes to the text box the menu was opened on and greys the item out when
        /// the box cannot run it.
        /// </summary>
        private static MenuItem CreateItem(ICommand command, string name, string fallback)
        {
            return new MenuItem { Command = command, Header = TextEditReasons.GetItemText(name, fallback) };
        }
    }
}
