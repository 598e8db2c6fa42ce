/*
 * Asks the user to confirm before opening more than ten files at once; ten or fewer pass without a
 * prompt. The Yes/No box is owned by the given window when there is one and is built from
 * localized strings. For example, 25 files show the warning lines, "Selected: 25" and the
 * question, and the method returns true only on Yes.
 */
using System.Globalization;
using System.Windows;
using ralroto.Resources;

namespace ralroto.Forms.Common {
    internal static class BulkOpenConfirmation {
        private const int OpenWithoutConfirmationLimit = 10;
        internal static bool IsConfirmed(Window owner, int fileCount) {
            if (fileCount <= OpenWithoutConfirmationLimit)
                return true;
            string question = Globalization.ContinueQuestion;
            string message = GetMessage(fileCount);
            var result = owner == null
                ? MessageBox.Show(message, question, MessageBoxButton.YesNo,
                                  MessageBoxImage.Question)
                : MessageBox.Show(owner, message, question, MessageBoxButton.YesNo,
                                  MessageBoxImage.Question);
            return result == MessageBoxResult.Yes;
        }
        private static string GetMessage(int fileCount) {
            return Globalization.TooMachFilesToOpen + System.Environment.NewLine +
                   Globalization.ItMayUseUpAllComputersResources + System.Environment.NewLine +
                   Globalization.Selected + ": " +
                   fileCount.ToString(CultureInfo.CurrentCulture) + System.Environment.NewLine +
                   Globalization.ContinueQuestion;
        }
    }
}
