/*
 * Checkable list entry for one PDF page. It starts checked, and both the check state and the
 * preview image raise changes for binding.
 */
using System.ComponentModel;
using System.Windows.Media;
using ralroto.Services.Pdf;

namespace ralroto.Forms.Pdf
{
    internal sealed class PdfPageChoice : INotifyPropertyChanged
    {
        private ImageSource _image;
        /// <summary>
        /// Every page starts selected.
        /// </summary>
        private bool _isChecked = true;

        public PdfPageChoice(PdfPageReference page, int number)
        {
            Page = page ?? throw new System.ArgumentNullException(nameof(page));
            Number = number;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public PdfPageReference Page { get; }
        public int Number { get; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Setting the same value raises nothing.
                if (_isChecked == value) return;
                _isChecked = value;
                Notify(nameof(IsChecked));
            }
        }

        public ImageSource Image
        {
            get { return _image; }
            set
            {
                // Unlike IsChecked, this raises the change even when the same image is set again.
                _image = value;
                Notify(nameof(Image));
            }
        }

        private void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
