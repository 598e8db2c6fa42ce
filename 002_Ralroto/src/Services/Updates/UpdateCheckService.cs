/*
 * Decides whether an update is offered. It fetches the latest manifest through UpdateApiClient
 * using the current UI language, then returns an up-to-date, available (mandatory or optional) or
 * error result. Installer fields are validated only when the manifest reports a newer version.
 * Every exception, cancellation included, is traced and turned into an Error result, so CheckAsync
 * reports failure through its result instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Updates;
using ralroto.Services.Localization;

namespace ralroto.Services.Updates
{
    /// <summary>
    /// Checks whether a newer RALROTO version is available.
    /// </summary>
    internal sealed class UpdateCheckService
    {
        private readonly UpdateApiClient apiClient = new UpdateApiClient();

        /// <summary>
        /// Checks for a newer version.
        /// </summary>
        /// <param name="currentVersion">Current RALROTO version.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Update check result.</returns>
        public async Task<UpdateCheckResult> CheckAsync(string currentVersion, CancellationToken cancellationToken)
        {
            try
            {
                // The language lookup sits inside the try, so a failure here also becomes an Error
                // result.
                var languageCode = LocalizationService.Current.CurrentLanguage.Iso6391;
                var manifest = await apiClient.GetLatestManifestAsync(currentVersion, languageCode, cancellationToken)
                    .ConfigureAwait(false);
                return CreateResult(currentVersion, manifest);
            }
            catch (OperationCanceledException)
            {
                // Cancellation gets its own trace code but still returns an Error result rather
                // than rethrowing.
                Trace.TraceWarning("[UPDCHK-001] Update check was cancelled.");
                return UpdateCheckResult.Error("Update check was cancelled.");
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("[UPDCHK-002] Update check failed. " + ex.Message);
                return UpdateCheckResult.Error("Could not check for updates.");
            }
        }

        private static UpdateCheckResult CreateResult(string currentVersion, UpdateManifest manifest)
        {
            // Base validation needs only a non-null manifest with a non-blank latest_version; an
            // empty string means it passed.
            var validationMessage = ValidateBaseManifest(manifest);
            if (validationMessage.Length > 0)
            {
                Trace.TraceWarning("[UPDCHK-003] Invalid update manifest. " + validationMessage);
                return UpdateCheckResult.Error("Update manifest is invalid.");
            }

            // A blank or null current version is compared as "0.0.0", and other values are
            // trimmed.
            var normalizedCurrentVersion = GetCurrentVersion(currentVersion);
            // When the manifest is not newer, the result is UpToDate and the installer fields are
            // never checked.
            if (!UpdateVersionComparer.IsNewer(manifest.LatestVersion, normalizedCurrentVersion))
            {
                return UpdateCheckResult.UpToDate(normalizedCurrentVersion);
            }

            // For a newer version the package type, the HTTPS download URL and the 64-hex-digit
            // SHA-256 must all pass before Available is returned.
            validationMessage = ValidateInstallerManifest(manifest);
            if (validationMessage.Length > 0)
            {
                Trace.TraceWarning("[UPDCHK-004] Invalid update installer manifest. " + validationMessage);
                return UpdateCheckResult.Error("Update manifest is invalid.");
            }

            var isMandatory = IsMandatory(manifest, normalizedCurrentVersion);
            return UpdateCheckResult.Available(normalizedCurrentVersion, manifest, isMandatory);
        }

        private static bool IsMandatory(UpdateManifest manifest, string currentVersion)
        {
            // Either manifest flag forces a mandatory update, whatever the version numbers say.
            if (manifest.Mandatory || manifest.UpdateRequired)
            {
                return true;
            }

            if (string.IsNullOrWhiteSpace(manifest.MinimumSupportedVersion))
            {
                return false;
            }

            // Otherwise the update is mandatory only when IsNewer ranks the minimum supported
            // version above the current one.
            return UpdateVersionComparer.IsNewer(manifest.MinimumSupportedVersion, currentVersion);
        }

        private static string ValidateBaseManifest(UpdateManifest manifest)
        {
            if (manifest == null)
            {
                return "Manifest object is missing.";
            }

            if (string.IsNullOrWhiteSpace(manifest.LatestVersion))
            {
                return "Latest version is missing.";
            }

            return "";
        }

        private static string ValidateInstallerManifest(UpdateManifest manifest)
        {
            if (!IsSupportedPackageType(manifest.PackageType))
            {
                return "Package type is not supported.";
            }

            if (!IsHttpsUrl(manifest.DownloadUrl))
            {
                return "Download URL must be HTTPS.";
            }

            if (!IsSha256(manifest.Sha256))
            {
                return "SHA-256 is missing or invalid.";
            }

            return "";
        }

        internal static bool IsSupportedPackageType(string packageType)
        {
            // A blank package type counts as supported; otherwise only "nsis" or "inno_setup" are
            // accepted, in any letter case.
            if (string.IsNullOrWhiteSpace(packageType))
            {
                return true;
            }

            return string.Equals(packageType, "nsis", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(packageType, "inno_setup", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsHttpsUrl(string url)
        {
            Uri uri;
            // The URL must parse as an absolute URI whose scheme is https; relative URLs and http
            // fail.
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.Scheme == Uri.UriSchemeHttps;
        }

        private static bool IsSha256(string value)
        {
            // The trimmed value must be exactly 64 characters and every character a hex digit in
            // either case; surrounding whitespace is allowed.
            if (string.IsNullOrWhiteSpace(value) || value.Trim().Length != 64)
            {
                return false;
            }

            var normalized = value.Trim();
            for (var index = 0; index < normalized.Length; index++)
            {
                if (!Uri.IsHexDigit(normalized[index]))
                {
                    return false;
                }
            }

            return true;
        }

        private static string GetCurrentVersion(string currentVersion)
        {
            return string.IsNullOrWhiteSpace(currentVersion) ? "0.0.0" : currentVersion.Trim();
        }
    }
}
