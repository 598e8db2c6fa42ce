/*
 * Once Register has run, WPF text fields without a menu of their own get a Cut, Copy and Paste
 * menu built fresh for each request. One class handler builds the menu, sets it as the field's
 * ContextMenu and records it in the private OwnedMenu property. A second handler, run even for
 * handled events, opens that menu itself at the mouse or below the caret. When the menu closes,
 * both values are cleared on the dispatcher, so each menu serves one opening.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using ralroto.Services.Localization;

namespace ralroto.Forms.Common
{
    // The standard Cut / Copy / Paste menu for text fields.
    // Keeping it in one place ensures the behavior stays consistent across the application.
    public static class TextFieldContextMenu
    {
        private static readonly DependencyProperty OwnedMenuProperty =
            DependencyProperty.RegisterAttached("OwnedMenu", typeof(ContextMenu), typeof(TextFieldContextMenu), new PropertyMetadata(null));

        private const double KeyboardInvokedCursor = -1;
        private static int isRegistered;

        public static void Register()
        {
            // Class handlers are global per type, so only the first call may register; the atomic
            // exchange keeps this true across threads.
            if (Interlocked.Exchange(ref isRegistered, 1) == 1) return;

            EventManager.RegisterClassHandler(typeof(TextBoxBase), FrameworkElement.ContextMenuOpeningEvent, new ContextMenuEventHandler(OnTextFieldMenuRequested));
            EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.ContextMenuOpeningEvent, new ContextMenuEventHandler(OnTextFieldMenuPrepared), true);
        }

        private static void OnTextFieldMenuRequested(object sender, ContextMenuEventArgs e)
        {
            // An already handled request, or a menu the field has of its own, wins over this one.
            if (!(sender is TextBoxBase field) || e.Handled || HasOwnMenu(field)) return;
            if (!IsMenuOffered(field))
            {
                // A read-only field with no selection gets no menu, and any owned menu still
                // attached is dropped.
                ClearOwnedMenu(field, null);
                return;
            }

            var menu = CreateMenu(field);
            field.SetValue(OwnedMenuProperty, menu);
            field.ContextMenu = menu;
        }

        private static void OnTextFieldMenuPrepared(object sender, ContextMenuEventArgs e)
        {
            if (!(sender is TextBoxBase field)) return;
            // Acts only on a menu this class attached that is still attached and not yet open.
            // Marking the event handled stops WPF from opening it again with default placement.
            if (!(field.GetValue(OwnedMenuProperty) is ContextMenu menu) || field.ContextMenu != menu || menu.IsOpen) return;

            OpenMenu(field, menu, e.CursorLeft == KeyboardInvokedCursor);
            e.Handled = true;
        }

        internal static bool HasOwnMenu(TextBoxBase field)
        {
            // ReadLocalValue gives UnsetValue when nothing is set locally, so only an explicit
            // local null lands here, and it is kept as the field's own choice.
            if (field.ReadLocalValue(FrameworkElement.ContextMenuProperty) == null) return true;
            var menu = field.ContextMenu;
            return menu != null && menu != field.GetValue(OwnedMenuProperty);
        }

        internal static bool IsMenuOffered(TextBoxBase field)
        {
            return !field.IsReadOnly || !IsSelectionEmpty(field);
        }

        private static bool IsSelectionEmpty(TextBoxBase field)
        {
            if (field is TextBox textBox) return textBox.SelectionLength == 0;
            // Any other TextBoxBase counts as having no selection, so a read-only one gets no
            // menu.
            return !(field is RichTextBox richTextBox) || richTextBox.Selection.IsEmpty;
        }

        internal static ContextMenu CreateMenu(TextBoxBase field)
        {
            // Each item's enabled state comes from its command against the field. The reasons are
            // picked now from IsReadOnly and passed to MenuItemAvailability.
            var menu = new ContextMenu
            {
                Items =
                {
                    CreateItem(field, ApplicationCommands.Cut, "TextFieldMenuCut", "Cut", GetCutReason(field)),
                    CreateItem(field, ApplicationCommands.Copy, "TextFieldMenuCopy", "Copy", GetNoSelectionReason()),
                    CreateItem(field, ApplicationCommands.Paste, "TextFieldMenuPaste", "Paste", GetPasteReason(field))
                }
            };
            menu.Closed += OnMenuClosed;
            return menu;
        }

        private static MenuItem CreateItem(TextBoxBase field, RoutedUICommand command, string textKey, string fallback, string disabledReason)
        {
            var item = new MenuItem
            {
                Header = LocalizationText.Common(textKey, fallback),
                CommandTarget = field,
                Command = command
            };
            MenuItemAvailability.SetDisabledReason(item, disabledReason);
            return item;
        }

        private static string GetCutReason(TextBoxBase field) => field.IsReadOnly ? GetReadOnlyReason() : GetNoSelectionReason();

        private static string GetPasteReason(TextBoxBase field) => field.IsReadOnly ? GetReadOnlyReason() : LocalizationText.Common("TextFieldMenuNoClipboardTextReason", "The clipboard has no text.");

        private static string GetReadOnlyReason() => LocalizationText.Common("TextFieldMenuReadOnlyReason", "This field is read-only.");

        private static string GetNoSelectionReason() => LocalizationText.Common("TextFieldMenuNoSelectionReason", "Nothing is selected. Select text in the field.");

        private static void OpenMenu(TextBoxBase field, ContextMenu menu, bool isKeyboardInvoked)
        {
            menu.PlacementTarget = field;
            menu.Placement = PlacementMode.MousePoint;
            if (isKeyboardInvoked)
            {
                // Opened from the keyboard: place the menu below the caret.
                Rect caret = GetCaretRect(field);
                // RelativePoint offsets count from the field's top-left, the same space as the
                // caret rect, so the menu opens under the caret.
                menu.Placement = PlacementMode.RelativePoint;
                menu.HorizontalOffset = caret.Left;
                menu.VerticalOffset = caret.Bottom;
            }
            menu.IsOpen = true;
        }

        private static Rect GetCaretRect(TextBoxBase field)
        {
            Rect caret = Rect.Empty;
            if (field is TextBox textBox) caret = textBox.GetRectFromCharacterIndex(textBox.CaretIndex);
            if (field is RichTextBox richTextBox) caret = richTextBox.CaretPosition.GetCharacterRect(LogicalDirection.Forward);
            // With no caret rect, this falls back to a zero-width rect as tall as the field,
            // opening the menu at its bottom-left.
            return !caret.IsEmpty ? caret : new Rect(0, 0, 0, field.ActualHeight);
        }

        private static void OnMenuClosed(object sender, RoutedEventArgs e)
        {
            if (!(sender is ContextMenu menu) || !(menu.PlacementTarget is TextBoxBase field)) return;

            // Release the menu after the just-closed popup's command has finished.
            field.Dispatcher.BeginInvoke(new Action(() => ClearOwnedMenu(field, menu)), DispatcherPriority.Background);
        }

        private static void ClearOwnedMenu(TextBoxBase field, ContextMenu expectedMenu)
        {
            // Passing the closed menu protects a newer owned menu attached since then; passing
            // null, as on a refused request, drops any owned one.
            if (!(field.GetValue(OwnedMenuProperty) is ContextMenu menu) || (expectedMenu != null && menu != expectedMenu)) return;
            // ContextMenu is cleared only while it is still this menu, so a menu set by other code
            // in the meantime stays.
            if (field.ContextMenu == menu) field.ClearValue(FrameworkElement.ContextMenuProperty);
            field.ClearValue(OwnedMenuProperty);
        }
    }
}
