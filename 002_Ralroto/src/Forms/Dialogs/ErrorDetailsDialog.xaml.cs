/*
 * Shows an error code and a description in separate boxes and copies them to the clipboard as one
 * line. The constructor normalizes both inputs. CreateFromDiagnostic splits a message of the form
 * "[CODE] text" into those parts before calling the constructor. The copy text is built from the
 * normalized values, so it matches what the boxes show.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using ralroto.Forms.Common;

namespace ralroto.Forms.Dialogs
{
    internal partial class ErrorDetailsDialog : DesktopWindow
    {
        private const string UnknownErrorCode = "UNKNOWN_ERROR";

        private readonly string copyText;

        public ErrorDetailsDialog(string errorCode, string description)
        {
            InitializeComponent();

            // A blank code becomes the fallback. Otherwise spaces are trimmed and then brackets,
            // so " [E-12] " becomes "E-12" and the copy text never doubles its brackets.
            string normalizedCode = string.IsNullOrWhiteSpace(errorCode)
                ? UnknownErrorCode
                : errorCode.Trim().Trim('[', ']');
            string normalizedDescription = string.IsNullOrWhiteSpace(description)
                ? "No additional error details are available."
                : description.Trim();

            errorCodeTextBox.Text = normalizedCode;
            descriptionTextBox.Text = normalizedDescription;
            copyText = "[" + normalizedCode + "] " + normalizedDescription;
        }

        public static ErrorDetailsDialog CreateFromDiagnostic(string diagnosticMessage)
        {
            string message = (diagnosticMessage ?? "").Trim();
            // IndexOf finds the first ']', and only for messages starting with '['; every other
            // message gets -1.
            int lastBracket = message.StartsWith("[", StringComparison.Ordinal) ? message.IndexOf(']') : -1;

            // -1 means there is no bracket form, and 1 means empty brackets "[]". Both fall back
            // to the whole message with the unknown code.
            if (lastBracket <= 1)
            {
                return new ErrorDetailsDialog("", message);
            }

            // For "[E-12] File missing", lastBracket is 5, giving the code "E-12" and the
            // description "File missing".
            string code = message.Substring(1, lastBracket - 1);
            string description = message.Substring(lastBracket + 1).Trim();
            return new ErrorDetailsDialog(code, description);
        }

        private void CopyDetailsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clipboard.SetText throws ExternalException when the clipboard cannot be opened.
                // The button caption changes only after a successful copy.
                Clipboard.SetText(copyText);
                copyDetailsButton.Content = GetText("CopiedButtonText", "Copied");
            }
            catch (ExternalException)
            {
                System.Windows.MessageBox.Show(
                    this,
                    "[ERRDLG-001] Unable to copy the error details to the clipboard.",
                    Title,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }
    }
}
