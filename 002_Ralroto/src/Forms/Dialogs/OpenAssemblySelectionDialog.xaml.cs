/*
 * Shows the open assembly documents in a grid and lets the user pick one to load. The constructor
 * builds one row per assembly, giving each a shared fallback icon and a location text. It binds
 * the grid to the same list that LoadPreviews later walks. LoadPreviews fetches thumbnails one at
 * a time and swaps them into rows through change notification. LoadAssembly records the assembly
 * behind the clicked button and ends the dialog with a true result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ralroto.Forms.Common;
using ralroto.Services;
using ralroto.Services.SolidWorks;
using ralroto.Services.Windows;

namespace ralroto.Forms.Dialogs
{
    /// <summary>
    /// Shows open assembly documents as rows with their preview, file name and path.
    /// </summary>
    internal partial class OpenAssemblySelectionDialog : DesktopWindow
    {
        /// <summary>
        /// Kept as a field so that LoadPreviews updates the same row objects the grid is bound to.
        /// </summary>
        private readonly List<OpenAssemblyRow> _rows;

        public OpenAssemblySelectionDialog(IList<OpenAssemblyInfo> assemblies, System.Drawing.Image loadIcon)
        {
            InitializeComponent();

            LoadIcon = WpfImageSourceService.Create(loadIcon);

            ImageSource fallback = WpfImageSourceService.CreateFromManifestResource(
                typeof(OpenAssemblySelectionDialog).Assembly,
                "ralroto.Resources.icons.file_active_assembly_download.png");

            var notSavedText = GetText("NotSavedDocument.Text", "Not saved to a file yet");

            // A null input gives an empty grid.
            _rows = (assemblies ?? new List<OpenAssemblyInfo>())
                .Select(assembly => new OpenAssemblyRow(assembly, fallback, notSavedText))
                .ToList();

            AssembliesGrid.ItemsSource = _rows;
        }

        /// <summary>
        /// Assembly document chosen by the user.
        /// </summary>
        public OpenAssemblyInfo SelectedAssembly { get; private set; }

        /// <summary>
        /// Icon shown on the load button of each row.
        /// </summary>
        public ImageSource LoadIcon { get; private set; }

        private void LoadAssembly(object sender, RoutedEventArgs e)
        {
            // The clicked button's Tag must hold its row; any other sender is ignored and the
            // dialog stays open.
            if (!((sender as Button)?.Tag is OpenAssemblyRow row))
                return;

            SelectedAssembly = row.Assembly;
            // SelectedAssembly is set before DialogResult, so it is already available when the
            // dialog closes.
            DialogResult = true;
        }

        private async void LoadPreviews(object sender, RoutedEventArgs e)
        {
            var service = new CachedFileThumbnailService();

            // Thumbnails are awaited one at a time. The loop stops once the window is closed, and
            // a null result keeps the row's fallback icon.
            foreach (var row in _rows)
            {
                if (IsClosed)
                    return;

                ImageSource preview = await service.GetOrExtractThumbnailAsync(row.Assembly.FilePath);
                if (preview != null)
                    row.SetPreview(preview);
            }
        }

        /// <summary>
        /// Display model for a row; notifies the grid when the preview load resolves an icon.
        /// </summary>
        private sealed class OpenAssemblyRow : System.ComponentModel.INotifyPropertyChanged
        {
            public OpenAssemblyRow(OpenAssemblyInfo assembly, ImageSource preview, string notSavedText)
            {
                Assembly = assembly;
                Preview = preview;
                // Unsaved documents show the localized placeholder instead of a path.
                Location = assembly.IsSaved ? assembly.FilePath : notSavedText;
            }

            public OpenAssemblyInfo Assembly { get; private set; }

            public string Location { get; private set; }

            public ImageSource Preview { get; private set; }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            public void SetPreview(ImageSource preview)
            {
                Preview = preview;
                // Raising PropertyChanged lets the bound grid cell redraw with the new preview.
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Preview)));
            }
        }
    }
}
