/*
 * Loads thumbnails for the graph cards currently in view, keeps the row-height slider and its
 * saved setting in step, and opens file previews and documents from graph requests. Layout, scroll
 * and load events only restart an 80 ms timer. Its tick maps the scroll viewport into graph
 * coordinates and starts one async load for each visible path that has no thumbnail and no request
 * already running. Each request keeps the cancellation token that was current when it started, so
 * cancelling and replacing the source makes older results be dropped. The pending map stays
 * correct because a finished request removes only its own entry. InitializeGraphThumbnails must
 * run before any scheduling takes effect, and StopGraphThumbnails removes the subscriptions and
 * disposes the shared services and sources.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ralroto.Forms.Dialogs;
using ralroto.Models.FileExplorer;
using ralroto.Services.FileExplorer;
using ralroto.Services.Windows;

namespace ralroto.Forms.FileExplorer
{
    public partial class FileExplorerView
    {
        private void InitializeGraphThumbnails()
        {
            // Clamps the saved height into the slider range before use; with a range of 20 to 120,
            // a saved 150 becomes 120 and a saved 5 becomes 20.
            RowHeightSlider.Value = Math.Max(RowHeightSlider.Minimum,
                Math.Min(RowHeightSlider.Maximum, Properties.Settings.Default.FileExplorerRowHeight));
            Graph.SetRowHeight(RowHeightSlider.Value);
            // Background priority lets input and rendering run before the thumbnail pass.
            _thumbnailRefreshTimer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(80)
            };
            _thumbnailRefreshTimer.Tick += LoadVisibleThumbnails;
            _rowHeightSaveTimer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(400)
            };
            _rowHeightSaveTimer.Tick += SaveGraphRowHeight;
            Graph.LayoutChanged += ScheduleGraphThumbnails;
            Graph.PreviewRequested += OpenFilePreview;
            Graph.DocumentOpenRequested += OpenInSolidWorks;
            GraphScroll.ScrollChanged += ScheduleGraphThumbnails;
            // The first pass is scheduled on Loaded because ScheduleGraphThumbnails ignores calls
            // while the control is not loaded.
            Loaded += ScheduleGraphThumbnails;
            // Unloading only pauses the work and keeps the subscriptions, so a later Loaded starts
            // thumbnails again.
            Unloaded += PauseGraphThumbnails;
            _isThumbnailsInitialized = true;
        }

        private void StopGraphThumbnails()
        {
            // A save that is still waiting is flushed first, so the last slider value is not lost
            // when the timer stops.
            if (_rowHeightSaveTimer?.IsEnabled == true)
            {
                SaveGraphRowHeight(this, EventArgs.Empty);
            }

            _rowHeightSaveTimer?.Stop();
            _thumbnailRefreshTimer?.Stop();
            // Both sources are cancelled before they are disposed below, so running loads and an
            // open request see cancellation instead of a disposed source.
            _thumbnailCancellation.Cancel();
            _documentOpenCancellation.Cancel();
            _previewWindow?.Close();
            Graph.LayoutChanged -= ScheduleGraphThumbnails;
            Graph.PreviewRequested -= OpenFilePreview;
            Graph.DocumentOpenRequested -= OpenInSolidWorks;
            GraphScroll.ScrollChanged -= ScheduleGraphThumbnails;
            Loaded -= ScheduleGraphThumbnails;
            Unloaded -= PauseGraphThumbnails;
            _thumbnails.Dispose();
            _thumbnailCancellation.Dispose();
            _documentOpenCancellation.Dispose();
        }

        /// <summary>
        /// Stops the refresh timer, cancels running loads and closes the preview, but keeps every
        /// subscription so the view can resume.
        /// </summary>
        private void PauseGraphThumbnails(object? sender, RoutedEventArgs e)
        {
            _thumbnailRefreshTimer!.Stop();
            CancelThumbnailRequests();
            _previewWindow?.Close();
        }

        /// <summary>
        /// Drops the cancelled requests and the cached images, then schedules a fresh pass for
        /// whatever is now visible.
        /// </summary>
        private void ResetGraphThumbnails()
        {
            CancelThumbnailRequests();
            Graph.ClearThumbnails();
            ScheduleGraphThumbnails(this, EventArgs.Empty);
        }

        /// <summary>
        /// Swaps in a new source so new requests get a live token while old ones keep the cancelled
        /// token and discard their results. Clearing the pending map lets the same paths be
        /// requested again at once.
        /// </summary>
        private void CancelThumbnailRequests()
        {
            _thumbnailCancellation.Cancel();
            _thumbnailCancellation.Dispose();
            _thumbnailCancellation = new CancellationTokenSource();
            _pendingThumbnails.Clear();
        }

        /// <summary>
        /// Restarting the timer debounces bursts: twenty scroll events within 80 ms give one load
        /// pass 80 ms after the last event.
        /// </summary>
        private void ScheduleGraphThumbnails(object? sender, EventArgs e)
        {
            if (_isDisposed || !_isThumbnailsInitialized || !IsLoaded)
            {
                return;
            }

            Graph.InvalidateVisual();
            _thumbnailRefreshTimer!.Stop();
            _thumbnailRefreshTimer.Start();
        }

        private void LoadVisibleThumbnails(object? sender, EventArgs e)
        {
            // Stopping first makes each scheduling produce exactly one pass.
            _thumbnailRefreshTimer!.Stop();
            if (_isDisposed || !IsLoaded)
            {
                return;
            }

            FrameworkElement viewport = FileGraphViewportTransform.GetViewport(GraphScroll);
            // A viewport with no size yet, as before the first layout, has nothing visible to
            // load.
            if (viewport.ActualWidth <= 0 || viewport.ActualHeight <= 0)
            {
                return;
            }

            // Translating the viewport's two corners into Graph coordinates gives the visible area
            // in graph space, so scroll offsets and zoom are already accounted for.
            Rect visibleBounds = new Rect(
                viewport.TranslatePoint(new Point(), Graph),
                viewport.TranslatePoint(new Point(viewport.ActualWidth, viewport.ActualHeight), Graph));
            // Adds a 40-unit margin on each side so cards just off screen load early; an 800×600
            // area becomes 880×680.
            visibleBounds.Inflate(40, 40);
            foreach (string path in Graph.GetThumbnailPaths(visibleBounds))
            {
                if (!Graph.HasThumbnail(path) && !_pendingThumbnails.ContainsKey(path))
                {
                    // The token is captured now so the completed request can later be matched to
                    // its own pending entry.
                    CancellationToken token = _thumbnailCancellation.Token;
                    _pendingThumbnails[path] = token;
                    // The task is not awaited; LoadGraphThumbnailAsync handles its own errors and
                    // cleanup.
                    _ = LoadGraphThumbnailAsync(path, token);
                }
            }
        }

        private async System.Threading.Tasks.Task LoadGraphThumbnailAsync(string path, System.Threading.CancellationToken token)
        {
            try
            {
                BitmapSource? thumbnail = await _thumbnails.GetThumbnailAsync(path, token);
                // A result that arrives after disposal or after its token was cancelled is
                // discarded.
                if (!_isDisposed && !token.IsCancellationRequested)
                {
                    Graph.SetThumbnail(path, thumbnail);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
                if (!_isDisposed && !token.IsCancellationRequested)
                {
                    // On failure a null thumbnail is stored for the path, unless the request was
                    // already cancelled.
                    Graph.SetThumbnail(path, null);
                }
            }
            finally
            {
                // After a reset, a newer request for the same path may own the entry; comparing
                // tokens keeps this older request from removing it.
                if (_pendingThumbnails.TryGetValue(path, out CancellationToken pendingToken) && pendingToken == token)
                {
                    _pendingThumbnails.Remove(path);
                }
            }
        }

        /// <summary>
        /// The flag and the null check cover ValueChanged events raised while the slider is set up,
        /// before Graph or the timers are ready.
        /// </summary>
        private void UpdateGraphRowHeight(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_isDisposed || !_isThumbnailsInitialized || Graph == null)
            {
                return;
            }

            // The graph changes at once, while saving waits for 400 ms without further slider
            // movement.
            Graph.SetRowHeight(e.NewValue);
            _rowHeightSaveTimer!.Stop();
            _rowHeightSaveTimer.Start();
        }

        /// <summary>
        /// Runs from the save timer or from the flush in StopGraphThumbnails. The value is
        /// truncated to an int, so 37.8 is stored as 37.
        /// </summary>
        private void SaveGraphRowHeight(object? sender, EventArgs e)
        {
            _rowHeightSaveTimer!.Stop();
            try
            {
                DialogSettingsService.SetValue(nameof(Properties.Settings.FileExplorerRowHeight),
                    (int)RowHeightSlider.Value);
            }
            catch (Exception ex)
            {
                // During Dispose the flag is already set, so a failed final save shows no dialog.
                if (!_isDisposed)
                {
                    ShowFailure("FEXSET-002", FileExplorerText.Get(
                        "RowHeightSaveFailed",
                        "The row height could not be saved."), ex);
                }
            }
        }

        /// <summary>
        /// Only one preview window is kept; each new request closes the previous one, and nothing
        /// opens when the control has no host window.
        /// </summary>
        private void OpenFilePreview(object? sender, FileGraphPreviewEventArgs e)
        {
            if (_isDisposed)
            {
                return;
            }

            Window? owner = Window.GetWindow(this);
            if (owner == null)
            {
                return;
            }

            _previewWindow?.Close();
            // The window gets the card's current image together with a loader that fetches the
            // larger preview through the thumbnail service when the window asks for it.
            var window = new FileExplorerPreviewWindow(e.Path, e.Image,
                token => _thumbnails.GetPreviewAsync(e.Path, token))
            {
                Owner = owner
            };
            _previewWindow = window;
            // The field is cleared only if it still refers to this window, so an older window
            // closing later does not forget a newer one.
            window.Closed += (closedWindow, args) =>
            {
                if (ReferenceEquals(_previewWindow, window))
                {
                    _previewWindow = null;
                }
            };
            window.Show();
        }

        private async void OpenInSolidWorks(object? sender, EventArgs e)
        {
            // A second request is ignored while an open is running, while the view is busy, or
            // after disposal.
            if (_isBusy || _isOpeningDocument || _isDisposed)
            {
                return;
            }

            string path = Graph.ContextItemPath;
            if (!FileExplorerDocumentOpenService.CanOpen(_snapshot, path))
            {
                return;
            }

            _isOpeningDocument = true;
            OpenInSolidWorksMenu.IsEnabled = false;
            try
            {
                // The version-selection callback may show a dialog. The shared token is cancelled
                // by StopGraphThumbnails, which ends an open that is still running.
                await _documentOpener.OpenAsync(_snapshot!, path, SelectSolidWorksVersion,
                    _documentOpenCancellation.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                if (!_isDisposed)
                {
                    ShowFailure("GRAPHVIEW-007", FileExplorerText.Get("OpenInSolidWorksFailed", "The document could not be opened in SolidWorks."), ex);
                }
            }
            finally
            {
                // Only the flag is reset here; UpdateContextMenu enables the menu item again the
                // next time the menu opens.
                _isOpeningDocument = false;
            }
        }
    }
}
