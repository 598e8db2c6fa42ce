/*
 * Installs a catalog item from the store. InstallAsync first rejects items whose id, download
 * address, SHA-256 text or size fail GetItemRefusal. It then creates a temporary work folder,
 * downloads the package into it, extracts it into a content subfolder, checks that the manifest id
 * matches the catalog id, and hands the content folder to the install delegate.
 * AddInStoreException and file-system errors come back as failed AddInOperationResult values, each
 * traced through LogFailure, and the work folder is deleted whatever the outcome. The public
 * constructor wires in the real downloader and the current catalog service.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.AddIns;

namespace ralroto.Services.AddIns
{
    internal sealed class AddInStoreInstaller
    {
        private const string PackageFileName = "package.zip";
        private const string ContentFolderName = "content";
        private readonly IAddInPackageDownloader downloader;
        /// <summary>
        /// Receives the extracted content folder path. It runs while that folder still exists,
        /// because InstallAsync deletes the folder after InstallInFolderAsync returns, so anything
        /// it needs from the folder must be consumed before it returns.
        /// </summary>
        private readonly Func<string, AddInOperationResult> installFolder;

        public AddInStoreInstaller()
            : this(new AddInPackageDownloader(),
                folder => AddInCatalogService.Current.Install(folder))
        {
        }

        internal AddInStoreInstaller(IAddInPackageDownloader downloader,
            Func<string, AddInOperationResult> installFolder)
        {
            this.downloader = downloader
                ?? throw new ArgumentNullException(nameof(downloader));
            this.installFolder = installFolder
                ?? throw new ArgumentNullException(nameof(installFolder));
        }

        public async Task<AddInOperationResult> InstallAsync(AddInStoreItem item,
            CancellationToken cancellationToken)
        {
            // Refusals return before any folder path is created, so an invalid item never touches
            // the disk.
            AddInOperationResult refusal = GetItemRefusal(item);
            if (refusal != null)
                return LogFailure(refusal);
            // Each install gets a fresh GUID-named folder under %TEMP%\RALROTO\AddInStore, so
            // parallel installs cannot collide.
            string workFolder = CreateWorkFolderPath();
            try
            {
                return await InstallInFolderAsync(item, workFolder, cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (AddInStoreException exception)
            {
                // Cancellation and exceptions other than file-system ones are not caught here;
                // they propagate after the finally block has removed the work folder.
                return LogFailure(AddInOperationResult.Failure(exception.Code, exception.Message, null));
            }
            catch (Exception exception) when (IsFileSystemException(exception))
            {
                return LogFailure(AddInOperationResult.Failure(
                    "ADDINPKGINST-006",
                    "Add-in package could not be saved or unpacked: " + exception.Message, null));
            }
            finally
            {
                // Runs on success, on failure and on cancellation; errors while deleting are only
                // traced.
                DeleteWorkFolder(workFolder);
            }
        }

        private async Task<AddInOperationResult> InstallInFolderAsync(AddInStoreItem item,
            string workFolder, CancellationToken cancellationToken)
        {
            Directory.CreateDirectory(workFolder);
            string packagePath = Path.Combine(workFolder, PackageFileName);
            string contentFolder = Path.Combine(workFolder, ContentFolderName);
            // The order is fixed: download, extract, manifest check, cancellation check, then
            // install. The install step sees only content that passed the manifest check.
            await downloader.DownloadAsync(item, packagePath, cancellationToken)
                .ConfigureAwait(false);
            AddInPackageExtractor.Extract(packagePath, contentFolder, cancellationToken);
            AddInOperationResult refusal = GetManifestRefusal(contentFolder, item.Id);
            if (refusal != null)
                return LogFailure(refusal);
            // A last cancellation check, so a cancel that arrives after extraction still stops
            // before the install delegate runs.
            cancellationToken.ThrowIfCancellationRequested();
            return installFolder.Invoke(contentFolder);
        }

        internal static AddInOperationResult GetItemRefusal(AddInStoreItem item)
        {
            // A null item is refused with the same code as an invalid id.
            if (item == null || !AddInValidationService.IsValidId(item.Id))
                return AddInOperationResult.Failure(
                    "ADDINPKGINST-001", "Catalog add-in id is invalid.", null);
            if (!AddInStoreAddress.IsAllowed(item.DownloadUrl))
                return AddInOperationResult.Failure(
                    "ADDINPKGINST-002",
                    "Add-in '" + item.Id + "' has a download address without HTTPS.", null);
            if (!IsSha256(item.Sha256))
                return AddInOperationResult.Failure(
                    "ADDINPKGINST-003",
                    "Add-in '" + item.Id + "' has no valid SHA-256.", null);
            // 52428800 is 50 × 1024 × 1024 bytes, which matches the 50 MB message. A size of 0,
            // which the parser produces for an absent or fractional size_bytes, also fails.
            return item.SizeBytes > 0 && item.SizeBytes <= 52428800L
                ? null
                : AddInOperationResult.Failure(
                    "ADDINPKGINST-004",
                    "Add-in '" + item.Id + "' package size is missing or larger than 50 MB.", null);
        }

        internal static AddInOperationResult GetManifestRefusal(string folder, string catalogId)
        {
            var issues = new System.Collections.Generic.List<AddInValidationIssue>();
            // ReadFolder records its problems in the issues list. When it returns null, the first
            // issue's code and message are reported, and ADDINCAT-020 is used only if no issue was
            // recorded.
            AddInManifest manifest = AddInManifestReader.ReadFolder(folder, issues);
            if (manifest == null)
            {
                AddInValidationIssue issue = System.Linq.Enumerable.FirstOrDefault(issues);
                return issue == null
                    ? AddInOperationResult.Failure(
                        "ADDINCAT-020", "Add-in manifest could not be read.", null)
                    : AddInOperationResult.Failure(issue.Code, issue.Message, null);
            }
            // Ids compare ignoring case, so a package id "Foo.Bar" matches the catalog id
            // "foo.bar".
            return string.Equals(manifest.Id, catalogId, StringComparison.OrdinalIgnoreCase)
                ? null
                : AddInOperationResult.Failure("ADDINPKGINST-005",
                    "Package add-in id '" + manifest.Id + "' does not match the catalog id '"
                    + catalogId + "'.", null);
        }

        private static bool IsSha256(string value)
        {
            // Accepts exactly 64 hex digits, in either case, after trimming; a 63-character value
            // or one with an "0x" prefix is refused.
            string hash = (value ?? "").Trim();
            return hash.Length == 64 && System.Linq.Enumerable.All(hash, Uri.IsHexDigit);
        }

        private static string CreateWorkFolderPath()
        {
            return Path.Combine(Path.GetTempPath(), "RALROTO", "AddInStore", Guid.NewGuid().ToString("N"));
        }

        private static void DeleteWorkFolder(string folder)
        {
            try
            {
                // Deletes recursively. The existence check lets the call pass quietly when a
                // failure happened before the folder was created.
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
            catch (Exception exception) when (IsFileSystemException(exception))
            {
                System.Diagnostics.Trace.TraceWarning(
                    "[ADDINPKGINST-007] Temporary add-in package folder could not be deleted. "
                    + exception.Message);
            }
        }

        private static bool IsFileSystemException(Exception exception)
        {
            // Only IOException and UnauthorizedAccessException count, so other exception types
            // propagate from InstallAsync.
            return exception is IOException || exception is UnauthorizedAccessException;
        }

        private static AddInOperationResult LogFailure(AddInOperationResult result)
        {
            System.Diagnostics.Trace.TraceWarning(
                "[" + result.ErrorCode + "] " + result.Message);
            return result;
        }
    }
}
