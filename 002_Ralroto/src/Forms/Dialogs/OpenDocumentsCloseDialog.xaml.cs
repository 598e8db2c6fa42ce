/*
 * Shows the open documents that must be saved and closed, and lets the user handle them one at a
 * time or all together. Each row goes to the caller's delegate with a target path, which the
 * dialog asks for only when the document has no file yet. Rows that succeed leave the list and
 * their paths are recorded, while rows that fail stay and show the returned error. The dialog ends
 * with a true result only once the list is empty, and it stores the reopen choice at that point.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ralroto.Forms.Common;
using ralroto.Properties;
using ralroto.Services;
using ralroto.Services.SolidWorks;
using ralroto.Services.Windows;

namespace ralroto.Forms.Dialogs
{
    using Settings = ralroto.Properties.Settings;
    /// <summary>
    /// Lists open SOLIDWORKS documents that must be saved and closed before file names can change.
    /// </summary>
    internal partial class OpenDocumentsCloseDialog : DesktopWindow
    {
        private const string ReopenSettingName = "file_name_change_reopen_documents";

        private readonly ObservableCollection<OpenDocumentRow> _rows;
        /// <summary>
        /// Receives the document and a new path, which is empty for a document that already has a
        /// file, and returns an error text where null or empty means success.
        /// </summary>
        private readonly Func<OpenDocumentInfo, string, string> _saveAndCloseDocument;
        private readonly List<string> _closedDocumentPaths = new List<string>();
        /// <summary>
        /// Holds the path of the closed document that was active, so ClosedDocumentPaths can move
        /// it last; it stays empty while that document is still open.
        /// </summary>
        private string _activeDocumentPath = "";

        public OpenDocumentsCloseDialog(IList<OpenDocumentInfo> documents, Func<OpenDocumentInfo, string, string> saveAndCloseDocument)
        {
            _saveAndCloseDocument = saveAndCloseDocument ?? throw new ArgumentNullException(nameof(saveAndCloseDocument));
            InitializeComponent();
            ApplyLocalization();
            var fallback = WpfImageSourceService.CreateFromManifestResource(typeof(OpenDocumentsCloseDialog).Assembly, "ralroto.Resources.icons.file_active_model_download.png");
            string notSavedText = GetText("NotSavedDocument.Text", "Not saved to a file yet");
            // A null document list gives an empty dialog, and every row shows the bundled fallback
            // image until LoadPreviews replaces it.
            _rows = new ObservableCollection<OpenDocumentRow>((documents ?? new List<OpenDocumentInfo>()).Select(document => new OpenDocumentRow(document, fallback, notSavedText)));
            DocumentsList.ItemsSource = _rows;
            // The checkbox starts from the stored setting, which SaveAndCloseRows writes back only
            // after every document has closed.
            ReopenCheckBox.IsChecked = (bool)Settings.Default[ReopenSettingName];
        }

        public string SaveButtonText { get; private set; }
        public bool ReopenAfterRename => ReopenCheckBox.IsChecked == true;

        /// <summary>
        /// Returns closed file paths in closing order, with the active document last.
        /// </summary>
        public IList<string> ClosedDocumentPaths => _closedDocumentPaths
            .OrderBy(path => path == _activeDocumentPath)
            .ToList();

        public override void ApplyLocalization()
        {
            base.ApplyLocalization();
            SaveButtonText = GetText("SaveButton.Text", "Save and close");
            ReopenCheckBox.ToolTip = GetText("ReopenCheckBox.ToolTip", "Open the closed documents again after the file names are saved. Renamed documents are opened under their new names.");
        }

        private void SaveAndCloseDocument(object sender, RoutedEventArgs e)
        {
            if ((sender as Button)?.Tag is OpenDocumentRow row) SaveAndCloseRows(new[] { row });
        }

        private void SaveAndCloseAllDocuments(object sender, RoutedEventArgs e)
        {
            // Iterates a copy because SaveAndCloseRow removes successful rows from _rows, and
            // changing the live collection would break its enumeration.
            SaveAndCloseRows(_rows.ToList());
        }

        private void SaveAndCloseRows(IEnumerable<OpenDocumentRow> rows)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                foreach (var row in rows) SaveAndCloseRow(row);
            }
            finally
            {
                // Restoring the cursor in finally keeps the wait cursor from sticking if the
                // delegate throws.
                Mouse.OverrideCursor = null;
            }

            // A remaining row means a save failed or was cancelled, so the dialog stays open for
            // another try. With no rows at all, the first click accepts at once.
            if (_rows.Count > 0) return;
            DialogSettingsService.SetValue(ReopenSettingName, ReopenAfterRename);
            DialogResult = true;
        }

        private void SaveAndCloseRow(OpenDocumentRow row)
        {
            string newFilePath = "";
            if (!row.Document.HasFile)
            {
                newFilePath = GetNewFilePath(row.Document);
                // Cancelling the save dialog leaves the row unchanged, with no error set and no
                // call to the delegate.
                if (newFilePath == null) return;
            }

            string errorMessage = _saveAndCloseDocument.Invoke(row.Document, newFilePath) ?? "";
            row.SetErrorMessage(errorMessage);
            if (errorMessage.Length > 0) return;

            // Records the document's existing path or, for a document without a file, the path
            // chosen in the save dialog.
            string closedDocumentPath = row.Document.HasFile ? row.Document.FilePath : newFilePath;
            _closedDocumentPaths.Add(closedDocumentPath);
            // Only the active document is remembered so that ClosedDocumentPaths can put it last.
            // For example, closing A, then B (active), then C yields A, C, B, because the stable
            // OrderBy sorts false keys first.
            if (row.Document.IsActive) _activeDocumentPath = closedDocumentPath;
            _rows.Remove(row);
        }

        /// <summary>
        /// Asks where a new, unsaved document should be written before SOLIDWORKS can save and close it.
        /// </summary>
        private string GetNewFilePath(OpenDocumentInfo document)
        {
            string extension = document.FileExtension;
            // The filter offers only the document's own extension, so an extension of .sldprt
            // yields "(*.sldprt)|*.sldprt". AddExtension appends it when the user leaves it out.
            var dialog = new SaveFileDialog
            {
                FileName = document.Title,
                DefaultExt = extension,
                AddExtension = true,
                OverwritePrompt = true,
                Filter = GetText("DocumentFileFilter.Text", "SolidWorks document") + " (*" + extension + ")|*" + extension
            };
            return dialog.ShowDialog(this) == true ? dialog.FileName : null;
        }

        /// <summary>
        /// Loads each row preview from the thumbnail cache, extracting it when it is not cached yet.
        /// </summary>
        private async void LoadPreviews(object sender, RoutedEventArgs e)
        {
            var service = new CachedFileThumbnailService();
            // Walks a snapshot, since rows can be removed while a thumbnail is awaited; it fetches
            // thumbnails one after another and stops once the window has closed.
            foreach (var row in _rows.ToList())
            {
                if (IsClosed) return;
                var preview = await service.GetOrExtractThumbnailAsync(row.Document.FilePath);
                if (preview != null) row.SetPreview(preview);
            }
        }

        /// <summary>
        /// Represents an open document and its current save and close error in the dialog list.
        /// </summary>
        private sealed class OpenDocumentRow : INotifyPropertyChanged
        {
            public OpenDocumentRow(OpenDocumentInfo document, ImageSource preview, string notSavedText)
            {
                Document = document;
                Preview = preview;
                // Location is fixed when the row is built, and a document without a file shows the
                // localized placeholder instead of a path.
                Location = document.HasFile ? document.FilePath : notSavedText;
                ErrorMessage = "";
            }

            public OpenDocumentInfo Document { get; }
            public string Location { get; }
            public ImageSource Preview { get; private set; }
            public string ErrorMessage { get; private set; }

            public event PropertyChangedEventHandler PropertyChanged;

            public void SetPreview(ImageSource preview)
            {
                Preview = preview;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Preview)));
            }

            public void SetErrorMessage(string errorMessage)
            {
                // Raising PropertyChanged lets the bound list show or clear the message without
                // rebuilding the row.
                ErrorMessage = errorMessage ?? "";
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ErrorMessage)));
            }
        }
    }
}
