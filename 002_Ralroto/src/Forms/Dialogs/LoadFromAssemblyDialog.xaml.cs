/*
 * Asks which items to load from an assembly with three check boxes and, on confirm, stores the
 * combined choice in AppServices.load.load_from_assembly_type. Only the top-level choice is
 * remembered: it is restored from settings in the constructor and saved whenever
 * SaveTopLevelChoice runs.
 */
using System.Windows;
using ralroto.Forms.Common;
using ralroto.Forms.Main;
using ralroto.Services.Windows;

namespace ralroto.Forms.Dialogs
{
    public partial class LoadFromAssemblyDialog : DesktopWindow
    {
        public LoadFromAssemblyDialog()
        {
            InitializeComponent();
            checkBox_top_level.IsChecked = Properties.Settings.Default.load_top_level;
        }

        public override void ApplyLocalization()
        {
            base.ApplyLocalization();
            // The Cancel text is read from the "OpenAssemblySelectionDialog" text section, with
            // "Cancel" as the fallback.
            CancelButton.Content = GetWindowText(
                "OpenAssemblySelectionDialog",
                "CancelButton.Text",
                "Cancel");
        }

        private void ConfirmSelection(object sender, RoutedEventArgs e)
        {
            // Unchecked and indeterminate boxes both count as false.
            AppServices.load.load_from_assembly_type = DialogSettingsService.GetAssemblyLoadType(
                checkBox_detail.IsChecked.GetValueOrDefault(),
                checkBox_assembly.IsChecked.GetValueOrDefault(),
                checkBox_top_level.IsChecked.GetValueOrDefault());
            DialogResult = true;
        }

        private void SaveTopLevelChoice(object sender, RoutedEventArgs e)
        {
            DialogSettingsService.SetValue(
                "load_top_level",
                checkBox_top_level.IsChecked.GetValueOrDefault());
        }
    }
}
