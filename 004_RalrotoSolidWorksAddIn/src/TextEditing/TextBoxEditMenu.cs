/*
 * Builds one shared context menu with undo, cut, copy, paste, delete and select-all, and gives it
 * to every TextBoxBase under a root control that has no menu of its own. Each time the menu opens
 * it records the text box it was opened on, refreshes the captions and enables or disables each
 * item through ToolStripUnavailableToolTip, which keeps the reason for a disabled item. Clicks
 * then act on the recorded text box. The menu, and with it the tooltip helper, is disposed when
 * the root control is.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Ralroto.SolidWorksAddIn.TextEditing
{
    internal sealed class TextBoxEditMenu : ContextMenuStrip
    {
        /// <summary>
        /// Created last in the constructor, once the items exist; it hooks this strip's mouse and
        /// visibility events and keeps the reason for each disabled item.
        /// </summary>
        private readonly ToolStripUnavailableToolTip unavailableToolTip;
        private readonly ToolStripMenuItem undoItem = new ToolStripMenuItem();
        private readonly ToolStripMenuItem cutItem = new ToolStripMenuItem();
        private readonly ToolStripMenuItem copyItem = new ToolStripMenuItem();
        private readonly ToolStripMenuItem pasteItem = new ToolStripMenuItem();
        private readonly ToolStripMenuItem deleteItem = new ToolStripMenuItem();
        private readonly ToolStripMenuItem selectAllItem = new ToolStripMenuItem();
        /// <summary>
        /// Text box the menu was last opened on, set in OnOpening; every click handler acts on it,
        /// which lets one menu serve many text boxes.
        /// </summary>
        private TextBoxBase targetTextBox;

        public TextBoxEditMenu()
        {
            // Turned off so the strip's own item tooltips don't compete with the custom tooltip
            // for disabled items.
            ShowItemToolTips = false;
            Items.AddRange(new ToolStripItem[]
            {
                undoItem,
                new ToolStripSeparator(),
                cutItem,
                copyItem,
                pasteItem,
                deleteItem,
                new ToolStripSeparator(),
                selectAllItem
            });
            // ShortcutKeyDisplayString only changes the text shown beside each item; this menu
            // binds no keystrokes.
            SetShortcutTexts();
            undoItem.Click += delegate { RunOnTextBox(delegate(TextBoxBase textBox) { textBox.Undo(); }); };
            cutItem.Click += delegate { RunOnTextBox(delegate(TextBoxBase textBox) { textBox.Cut(); }); };
            copyItem.Click += delegate { RunOnTextBox(delegate(TextBoxBase textBox) { textBox.Copy(); }); };
            pasteItem.Click += delegate { RunOnTextBox(delegate(TextBoxBase textBox) { textBox.Paste(); }); };
            // Delete replaces the selection with an empty string.
            deleteItem.Click += delegate { RunOnTextBox(delegate(TextBoxBase textBox) { textBox.SelectedText = string.Empty; }); };
            selectAllItem.Click += delegate { RunOnTextBox(delegate(TextBoxBase textBox) { textBox.SelectAll(); }); };
            unavailableToolTip = new ToolStripUnavailableToolTip(this);
        }

        internal ToolStripUnavailableToolTip UnavailableToolTip { get { return unavailableToolTip; } }

        /// <summary>
        /// Walks the control tree as it is at call time, so text boxes added later don't get the
        /// menu.
        /// </summary>
        public static void AttachToTextBoxes(Control root)
        {
            TextBoxEditMenu menu = new TextBoxEditMenu();
            AttachToTextBoxes(root.Controls, menu);
            root.Disposed += delegate { menu.Dispose(); };
        }

        private static void AttachToTextBoxes(Control.ControlCollection controls, TextBoxEditMenu menu)
        {
            foreach (Control control in controls)
            {
                TextBoxBase textBox = control as TextBoxBase;
                // Text boxes that already have a ContextMenuStrip keep it, but the recursion still
                // descends into their children.
                if (textBox != null && textBox.ContextMenuStrip == null) { textBox.ContextMenuStrip = menu; }
                AttachToTextBoxes(control.Controls, menu);
            }
        }

        protected override void OnOpening(CancelEventArgs eventArguments)
        {
            base.OnOpening(eventArguments);
            // SourceControl is the control the menu was opened on; if it is anything other than a
            // text box, the opening is cancelled.
            targetTextBox = SourceControl as TextBoxBase;
            if (targetTextBox == null) { eventArguments.Cancel = true; return; }
            // Captions are looked up again on each opening, so changed add-in text shows the next
            // time the menu appears.
            SetItemTexts();
            SetItemStates(targetTextBox);
        }

        private void SetItemTexts()
        {
            undoItem.Text = TextEditReasons.GetItemText("Undo", "Undo");
            cutItem.Text = TextEditReasons.GetItemText("Cut", "Cut");
            copyItem.Text = TextEditReasons.GetItemText("Copy", "Copy");
            pasteItem.Text = TextEditReasons.GetItemText("Paste", "Paste");
            deleteItem.Text = TextEditReasons.GetItemText("Delete", "Delete");
            selectAllItem.Text = TextEditReasons.GetItemText("SelectAll", "Select All");
        }

        private void SetShortcutTexts()
        {
            undoItem.ShortcutKeyDisplayString = "Ctrl+Z";
            cutItem.ShortcutKeyDisplayString = "Ctrl+X";
            copyItem.ShortcutKeyDisplayString = "Ctrl+C";
            pasteItem.ShortcutKeyDisplayString = "Ctrl+V";
            deleteItem.ShortcutKeyDisplayString = "Del";
            selectAllItem.ShortcutKeyDisplayString = "Ctrl+A";
        }

        internal void SetItemStates(TextBoxBase textBox)
        {
            bool hasSelection = textBox.SelectionLength > 0;
            SetItemState(undoItem, TextEditReasons.GetUndoReason(textBox.ReadOnly, textBox.CanUndo));
            SetItemState(cutItem, TextEditReasons.GetCutReason(textBox.ReadOnly, hasSelection));
            SetItemState(copyItem, TextEditReasons.GetCopyReason(hasSelection));
            SetItemState(pasteItem, TextEditReasons.GetPasteReason(textBox.ReadOnly));
            // Delete follows the cut rule: it is unavailable when the box is read-only or nothing
            // is selected.
            SetItemState(deleteItem, TextEditReasons.GetCutReason(textBox.ReadOnly, hasSelection));
            SetItemState(selectAllItem, TextEditReasons.GetSelectAllReason(
                textBox.TextLength, textBox.SelectionStart, textBox.SelectionLength));
        }

        private void SetItemState(ToolStripMenuItem item, string disabledReason)
        {
            unavailableToolTip.Set(item, disabledReason == null, disabledReason);
        }

        private void RunOnTextBox(Action<TextBoxBase> action)
        {
            // Skips the action when no opening has set a target, or when the target has been
            // disposed while the menu stayed open.
            if (targetTextBox == null || targetTextBox.IsDisposed) { return; }
            action(targetTextBox);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { unavailableToolTip.Dispose(); }
            base.Dispose(disposing);
        }
    }
}
