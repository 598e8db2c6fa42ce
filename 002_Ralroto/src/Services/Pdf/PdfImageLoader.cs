/*
 * Reads an image file into a PdfImageSource ready for embedding. JPEG files keep their original
 * bytes. Every other format WPF imaging can decode is converted to 32-bit BGRA pixels. Read
 * failures and decode failures become PdfDocumentException with different reasons and codes.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ralroto.Models.Pdf;

namespace ralroto.Services.Pdf
{
    internal static class PdfImageLoader
    {
        private const int BytesPerPixel = 4;

        public static PdfImageSource Load(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("File path is empty.", nameof(filePath));
            }

            // The file is read outside the decode try block, so its I/O errors keep the
            // FileUnreadable reason and code PDFIMAGE-001. Otherwise the decode filter would also
            // catch them as IOException.
            byte[] content = ReadFile(filePath);
            try
            {
                return Decode(filePath, content);
            }
            catch (Exception ex) when (
                ex is NotSupportedException ||
                ex is FileFormatException ||
                ex is IOException ||
                ex is ArgumentException ||
                ex is OverflowException ||
                ex is InvalidOperationException ||
                ex is System.Runtime.InteropServices.COMException ||
                ex is OutOfMemoryException)
            {
                // Only the exception types in the filter are wrapped. Any other exception
                // propagates unchanged.
                throw new PdfDocumentException(
                    PdfFailureReason.ImageUnreadable,
                    "PDFIMAGE-002",
                    "The image could not be decoded. " + ex.Message,
                    ex);
            }
        }

        private static byte[] ReadFile(string filePath)
        {
            try
            {
                return File.ReadAllBytes(filePath);
            }
            catch (Exception ex) when (
                ex is IOException ||
                ex is UnauthorizedAccessException ||
                ex is System.Security.SecurityException ||
                ex is NotSupportedException ||
                ex is ArgumentException)
            {
                // The filter covers the failures File.ReadAllBytes can raise for bad paths,
                // missing access or I/O errors.
                throw new PdfDocumentException(
                    PdfFailureReason.FileUnreadable,
                    "PDFIMAGE-001",
                    "Could not read the image file. " + ex.Message,
                    ex);
            }
        }

        private static PdfImageSource Decode(string filePath, byte[] content)
        {
            using (var stream = new MemoryStream(content))
            {
                // BitmapCacheOption.OnLoad decodes everything during creation, so the frame still
                // works after the using block disposes the MemoryStream.
                var decoder = BitmapDecoder.Create(
                    stream,
                    BitmapCreateOptions.PreservePixelFormat,
                    BitmapCacheOption.OnLoad);
                // Only the first frame is used, so any further frames of a multi-frame image are
                // ignored.
                BitmapFrame frame = decoder.Frames[0];

                if (decoder is JpegBitmapDecoder)
                {
                    // JPEG data is passed on unchanged so PdfiumJpegReader can embed it without
                    // re-encoding.
                    return PdfImageSource.CreateJpeg(filePath, frame.PixelWidth, frame.PixelHeight, content);
                }

                return PdfImageSource.CreateBitmap(filePath, frame.PixelWidth, frame.PixelHeight, GetBgraPixels(frame));
            }
        }

        private static byte[] GetBgraPixels(BitmapSource frame)
        {
            // Whatever the source pixel format, the pixels are normalized to Bgra32. That matches
            // the 4 bytes per pixel that PdfPageComposer.SetBitmap assumes.
            var converted = new FormatConvertedBitmap(frame, PixelFormats.Bgra32, null, 0);
            // Checked arithmetic makes huge dimensions throw OverflowException, which Load wraps
            // as ImageUnreadable. For example, 1000×800 gives a stride of 4000 and a buffer of
            // 3,200,000 bytes.
            int stride = checked(converted.PixelWidth * BytesPerPixel);
            byte[] pixels = new byte[checked(stride * converted.PixelHeight)];
            converted.CopyPixels(pixels, stride, 0);
            return pixels;
        }
    }
}
