/*
 * A WPF control that scans a folder for document dependencies and shows them as a graph, with an
 * inspector panel, file actions and zoom and pan navigation. ChooseFolder, Refresh, F5, deletion
 * and window activation all lead to ScanFolderAsync. There, the first inventory report installs a
 * snapshot, later per-file reports are queued and applied in batches every 100 ms to that same
 * snapshot through the _scanFiles index, and the scanner's final snapshot replaces it. _isBusy
 * allows one scan or deletion at a time and disables the file actions, and _isDisposed is checked
 * again after awaits. Dispose cancels the scan and undoes the navigation, thumbnail, filter,
 * localization and owner subscriptions.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using ralroto.Forms.Dialogs;
using ralroto.Models.FileExplorer;
using ralroto.Models.Files;
using ralroto.Services;
using ralroto.Services.FileExplorer;
using ralroto.Services.Localization;
using ralroto.Services.Windows;
using ralroto.Properties;

namespace ralroto.Forms.FileExplorer
{
    using Settings = ralroto.Properties.Settings;
    public partial class FileExplorerView : UserControl, IDisposable, ILocalizableWindow
    {
        /// <summary>
        /// The scanner is either passed in or created with SelectSolidWorksVersion as its callback.
        /// </summary>
        private readonly FileDependencyScanService _scanner;
        private readonly FileExplorerFileService _files = new FileExplorerFileService();
        /// <summary>
        /// Null until the first inventory arrives; scan progress then changes this object in place
        /// until the final snapshot replaces it.
        /// </summary>
        private FileGraphSnapshot? _snapshot;
        /// <summary>
        /// Set only while a scan runs. Progress callbacks compare their own source with it by
        /// reference to drop reports from an older scan.
        /// </summary>
        private CancellationTokenSource? _scanCancellation;
        private Window? _owner;
        private bool _isBusy;
        private bool _isDisposed;
        private bool _isChildAlignmentInitialized;
        /// <summary>
        /// Case-insensitive index of the current snapshot's files by path, rebuilt by SetSnapshot
        /// and used to apply progress to the snapshot's own file objects.
        /// </summary>
        private Dictionary<string, FileGraphFile> _scanFiles;
        private DispatcherTimer? _scanRenderTimer;
        /// <summary>
        /// Progress reports waiting for the next render tick; filled and drained on the UI thread.
        /// </summary>
        private readonly Queue<FileGraphScanProgress> _pendingProgress = new Queue<FileGraphScanProgress>();
        /// <summary>
        /// True from the start of a scan until the scanner returns or is stopped; reports arriving
        /// outside that window are ignored.
        /// </summary>
        private bool _acceptScanProgress;
        private bool _isLocalizationInitialized;
        private bool _isGraphPanning;
        private bool _isGraphNavigationInitialized;
        private Point _previousGraphPanPoint;
        /// <summary>
        /// Holds the pointer position only during a Ctrl+wheel zoom, so UpdateGraphZoom zooms at
        /// the pointer instead of its default anchor.
        /// </summary>
        private Point? _wheelZoomAnchor;
        private Cursor? _previousGraphPanCursor;
        private readonly FileExplorerThumbnailService _thumbnails = new FileExplorerThumbnailService();
        private readonly FileExplorerDocumentOpenService _documentOpener = new FileExplorerDocumentOpenService();
        /// <summary>
        /// Thumbnail requests in flight, keyed case-insensitively, with the token each request
        /// started with.
        /// </summary>
        private readonly Dictionary<string, CancellationToken> _pendingThumbnails = new Dictionary<string, CancellationToken>(StringComparer.OrdinalIgnoreCase);
        private DispatcherTimer? _thumbnailRefreshTimer;
        private DispatcherTimer? _rowHeightSaveTimer;
        /// <summary>
        /// Not readonly because CancelThumbnailRequests replaces it with a new source.
        /// </summary>
        private CancellationTokenSource _thumbnailCancellation = new CancellationTokenSource();
        private readonly CancellationTokenSource _documentOpenCancellation = new CancellationTokenSource();
        private FileExplorerPreviewWindow? _previewWindow;
        private bool _isThumbnailsInitialized;
        private bool _isOpeningDocument;

        public FileExplorerView() : this(null)
        {
        }

        /// <summary>
        /// InitializeComponent must come first because every later step uses named elements.
        /// Localization is applied last, once the graph, slider and alignment state it reads are
        /// set up.
        /// </summary>
        internal FileExplorerView(FileDependencyScanService? scanner)
        {
            InitializeComponent();
            InitializeGraphNavigation();
            InitializeGraphThumbnails();
            InitializeChildAlignment();
            Graph.VisibilityFilterChanged += UpdateHiddenItems;
            _scanner = scanner ?? new FileDependencyScanService(SelectSolidWorksVersion);
            InitializeLocalization();
        }

        private void InitializeChildAlignment()
        {
            // A saved value that is not a defined alignment, such as 7, falls back to index 0.
            int savedAlignment = Settings.Default.FileExplorerChildAlignment;
            ChildAlignmentSelector.SelectedIndex = Enum.IsDefined(typeof(FileGraphChildAlignment), savedAlignment)
                ? savedAlignment
                : 0;
            Graph.SetChildAlignment((FileGraphChildAlignment)ChildAlignmentSelector.SelectedIndex);
            // The flag is set only after the initial selection, so the SelectionChanged raised by
            // setting SelectedIndex is ignored and not saved again.
            _isChildAlignmentInitialized = true;
        }

        private void UpdateChildAlignment(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, which is not a valid alignment.
            if (_isDisposed || !_isChildAlignmentInitialized || ChildAlignmentSelector.SelectedIndex < 0)
            {
                return;
            }

            // The layout changes before the save, so it applies even if saving fails.
            Graph.SetChildAlignment((FileGraphChildAlignment)ChildAlignmentSelector.SelectedIndex);
            try
            {
                DialogSettingsService.SetValue(nameof(Settings.FileExplorerChildAlignment),
                    ChildAlignmentSelector.SelectedIndex);
            }
            catch (Exception ex)
            {
                ShowFailure("FEXSET-003", FileExplorerText.Get(
                    "ChildAlignmentSaveFailed",
                    "The subfolder alignment could not be saved."), ex);
            }
        }

        /// <summary>
        /// Rebuilds the inspector from the graph selection and the snapshot. It runs after
        /// selection changes, new snapshots, progress batches, visibility filter changes and
        /// language changes.
        /// </summary>
        private void ShowSelection(object sender, EventArgs e)
        {
            var selected = new HashSet<string>(Graph.SelectedPaths, StringComparer.OrdinalIgnoreCase);
            FileActions.IsEnabled = !_isBusy && selected.Count > 0;
            UnlinkedExplanationPanel.Visibility = Visibility.Collapsed;
            if (_snapshot == null || selected.Count == 0)
            {
                SelectionTitle.Text = FileExplorerText.Get("SelectionEmptyTitle", "Follow the connections");
                SelectionPath.Text = FileExplorerText.Get("SelectionEmptyDescription",
                    "Select a file to inspect its links. Use Ctrl+click to select several files.");
                SelectionStatus.Text = string.Empty;
                // The dash is the same placeholder GetLinkLabels returns for an empty list.
                IncomingLinks.Text = OutgoingLinks.Text = "—";
                return;
            }

            // Selected paths not found in the snapshot are dropped, and the files stay in snapshot
            // order.
            var files = _snapshot.Files.Where(file => selected.Contains(file.Path)).ToList();
            // The explanation shows only when every selected file has no links.
            UnlinkedExplanationPanel.Visibility = files.Count > 0 && files.All(file => file.HasNoLinks)
                ? Visibility.Visible
                : Visibility.Collapsed;
            SelectionTitle.Text = files.Count == 1 ? Path.GetFileName(files[0].Path)
                : FileExplorerText.Format("SelectedCountFormat", "Selected files: {0}", files.Count);
            SelectionPath.Text = files.Count == 1 ? files[0].Path : string.Join("\n", files.Select(file => Path.GetFileName(file.Path)));
            SelectionStatus.Text = GetSelectionStatus(files);
            // Incoming lists the sources of every link that targets any selected file, so links
            // between two selected files appear in both lists.
            IncomingLinks.Text = GetLinkLabels(
                _snapshot.Links.Where(link => selected.Contains(link.TargetPath)).Select(link => link.SourcePath));
            // Each outgoing target gets an outside-folder mark and a missing mark where they
            // apply, so the same path with different marks is listed more than once.
            OutgoingLinks.Text = GetLinkLabels(
                _snapshot.Links.Where(link => selected.Contains(link.SourcePath)).Select(link => link.TargetPath + (link.IsExternal ? "  ↗ " +
                    FileExplorerText.Get("ExternalCountLabel", "outside folder") : string.Empty) + (link.IsMissing ? "  " +
                        FileExplorerText.Get("MissingSuffix", "[missing]") : string.Empty)));
        }

        /// <summary>
        /// With several files the counts are summed: files with 2 and 3 incoming links give
        /// "Incoming: 5". A single file is checked in order for a reference error, unread
        /// references, no links, and otherwise its counts.
        /// </summary>
        private string GetSelectionStatus(List<FileGraphFile> files)
        {
            if (files.Count != 1)
            {
                return FileExplorerText.Format("ConnectionCountsFormat", "Incoming: {0} · Outgoing: {1}",
                    files.Sum(item => item.IncomingCount),
                    files.Sum(item => item.OutgoingCount));
            }

            FileGraphFile file = files[0];
            if (!string.IsNullOrEmpty(file.ReferenceError))
            {
                return FileExplorerText.Get("UnverifiedConnections", "Connections unverified.") + " " +
                    FileExplorerText.GetDiagnosticSummary(file.ReferenceError);
            }

            if (!file.ReferencesRead)
            {
                if (file.ReadState == FileGraphReadState.Reading)
                {
                    return FileExplorerText.Get("ReadingReferences", "Reading references…");
                }

                // A file not yet read is either waiting for the running scan or was left unread by
                // a scan that stopped.
                return _snapshot!.IsScanning
                    ? FileExplorerText.Get("WaitingToReadReferences", "Waiting to read references")
                    : FileExplorerText.Get("ReferencesPending", "References not analyzed");
            }

            if (file.HasNoLinks)
            {
                if (_snapshot!.IsScanning)
                {
                    return FileExplorerText.Get("NoKnownLinksScanning", "No known links / scan in progress");
                }

                return _snapshot.IsComplete
                    ? FileExplorerText.Get("NoLinksFound", "No links found in this scan.")
                    : FileExplorerText.Get("NoKnownLinksIncomplete", "No known links · Scan incomplete.");
            }

            return FileExplorerText.Format("ConnectionCountsFormat", "Incoming: {0} · Outgoing: {1}",
                file.IncomingCount, file.OutgoingCount);
        }

        private static string GetLinkLabels(IEnumerable<string> paths)
        {
            // Duplicates are removed ignoring case, and entries are separated by a blank line; an
            // empty sequence gives the dash placeholder.
            string joined = string.Join("\n\n", paths.Distinct(StringComparer.OrdinalIgnoreCase));
            return joined.Length == 0 ? "—" : joined;
        }

        private void FilterGraph(object sender, RoutedEventArgs e)
        {
            // The null-conditional call skips the filter if Graph is not set.
            Graph?.SetUnlinkedOnly(UnlinkedOnly.IsChecked == true);
        }

        private void FilterSolidWorksFiles(object sender, RoutedEventArgs e)
        {
            Graph?.SetSolidWorksOnly(SolidWorksOnly.IsChecked == true);
        }

        private void ExpandFolders(object sender, RoutedEventArgs e)
        {
            Graph.ExpandAll();
        }

        private void CollapseFolders(object sender, RoutedEventArgs e)
        {
            Graph.CollapseAll();
        }

        private void ExpandSubfolderBranches(object sender, RoutedEventArgs e)
        {
            Graph.SetAllSubfoldersCollapsed(collapsed: false);
        }

        private void CollapseSubfolderBranches(object sender, RoutedEventArgs e)
        {
            Graph.SetAllSubfoldersCollapsed(collapsed: true);
        }

        private void ExpandContextSubfolders(object sender, RoutedEventArgs e)
        {
            Graph.SetContextSubfoldersCollapsed(collapsed: false);
        }

        private void CollapseContextSubfolders(object sender, RoutedEventArgs e)
        {
            Graph.SetContextSubfoldersCollapsed(collapsed: true);
        }

        private void ResetFolderPositions(object sender, RoutedEventArgs e)
        {
            // Scrolling back to the origin makes the restored layout start in view.
            Graph.ResetFolderPositions();
            GraphScroll.ScrollToHorizontalOffset(0);
            GraphScroll.ScrollToVerticalOffset(0);
        }


        private void HideContextItem(object sender, RoutedEventArgs e)
        {
            Graph.HideContextItem();
        }

        private void HideContextExtension(object sender, RoutedEventArgs e)
        {
            Graph.HideContextExtension();
        }

        private void ShowHiddenItems(object sender, RoutedEventArgs e)
        {
            Graph.ShowAllHidden();
        }

        private void UpdateHiddenItems(object? sender, EventArgs e)
        {
            // The inspector is refreshed too, because hiding items can change what is selected and
            // shown.
            UpdateHiddenItemsLocalization(Graph.HiddenItemCount);
            ShowSelection(sender!, e);
        }

        private void CopyFiles(object sender, RoutedEventArgs e)
        {
            SetClipboardFiles(false);
        }

        private void CutFiles(object sender, RoutedEventArgs e)
        {
            SetClipboardFiles(true);
        }

        /// <summary>
        /// Cut marks the selected paths in the graph, while copy clears any cut markers; nothing
        /// happens while busy or with no selection.
        /// </summary>
        private void SetClipboardFiles(bool isCut)
        {
            if (_isBusy || Graph.SelectedPaths.Count == 0)
            {
                return;
            }

            try
            {
                _files.SetClipboardFiles(_snapshot!, Graph.SelectedPaths, isCut);
                Graph.SetCutPaths(isCut ? Graph.SelectedPaths : Array.Empty<string>());
                StatusText.Text = isCut
                    ? FileExplorerText.Format("ClipboardMoveReadyFormat", "Files ready to move: {0}. Paste in Windows Explorer to finish.", Graph.SelectedPaths.Count)
                    : FileExplorerText.Format("ClipboardCopyReadyFormat", "Files copied: {0}. Paste in Windows Explorer.", Graph.SelectedPaths.Count);
            }
            catch (Exception ex)
            {
                ShowFailure("GRAPHVIEW-002", FileExplorerText.Get("ClipboardFailed", "The files could not be placed on the clipboard."), ex);
            }
        }

        /// <summary>
        /// Keeps the graph's cut markers in step with the clipboard. If the clipboard has no
        /// "Preferred DropEffect" stream, the stream is shorter than 4 bytes, or its first int is
        /// not 2, every marker is cleared. Otherwise the clipboard's file-drop list becomes the
        /// marked set.
        /// </summary>
        private void ClearObsoleteCutMarkers()
        {
            try
            {
                IDataObject? data = Clipboard.GetDataObject();
                if (data?.GetData("Preferred DropEffect") is not MemoryStream effect || effect.Length < sizeof(int) ||
                    BitConverter.ToInt32(effect.ToArray(), 0) != 2)
                {
                    Graph.SetCutPaths(Array.Empty<string>());
                    return;
                }

                Graph.SetCutPaths(data.GetData(DataFormats.FileDrop) as string[] ?? Array.Empty<string>());
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
                Graph.SetCutPaths(Array.Empty<string>());
            }
        }

        /// <summary>
        /// Paths are validated against the snapshot and confirmed before anything is deleted.
        /// Deletion runs on the thread pool, per-file failures are listed in one dialog, and the
        /// folder is scanned again.
        /// </summary>
        private async void DeleteFiles(object sender, RoutedEventArgs e)
        {
            if (_isBusy || Graph.SelectedPaths.Count == 0)
            {
                return;
            }

            try
            {
                List<string> paths = _files.GetValidatedPaths(_snapshot!, Graph.SelectedPaths);
                if (!ConfirmDeletion(paths))
                {
                    return;
                }

                SetBusy(true);
                List<FileSystemItemResult> results = await Task.Run(() => _files.DeleteFiles(_snapshot!, paths));
                // After the await the control may have been disposed while deletion ran; nothing
                // more is done then.
                if (_isDisposed)
                {
                    return;
                }

                var failures = results.Where(result => !result.IsCompleted).ToList();
                if (failures.Count > 0)
                {
                    ShowFailure("GRAPHVIEW-003", FileExplorerText.Get("DeleteFailed", "The selected files could not be deleted.") +
                        Environment.NewLine + string.Join("\n", failures.Select(result => Path.GetFileName(result.Path) + ": " + result.ErrorMessage)));
                }

                // Busy must be cleared before ScanFolderAsync, which returns at once while _isBusy
                // is set.
                SetBusy(false);
                await ScanFolderAsync(_snapshot!.RootPath);
            }
            catch (Exception ex)
            {
                if (!_isDisposed)
                {
                    ShowFailure("GRAPHVIEW-004", FileExplorerText.Get("DeleteFailed", "The selected files could not be deleted."), ex);
                }
            }
            finally
            {
                // The finally also clears busy when the user declines the dialog or an exception
                // is thrown.
                if (!_isDisposed)
                {
                    SetBusy(false);
                }
            }
        }

        /// <summary>
        /// otherFiles counts distinct sources outside the deletion that link to a deleted file. If
        /// selected C is referenced by A, B and selected D, the count is 2, because D is being
        /// deleted too.
        /// </summary>
        private bool ConfirmDeletion(List<string> paths)
        {
            var selected = new HashSet<string>(paths, StringComparer.OrdinalIgnoreCase);
            int otherFiles = _snapshot!.Links
                .Where(link => selected.Contains(link.TargetPath) && !selected.Contains(link.SourcePath))
                .Select(link => link.SourcePath)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Count();
            // Only the first 8 names are listed; with 11 paths a line "… and 3 more" follows.
            string message = FileExplorerText.Format("DeleteQuestionFormat", "Move the selected files to the Recycle Bin? Files: {0}.", paths.Count) + "\n\n" +
                string.Join("\n", paths.Take(8).Select(Path.GetFileName));
            if (paths.Count > 8)
            {
                message += "\n" + FileExplorerText.Format("MoreFilesFormat", "… and {0} more", paths.Count - 8);
            }

            if (otherFiles > 0)
            {
                message += "\n\n" + FileExplorerText.Format("DeleteDependencyWarningFormat", "Other documents in this folder reference these files: {0}. Their references will break.", otherFiles);
            }

            if (!_snapshot!.IsComplete)
            {
                message += "\n\n" + FileExplorerText.Get("DeleteIncompleteWarning", "The scan is incomplete. Some references are unknown.");
            }

            message += "\n\n" + FileExplorerText.Get("DeleteExternalWarning", "Documents outside this folder may also reference them.");

            // No is the default button, so pressing Enter does not delete.
            return MessageBox.Show(Window.GetWindow(this), message, FileExplorerText.Get("DeleteTitle", "Move files to Recycle Bin"),
                MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        private void ShowInExplorer(object sender, RoutedEventArgs e)
        {
            // Windows Explorer can show only one file, so exactly one selection is required.
            if (_isBusy || Graph.SelectedPaths.Count != 1)
            {
                return;
            }

            try
            {
                _files.ShowFileInExplorer(_snapshot!, Graph.SelectedPaths[0]);
            }
            catch (Exception ex)
            {
                ShowFailure("GRAPHVIEW-005", FileExplorerText.Get("ShowInExplorerFailed", "Windows Explorer could not show this file."), ex);
            }
        }

        /// <summary>
        /// Recomputes every menu item's enabled state and labels when the context menu opens, using
        /// the graph's current context item.
        /// </summary>
        private void UpdateContextMenu(object sender, RoutedEventArgs e)
        {
            UpdateSubfolderContextMenu();
            bool hasFiles = !_isBusy && Graph.SelectedPaths.Count > 0;
            CopyMenu.IsEnabled = CutMenu.IsEnabled = DeleteMenu.IsEnabled = hasFiles;
            ShowInExplorerMenu.IsEnabled = hasFiles && Graph.SelectedPaths.Count == 1;
            HideMenu.IsEnabled = Graph.CanHideContextItem;
            HideItemMenu.IsEnabled = Graph.CanHideContextItem;
            HideExtensionMenu.IsEnabled = Graph.CanHideContextExtension;
            UpdateHideMenuLocalization();
            OpenInSolidWorksMenu.IsEnabled = !_isBusy && !_isOpeningDocument &&
                FileExplorerDocumentOpenService.CanOpen(_snapshot, Graph.ContextItemPath);
        }

        private void UpdateSubfolderContextMenu()
        {
            // Subfolder commands are shown only when the context item has subfolders, and only the
            // command that would change their state is enabled.
            Visibility visibility = Graph.HasContextSubfolders
                ? Visibility.Visible
                : Visibility.Collapsed;
            ExpandSubfoldersMenu.Visibility = CollapseSubfoldersMenu.Visibility =
                SubfolderMenuSeparator.Visibility = visibility;
            ExpandSubfoldersMenu.IsEnabled = Graph.AreContextSubfoldersCollapsed;
            CollapseSubfoldersMenu.IsEnabled = !Graph.AreContextSubfoldersCollapsed;
        }

        /// <summary>
        /// Keys coming from text or password boxes are left alone so Ctrl+C, Ctrl+X and Delete keep
        /// working there. HasFlag also accepts extra modifiers, so Ctrl+Shift+C copies as well.
        /// </summary>
        private void HandleFileShortcut(object sender, KeyEventArgs e)
        {
            if (_isBusy || e.OriginalSource is TextBoxBase or PasswordBox)
            {
                return;
            }

            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.C)
            {
                CopyFiles(sender, e);
            }
            else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.X)
            {
                CutFiles(sender, e);
            }
            else if (e.Key == Key.Delete)
            {
                DeleteFiles(sender, e);
            }
            else if (e.Key == Key.F5)
            {
                RefreshGraph(sender, e);
            }
            else
            {
                return;
            }

            // Only the four handled shortcuts are marked handled; other keys return above and pass
            // through.
            e.Handled = true;
        }

        /// <summary>
        /// Moves the Activated subscription to whichever window now hosts the control; the same
        /// window again changes nothing, so the handler is never attached twice.
        /// </summary>
        private void SubscribeToOwner(object sender, RoutedEventArgs e)
        {
            Window? owner = Window.GetWindow(this);
            if (ReferenceEquals(_owner, owner))
            {
                return;
            }

            if (_owner != null)
            {
                _owner.Activated -= RefreshOnActivation;
            }

            _owner = owner;
            if (_owner != null)
            {
                _owner.Activated += RefreshOnActivation;
            }
        }

        /// <summary>
        /// Each activation of the owning window checks whether scanned files disappeared.
        /// </summary>
        private async void RefreshOnActivation(object? sender, EventArgs e)
        {
            await RefreshIfChangedAsync();
        }

        /// <summary>
        /// The status line gets the short description and the dialog gets it with the exception
        /// message appended.
        /// </summary>
        private void ShowFailure(string code, string description, Exception? exception = null)
        {
            StatusText.Text = description;
            string diagnosticText = exception == null
                ? description
                : description + Environment.NewLine + exception.Message;
            using var dialog = new ErrorDetailsDialog(code, diagnosticText);
            WpfWindowService.ShowDialog(dialog, Window.GetWindow(this));
        }

        /// <summary>
        /// Repeat calls do nothing. The flag is set first so async continuations still running see
        /// it and stop, then the scan is cancelled and each subscription is removed.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            CancelScanning();
            _scanRenderTimer?.Stop();
            StopGraphNavigation();
            StopGraphThumbnails();
            Graph.VisibilityFilterChanged -= UpdateHiddenItems;
            ReleaseLocalization();
            if (_owner != null)
            {
                _owner.Activated -= RefreshOnActivation;
            }
        }

        /// <summary>
        /// The picker opens at the current root, or else at the last saved folder. An empty result
        /// means the user cancelled.
        /// </summary>
        private async void ChooseFolder(object sender, RoutedEventArgs e)
        {
            if (_isBusy)
            {
                return;
            }

            try
            {
                Window? owner = Window.GetWindow(this);
                string folderPath = new NativeFolderPickerService().SelectFolder(
                    new System.Windows.Interop.WindowInteropHelper(owner!).EnsureHandle(),
                    FileExplorerText.Get("ChooseFolderTitle", "Choose a folder"),
                    _snapshot?.RootPath ?? Settings.Default.FileExplorerLastFolder,
                    FileExplorerText.Get("ChooseFolderButton", "Choose folder"));
                if (folderPath.Length > 0)
                {
                    // The folder is saved before scanning, so a failed scan still remembers the
                    // choice.
                    SaveLastSelectedFolder(folderPath);
                    await ScanFolderAsync(folderPath);
                }
            }
            catch (Exception ex)
            {
                ShowFailure("GRAPHVIEW-006", FileExplorerText.Get("FolderDialogFailed", "The folder selection dialog could not be opened."), ex);
            }
        }

        private void SaveLastSelectedFolder(string path)
        {
            try
            {
                DialogSettingsService.SetValue(nameof(Settings.FileExplorerLastFolder), path);
            }
            catch (Exception ex)
            {
                ShowFailure("FEXSET-001", FileExplorerText.Get(
                    "LastFolderSaveFailed",
                    "The last selected folder could not be saved."), ex);
            }
        }

        /// <summary>
        /// Does nothing before the first scan, because there is no root to scan again.
        /// </summary>
        private async void RefreshGraph(object sender, RoutedEventArgs e)
        {
            if (_snapshot != null)
            {
                await ScanFolderAsync(_snapshot.RootPath);
            }
        }

        /// <summary>
        /// Passed to the scanner and the document opener, which may call it from another thread.
        /// Dispatcher.Invoke runs the dialog on the UI thread and blocks the caller until it
        /// closes. Declining the dialog cancels the scan and throws OperationCanceledException to
        /// the caller.
        /// </summary>
        private void SelectSolidWorksVersion()
        {
            Dispatcher.Invoke(() =>
            {
                // After disposal or a cancelled scan, no dialog opens and the caller gets the
                // cancellation.
                if (_isDisposed || (_scanCancellation?.IsCancellationRequested ?? false))
                {
                    throw new OperationCanceledException();
                }

                using var dialog = new SelectSolidWorksVersion();
                if (WpfWindowService.ShowDialog(dialog, Window.GetWindow(this)) != true)
                {
                    CancelScanning();
                    throw new OperationCanceledException();
                }
            });
        }

        private async Task ScanFolderAsync(string rootPath)
        {
            if (_isBusy || _isDisposed)
            {
                return;
            }

            // The local source identifies this scan in progress callbacks, even after
            // _scanCancellation changes.
            var cancellation = new CancellationTokenSource();
            _scanCancellation = cancellation;
            _acceptScanProgress = true;
            SetBusy(true);
            StartProgressRendering();
            StatusText.Text = FileExplorerText.Get("ScanningFiles", "Scanning files from the top level down…");

            try
            {
                // Progress<T> created here on the UI thread posts its callbacks back to the UI
                // thread.
                var progress = new Progress<FileGraphScanProgress>(item => QueueScanProgress(item, cancellation));
                FileGraphSnapshot snapshot = await _scanner.ScanAsync(rootPath, progress, cancellation.Token);
                // Accepting stops before the final snapshot is installed, so late queued reports
                // are not applied to it.
                _acceptScanProgress = false;
                if (!_isDisposed && !cancellation.IsCancellationRequested)
                {
                    SetSnapshot(snapshot);
                }
            }
            catch (OperationCanceledException)
            {
                // Stopped and failed scans keep what was already read; FinishStoppedScan marks
                // that result as incomplete.
                FinishStoppedScan();
            }
            catch (Exception ex)
            {
                FinishStoppedScan();
                if (!_isDisposed)
                {
                    ShowFailure("GRAPHVIEW-001", FileExplorerText.Get("ScanFolderFailed", "The folder could not be scanned."), ex);
                }
            }
            finally
            {
                _acceptScanProgress = false;
                _scanRenderTimer!.Stop();
                _pendingProgress.Clear();
                // The field is cleared before disposal, so CancelScanning cannot reach a disposed
                // source.
                _scanCancellation = null;
                cancellation.Dispose();
                if (!_isDisposed)
                {
                    SetBusy(false);
                }
            }
        }

        private void StartProgressRendering()
        {
            // Reports left from an earlier scan are discarded.
            _pendingProgress.Clear();
            if (_scanRenderTimer == null)
            {
                // Created once and reused for later scans; the 100 ms interval batches many
                // reports into one graph update.
                _scanRenderTimer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher)
                {
                    Interval = TimeSpan.FromMilliseconds(100)
                };
                _scanRenderTimer.Tick += RenderScanProgress;
            }

            _scanRenderTimer.Start();
        }

        /// <summary>
        /// Reports may arrive from any thread and are re-posted to the UI thread. A report whose
        /// source is no longer the current scan is dropped.
        /// </summary>
        private void QueueScanProgress(FileGraphScanProgress progress, CancellationTokenSource cancellation)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => QueueScanProgress(progress, cancellation)));
                return;
            }

            if (_isDisposed || !_acceptScanProgress || !ReferenceEquals(cancellation, _scanCancellation))
            {
                return;
            }

            // The inventory report gives the first file list: old thumbnails are reset because the
            // paths change, and its snapshot is shown at once instead of being queued.
            if (progress.IsInventoryReady)
            {
                ResetGraphThumbnails();
                SetSnapshot(progress.Snapshot!);
                StatusText.Text = FileExplorerText.Get("WaitingForSolidWorks",
                    "Starting SolidWorks and waiting for its API…");
                return;
            }

            _pendingProgress.Enqueue(progress);
        }

        /// <summary>
        /// Drains every queued report, then updates the graph, counters and inspector once per
        /// tick. Nothing runs before an inventory snapshot exists.
        /// </summary>
        private void RenderScanProgress(object? sender, EventArgs e)
        {
            if (_isDisposed || !_acceptScanProgress || _pendingProgress.Count == 0 || _snapshot == null)
            {
                return;
            }

            FileGraphScanProgress? latest = null;
            while (_pendingProgress.Count > 0)
            {
                latest = _pendingProgress.Dequeue();
                ApplyScanProgress(latest);
            }

            Graph.SetSnapshot(_snapshot);
            UpdateScanCounters();
            ShowSelection(this, EventArgs.Empty);
            // A file still being read counts as in progress. With 9 done out of 10 and the 10th
            // reading, the status says 10 of 10; Math.Min keeps the number from passing the total.
            int completedFiles = latest!.CompletedFiles + (latest.File?.ReadState == FileGraphReadState.Reading ? 1 : 0);
            StatusText.Text = FileExplorerText.Format("ReadingFileProgress", "Reading {0} of {1}: {2}",
                Math.Min(completedFiles, latest.TotalFiles), latest.TotalFiles, Path.GetFileName(latest.CurrentPath));
        }

        /// <summary>
        /// The report carries its own file object, so its state is copied onto the snapshot's
        /// object found through _scanFiles. Reports for unknown paths are ignored.
        /// </summary>
        private void ApplyScanProgress(FileGraphScanProgress progress)
        {
            if (progress.File == null || !_scanFiles.TryGetValue(progress.File.Path, out FileGraphFile? file))
            {
                return;
            }

            file.ReadState = progress.File.ReadState;
            file.ReferencesRead = progress.File.ReferencesRead;
            file.ReferenceError = progress.File.ReferenceError;
            // Each distinct error text is added to the snapshot warnings once.
            if (!string.IsNullOrEmpty(file.ReferenceError) && !_snapshot!.Warnings.Contains(file.ReferenceError))
            {
                _snapshot.Warnings.Add(file.ReferenceError);
            }

            // Counters are incremented rather than recomputed, so each report must be applied
            // once, as the drain loop does. The incoming count is raised only for targets that are
            // files of this folder.
            foreach (FileGraphLink link in progress.Links)
            {
                _snapshot!.Links.Add(link);
                file.OutgoingCount++;
                if (_scanFiles.TryGetValue(link.TargetPath, out FileGraphFile? target))
                {
                    target.IncomingCount++;
                }
            }
        }

        private void FinishStoppedScan()
        {
            if (_isDisposed)
            {
                return;
            }

            // Queued reports are flushed before accepting is turned off, because
            // RenderScanProgress ignores the queue once the flag is false.
            RenderScanProgress(this, EventArgs.Empty);
            _acceptScanProgress = false;
            if (_snapshot?.IsScanning == true)
            {
                _snapshot.IsScanning = false;
                _snapshot.IsComplete = false;
                // Files caught in Reading go back to Queued, so the inspector shows them as not
                // analyzed.
                foreach (FileGraphFile file in _snapshot.Files.Where(file => file.ReadState == FileGraphReadState.Reading))
                {
                    file.ReadState = FileGraphReadState.Queued;
                }

                SetSnapshot(_snapshot);
            }

            StatusText.Text = FileExplorerText.Get("ScanStopped", "Scan stopped. Files already analyzed are still shown.");
        }

        private void SetSnapshot(FileGraphSnapshot snapshot)
        {
            _snapshot = snapshot;
            // ToDictionary throws on duplicate keys, so the snapshot's file paths must be unique
            // ignoring case.
            _scanFiles = snapshot.Files.ToDictionary(file => file.Path, StringComparer.OrdinalIgnoreCase);
            Graph.SetSnapshot(snapshot);
            Graph.Visibility = Visibility.Visible;
            FolderTitle.Text = new DirectoryInfo(snapshot.RootPath).Name;
            RootPathText.Text = snapshot.RootPath;
            RootPathText.ToolTip = snapshot.RootPath;
            EmptyHint.Visibility = Visibility.Collapsed;
            UpdateScanCounters();
            SetScanWarnings(snapshot);
            StatusText.Text = GetScanStatus(snapshot);
            ShowSelection(this, EventArgs.Empty);
        }

        private static string GetScanStatus(FileGraphSnapshot snapshot)
        {
            if (snapshot.IsScanning)
            {
                return FileExplorerText.Get("ScanInProgress", "Reading document references…");
            }

            return snapshot.IsComplete
                ? FileExplorerText.Get("FinalStatusComplete", "Scan complete · Click a folder header to expand or collapse it. Ctrl+click selects multiple files.")
                : FileExplorerText.Get("FinalStatusIncomplete", "Scan incomplete · Some connections could not be verified. See the details and refresh after resolving the errors.");
        }

        private void UpdateScanCounters()
        {
            FileCount.Text = _snapshot!.Files.Count.ToString();
            LinkCount.Text = _snapshot.Links.Count.ToString();
            // Counts recompute over the whole snapshot; the outside-folder count is distinct
            // external targets, not links.
            UnlinkedCount.Text = _snapshot.Files.Count(file => file.HasNoLinks).ToString();
            ExternalCount.Text = _snapshot.Links.Where(link => link.IsExternal)
                .Select(link => link.TargetPath)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Count()
                .ToString();
        }

        private void SetScanWarnings(FileGraphSnapshot snapshot)
        {
            // Distinct uses the default comparer here, so warnings that differ only in case are
            // both kept.
            var issues = snapshot.Warnings.Distinct().ToList();
            // The incomplete prefix appears only when the scan has ended without completing.
            string prefix = snapshot.IsComplete || snapshot.IsScanning
                ? string.Empty
                : FileExplorerText.Get("IncompleteWarning", "Incomplete scan: files marked without links may have unread connections.") + "\n\n";
            // At most 8 summaries are shown; 11 issues add "More issues: 3". The tooltip keeps the
            // full list.
            ScanWarnings.Text = prefix + string.Join("\n\n", issues.Take(8).Select(FileExplorerText.GetDiagnosticSummary));
            if (issues.Count > 8)
            {
                ScanWarnings.Text += "\n\n" + FileExplorerText.Format("MoreIssuesFormat", "More issues: {0}. Refresh after resolving access or SolidWorks errors.", issues.Count - 8);
            }

            ScanWarnings.ToolTip = string.Join(Environment.NewLine, issues);
        }

        private void SetBusy(bool isBusy)
        {
            _isBusy = isBusy;
            ChooseFolderButton.IsEnabled = !isBusy;
            RefreshButton.IsEnabled = !isBusy && _snapshot != null;
            UnlinkedOnly.IsEnabled = !isBusy;
            FileActions.IsEnabled = !isBusy && Graph.SelectedPaths.Count > 0;
            // The stop button shows only for a busy state with a running scan; busy during
            // deletion has no source and hides it.
            CancelScanButton.Visibility = isBusy && _scanCancellation != null ? Visibility.Visible : Visibility.Collapsed;
            ScanProgress.Visibility = isBusy ? Visibility.Visible : Visibility.Collapsed;
        }

        public void CancelScanning()
        {
            _scanCancellation?.Cancel();
        }

        private void StopScan(object sender, RoutedEventArgs e)
        {
            CancelScanning();
        }

        /// <summary>
        /// Rescans only when a scanned file no longer exists. The existence checks run on the
        /// thread pool, so the state is checked again afterwards and nothing happens if another
        /// scan replaced the snapshot meanwhile.
        /// </summary>
        public async Task RefreshIfChangedAsync()
        {
            if (_isBusy || _isDisposed || !IsVisible || _snapshot == null)
            {
                return;
            }

            FileGraphSnapshot current = _snapshot;
            bool changed = await Task.Run(() => current.Files.Any(file => !File.Exists(file.Path)));
            if (_isDisposed || _isBusy || !IsVisible || !ReferenceEquals(current, _snapshot))
            {
                return;
            }

            // Cut markers are refreshed on every check, even when no file disappeared.
            ClearObsoleteCutMarkers();
            if (changed)
            {
                await ScanFolderAsync(current.RootPath);
            }
        }

        /// <summary>
        /// Subscribes once and applies the current language at once.
        /// </summary>
        private void InitializeLocalization()
        {
            if (_isLocalizationInitialized)
            {
                return;
            }

            _isLocalizationInitialized = true;
            LocalizationService.Current.LanguageChanged += OnLocalizationChanged;
            ApplyLocalization();
        }

        private void ReleaseLocalization()
        {
            if (!_isLocalizationInitialized)
            {
                return;
            }

            LocalizationService.Current.LanguageChanged -= OnLocalizationChanged;
            _isLocalizationInitialized = false;
        }

        /// <summary>
        /// Rewrites every localized text from the current language, then refreshes the inspector
        /// and redraws the graph.
        /// </summary>
        public void ApplyLocalization()
        {
            ApplyHeaderLocalization();
            ApplyGraphToolbarLocalization();
            ApplySubfolderLocalization();
            ApplyInspectorLocalization();
            ApplyVisibilityLocalization();
            ApplyPreviewActionsLocalization();
            ApplyLocalizedScanStatus();
            ShowSelection(this, EventArgs.Empty);
            Graph.InvalidateVisual();
        }

        private void ApplyHeaderLocalization()
        {
            DocumentConnectionsHeading.Text = FileExplorerText.Get("DocumentConnectionsHeading", "DOCUMENT CONNECTIONS");
            ChooseFolderButton.Content = FileExplorerText.Get("ChooseFolder", "Choose folder");
            CancelScanButton.Content = FileExplorerText.Get("StopScan", "Stop scan");
            RefreshButton.Content = FileExplorerText.Get("Refresh", "Refresh");
            FilesCountLabel.Text = FileExplorerText.Get("FilesLabel", "files");
            ConnectionsCountLabel.Text = FileExplorerText.Get("ConnectionsLabel", "connections");
            UnlinkedCountLabel.Text = FileExplorerText.Get("UnlinkedCountLabel", "without links");
            ExternalCountLabel.Text = FileExplorerText.Get("ExternalCountLabel", "outside folder");
        }

        private void ApplyGraphToolbarLocalization()
        {
            UnlinkedOnly.Content = FileExplorerText.Get("UnlinkedOnly", "Without links only");
            SolidWorksOnly.Content = FileExplorerText.Get("SolidWorksOnly", "SolidWorks files only");
            SolidWorksOnly.ToolTip = FileExplorerText.Get("SolidWorksOnlyToolTip", "Assemblies (*.sldasm), drawings (*.slddrw), and parts (*.sldprt).");
            ExpandAllButton.Content = FileExplorerText.Get("ExpandAll", "Expand all");
            ExpandAllButton.ToolTip = FileExplorerText.Get("ExpandAllToolTip", "Show all subfolders and the files in every folder.");
            CollapseAllButton.Content = FileExplorerText.Get("CollapseAll", "Collapse all");
            CollapseAllButton.ToolTip = FileExplorerText.Get("CollapseAllToolTip", "Hide the files in every folder and keep subfolders as they are.");
            ResetPositionsButton.Content = FileExplorerText.Get("ResetPositions", "Reset positions");
            ResetPositionsButton.ToolTip = FileExplorerText.Get("ResetPositionsToolTip", "Restore the automatic folder arrangement. Column widths stay unchanged.");
            ZoomLabel.Text = FileExplorerText.Get("Zoom", "Zoom");
            ZoomSlider.ToolTip = FileExplorerText.Get("ZoomToolTip", "Zoom the document map");
            ConnectedLegend.Text = FileExplorerText.Get("ConnectedLegend", "● Connected");
            UnlinkedLegend.Text = FileExplorerText.Get("UnlinkedLegend", "● Without links");
            UnverifiedLegend.Text = FileExplorerText.Get("UnverifiedLegend", "● Unverified / missing");
            ExternalLegend.Text = FileExplorerText.Get("ExternalLegend", "⇢ Outside folder");
            EmptyTitle.Text = FileExplorerText.Get("EmptyTitle", "Every file has a place.");
            EmptyDescription.Text = FileExplorerText.Get("EmptyDescription", "Choose a folder to see its document connections and spot files without links.");
        }

        private void ApplySubfolderLocalization()
        {
            ChildAlignmentLabel.Text = FileExplorerText.Get("ChildAlignment", "Subfolder alignment");
            ChildAlignmentSelector.ToolTip = FileExplorerText.Get("ChildAlignmentToolTip",
                "Arrange subfolders and clear manual positions. Column widths and collapsed states stay unchanged.");
            AlignmentByLevelItem.Content = FileExplorerText.Get("AlignmentByLevel", "By level");
            AlignmentDownItem.Content = FileExplorerText.Get("AlignmentDown", "From parent downward");
            AlignmentCenteredItem.Content = FileExplorerText.Get("AlignmentCentered", "Centered on parent");
            ExpandSubfoldersButton.Content = ExpandSubfoldersMenu.Header = FileExplorerText.Get(
                "ExpandSubfolders", "Expand subfolders");
            CollapseSubfoldersButton.Content = CollapseSubfoldersMenu.Header = FileExplorerText.Get(
                "CollapseSubfolders", "Collapse subfolders");
            ExpandSubfoldersButton.ToolTip = FileExplorerText.Get("ExpandSubfoldersToolTip",
                "Show all subfolders and keep each folder's files as they are.");
            CollapseSubfoldersButton.ToolTip = FileExplorerText.Get("CollapseSubfoldersToolTip",
                "Hide all subfolders under the root folder. Keep its files as they are.");
        }

        private void ApplyInspectorLocalization()
        {
            InspectorHeading.Text = FileExplorerText.Get("InspectorHeading", "FILE INSPECTOR");
            CopyButton.Content = CopyMenu.Header = FileExplorerText.Get("Copy", "Copy");
            CutButton.Content = CutMenu.Header = FileExplorerText.Get("Cut", "Cut");
            DeleteButton.Content = FileExplorerText.Get("Delete", "Delete");
            DeleteMenu.Header = FileExplorerText.Get("RecycleCommand", "Move to Recycle Bin");
            ShowInExplorerMenu.Header = FileExplorerText.Get("ShowInExplorer", "Show in Windows Explorer");
            IncomingLinksHeading.Text = FileExplorerText.Get("IncomingHeading", "USED BY");
            OutgoingLinksHeading.Text = FileExplorerText.Get("OutgoingHeading", "REFERENCES");
            UnlinkedExplanation.Text = FileExplorerText.Get(
                "UnlinkedExplanation",
                "Without links means no known incoming or outgoing connections in this scan. Files outside this folder may still use these documents.");
        }

        private void ApplyVisibilityLocalization()
        {
            UpdateHideMenuLocalization();
            UpdateHiddenItemsLocalization(Graph.HiddenItemCount);
            NavigationHelpText.Text = FileExplorerText.Get("NavigationHint",
                "Scroll vertically. Ctrl+scroll to zoom at the pointer. Hold the middle mouse button to pan. Drag folder headers to move; drag a card's right edge to widen its column.");
        }

        private void UpdateHideMenuLocalization()
        {
            HideMenu.Header = FileExplorerText.Get("Hide", "Hide");
            HideItemMenu.Header = FileExplorerText.Get("HideItem", "Hide this item");
            // The extension label names the context item's extension only when that item can be
            // hidden by extension.
            HideExtensionMenu.Header = Graph.CanHideContextExtension
                ? FileExplorerText.Format("HideExtensionFormat", "Hide {0} files",
                    Graph.ContextItemExtension)
                : FileExplorerText.Get("HideByExtension", "Hide files by extension");
        }

        private void UpdateHiddenItemsLocalization(int hiddenCount)
        {
            ShowHiddenButton.Content = FileExplorerText.Format("ShowHiddenFormat", "Show hidden ({0})", hiddenCount);
            ShowHiddenButton.ToolTip = FileExplorerText.Format("HiddenCountFormat", "{0} items hidden", hiddenCount);
            // The button is visible only while some visibility filter is active.
            ShowHiddenButton.Visibility = Graph.HasVisibilityFilters ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ApplyPreviewActionsLocalization()
        {
            RowHeightLabel.Text = FileExplorerText.Get("RowHeight", "Row height");
            RowHeightSlider.ToolTip = FileExplorerText.Get("RowHeightToolTip", "Set the height of document rows.");
            OpenInSolidWorksMenu.Header = FileExplorerText.Get("OpenInSolidWorks", "Open in SolidWorks");
        }

        /// <summary>
        /// The folder title and path texts are reset only before the first scan; the status line
        /// depends on the busy state and on whether a snapshot exists.
        /// </summary>
        private void ApplyLocalizedScanStatus()
        {
            if (_snapshot == null)
            {
                FolderTitle.Text = FileExplorerText.Get("EmptyFolderTitle", "A clear view of your files");
                RootPathText.Text = FileExplorerText.Get(
                    "EmptyFolderDescription",
                    "Explore assemblies, drawings and the models they use.");
            }

            if (_isBusy)
            {
                StatusText.Text = _snapshot?.IsScanning == true
                    ? GetScanStatus(_snapshot)
                    : FileExplorerText.Get("Scanning", "Scanning files from the top level down…");
            }
            else if (_snapshot == null)
            {
                StatusText.Text = FileExplorerText.Get("InitialStatus", "Choose a folder to begin. Files are scanned from the top level down.");
            }
            else
            {
                StatusText.Text = GetScanStatus(_snapshot);
                SetScanWarnings(_snapshot);
            }
        }

        /// <summary>
        /// LanguageChanged may be raised off the UI thread; the update then runs synchronously
        /// through the dispatcher and is skipped once dispatcher shutdown has started.
        /// </summary>
        private void OnLocalizationChanged(object? sender, EventArgs e)
        {
            if (_isDisposed)
            {
                return;
            }

            if (Dispatcher.CheckAccess())
            {
                ApplyLocalization();
                return;
            }

            if (!Dispatcher.HasShutdownStarted)
            {
                Dispatcher.Invoke(ApplyLocalization);
            }
        }

        /// <summary>
        /// Guarded so repeated calls add no second Unloaded handler; StopGraphNavigation resets the
        /// flag.
        /// </summary>
        private void InitializeGraphNavigation()
        {
            if (_isGraphNavigationInitialized)
            {
                return;
            }

            _isGraphNavigationInitialized = true;
            Unloaded += OnGraphNavigationUnloaded;
        }

        private void NavigateGraphWheel(object sender, MouseWheelEventArgs e)
        {
            if (_isDisposed || GraphScroll == null || ZoomSlider == null)
            {
                return;
            }

            FrameworkElement viewport = FileGraphViewportTransform.GetViewport(GraphScroll);
            Point point = e.GetPosition(viewport);
            // Wheel events outside the viewport, such as over the scroll bars, are left to the
            // ScrollViewer.
            if (!new Rect(viewport.RenderSize).Contains(point))
            {
                return;
            }

            ApplyGraphWheel(e.Delta, Keyboard.Modifiers, point);
            // Marking the event handled keeps the ScrollViewer from scrolling a second time.
            e.Handled = true;
        }

        private void ApplyGraphWheel(int delta, ModifierKeys modifiers, Point point)
        {
            if ((modifiers & ModifierKeys.Control) == 0)
            {
                // Without Ctrl the raw delta scrolls vertically: one 120 step up moves the view
                // 120 units toward the top.
                GraphScroll.ScrollToVerticalOffset(GraphScroll.VerticalOffset - delta);
                return;
            }

            // Setting the slider raises ValueChanged synchronously, so UpdateGraphZoom reads this
            // anchor before the finally clears it.
            _wheelZoomAnchor = point;
            try
            {
                // SetCurrentValue changes the value without replacing a binding or a local value
                // on the slider.
                ZoomSlider.SetCurrentValue(RangeBase.ValueProperty,
                    FileGraphViewportTransform.GetWheelScale(ZoomSlider.Value, delta,
                        ZoomSlider.Minimum, ZoomSlider.Maximum));
            }
            finally
            {
                _wheelZoomAnchor = null;
            }
        }

        private void UpdateGraphZoom(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Returns when the transform already has this scale within 1e-6, so a value set by the
            // zoom itself does not zoom a second time.
            if (_isDisposed || GraphScroll == null || Graph == null ||
                Graph.LayoutTransform is not System.Windows.Media.ScaleTransform transform ||
                Math.Abs(transform.ScaleX - e.NewValue) < 0.000001)
            {
                return;
            }

            FrameworkElement viewport = FileGraphViewportTransform.GetViewport(GraphScroll);
            Point anchor = _wheelZoomAnchor ?? GetGraphZoomAnchor(viewport);
            FileGraphViewportTransform.Zoom(GraphScroll, Graph, transform, e.NewValue, anchor);
        }

        /// <summary>
        /// Uses the pointer when it is over the viewport, otherwise the centre: (400, 300) for an
        /// 800×600 viewport.
        /// </summary>
        private static Point GetGraphZoomAnchor(FrameworkElement viewport)
        {
            Point mouse = System.Windows.Input.Mouse.GetPosition(viewport);
            return viewport.IsMouseOver && new Rect(viewport.RenderSize).Contains(mouse)
                ? mouse
                : new Point(viewport.ActualWidth / 2, viewport.ActualHeight / 2);
        }

        /// <summary>
        /// Only the middle button starts a pan, and only if the mouse can be captured, so moves
        /// outside the control still arrive.
        /// </summary>
        private void StartGraphPan(object sender, MouseButtonEventArgs e)
        {
            if (_isDisposed || e.ChangedButton != MouseButton.Middle || _isGraphPanning)
            {
                return;
            }

            if (!GraphScroll.CaptureMouse())
            {
                return;
            }

            _isGraphPanning = true;
            _previousGraphPanPoint = e.GetPosition(GraphScroll);
            _previousGraphPanCursor = GraphScroll.Cursor;
            GraphScroll.Cursor = Cursors.SizeAll;
            e.Handled = true;
        }

        private void PanGraph(object sender, MouseEventArgs e)
        {
            if (!_isGraphPanning)
            {
                return;
            }

            // A release that was not seen as a button-up event, for example after capture loss,
            // ends the pan on the next move.
            if (e.MiddleButton != MouseButtonState.Pressed)
            {
                StopGraphPanning();
                return;
            }

            Point currentPoint = e.GetPosition(GraphScroll);
            MoveGraphPan(currentPoint);
            e.Handled = true;
        }

        /// <summary>
        /// Each move pans by the change since the last point, then stores the new point for the
        /// next delta.
        /// </summary>
        private void MoveGraphPan(Point currentPoint)
        {
            Vector delta = currentPoint - _previousGraphPanPoint;
            FileGraphViewportTransform.Pan(GraphScroll, delta);
            _previousGraphPanPoint = currentPoint;
        }

        private void EndGraphPan(object sender, MouseButtonEventArgs e)
        {
            if (!_isGraphPanning || e.ChangedButton != MouseButton.Middle)
            {
                return;
            }

            StopGraphPanning();
            e.Handled = true;
        }

        /// <summary>
        /// Ends the pan if capture was taken away while panning.
        /// </summary>
        private void StopGraphPan(object sender, MouseEventArgs e)
        {
            if (_isGraphPanning && !GraphScroll.IsMouseCaptured)
            {
                StopGraphPanning();
            }
        }

        /// <summary>
        /// Restores the cursor saved at pan start and releases capture only if it is still held.
        /// </summary>
        private void StopGraphPanning()
        {
            if (!_isGraphPanning)
            {
                return;
            }

            _isGraphPanning = false;
            GraphScroll.Cursor = _previousGraphPanCursor;
            if (GraphScroll.IsMouseCaptured)
            {
                GraphScroll.ReleaseMouseCapture();
            }
        }

        private void OnGraphNavigationUnloaded(object sender, RoutedEventArgs e)
        {
            StopGraphPanning();
        }

        /// <summary>
        /// Called from Dispose; stops any pan and removes the Unloaded handler.
        /// </summary>
        private void StopGraphNavigation()
        {
            StopGraphPanning();
            Unloaded -= OnGraphNavigationUnloaded;
            _isGraphNavigationInitialized = false;
        }
    }
}
