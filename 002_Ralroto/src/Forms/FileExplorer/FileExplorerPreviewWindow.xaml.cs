/*
 * Shows a preview of one file: the initial bitmap appears at once, and when the load handler first
 * runs, the supplied asynchronous loader is called once and its result replaces that bitmap. The
 * close and unload handlers share `_loadCancellation` and `_isCancelled` with the running load.
 * Cancelling sets the latch and signals the token, so a late result and the final loading-state
 * update are both dropped. `SetLoading` and `ApplyLocalization` read the same `_isLoading` and
 * `_isUnavailable` flags, so the status text is recomputed whenever the loading state changes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ralroto.Forms.Common;

namespace ralroto.Forms.FileExplorer
{
    internal partial class FileExplorerPreviewWindow : DesktopWindow
    {
        private readonly string _path;
        private readonly Func<CancellationToken, Task<BitmapSource>> _loadPreview;
        private CancellationTokenSource _loadCancellation;
        /// <summary>
        /// Ensures the loader runs at most once, even if the load handler fires again.
        /// </summary>
        private bool _hasStartedLoading;
        private bool _isLoading;
        private bool _isUnavailable;
        /// <summary>
        /// One-way latch: once set, no new load starts and a finishing load leaves the UI alone.
        /// </summary>
        private bool _isCancelled;

        internal FileExplorerPreviewWindow(string path, BitmapSource initial, Func<CancellationToken, Task<BitmapSource>> loadPreview)
        {
            InitializeComponent();
            // A null path becomes an empty string, so the name and path fields always receive a
            // string.
            _path = path ?? "";
            _loadPreview = loadPreview;
            PreviewImage.Source = initial;
            FileNameText.Text = GetFileName(_path);
            FilePathText.Text = _path;
            ApplyLocalization();
        }

        public override void ApplyLocalization()
        {
            // Does nothing while the named elements are not yet created, so calls made before
            // InitializeComponent are harmless.
            if (PreviewImage == null) return;
            Title = FileExplorerText.Format("PreviewTitleFormat", "{0} — Preview", GetFileName(_path));
            CloseButton.Content = FileExplorerText.Get("Close", "Close");
            EmptyPreviewText.Text = FileExplorerText.Get("PreviewUnavailable", "Preview unavailable.");
            // Loading takes priority over unavailable; when neither applies, the status is blank.
            StatusText.Text = _isLoading
                ? FileExplorerText.Get("PreviewLoading", "Loading preview…")
                : _isUnavailable
                    ? FileExplorerText.Get("PreviewUnavailable", "Preview unavailable.")
                    : "";
        }

        private static string GetFileName(string path)
        {
            // When the path is rejected with ArgumentException, the whole path is shown as the
            // name instead.
            try { return Path.GetFileName(path) ?? ""; }
            catch (ArgumentException) { return path; }
        }

        private async void OnPreviewLoaded(object sender, RoutedEventArgs e)
        {
            if (_hasStartedLoading || _isCancelled) return;
            _hasStartedLoading = true;
            var cancellation = new CancellationTokenSource();
            _loadCancellation = cancellation;
            SetLoading(true);
            try
            {
                // A null loader counts as "no preview", so the window ends marked unavailable and
                // keeps the initial image.
                var preview = _loadPreview == null
                    ? null
                    : await _loadPreview.Invoke(cancellation.Token).ConfigureAwait(true);
                // A result arriving after close or cancel is discarded.
                if (_isCancelled || IsClosed || cancellation.IsCancellationRequested) return;
                _isUnavailable = preview == null;
                // A null result leaves the initial image in place rather than clearing it.
                if (preview != null) PreviewImage.Source = preview;
            }
            catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
            {
                // A replacement or closed window owns the visible state.
            }
            catch (Exception ex)
            {
                if (_isCancelled || IsClosed) return;
                // Private paths and thumbnail data are not traced.
                Trace.TraceWarning("[GRAPHPREV-001] The preview could not be loaded. " + ex.GetType().Name);
                _isUnavailable = true;
            }
            finally
            {
                // Clears the shared field only if it still refers to this load's source.
                if (ReferenceEquals(_loadCancellation, cancellation)) _loadCancellation = null;
                cancellation.Dispose();
                // Skipped once the window is closed or cancelled, so a gone window is not updated.
                if (!_isCancelled && !IsClosed) SetLoading(false);
            }
        }

        private void SetLoading(bool isLoading)
        {
            _isLoading = isLoading;
            LoadingIndicator.Visibility = isLoading ? Visibility.Visible : Visibility.Collapsed;
            // The empty message shows only when loading is done and no image exists at all, for
            // example when the initial bitmap was null and the loader returned null.
            EmptyPreviewText.Visibility = !isLoading && PreviewImage.Source == null ? Visibility.Visible : Visibility.Collapsed;
            ApplyLocalization();
        }

        private void CancelPreviewLoading()
        {
            // Closed and Unloaded can both fire, but the token is cancelled only on the first
            // call.
            if (_isCancelled) return;
            _isCancelled = true;
            _loadCancellation?.Cancel();
        }

        private void OnPreviewClosed(object sender, EventArgs e)
        {
            CancelPreviewLoading();
        }

        private void OnPreviewUnloaded(object sender, RoutedEventArgs e)
        {
            CancelPreviewLoading();
        }

        private void ClosePreview(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CloseOnEscape(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape) return;
            // Marking the key handled stops Escape from reaching other handlers.
            e.Handled = true;
            Close();
        }
    }
}
