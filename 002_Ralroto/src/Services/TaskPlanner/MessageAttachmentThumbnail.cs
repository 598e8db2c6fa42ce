/*
 * Produces the small preview image that goes with an upload, and decodes preview bytes for
 * display. CreateFromFile reads the image header for its size and decodes the file scaled to fit
 * within 512 by 512 pixels. It encodes the result as PNG and falls back to JPEG at quality 80 when
 * the PNG exceeds 256 KB. If both are larger, or the file cannot be read as an image, it returns
 * null. Decoded images are frozen so they can be created on a worker thread and used on another.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace ralroto.Services.TaskPlanner
{
    /// <summary>
    /// The thumbnail that is sent next to an image attachment – created before the upload and
    /// reused afterwards for previews. It is kept to at most 256 KB.
    /// </summary>
    internal sealed class MessageAttachmentThumbnail
    {
        public const string PngContentType = "image/png";
        public const string JpegContentType = "image/jpeg";

        /// <summary>
        /// 262,144 bytes; a thumbnail of exactly this size is still accepted.
        /// </summary>
        private const int MaxBytes = 256 * 1024;
        private const int JpegQuality = 80;
        private const int MaxThumbnailPixels = 512;

        private MessageAttachmentThumbnail(byte[] bytes, string contentType)
        {
            Bytes = bytes;
            ContentType = contentType;
        }

        public byte[] Bytes { get; }
        public string ContentType { get; }

        public static MessageAttachmentThumbnail CreateFromFile(string path)
        {
            try
            {
                var source = LoadScaled(path);
                // A null from LoadScaled, meaning the scaled width came out as zero, gives no
                // thumbnail.
                return source == null ? null : Encode(source);
            }
            catch (Exception exception) when (IsImageException(exception))
            {
                System.Diagnostics.Trace.TraceWarning(
                    "[PLANATTACH-005] Attachment thumbnail could not be created. " + exception.GetType().Name);
                return null;
            }
        }

        public static byte[] EncodePng(BitmapSource image)
        {
            return EncodeWith(new PngBitmapEncoder(), image);
        }

        public static BitmapSource CreateImageSource(byte[] bytes)
        {
            // Null or empty input gives null without any decode attempt.
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            try
            {
                var image = new BitmapImage();
                using (var stream = new MemoryStream(bytes, false))
                {
                    image.BeginInit();
                    // OnLoad decodes everything during EndInit, so the stream can be closed right
                    // after.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                }

                // Freezing makes the image read-only and usable from other threads.
                image.Freeze();
                return image;
            }
            catch (Exception exception) when (IsImageException(exception))
            {
                System.Diagnostics.Trace.TraceWarning(
                    "[PLANATTACH-006] Attachment image could not be decoded. " + exception.GetType().Name);
                return null;
            }
        }

        private static BitmapSource LoadScaled(string path)
        {
            BitmapFrame header;
            int headerWidth;
            int headerHeight;
            using (var stream = File.OpenRead(path))
            {
                // DelayCreation reads only the header. The pixel sizes are read before the
                // stream closes.
                header = BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                headerWidth = header.PixelWidth;
                headerHeight = header.PixelHeight;
            }

            // The scaling rule picks the target size from the header dimensions and the 512-pixel
            // bounds.
            var (width, height) = MessageAttachmentRules.GetScaledSize(
                headerWidth, headerHeight,
                MaxThumbnailPixels, MaxThumbnailPixels);
            if (width == 0)
            {
                return null;
            }

            var image = new BitmapImage();
            using (var stream = File.OpenRead(path))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                // Colour profiles embedded in the file are ignored while decoding.
                image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                image.StreamSource = stream;
                // Decodes smaller only when the target is narrower than the source; setting only
                // the width lets WPF keep the aspect ratio for the height. Example: a header width
                // of 2048 with a target of 512 decodes 512 pixels wide, while a target equal to
                // the header width decodes at full size.
                if (width < headerWidth)
                {
                    image.DecodePixelWidth = width;
                }
                image.EndInit();
            }

            image.Freeze();
            return image;
        }

        private static MessageAttachmentThumbnail Encode(BitmapSource image)
        {
            var png = EncodePng(image);
            if (png.Length <= MaxBytes)
            {
                return new MessageAttachmentThumbnail(png, PngContentType);
            }

            var jpeg = EncodeWith(new JpegBitmapEncoder { QualityLevel = JpegQuality }, image);
            // JPEG is tried only after the PNG is too big, and the result is null when the JPEG
            // exceeds the limit as well.
            return jpeg.Length <= MaxBytes ? new MessageAttachmentThumbnail(jpeg, JpegContentType) : null;
        }

        private static byte[] EncodeWith(BitmapEncoder encoder, BitmapSource image)
        {
            // Each call uses a fresh encoder holding a single frame.
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        private static bool IsImageException(Exception exception)
        {
            // Includes the format and COM errors that WPF imaging raises for damaged or
            // unsupported files.
            return exception is IOException ||
                   exception is UnauthorizedAccessException ||
                   exception is NotSupportedException ||
                   exception is ArgumentException ||
                   exception is InvalidOperationException ||
                   exception is FileFormatException ||
                   exception is OverflowException ||
                   exception is COMException;
        }
    }
}
