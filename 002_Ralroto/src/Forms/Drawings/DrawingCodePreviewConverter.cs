/*
 * Turns a bound string into a frozen WPF preview image. DrawingCodeImageService draws the string
 * using the stored definition. The bitmap is written to an in-memory PNG and decoded into a
 * BitmapImage. An ArgumentException becomes the Error text of the returned DrawingCodePreview.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using System.Drawing;
using ralroto.Models.Drawings;
using ralroto.Services.Drawings;

namespace ralroto.Forms.Drawings
{
    // Renders the code into a preview image; invalid input yields its
    // reason instead of an image.
    internal sealed class DrawingCodePreviewConverter : IValueConverter
    {
        private readonly DrawingCodeDefinition _code;

        public DrawingCodePreviewConverter(DrawingCodeDefinition code)
        {
            _code = code;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A value that is not a string reaches Create as null.
                using (var image = DrawingCodeImageService.Create(_code, value as string))
                using (var stream = new MemoryStream())
                {
                    image.Save(stream, ImageFormat.Png);
                    // Save leaves the stream at its end, so it must be rewound or the decoder
                    // reads no bytes.
                    stream.Position = 0;

                    var preview = new BitmapImage();
                    preview.BeginInit();
                    // OnLoad decodes the whole stream during EndInit, which lets the using block
                    // dispose the stream right afterwards.
                    preview.CacheOption = BitmapCacheOption.OnLoad;
                    // The decode width is capped at 400 pixels, and height scales in proportion.
                    // For example, a 1200-wide image decodes at 400, while a 250-wide image stays
                    // at 250.
                    preview.DecodePixelWidth = Math.Min(400, image.Width);
                    preview.StreamSource = stream;
                    preview.EndInit();
                    // Freezing makes the image read-only and usable from any thread.
                    preview.Freeze();
                    return new DrawingCodePreview { Image = preview };
                }
            }
            catch (ArgumentException ex)
            {
                return new DrawingCodePreview { Error = ex.Message };
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion is one-way, so edits are never pushed back to the source.
            return Binding.DoNothing;
        }
    }

    internal sealed class DrawingCodePreview
    {
        public ImageSource Image { get; set; }
        public string Error { get; set; } = "";
    }
}
