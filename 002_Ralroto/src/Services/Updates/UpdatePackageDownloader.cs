/*
 * Downloads the update package named by a manifest into a temp folder, then checks its size and
 * SHA-256 against the manifest. It returns either a success result with the file path or a failure
 * result with a message. The body is copied to a '.download' side file and moved to the final name
 * only after the copy finishes, and a package that fails verification is deleted. The request is
 * given the stored session and the update API base URL for authorization. UpdateVersionComparer
 * orders version strings by numeric main parts, then by pre-release identifiers, ignoring a
 * leading 'v' and '+' build metadata.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Chat;
using ralroto.Services.Chat;
using ralroto.Services.Updates;
using ralroto.Models.Updates;
using System.Net;

namespace ralroto.Services.Updates
{
    sealed class UpdatePackageDownloader
    {
        private readonly HttpClient httpClient;
        /// <summary>
        /// The session is reloaded from this storage on every request, so a login change after
        /// construction is picked up.
        /// </summary>
        private readonly ChatSessionStorage sessionStorage = new ChatSessionStorage();

        public UpdatePackageDownloader()
        {
            // Adds TLS 1.2 to the process-wide protocol set; protocols already enabled stay on.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            httpClient = new HttpClient();
            // Ten minutes covers the whole request including the body, because SendAsync buffers
            // the response content by default.
            httpClient.Timeout = TimeSpan.FromMinutes(10);
        }

        public async Task<UpdatePackageDownloadResult> DownloadAsync(UpdateManifest manifest, CancellationToken cancellationToken)
        {
            // Every failure here, from a malformed URL through HTTP errors, I/O and cancellation,
            // becomes the same Failed result, with the exception message traced.
            try
            {
                string filePath = CreateDownloadPath(manifest);
                await DownloadToFileAsync(manifest.DownloadUrl, filePath, cancellationToken).ConfigureAwait(false);
                // Verification runs on the final path, after the side file has been moved into
                // place.
                return VerifyDownloadedFile(manifest, filePath);
            }
            catch (Exception exception)
            {
                Trace.TraceWarning("[UPDDOWN-001] Update package download failed. " + exception.Message);
                return UpdatePackageDownloadResult.Failed("Could not download update package.");
            }
        }

        private async Task DownloadToFileAsync(string url, string filePath, CancellationToken cancellationToken)
        {
            using (HttpRequestMessage request = CreateDownloadRequest(url))
            using (HttpResponseMessage response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
            {
                // A non-2xx status throws HttpRequestException, which DownloadAsync catches; no
                // file is written in that case.
                response.EnsureSuccessStatusCode();
                await SaveResponseAsync(response, filePath, cancellationToken).ConfigureAwait(false);
            }
        }

        private HttpRequestMessage CreateDownloadRequest(string url)
        {
            return CreateDownloadRequest(url, sessionStorage.Load(), UpdateApiClient.GetBaseUrl());
        }

        /// <summary>
        /// This static overload takes the session and base URL as arguments. The instance overload
        /// supplies the stored session and UpdateApiClient's base URL.
        /// </summary>
        internal static HttpRequestMessage CreateDownloadRequest(string url, ChatLoginSession session, string apiBaseUrl)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            Services.Account.SessionBearerAuthorization.SetForApiHost(request, session, apiBaseUrl);
            return request;
        }

        private static async Task SaveResponseAsync(HttpResponseMessage response, string filePath, CancellationToken cancellationToken)
        {
            // Writing to a side file means a partly copied body never sits under the final name.
            string tempPath = filePath + ".download";

            using (Stream input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
            using (FileStream output = CreateFileStream(tempPath))
            {
                // Copies in 81920-byte chunks. The token can stop the copy partway, which leaves
                // only the side file.
                await input.CopyToAsync(output, 81920, cancellationToken).ConfigureAwait(false);
            }

            // Runs after both streams are disposed, so the side file is closed before it is moved.
            ReplaceDownloadedFile(tempPath, filePath);
        }

        private static UpdatePackageDownloadResult VerifyDownloadedFile(UpdateManifest manifest, string filePath)
        {
            // Size is checked first because it is cheaper than hashing the whole file.
            if (!IsExpectedSize(manifest, filePath))
            {
                return FailAndDelete(filePath, "Update package size mismatch.");
            }

            if (!IsExpectedHash(manifest, filePath))
            {
                return FailAndDelete(filePath, "Update package SHA-256 mismatch.");
            }

            return UpdatePackageDownloadResult.Success(filePath);
        }

        private static bool IsExpectedSize(UpdateManifest manifest, string filePath)
        {
            // A manifest size of zero or less skips the size check; the hash check still runs.
            if (manifest.SizeBytes <= 0)
            {
                return true;
            }

            FileInfo fileInfo = new FileInfo(filePath);
            return fileInfo.Length == manifest.SizeBytes;
        }

        private static bool IsExpectedHash(UpdateManifest manifest, string filePath)
        {
            string actualHash = UpdateFileHashService.CalculateSha256(filePath);
            // The comparison ignores case, so upper- and lower-case hex digests match.
            return string.Equals(actualHash, manifest.Sha256, StringComparison.OrdinalIgnoreCase);
        }

        private static UpdatePackageDownloadResult FailAndDelete(string filePath, string message)
        {
            // Removed so a rejected package does not remain in the updates folder.
            TryDelete(filePath);
            Trace.TraceWarning("[UPDDOWN-002] " + message);
            return UpdatePackageDownloadResult.Failed(message);
        }

        private static string CreateDownloadPath(UpdateManifest manifest)
        {
            // A fixed folder under the user's temp path. CreateDirectory does nothing if the
            // folder already exists.
            string directoryPath = Path.Combine(Path.GetTempPath(), "RALROTO", "Updates");
            Directory.CreateDirectory(directoryPath);
            return Path.Combine(directoryPath, GetFileName(manifest));
        }

        private static string GetFileName(UpdateManifest manifest)
        {
            // Throws UriFormatException for a relative or malformed URL, which DownloadAsync turns
            // into a failure.
            Uri uri = new Uri(manifest.DownloadUrl);
            // Takes the last segment of the URL path without the query: '/files/setup.exe?x=1'
            // gives 'setup.exe'.
            string fileName = Path.GetFileName(uri.LocalPath);

            if (!string.IsNullOrWhiteSpace(fileName))
            {
                return fileName;
            }

            // Used when the URL path ends in "/" and has no file name, for example version 2.1.0
            // gives "RALROTO-Setup-2.1.0.exe".
            return "RALROTO-Setup-" + manifest.LatestVersion + ".exe";
        }

        private static FileStream CreateFileStream(string filePath)
        {
            // FileMode.Create overwrites a side file left by an earlier attempt, and
            // FileShare.None blocks other opens while writing.
            return new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
        }

        private static void ReplaceDownloadedFile(string tempPath, string filePath)
        {
            // File.Move fails when the target exists, so any older copy is deleted first. If that
            // delete fails, it is only traced, Move then throws, and the download fails.
            TryDelete(filePath);
            File.Move(tempPath, filePath);
        }

        private static void TryDelete(string filePath)
        {
            try
            {
                // Missing files are skipped. Only I/O and access errors are caught, and they are
                // traced rather than thrown.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (IOException exception)
            {
                Trace.TraceWarning("[UPDDOWN-003] Could not delete update file. " + exception.Message);
            }
            catch (UnauthorizedAccessException exception)
            {
                Trace.TraceWarning("[UPDDOWN-004] Could not delete update file. " + exception.Message);
            }
        }
    }

    /// <summary>
    /// Compare returns a negative, zero or positive value in the manner of CompareTo.
    /// </summary>
    internal static class UpdateVersionComparer
    {
        public static int Compare(string left, string right)
        {
            string normalizedLeft = Normalize(left);
            string normalizedRight = Normalize(right);

            int comparison = CompareMainVersion(normalizedLeft, normalizedRight);
            if (comparison != 0)
            {
                return comparison;
            }

            // Main parts decide first; pre-release text only breaks ties.
            return ComparePreRelease(GetPreRelease(normalizedLeft), GetPreRelease(normalizedRight));
        }

        public static bool IsNewer(string candidate, string current)
        {
            // Strictly greater, so equal versions such as '1.2' and 'v1.2.0' are not newer.
            return Compare(candidate, current) > 0;
        }

        private static int CompareMainVersion(string left, string right)
        {
            string[] leftParts = GetMainVersion(left).Split('.');
            string[] rightParts = GetMainVersion(right).Split('.');
            // Missing parts count as 0, so '1.2' equals '1.2.0'. Non-numeric parts also count as
            // 0.
            int maxCount = Math.Max(leftParts.Length, rightParts.Length);

            for (int index = 0; index < maxCount; index++)
            {
                int leftValue = GetVersionNumber(leftParts, index);
                int rightValue = GetVersionNumber(rightParts, index);
                int comparison = leftValue.CompareTo(rightValue);
                if (comparison != 0)
                {
                    return comparison;
                }
            }

            return 0;
        }

        private static int ComparePreRelease(string left, string right)
        {
            if (left.Length == 0 && right.Length == 0)
            {
                return 0;
            }

            // A release ranks above any pre-release of the same main version, so comparing '1.0.0'
            // with '1.0.0-beta' returns 1.
            if (left.Length == 0)
            {
                return 1;
            }

            if (right.Length == 0)
            {
                return -1;
            }

            string[] leftParts = left.Split('.');
            string[] rightParts = right.Split('.');
            return ComparePreReleaseParts(leftParts, rightParts);
        }

        private static int ComparePreReleaseParts(string[] left, string[] right)
        {
            // Identifiers are compared left to right, and the first difference decides.
            int maxCount = Math.Max(left.Length, right.Length);

            for (int index = 0; index < maxCount; index++)
            {
                int comparison = ComparePreReleasePart(GetPart(left, index), GetPart(right, index));
                if (comparison != 0)
                {
                    return comparison;
                }
            }

            return 0;
        }

        private static int ComparePreReleasePart(string left, string right)
        {
            // An absent identifier ranks lower, so 'alpha' < 'alpha.1'.
            if (left.Length == 0)
            {
                return -1;
            }

            if (right.Length == 0)
            {
                return 1;
            }

            int leftNumber;
            int rightNumber;
            bool leftIsNumber = int.TryParse(left, out leftNumber);
            bool rightIsNumber = int.TryParse(right, out rightNumber);

            // Numbers compare numerically, so 'beta.2' < 'beta.10'. A numeric identifier ranks
            // below an alphanumeric one, so '1' < 'rc'.
            if (leftIsNumber && rightIsNumber)
            {
                return leftNumber.CompareTo(rightNumber);
            }

            if (leftIsNumber)
            {
                return -1;
            }

            if (rightIsNumber)
            {
                return 1;
            }

            // Two non-numeric identifiers compare ordinally, ignoring case, so 'RC' equals 'rc'.
            return string.Compare(left, right, StringComparison.OrdinalIgnoreCase);
        }

        private static string Normalize(string version)
        {
            // Null becomes empty, a leading 'v' or 'V' is removed, and everything from '+' onward
            // is dropped: 'v2.1.0-rc.1+abc' becomes '2.1.0-rc.1'.
            string value = (version ?? "").Trim();
            if (value.StartsWith("v", StringComparison.OrdinalIgnoreCase))
            {
                value = value.Substring(1);
            }

            int metadataIndex = value.IndexOf('+');
            if (metadataIndex < 0)
            {
                return value;
            }

            return value.Substring(0, metadataIndex);
        }

        private static string GetMainVersion(string version)
        {
            // Splits at the first '-', so any later '-' stays inside the pre-release text.
            int separatorIndex = version.IndexOf('-');
            if (separatorIndex < 0)
            {
                return version;
            }

            return version.Substring(0, separatorIndex);
        }

        private static string GetPreRelease(string version)
        {
            int separatorIndex = version.IndexOf('-');
            if (separatorIndex < 0)
            {
                return "";
            }

            return version.Substring(separatorIndex + 1);
        }

        private static int GetVersionNumber(string[] parts, int index)
        {
            if (index >= parts.Length)
            {
                // Absent or unparseable parts read as 0.
                return 0;
            }

            int number;
            if (!int.TryParse(parts[index], out number))
            {
                return 0;
            }

            return number;
        }

        private static string GetPart(string[] parts, int index)
        {
            if (index >= parts.Length)
            {
                // An empty string marks an absent identifier for ComparePreReleasePart.
                return "";
            }

            return parts[index];
        }
    }
}
