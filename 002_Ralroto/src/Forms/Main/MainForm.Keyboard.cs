/*
 * Routes key presses in the main window to the form's shortcut handlers, and only while the
 * workspace is visible. Save, find and name-constructor shortcuts are tried first and work
 * wherever focus is. All other keys reach the grid handler only when the grid holds keyboard focus
 * and no cell is being edited.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using ralroto.Forms.Common;

namespace ralroto.Forms.Main
{
    public partial class MainForm
    {
        private void OnMainWindowKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (MainWorkspace.Visibility != System.Windows.Visibility.Visible)
                return;

            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so Alt
            // combinations are matched on the actual key.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            ModifierKeys modifiers = Keyboard.Modifiers;

            if (TryHandleSaveShortcut(key, modifiers) || TryHandleFindShortcut(key, modifiers))
            {
                e.Handled = true;
                return;
            }

            if (TryHandleNameConstructorShortcut(key, modifiers))
            {
                e.Handled = true;
                return;
            }

            // Leaves keys alone while a cell editor is active, so typing in a cell is not taken as
            // a grid shortcut.
            if (!MainGrid.IsKeyboardFocusWithin || dataGridView_main.IsCurrentCellInEditMode)
                return;

            e.Handled = HandleMainGridShortcut(key, modifiers);
        }
    }
}
