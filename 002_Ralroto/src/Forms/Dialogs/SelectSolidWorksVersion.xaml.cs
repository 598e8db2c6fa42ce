/*
 * Lists the installed SOLIDWORKS versions. When the user picks one, it stores the remember-choice
 * checkbox and the chosen version's file path, then closes with a true result.
 */
using System.Windows;
using System.Windows.Controls;
using ralroto.Forms.Common;
using ralroto.Models.Windows;
using ralroto.Properties;
using ralroto.Services.Windows;

namespace ralroto.Forms.Dialogs
{
    using Settings = ralroto.Properties.Settings;
    public partial class SelectSolidWorksVersion : DesktopWindow
    {
        public SelectSolidWorksVersion()
        {

            this.InitializeComponent();
            VersionsList.ItemsSource = DialogSettingsService.GetInstalledVersions();
            checkBox1.IsChecked = Settings.Default.SolidWorks_version_remember_my_choice;
        }

        private void SelectVersion(object sender, SelectionChangedEventArgs e)
        {

            // A selection change that leaves no InstalledVersion selected stores nothing and keeps
            // the dialog open; an unchecked or indeterminate checkbox is stored as false.
            if (VersionsList.SelectedItem is InstalledVersion version)
            {
                DialogSettingsService.SetValue("SolidWorks_version_remember_my_choice", checkBox1.IsChecked ?? false);
                DialogSettingsService.SetValue("solidworks_version", version.FilePath);
                DialogResult = true;
            }
        }
    }
}
