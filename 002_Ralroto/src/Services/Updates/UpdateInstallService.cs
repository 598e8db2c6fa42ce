using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Updates;

namespace ralroto.Services.Updates
{
    /// <summary>
    /// Downloads and launches the selected update installer.
    /// </summary>
    internal sealed class UpdateInstallService
    {
        /// <summary>
        /// This class only forwards calls. Downloading and verification belong to
        /// UpdatePackageDownloader, and launching belongs to UpdateLauncher.
        /// </summary>
        private readonly UpdatePackageDownloader downloader = new UpdatePackageDownloader();
        private readonly UpdateLauncher launcher = new UpdateLauncher();

        /// <summary>
        /// Downloads the installer package described by the manifest.
        /// </summary>
        /// <param name="manifest">Update manifest.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Download result.</returns>
        public Task<UpdatePackageDownloadResult> DownloadAsync(UpdateManifest manifest, CancellationToken cancellationToken)
        {
            // Cancellation is passed through unchanged to the downloader.
            return downloader.DownloadAsync(manifest, cancellationToken);
        }

        /// <summary>
        /// Starts RALROTO.Updater for the downloaded installer.
        /// </summary>
        /// <param name="manifest">Update manifest.</param>
        /// <param name="installerPath">Path to the downloaded installer.</param>
        /// <param name="restartArguments">Arguments to pass after installation completes.</param>
        /// <returns>Launch result.</returns>
        public UpdateInstallResult StartInstaller(UpdateManifest manifest, string installerPath, string restartArguments)
        {
            // Nothing is downloaded or hashed here. The manifest SHA-256 is handed to the updater
            // as an argument.
            return launcher.Launch(manifest, installerPath, restartArguments);
        }
    }
}
