/*
 * Fills an about window with product text and the running version, then asks an update service
 * whether a newer version exists and shows the outcome as a coloured status line. Loading sets the
 * static text first and then awaits the check. If the window closed while the check ran, the
 * result is dropped rather than written to its controls. Each outcome (failed check, newer
 * version, current version) maps to one message and one brush through a single setter.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using ralroto.Forms.Common;
using ralroto.Models.Updates;
using ralroto.Resources;
using ralroto.Services;
using ralroto.Services.Updates;

namespace ralroto.Forms.Dialogs
{
    public partial class About : DesktopWindow
    {
        public About()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Declared async void because it is an event handler. The text is set before the await, so
        /// it appears at once while the check runs.
        /// </summary>
        private async void About_Load(object sender, RoutedEventArgs e)
        {
            SetAboutText();
            await UpdateVersionStatusAsync();
        }

        private void SetAboutText()
        {
            label1.Text = Globalization.ApplicationOfSolidWorksFilesBatchOperations + "\r\nVersion: " +
                System.Windows.Forms.Application.ProductVersion +
                "\r\nemail: support@contact.example \r\n\r\n" +
                Globalization.About + "\r\n\r\n" + Globalization.YourOwnRisk;
        }

        private async Task UpdateVersionStatusAsync()
        {
            // Shows a pending state until ApplyVersionStatus replaces it when the check returns.
            SetVersionStatus("Checking version...", Brushes.DimGray);

            UpdateCheckService checker = new UpdateCheckService();
            // Passing CancellationToken.None means closing the window does not stop the check; the
            // IsClosed test below handles that case instead.
            UpdateCheckResult result = await checker.CheckAsync(System.Windows.Forms.Application.ProductVersion, CancellationToken.None);

            if (IsClosed)
                return;

            ApplyVersionStatus(result);
        }

        private void ApplyVersionStatus(UpdateCheckResult result)
        {
            // Failure is tested first, so a failed check never reports an update, whatever
            // IsUpdateAvailable holds.
            if (!result.IsSuccessful)
            {
                SetVersionStatus("✕ Could not check update server.", Brushes.Firebrick);
                return;
            }

            if (result.IsUpdateAvailable)
            {
                SetUpdateAvailableStatus(result.Manifest);
                return;
            }

            SetVersionStatus("✓ Version is up to date. Server connection OK.", Brushes.RoyalBlue);
        }

        private void SetUpdateAvailableStatus(UpdateManifest manifest)
        {
            // A null manifest yields an empty version, giving "⚠ Update available: . Server
            // connection OK."
            string latestVersion = manifest == null ? "" : manifest.LatestVersion;
            SetVersionStatus("⚠ Update available: " + latestVersion + ". Server connection OK.", Brushes.DarkOrange);
        }

        private void SetVersionStatus(string text, Brush color)
        {
            versionStatusLabel.Text = text;
            versionStatusLabel.Foreground = color;
        }

        private void OpenWebsite(object sender, RoutedEventArgs e)
        {
            WebsiteLinkService.OpenWebsite();
        }
    }
}
