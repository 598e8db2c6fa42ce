/*
 * Shows recent SOLIDWORKS files with previews and returns the chosen one through SelectedFile with
 * a true dialog result. In browse mode it also offers a file chooser, and a listed or browsed file
 * must pass a model check before the dialog accepts it. Previews start as a fallback image. Cached
 * thumbnails are applied first, one by one, and missing ones are then extracted with at most three
 * running at once. Each await in the preview path is followed by an IsClosed check, so the work
 * stops once the window is gone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ralroto.Forms.Common;
using ralroto.Services;
using ralroto.Services.SolidWorks;
using ralroto.Services.Windows;

namespace ralroto.Forms.Dialogs
{
    /// <summary>
    /// Lets the user choose a recently used SOLIDWORKS file or browse for another SOLIDWORKS file.
    /// </summary>
    internal partial class RecentSolidWorksFilesDialog : DesktopWindow
    {
        private readonly List<RecentFileRow> _rows;
        private readonly bool _allowFileBrowse;
        private bool _previewsStarted;

        /// <summary>
        /// When file browsing is allowed, also offers a file chooser and checks the chosen model before accepting it.
        /// </summary>
        public RecentSolidWorksFilesDialog(IList<RecentSolidWorksFile> files, bool allowFileBrowse = false)
        {
            // Set before InitializeComponent and ApplyLocalization, because ApplyLocalization
            // reads it to choose the browse-mode texts.
            _allowFileBrowse = allowFileBrowse;
            InitializeComponent();
            BrowseButton.Visibility = allowFileBrowse ? Visibility.Visible : Visibility.Collapsed;
            var fallback = WpfImageSourceService.CreateFromManifestResource(typeof(RecentSolidWorksFilesDialog).Assembly, "ralroto.Resources.icons.file_active_model_download.png");
            _rows = (files ?? new List<RecentSolidWorksFile>())
                .Select(file => new RecentFileRow(file, fallback))
                .ToList();
            FilesList.ItemsSource = _rows;
            EmptyMessage.Visibility = _rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            // Called last, so the browse-mode texts overwrite the default texts of Instruction,
            // LoadButton and EmptyMessage.
            ApplyLocalization();
        }

        public RecentSolidWorksFile SelectedFile { get; private set; }

        private void UpdateSelection(object sender, SelectionChangedEventArgs e)
        {
            // Select works only while a row is selected.
            LoadButton.IsEnabled = FilesList.SelectedItem is RecentFileRow;
        }

        private void LoadSelectedFile(object sender, RoutedEventArgs e)
        {
            if (!(FilesList.SelectedItem is RecentFileRow row)) return;
            // The model check runs only in browse mode; when it fails a warning has already been
            // shown and the dialog stays open.
            if (_allowFileBrowse && !IsModelFileValid(row.File.FilePath)) return;
            SelectedFile = row.File;
            DialogResult = true;
        }

        /// <summary>
        /// Double-clicking a row is the same action as selecting it and pressing Select.
        /// </summary>
        private void LoadDoubleClickedFile(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left) return;
            if (!(e.OriginalSource is DependencyObject originalSource)) return;
            // ContainerFromElement maps the clicked element to its ListBoxItem, so clicks on empty
            // space or outside any item are ignored.
            if (!(ItemsControl.ContainerFromElement(FilesList, originalSource) is ListBoxItem item)) return;
            FilesList.SelectedItem = item.Content;
            LoadSelectedFile(sender, e);
            // Marked handled so the double-click goes no further once the selection has been acted
            // on.
            e.Handled = true;
        }

        private void BrowseModelFile(object sender, RoutedEventArgs e)
        {
            // The button is hidden when browsing is off, and this guard also stops the handler
            // when it is invoked some other way.
            if (!_allowFileBrowse) return;
            var dialog = new OpenFileDialog
            {
                Title = GetText("BrowseButton.Text", "Choose file..."),
                Filter = GetText("ModelFileFilter.Text", "SolidWorks models (*.sldprt; *.sldasm)|*.sldprt;*.sldasm"),
                CheckFileExists = true,
                Multiselect = false
            };
            if (dialog.ShowDialog(this) != true) return;
            if (!IsModelFileValid(dialog.FileName)) return;

            // A browsed file is wrapped as a new RecentSolidWorksFile, so callers read
            // SelectedFile the same way for both paths.
            SelectedFile = new RecentSolidWorksFile(dialog.FileName);
            DialogResult = true;
        }

        private bool IsModelFileValid(string filePath)
        {
            var validation = new SolidWorksFileSelectionService();
            // A null error means the file is acceptable. Any other result shows one generic
            // warning rather than the returned text.
            if (validation.GetSelectedFileError(filePath, false) == null) return true;

            MessageBox.Show(
                this,
                GetText("ModelFileUnavailable.Text", "Select an existing SolidWorks part or assembly."),
                Title,
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            return false;
        }

        public override void ApplyLocalization()
        {
            base.ApplyLocalization();
            if (!_allowFileBrowse) return;

            Instruction.Text = GetText("PropertySourceInstruction.Text", "Choose a model to read its properties, or select another file.");
            LoadButton.Content = GetText("SelectModelButton.Text", "Select");
            EmptyMessage.Text = GetText("NoRecentModels.Text", "No recent models are available. Choose a file to continue.");
        }

        /// <summary>
        /// Shows cached thumbnails first, then extracts the missing ones a few at a time.
        /// </summary>
        private async void LoadPreviews(object sender, RoutedEventArgs e)
        {
            // The flag turns a repeated trigger of this handler into a no-op, so previews are
            // never loaded twice.
            if (_previewsStarted) return;
            _previewsStarted = true;

            var thumbnailService = new CachedFileThumbnailService();
            var missingPreviews = await GetRowsWithoutCachedPreviewsAsync(thumbnailService);
            if (IsClosed) return;

            // Three slots cap the concurrent extractions: with 10 rows of which 4 were cached, the
            // other 6 are extracted three at a time. The semaphore is disposed only after WhenAll
            // has finished, so no task is still waiting on it.
            using (var previewSlots = new SemaphoreSlim(3))
            {
                await Task.WhenAll(missingPreviews.Select(row => LoadMissingPreviewAsync(row, thumbnailService, previewSlots)));
            }
        }

        private async Task<IList<RecentFileRow>> GetRowsWithoutCachedPreviewsAsync(CachedFileThumbnailService thumbnailService)
        {
            var missingPreviews = new List<RecentFileRow>();
            foreach (var row in _rows)
            {
                // Breaking out returns the rows gathered so far, and the check after the await
                // matters because the window can close while the cache is read.
                if (IsClosed) break;

                var preview = await thumbnailService.GetThumbnailAsync(row.File.FilePath);
                if (IsClosed) break;

                if (preview != null) row.SetPreview(preview);
                else missingPreviews.Add(row);
            }

            return missingPreviews;
        }

        private async Task LoadMissingPreviewAsync(RecentFileRow row, CachedFileThumbnailService thumbnailService, SemaphoreSlim previewSlots)
        {
            await previewSlots.WaitAsync();
            try
            {
                // Checked after the slot is acquired, since waiting for a slot can last until the
                // window has closed.
                if (IsClosed) return;
                var preview = await thumbnailService.GetOrExtractThumbnailAsync(row.File.FilePath);
                if (IsClosed) return;
                if (preview != null) row.SetPreview(preview);
            }
            finally
            {
                // Released in finally so a failed extraction does not hold one of the three slots
                // for good.
                previewSlots.Release();
            }
        }

        /// <summary>
        /// Holds a recent file and its preview, which starts as a fallback image until a thumbnail is loaded.
        /// </summary>
        private sealed class RecentFileRow : INotifyPropertyChanged
        {
            public RecentFileRow(RecentSolidWorksFile file, ImageSource preview)
            {
                File = file;
                Preview = preview;
            }

            public RecentSolidWorksFile File { get; }
            public ImageSource Preview { get; private set; }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Raising PropertyChanged lets the bound image switch from the fallback to the
            /// thumbnail.
            /// </summary>
            public void SetPreview(ImageSource preview)
            {
                Preview = preview;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Preview)));
            }
        }
    }
}
