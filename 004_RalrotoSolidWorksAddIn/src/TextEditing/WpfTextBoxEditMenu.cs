using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Ralroto.SolidWorksAddIn.TextEditing
{
    /// <summary>
    /// Gives every text box of a WPF window the same edit menu as the WinForms dialogs, with the
    /// same localized item texts. Text boxes inside templates get it as they load.
    /// </summary>
    internal static class WpfTextBoxEditMenu
    {
        public static void Attach(Window window)
        {
            window.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(HandleLoaded), true);
        }

        private static void HandleLoaded(object sender, RoutedEventArgs e)
        {
            TextBox textBox = e.OriginalSource as TextBox;
            // A text box that already has its own context menu keeps it.
            if (textBox != null && textBox.ContextMenu == null)
            {
                textBox.ContextMenu = CreateMenu();
            }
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
