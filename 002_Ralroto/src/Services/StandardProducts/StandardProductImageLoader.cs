/*
 * A memory hit returns without leaving the caller's thread. The file step runs on the thread pool,
 * and because of ConfigureAwait(false) the later steps may finish on a pool thread. Each
 * successful decode is written back to the faster tiers, so the next request for the same URL
 * stops earlier. The cancellation token reaches only the download; the file step does not observe
 * it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace ralroto.Services.StandardProducts
{
    /// <summary>
    /// Loads a product image. It first checks memory, then the local file cache,
    /// and finally downloads the image.
    /// </summary>
    internal sealed class StandardProductImageLoader
    {
        /// <summary>
        /// Invoked with the URL and token; its response is used only when it is non-null,
        /// IsSuccessful is true and Value holds bytes.
        /// </summary>
        private readonly StandardProductImageDownload download;
        private readonly StandardProductImageCache memoryCache;
        private readonly StandardProductImageFileCache fileCache;

        public StandardProductImageLoader(StandardProductImageDownload download)
            : this(download, StandardProductImageCache.Shared, StandardProductImageFileCache.Shared)
        {
        }

        internal StandardProductImageLoader(
            StandardProductImageDownload download,
            StandardProductImageCache memoryCache,
            StandardProductImageFileCache fileCache)
        {
            this.download = download ?? throw new ArgumentNullException(nameof(download));
            this.memoryCache = memoryCache ?? throw new ArgumentNullException(nameof(memoryCache));
            this.fileCache = fileCache ?? throw new ArgumentNullException(nameof(fileCache));
        }

        public async Task<BitmapSource> GetImageAsync(string imageUrl, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(imageUrl))
            {
                return null;
            }

            BitmapSource image;
            if (memoryCache.TryGetImage(imageUrl, out image))
            {
                return image;
            }

            // Task.Run keeps the disk read and decode off the caller's thread; since no token is
            // passed, this step still runs after cancellation.
            image = await Task.Run(delegate
            {
                return GetImageFromFile(imageUrl);
            }).ConfigureAwait(false);
            if (image != null)
            {
                return image;
            }

            return await DownloadImageAsync(imageUrl, cancellationToken).ConfigureAwait(false);
        }

        private BitmapSource GetImageFromFile(string imageUrl)
        {
            var bytes = fileCache.GetImageBytes(imageUrl);
            if (bytes == null)
            {
                return null;
            }

            var image = WpfImageSourceService.TryCreateFromBytes(bytes);
            if (image == null)
            {
                // Keep the preview flow resilient if an old cached file was partial or invalid.
                fileCache.DeleteImage(imageUrl);
                return null;
            }

            // A file hit is promoted to memory, which freezes the bitmap when it can be frozen.
            memoryCache.SetImage(imageUrl, image);
            return image;
        }

        private async Task<BitmapSource> DownloadImageAsync(string imageUrl, CancellationToken cancellationToken)
        {
            var response = await download(imageUrl, cancellationToken).ConfigureAwait(false);
            // A null response, an unsuccessful one or a missing body yields null rather than an
            // exception from this method.
            if (response == null || !response.IsSuccessful || response.Value == null)
            {
                return null;
            }

            var image = WpfImageSourceService.TryCreateFromBytes(response.Value);
            if (image == null)
            {
                return null;
            }

            // Bytes are written to disk only after they decode, so undecodable payloads never
            // reach the file cache; disk keeps the original bytes and memory keeps the decoded
            // bitmap.
            fileCache.SetImageBytes(imageUrl, response.Value);
            memoryCache.SetImage(imageUrl, image);
            return image;
        }
    }
}
