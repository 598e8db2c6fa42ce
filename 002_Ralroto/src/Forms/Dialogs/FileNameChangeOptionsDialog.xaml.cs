using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using ralroto.Forms.Common;
using ralroto.Models.Files;
using ralroto.Services.Windows;

namespace ralroto.Forms.Dialogs
{
    // Asks for optional file rename settings without copying files or editing drawing paths before the rename step.
    internal partial class FileNameChangeOptionsDialog : DesktopWindow
    {
        private static readonly System.Windows.Media.Brush InvalidInputColor = System.Windows.Media.Brushes.MistyRose;

        // Starts the dialog with choices and controls from the main table.
        public FileNameChangeOptionsDialog(int rowCount, int selectedRowCount, string initialFolder)
        {
            InitializeComponent();
            SetInitialValues(rowCount, selectedRowCount, initialFolder);
        }

        public FileNameChangeOptions Options { get; private set; }

        // Gives the dialog its text and default values before the user makes each choice.
        private void SetInitialValues(int rowCount, int selectedRowCount, string initialFolder)
        {
            summaryLabel.Text = string.Format(
                GetText("SummaryFormat", "Rows in table: {0}     Selected: {1}. The new names are applied to the selected rows only."),
                rowCount, selectedRowCount);
            // A null folder becomes empty, which IsFolderValid accepts.
            folderTextBox.Text = initialFolder ?? "";
            keepCopyCheckBox.IsChecked = Properties.Settings.Default.file_name_change_keep_copy;
            renameSameNameCheckBox.IsChecked = Properties.Settings.Default.file_name_change_rename_same_name_files;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = GetText("BrowseFolderDescription", "Folder to search for assemblies and drawings to update references");
                dialog.SelectedPath = folderTextBox.Text;

                // Passes this window as owner so the folder picker stays on top of it.
                if (dialog.ShowDialog((IWin32Window)this) != System.Windows.Forms.DialogResult.OK)
                    return;

                folderTextBox.Text = dialog.SelectedPath;
            }
        }

        private void FolderTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit clears the warning; the path is checked again only on Apply.
            ClearFolderError();
        }

        // Accepts an empty folder or a folder that exists now; no file rename has been confirmed yet.
        private bool IsFolderValid()
        {
            string folder = folderTextBox.Text.Trim();
            // The existence check is made only when Apply is pressed, so the folder can be removed
            // before the rename runs.
            if (folder.Length == 0 || Directory.Exists(folder))
                return true;

            folderTextBox.Background = InvalidInputColor;
            folderErrorLabel.Text = GetText("FolderNotFoundMessage", "Folder not found. Choose an existing folder or leave the field empty to search only in the folders of the selected rows.");
            folderTextBox.Focus();
            return false;
        }

        private void ClearFolderError()
        {
            folderTextBox.Background = System.Windows.Media.Brushes.White;
            folderErrorLabel.Text = "";
        }

        // Returns the selected choices but does not change files.
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // An invalid folder keeps the dialog open with Options left unset.
            if (!IsFolderValid())
                return;

            // The folder is trimmed to match what IsFolderValid checked.
            Options = new FileNameChangeOptions(
                keepCopyCheckBox.IsChecked ?? false,
                renameSameNameCheckBox.IsChecked ?? false,
                folderTextBox.Text.Trim());
            // Choices are saved only after a valid Apply, never on cancel.
            SetRememberedChoices();
            DialogResult = true;
        }

        // Saves the chosen options.
        private void SetRememberedChoices()
        {
            DialogSettingsService.SetFileNameChoices(Options);
        }
    }
}
