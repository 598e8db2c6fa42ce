/*
 * Carries the result of one update check. Its setters are private, so a result can be built only
 * through the three factories.
 */
namespace ralroto.Models.Updates
{
    /// <summary>
    /// Outcome of an update check: an error, up to date, or an available (optional or mandatory) update.
    /// </summary>
    internal sealed class UpdateCheckResult
    {
        public bool IsSuccessful { get; private set; }
        public bool IsUpdateAvailable { get; private set; }
        public bool IsMandatory { get; private set; }
        public string CurrentVersion { get; private set; } = "";
        public UpdateManifest Manifest { get; private set; }
        public string ErrorMessage { get; private set; } = "";

        public static UpdateCheckResult UpToDate(string currentVersion)
        {
            // An up-to-date result has no manifest, and IsUpdateAvailable and IsMandatory stay
            // false.
            return new UpdateCheckResult { IsSuccessful = true, CurrentVersion = currentVersion };
        }

        public static UpdateCheckResult Available(string currentVersion, UpdateManifest manifest, bool isMandatory)
        {
            // IsMandatory comes from the caller here rather than from the manifest's own flags.
            return new UpdateCheckResult
            {
                IsSuccessful = true,
                IsUpdateAvailable = true,
                IsMandatory = isMandatory,
                CurrentVersion = currentVersion,
                Manifest = manifest
            };
        }

        public static UpdateCheckResult Error(string message)
        {
            // An error leaves IsSuccessful and IsUpdateAvailable false, CurrentVersion empty and
            // Manifest null, so IsSuccessful must be checked before the other fields are read.
            return new UpdateCheckResult { ErrorMessage = message };
        }
    }
}
