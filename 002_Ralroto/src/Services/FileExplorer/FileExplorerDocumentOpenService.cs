/*
 * Opens a document from a file graph in SolidWorks, after checking that the path belongs to the
 * graph snapshot and has a SolidWorks document type. OpenAsync validates the path with CanOpen and
 * checks on a thread-pool thread that the file still exists. It then passes the path to an open
 * delegate, which tests can replace. The default delegate runs OpenConnectedDocumentAsync on
 * SolidWorksBackgroundWorker: it connects, waits for a starting application if needed, opens the
 * path and brings SolidWorks forward. Failures surface as exceptions whose messages carry
 * GRAPHOPEN codes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using SolidWorks.Interop.swconst;
using ralroto.Models.FileExplorer;
using ralroto.Services.SolidWorks;

namespace ralroto.Services.FileExplorer
{
    internal sealed class FileExplorerDocumentOpenService
    {
        /// <summary>
        /// Performs the actual open. The parameterless constructor uses OpenDocumentAsync; the
        /// second constructor lets callers inject their own delegate and rejects null.
        /// </summary>
        private readonly Func<string, Action, CancellationToken, Task> _openDocument;

        internal FileExplorerDocumentOpenService()
            : this(OpenDocumentAsync)
        {
        }

        internal FileExplorerDocumentOpenService(
            Func<string, Action, CancellationToken, Task> openDocument)
        {
            _openDocument = openDocument ?? throw new ArgumentNullException("openDocument");
        }

        /// <summary>
        /// True only when GetDocumentType gives something other than swDocNONE and the path appears
        /// in the snapshot, either as a file or as the target of a link not marked missing.
        /// Comparisons ignore case, so "C:\A.SLDPRT" matches "c:\a.sldprt". A null snapshot or a
        /// blank path gives false.
        /// </summary>
        internal static bool CanOpen(FileGraphSnapshot snapshot, string path)
        {
            if (snapshot == null || string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            if (SolidWorksHiddenDocumentOpener.GetDocumentType(path) ==
                (int)swDocumentTypes_e.swDocNONE)
            {
                return false;
            }

            return snapshot.Files.Any(file => string.Equals(file.Path, path, StringComparison.OrdinalIgnoreCase)) ||
                snapshot.Links.Any(link => !link.IsMissing &&
                    string.Equals(link.TargetPath, path, StringComparison.OrdinalIgnoreCase));
        }

        internal async Task OpenAsync(
            FileGraphSnapshot snapshot,
            string path,
            Action selectVersion,
            CancellationToken cancellation)
        {
            cancellation.ThrowIfCancellationRequested();
            if (!CanOpen(snapshot, path))
            {
                throw new InvalidOperationException("[GRAPHOPEN-001] Select a SolidWorks document from this graph.");
            }

            // File.Exists runs on the thread pool so a slow path does not block the caller. A file
            // deleted since the graph was built raises FileNotFoundException and is never handed
            // to SolidWorks.
            await Task.Run(
                    delegate
                    {
                        if (!File.Exists(path))
                        {
                            throw new FileNotFoundException("[GRAPHOPEN-002] The document is no longer available. Refresh the graph.");
                        }
                    },
                    cancellation)
                .ConfigureAwait(false);
            // Checked again because cancellation may have been requested while the existence check
            // was awaited.
            cancellation.ThrowIfCancellationRequested();
            await _openDocument(path, selectVersion, cancellation).ConfigureAwait(false);
        }

        private static Task OpenDocumentAsync(
            string path,
            Action selectVersion,
            CancellationToken cancellation)
        {
            // ExecuteAsync yields a task that wraps the inner open task. Unwrap turns this into
            // one task that completes only when the open finishes, so its exceptions reach
            // OpenAsync.
            return SolidWorksBackgroundWorker.ExecuteAsync(
                    () => OpenConnectedDocumentAsync(path, selectVersion, cancellation),
                    cancellation)
                .Unwrap();
        }

        /// <summary>
        /// Always returns true on success; every failure is reported by throwing.
        /// </summary>
        private static async Task<bool> OpenConnectedDocumentAsync(
            string path,
            Action selectVersion,
            CancellationToken cancellation)
        {
            ralroto.Models.SolidWorks.SolidWorksConnectionResult connection =
                SolidWorksConnectionService.Connect(selectVersion);
            // If the API is unavailable but the application process is already running, this waits
            // for it to finish starting instead of failing at once. Any other failure reason goes
            // straight to the check below.
            if (!connection.IsSuccessful &&
                connection.FailureReason == ralroto.Models.SolidWorks.SolidWorksConnectionFailureReason.ApiUnavailable &&
                SolidWorksConnectionService.IsApplicationRunning())
            {
                connection =
                    await SolidWorksConnectionService
                        .WaitForStartedApplicationAsync(cancellation);
            }

            cancellation.ThrowIfCancellationRequested();
            if (!connection.IsSuccessful)
            {
                throw new InvalidOperationException("[GRAPHOPEN-003] SolidWorks could not be connected: " +
                    connection.FailureReason + ".");
            }

            // The drawing open service takes a list of paths. Exactly one is passed, so Single
            // takes its only result. Only the status "failed" throws; any other status counts as
            // opened.
            Models.Drawings.DrawingOpenItemResult result =
                new SolidWorksDrawingOpenService().Open(connection.Application, new[] { path }).Single();
            if (result.Status == "failed")
            {
                throw new InvalidOperationException("[GRAPHOPEN-004] " + result.Message);
            }

            // The window is shown and activated only after the open has succeeded.
            SolidWorksConnectionService.ShowAndActivate(connection.Application);
            return true;
        }
    }
}
