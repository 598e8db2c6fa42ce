/*
 * Produces file thumbnails (128 px) and larger previews (1600 px) through a loader delegate,
 * limits how many loads run at once with a semaphore, and keeps results in a least-recently-used
 * cache bounded by entry count and estimated bytes. Each request registers itself, waits for a
 * slot, then reads from the cache or loads on the thread pool. Entries are keyed by full path plus
 * kind and checked against the file's last-write time and length, so a changed file is loaded
 * again. The _gate lock guards the cache, the request count and the disposed flags. Dispose clears
 * the cache but leaves the semaphore to the last in-flight request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using ralroto.Services.Windows;

namespace ralroto.Services.FileExplorer
{
    internal sealed class FileExplorerThumbnailService : IDisposable
    {
        private const int ThumbnailPixels = 128;
        private const int PreviewPixels = 1600;
        /// <summary>
        /// Maps each key to its node in _recent, which runs from least to most recently used, so
        /// eviction takes _recent.First. Both collections and _cachedBytes change only under _gate.
        /// </summary>
        private readonly Dictionary<string, LinkedListNode<CacheEntry>> _cache =
            new Dictionary<string, LinkedListNode<CacheEntry>>(StringComparer.OrdinalIgnoreCase);

        private readonly LinkedList<CacheEntry> _recent = new LinkedList<CacheEntry>();
        private readonly object _gate = new object();
        private readonly SemaphoreSlim _slots;
        private readonly Func<string, int, bool, CancellationToken, BitmapSource> _load;
        private readonly int _cacheLimit;
        private readonly long _byteLimit;
        private long _cachedBytes;
        /// <summary>
        /// Requests between StartRequest and FinishRequest. The semaphore is not disposed while
        /// this is nonzero, because those requests may still release a slot.
        /// </summary>
        private int _requests;
        private bool _isDisposed;
        /// <summary>
        /// Ensures the semaphore is disposed exactly once, by Dispose or by the last FinishRequest,
        /// whichever comes later.
        /// </summary>
        private bool _areSlotsDisposed;

        /// <summary>
        /// Defaults are 512 cached entries, 3 concurrent loads and 64 MiB of estimated pixel data.
        /// </summary>
        public FileExplorerThumbnailService()
            : this(LoadShellImage, 512, 3, 64L * 1024L * 1024L)
        {
        }

        internal FileExplorerThumbnailService(
            Func<string, int, bool, CancellationToken, BitmapSource> load,
            int cacheLimit = 512,
            int workers = 3,
            long byteLimit = 64L * 1024L * 1024L)
        {
            if (load == null)
            {
                throw new ArgumentNullException("load");
            }

            if (cacheLimit < 1 || cacheLimit > 512)
            {
                throw new ArgumentOutOfRangeException("cacheLimit");
            }

            if (workers < 2 || workers > 4)
            {
                throw new ArgumentOutOfRangeException("workers");
            }

            if (byteLimit < 1L)
            {
                throw new ArgumentOutOfRangeException("byteLimit");
            }

            _load = load;
            _cacheLimit = cacheLimit;
            _byteLimit = byteLimit;
            _slots = new SemaphoreSlim(workers, workers);
        }

        public Task<BitmapSource> GetThumbnailAsync(string path, CancellationToken cancellation)
        {
            return GetImageAsync(path, false, cancellation);
        }

        public Task<BitmapSource> GetPreviewAsync(string path, CancellationToken cancellation)
        {
            return GetImageAsync(path, true, cancellation);
        }

        /// <summary>
        /// The load uses CancellationToken.None so Task.Run always runs GetImage, which checks the
        /// token itself. A slot is released only if WaitAsync acquired it; a cancelled wait throws
        /// before acquiring. Disposal is checked after the wait and again after the load, so a
        /// disposed service returns no image.
        /// </summary>
        private async Task<BitmapSource> GetImageAsync(
            string path,
            bool preview,
            CancellationToken cancellation)
        {
            cancellation.ThrowIfCancellationRequested();
            StartRequest();
            bool acquired = false;
            try
            {
                await _slots.WaitAsync(cancellation).ConfigureAwait(false);
                acquired = true;
                ThrowIfDisposed();
                BitmapSource image = await Task.Run(
                        () => GetImage(path, preview, cancellation),
                        CancellationToken.None)
                    .ConfigureAwait(false);
                cancellation.ThrowIfCancellationRequested();
                ThrowIfDisposed();
                return image;
            }
            finally
            {
                if (acquired)
                {
                    _slots.Release();
                }

                FinishRequest();
            }
        }

        /// <summary>
        /// Returns null for paths that are not existing rooted files, for loader failures, for
        /// changed files and for previews that are too small. Only cancellation and unlisted
        /// exceptions propagate.
        /// </summary>
        private BitmapSource GetImage(string path, bool preview, CancellationToken cancellation)
        {
            cancellation.ThrowIfCancellationRequested();
            FileStamp stamp = GetFileStamp(path);
            if (stamp == null)
            {
                return null;
            }

            // The NUL-separated suffix keeps a file's thumbnail and preview under separate keys.
            string key = stamp.Path + (preview ? "\0preview" : "\0thumbnail");
            BitmapSource cached;
            if (TryGetCached(key, stamp, out cached))
            {
                return cached;
            }

            BitmapSource image;
            try
            {
                image = _load(stamp.Path, preview ? PreviewPixels : ThumbnailPixels, preview, cancellation);
                cancellation.ThrowIfCancellationRequested();
                // A preview whose longer side is at most 128 pixels, for example 128x96, yields
                // null rather than being returned or cached as a preview.
                if (image == null || (preview && Math.Max(image.PixelWidth, image.PixelHeight) <= ThumbnailPixels))
                {
                    return null;
                }

                // Freezing lets the bitmap, created on a pool thread, be used from other threads,
                // such as the UI thread.
                if (!image.IsFrozen)
                {
                    image.Freeze();
                }
            }
            catch (Exception exception) when (IsExpectedFailure(exception))
            {
                // Failures listed in IsExpectedFailure become null. OperationCanceledException is
                // not among them, so it propagates.
                return null;
            }

            // The stamp is read again after loading. If the time, length or path differ, the file
            // changed mid-load and the image is discarded rather than cached under the old stamp.
            if (!stamp.IsSame(GetFileStamp(stamp.Path)))
            {
                return null;
            }

            cancellation.ThrowIfCancellationRequested();
            SetCached(key, stamp, image);
            return image;
        }

        private static BitmapSource LoadShellImage(
            string path,
            int pixels,
            bool preview,
            CancellationToken cancellation)
        {
            // Only previews request KeepAspectRatio; the other arguments are passed as the loader
            // expects.
            return CachedFileThumbnailService.GetImage(path, pixels, false, !preview, preview ? CachedFileThumbnailOptions.KeepAspectRatio : 0, cancellation);
        }

        /// <summary>
        /// On a hit, the node moves to the end of _recent, marking it most recent. An entry whose
        /// stamp no longer matches is removed, so the caller loads again.
        /// </summary>
        private bool TryGetCached(string key, FileStamp stamp, out BitmapSource image)
        {
            lock (_gate)
            {
                image = null;
                LinkedListNode<CacheEntry> node;
                if (!_cache.TryGetValue(key, out node))
                {
                    return false;
                }

                if (!node.Value.Stamp.IsSame(stamp))
                {
                    RemoveCached(node);
                    return false;
                }

                _recent.Remove(node);
                _recent.AddLast(node);
                image = node.Value.Image;
                return true;
            }
        }

        private void SetCached(string key, FileStamp stamp, BitmapSource image)
        {
            // Estimated size is width × height × bytes per pixel, with at least 4 bytes per pixel.
            // A 128x128 image at 24 bpp gives (24+7)/8 = 3, raised to 4, which is 65,536 bytes. A
            // 1600x1200 image at 32 bpp gives 7,680,000 bytes.
            long bytes = (long)image.PixelWidth * image.PixelHeight *
                Math.Max(4, (image.Format.BitsPerPixel + 7) / 8);
            // An image larger than the whole byte budget is returned but not cached.
            if (bytes > _byteLimit)
            {
                return;
            }

            lock (_gate)
            {
                // A load that finishes after Dispose is not added back to the cleared cache.
                if (_isDisposed)
                {
                    return;
                }

                LinkedListNode<CacheEntry> node;
                // An existing entry for the key is removed first, so its bytes are not counted
                // twice and Dictionary.Add does not throw on the duplicate key.
                if (_cache.TryGetValue(key, out node))
                {
                    RemoveCached(node);
                }

                CacheEntry entry = new CacheEntry { Key = key, Stamp = stamp, Image = image, Bytes = bytes };
                _cache.Add(key, _recent.AddLast(entry));
                _cachedBytes += bytes;
                // Evicts least recently used entries until both limits hold. The new entry is last
                // and fits the byte budget, and cacheLimit is at least 1, so it is never evicted
                // here.
                while (_cache.Count > _cacheLimit || _cachedBytes > _byteLimit)
                {
                    RemoveCached(_recent.First);
                }
            }
        }

        /// <summary>
        /// Callers must hold _gate; this keeps the dictionary, the list and the byte total in step.
        /// </summary>
        private void RemoveCached(LinkedListNode<CacheEntry> node)
        {
            _cache.Remove(node.Value.Key);
            _recent.Remove(node);
            _cachedBytes -= node.Value.Bytes;
        }

        /// <summary>
        /// Returns null for blank, relative, missing or directory paths and for expected I/O
        /// failures. FileInfo.FullName gives the normalized path used in cache keys.
        /// </summary>
        private static FileStamp GetFileStamp(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            try
            {
                if (!Path.IsPathRooted(path))
                {
                    return null;
                }

                FileInfo file = new FileInfo(path);
                if (!file.Exists || (file.Attributes & FileAttributes.Directory) != 0)
                {
                    return null;
                }

                return new FileStamp
                {
                    Path = file.FullName,
                    Modified = file.LastWriteTimeUtc.Ticks,
                    Length = file.Length
                };
            }
            catch (FileNotFoundException)
            {
                return null;
            }
            catch (DirectoryNotFoundException)
            {
                return null;
            }
            catch (Exception exception) when (IsExpectedFailure(exception))
            {
                return null;
            }
        }

        private static bool IsExpectedFailure(Exception exception)
        {
            return exception is IOException ||
                exception is InvalidDataException ||
                exception is UnauthorizedAccessException ||
                exception is SecurityException ||
                exception is ArgumentException ||
                exception is NotSupportedException ||
                exception is InvalidOperationException ||
                exception is InvalidCastException ||
                exception is System.Runtime.InteropServices.COMException ||
                exception is System.Runtime.InteropServices.InvalidComObjectException;
        }

        /// <summary>
        /// Once disposed, no new request can start, so _requests can only fall to zero.
        /// </summary>
        private void StartRequest()
        {
            lock (_gate)
            {
                if (_isDisposed)
                {
                    throw new ObjectDisposedException("FileExplorerThumbnailService");
                }

                _requests++;
            }
        }

        /// <summary>
        /// The semaphore is disposed outside the lock, after the flag was claimed inside it.
        /// </summary>
        private void FinishRequest()
        {
            bool shouldDisposeSlots;
            lock (_gate)
            {
                _requests--;
                shouldDisposeSlots = SetSlotsDisposedIfReady();
            }

            if (shouldDisposeSlots)
            {
                _slots.Dispose();
            }
        }

        private void ThrowIfDisposed()
        {
            lock (_gate)
            {
                if (_isDisposed)
                {
                    throw new ObjectDisposedException("FileExplorerThumbnailService");
                }
            }
        }

        /// <summary>
        /// Repeated calls return early. If requests are still running, the semaphore is left for
        /// the last FinishRequest to dispose.
        /// </summary>
        public void Dispose()
        {
            bool shouldDisposeSlots;
            lock (_gate)
            {
                if (_isDisposed)
                {
                    return;
                }

                _isDisposed = true;
                _cache.Clear();
                _recent.Clear();
                _cachedBytes = 0L;
                shouldDisposeSlots = SetSlotsDisposedIfReady();
            }

            if (shouldDisposeSlots)
            {
                _slots.Dispose();
            }
        }

        /// <summary>
        /// Callers must hold _gate. Returns true at most once, and only when disposed and idle.
        /// </summary>
        private bool SetSlotsDisposedIfReady()
        {
            if (!_isDisposed || _requests != 0 || _areSlotsDisposed)
            {
                return false;
            }

            _areSlotsDisposed = true;
            return true;
        }

        private sealed class CacheEntry
        {
            internal string Key;
            internal FileStamp Stamp;
            internal BitmapSource Image;
            internal long Bytes;
        }

        /// <summary>
        /// Identifies one version of a file by full path, last-write UTC ticks and length. Paths
        /// are compared without case.
        /// </summary>
        private sealed class FileStamp
        {
            internal string Path;
            internal long Modified;
            internal long Length;

            internal bool IsSame(FileStamp other)
            {
                return other != null &&
                    Modified == other.Modified &&
                    Length == other.Length &&
                    string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
