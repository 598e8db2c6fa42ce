/*
 * Holds an image for PDF pages in one of two forms, chosen by the factory that made it: the file's
 * JPEG bytes, or BGRA pixels for other formats. CreateJpeg leaves Pixels null, and CreateBitmap
 * leaves JpegContent null. IsJpeg tests only JpegContent.
 */
using System.IO;

namespace ralroto.Models.Pdf
{
    /// <summary>
    /// A decoded image ready to be placed on PDF pages: JPEG files keep their bytes, other formats
    /// carry BGRA pixels.
    /// </summary>
    public sealed class PdfImageSource
    {
        private PdfImageSource(string filePath, int pixelWidth, int pixelHeight, byte[] jpegContent, byte[] pixels)
        {
            FilePath = filePath;
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            JpegContent = jpegContent;
            Pixels = pixels;
        }

        public string FilePath { get; }
        /// <summary>
        /// Derived from FilePath on each read; nothing is stored.
        /// </summary>
        public string FileName => Path.GetFileName(FilePath);
        public int PixelWidth { get; }
        public int PixelHeight { get; }
        public bool IsJpeg => JpegContent != null;
        public byte[] JpegContent { get; }
        public byte[] Pixels { get; }

        /// <summary>
        /// The pixel size is taken from the caller, not read from the bytes.
        /// </summary>
        public static PdfImageSource CreateJpeg(string filePath, int pixelWidth, int pixelHeight, byte[] content)
        {
            return new PdfImageSource(filePath, pixelWidth, pixelHeight, content, null);
        }

        public static PdfImageSource CreateBitmap(string filePath, int pixelWidth, int pixelHeight, byte[] pixels)
        {
            return new PdfImageSource(filePath, pixelWidth, pixelHeight, null, pixels);
        }
    }
}
