/*
 * Turns raw page pixels into a frozen WPF image at 96 DPI, and returns null for null input.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ralroto.Models.Pdf;

namespace ralroto.Forms.Pdf
{
    internal static class PdfPageBitmapFactory
    {
        private const double ScreenDpi = 96.0;

        public static ImageSource Create(PdfPageImage image)
        {
            if (image == null) return null;
            var bitmap = BitmapSource.Create(image.Width, image.Height, ScreenDpi, ScreenDpi,
                PixelFormats.Bgr32, null, image.Pixels, image.Stride);
            // A frozen bitmap is immutable and can be used from threads other than the one that
            // created it.
            bitmap.Freeze();
            return bitmap;
        }
    }
}
