/*
 * Dialog that lists the pages of one PDF as checkable choices with thumbnails. A "selected N of M"
 * counter and the Insert button's enabled state are kept in step with the checks. After the dialog
 * returns true, the checked pages are read through SelectedPages. Thumbnails are rendered one page
 * at a time after loading, through the injected renderPage callback; without a callback no
 * thumbnails are rendered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using ralroto.Forms.Common;
using ralroto.Models;
using ralroto.Services.Pdf;

namespace ralroto.Forms.Pdf
{
    public partial class PdfPageSelectionWindow : DesktopWindow
    {
        /// <summary>
        /// Thumbnail edge in device-independent units, scaled by DPI before rendering.
        /// </summary>
        private const int PreviewSize = 150;

        private readonly string _fileName;
        private readonly List<PdfPageChoice> _choices;
        private readonly Func<PdfPageReference, int, System.Threading.Tasks.Task<ImageSource>> _renderPage;

        /// <summary>
        /// Creates an empty dialog with no pages and no renderer.
        /// </summary>
        public PdfPageSelectionWindow()
            : this(string.Empty, new List<PdfPageReference>(), null)
        {
        }

        internal PdfPageSelectionWindow(
            string filePath,
            IReadOnlyList<PdfPageReference> pages,
            Func<PdfPageReference, int, System.Threading.Tasks.Task<ImageSource>> renderPage)
        {
            _fileName = System.IO.Path.GetFileName(filePath ?? string.Empty);
            _renderPage = renderPage;
            // Choices are numbered from 1 in input order; a null pages argument gives an empty
            // list.
            _choices = (pages ?? new List<PdfPageReference>())
                .Select((page, index) => new PdfPageChoice(page, index + 1))
                .ToList();
            _choices.ForEach(choice => choice.PropertyChanged += Choice_PropertyChanged);

            InitializeComponent();
            PageChoices.ItemsSource = _choices;
            Loaded += PdfPageSelectionWindow_Loaded;
            // Called explicitly so the hint and counter are filled before the window is shown. The
            // base class calls it again on Loaded.
            ApplyLocalization();
        }

        /// <summary>
        /// This is a lazy query, evaluated when enumerated, so it reflects the checks at that
        /// moment.
        /// </summary>
        internal System.Collections.Generic.IEnumerable<PdfPageReference> SelectedPages =>
            _choices.Where(choice => choice.IsChecked).Select(choice => choice.Page);

        public override void ApplyLocalization()
        {
            base.ApplyLocalization();
            HintText.Text = string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                GetText("HintFormat", "Choose the pages of {0} to insert."),
                _fileName);
            UpdateSelectedCount();
        }

        private void UpdateSelectedCount()
        {
            int count = _choices.Count(choice => choice.IsChecked);
            SelectedCountText.Text = string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                GetText("SelectedCountFormat", "Selected: {0} of {1}"),
                count,
                _choices.Count);
            // Insert is enabled only while at least one page is checked.
            InsertButton.IsEnabled = count > 0;
        }

        private void Choice_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PdfPageChoice.IsChecked))
            {
                UpdateSelectedCount();
            }
        }

        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            _choices.ForEach(choice => choice.IsChecked = true);
        }

        private void ClearSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            _choices.ForEach(choice => choice.IsChecked = false);
        }

        private void InsertButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal dialog closes it and returns true from ShowDialog.
            DialogResult = true;
        }

        private async void PdfPageSelectionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (_renderPage == null)
            {
                return;
            }

            // Example: at 150% scaling DpiScaleX is 1.5, so pages are rendered at Ceiling(150 ×
            // 1.5) = 225 pixels.
            int renderSize = (int)Math.Ceiling(PreviewSize * VisualTreeHelper.GetDpi(this).DpiScaleX);
            foreach (PdfPageChoice choice in _choices)
            {
                // Checked before each page so rendering stops once the dialog is closed; a render
                // already in progress still completes.
                if (IsClosed)
                {
                    return;
                }

                // The await resumes on the UI thread, so Image is assigned there. Pages render
                // strictly one after another.
                choice.Image = await _renderPage(choice.Page, renderSize);
            }
        }
    }
}
