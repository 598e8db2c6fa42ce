/*
 * View-model wrapper that shows one editable PDF in a list. Name, folder and modified state are
 * computed from the wrapped document plus a pending-watermark flag, so NotifyDocumentChanged must
 * be called when the document changes. The thumbnail is stored with the page and stamp it was made
 * from.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;
using ralroto.Services.Pdf;

namespace ralroto.Forms.Pdf
{
    internal sealed class PdfDocumentListItem : INotifyPropertyChanged
    {
        private ImageSource _thumbnail;
        private bool _hasPendingWatermarks;
        private string _pageCountText = "";

        public PdfDocumentListItem(PdfEditableDocument document)
        {
            Document = document ?? throw new ArgumentNullException(nameof(document));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public PdfEditableDocument Document { get; }
        public PdfPageReference ThumbnailPage { get; private set; }
        public long ThumbnailStamp { get; private set; }
        /// <summary>
        /// Adds a "* " prefix while modified, for example "* part.pdf".
        /// </summary>
        public string DisplayName => (IsModified ? "* " : "") + Path.GetFileName(Document.FilePath);
        public string FolderPath =>
            Path.GetDirectoryName(Document.FilePath) ?? "";
        public string FilePath => Document.FilePath;
        /// <summary>
        /// Pending watermarks mark the item modified even when the document itself reports no
        /// changes.
        /// </summary>
        public bool IsModified => Document.IsModified || _hasPendingWatermarks;

        public bool HasPendingWatermarks
        {
            get { return _hasPendingWatermarks; }
            set
            {
                if (_hasPendingWatermarks == value) return;
                _hasPendingWatermarks = value;
                // DisplayName and IsModified depend on this flag, so every computed property is
                // raised, not just this one.
                NotifyDocumentChanged();
            }
        }

        public string PageCountText
        {
            get { return _pageCountText; }
            set
            {
                // Null becomes an empty string. The change is raised even when the value is
                // unchanged.
                _pageCountText = value ?? "";
                Notify(nameof(PageCountText));
            }
        }

        public ImageSource Thumbnail => _thumbnail;

        /// <summary>
        /// Page, stamp and image are replaced together, but only Thumbnail raises a change.
        /// </summary>
        public void SetThumbnail(PdfPageReference page, long stamp, ImageSource thumbnail)
        {
            ThumbnailPage = page;
            ThumbnailStamp = stamp;
            _thumbnail = thumbnail;
            Notify(nameof(Thumbnail));
        }

        /// <summary>
        /// The computed properties have no setters to raise their own changes, so this raises all
        /// four.
        /// </summary>
        public void NotifyDocumentChanged()
        {
            Notify(nameof(DisplayName));
            Notify(nameof(FolderPath));
            Notify(nameof(FilePath));
            Notify(nameof(IsModified));
        }

        private void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
