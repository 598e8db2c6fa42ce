/*
 * Decides for each edit-menu item whether it is available, returning null when it is and a
 * localized reason when it is not. Captions, the tooltip label and the reasons all go through
 * AddInText.Get with an English fallback, and reasons use keys of the form
 * TextBoxEditMenu.<name>Reason.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ralroto.SolidWorksAddIn.Localization;

namespace Ralroto.SolidWorksAddIn.TextEditing
{
    internal static class TextEditReasons
    {
        public static string GetItemText(string name, string fallback)
        { return AddInText.Get("TextBoxEditMenu." + name, fallback); }

        public static string GetUnavailableLabel()
        { return AddInText.Get("UnavailableToolTip.Label", "Unavailable"); }

        public static string GetUndoReason(bool isReadOnly, bool canUndo)
        {
            // A read-only field gives the read-only reason ahead of any other reason, here and for
            // cut and paste.
            if (isReadOnly) { return GetReadOnlyReason(); }
            return canUndo ? null : GetReason("NothingToUndo", "There is nothing to undo.");
        }

        public static string GetCutReason(bool isReadOnly, bool hasSelection)
        {
            return isReadOnly ? GetReadOnlyReason() : GetCopyReason(hasSelection);
        }

        public static string GetCopyReason(bool hasSelection)
        {
            return hasSelection ? null : GetReason("NoSelection", "Select text first.");
        }

        public static string GetPasteReason(bool isReadOnly)
        {
            if (isReadOnly) { return GetReadOnlyReason(); }
            try
            {
                // Clipboard access can throw ExternalException while another process holds the
                // clipboard; the warning is then logged and paste stays enabled.
                return Clipboard.ContainsText()
                    ? null
                    : GetReason("NoClipboardText", "The clipboard has no text.");
            }
            catch (ExternalException exception)
            {
                AddInDiagnosticsLog.WriteWarning("TEXTMENU-001", exception.Message);
                return null;
            }
        }

        public static string GetSelectAllReason(
            int textLength, int selectionStart, int selectionLength)
        {
            // An empty field blocks select-all first. Otherwise 5 characters with start 0 and
            // length 5 give the already-selected reason, while start 1 and length 4 give null.
            if (textLength == 0) { return GetReason("EmptyField", "The field is empty."); }
            bool allSelected = selectionStart == 0 && selectionLength == textLength;
            return allSelected ? GetReason("AllSelected", "All text is already selected.") : null;
        }

        private static string GetReadOnlyReason()
        { return GetReason("ReadOnly", "This field is read-only."); }

        private static string GetReason(string name, string fallback)
        { return AddInText.Get("TextBoxEditMenu." + name + "Reason", fallback); }
    }
}
