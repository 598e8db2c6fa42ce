/*
 * Keeps raw image bytes on disk in a folder under the user's local application data, with one file
 * per URL named from a SHA-256 hash. Age is judged from each file's last-write time. Expired files
 * are deleted when read, and also in a one-time sweep of the folder on the first read through an
 * instance. IO, access and security failures are traced as warnings and turned into a miss or a
 * skipped write, so callers see null or nothing rather than an exception.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Trace = System.Diagnostics.Trace;

namespace ralroto.Services.StandardProducts
{
    /// <summary>
    /// Stores original image bytes in the addin's local profile.
    /// </summary>
    internal sealed class StandardProductImageFileCache
    {
        public static readonly StandardProductImageFileCache Shared = new StandardProductImageFileCache(
            GetDefaultFolder(),
            TimeSpan.FromHours(24));

        private const string FileExtension = ".img";
        private readonly string folder;
        private readonly TimeSpan lifetime;
        /// <summary>
        /// Set under the lock before the sweep starts, so only the first caller sweeps; later or
        /// concurrent callers skip it even if that sweep fails.
        /// </summary>
        private bool areExpiredFilesRemoved;
        private readonly object sync = new object();

        public StandardProductImageFileCache(string folder, TimeSpan lifetime)
        {
            if (string.IsNullOrWhiteSpace(folder))
            {
                throw new ArgumentException("Cache folder is empty.", "folder");
            }

            this.folder = folder;
            this.lifetime = lifetime;
        }

        public byte[] GetImageBytes(string imageUrl)
        {
            if (string.IsNullOrWhiteSpace(imageUrl))
            {
                return null;
            }

            // The sweep runs before the lookup, so the first read also clears stale files left
            // from earlier sessions.
            RemoveExpiredFilesOnce();
            try
            {
                var path = GetFilePath(imageUrl);
                if (!File.Exists(path))
                {
                    return null;
                }

                // Compares UTC now with the file's UTC write time; an expired file is removed
                // right away, so the next request does not find it again.
                if (IsExpired(path, DateTime.UtcNow))
                {
                    File.Delete(path);
                    return null;
                }

                return File.ReadAllBytes(path);
            }
            catch (Exception exception) when (IsFileSystemException(exception))
            {
                Trace.TraceWarning("[STDIMGCACHE-001] Cached image could not be read: " + exception.GetType().Name);
                return null;
            }
        }

        public void SetImageBytes(string imageUrl, byte[] bytes)
        {
            if (string.IsNullOrWhiteSpace(imageUrl))
            {
                return;
            }

            if (bytes == null || bytes.Length == 0)
            {
                return;
            }

            try
            {
                // CreateDirectory does nothing if the folder already exists. Writing replaces any
                // earlier file for the same URL and resets its write time, which restarts its
                // lifetime.
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(GetFilePath(imageUrl), bytes);
            }
            catch (Exception exception) when (IsFileSystemException(exception))
            {
                Trace.TraceWarning("[STDIMGCACHE-002] Image could not be cached on disk: " + exception.GetType().Name);
            }
        }

        public void DeleteImage(string imageUrl)
        {
            if (string.IsNullOrWhiteSpace(imageUrl))
            {
                return;
            }

            try
            {
                // File.Delete does not throw when the file is absent, so deleting an uncached URL
                // is a no-op.
                File.Delete(GetFilePath(imageUrl));
            }
            catch (Exception exception) when (IsFileSystemException(exception))
            {
                Trace.TraceWarning("[STDIMGCACHE-003] Cached image could not be deleted: " + exception.GetType().Name);
            }
        }

        private void RemoveExpiredFilesOnce()
        {
            lock (sync)
            {
                if (areExpiredFilesRemoved)
                {
                    return;
                }

                areExpiredFilesRemoved = true;
            }

            try
            {
                if (!Directory.Exists(folder))
                {
                    return;
                }

                var now = DateTime.UtcNow;
                // Only files with the cache's own extension are considered, so other files placed
                // in the folder are left alone.
                var files = Directory.GetFiles(folder, "*" + FileExtension);
                foreach (var path in files)
                {
                    if (IsExpired(path, now))
                    {
                        File.Delete(path);
                    }
                }
            }
            catch (Exception exception) when (IsFileSystemException(exception))
            {
                Trace.TraceWarning("[STDIMGCACHE-004] Expired cached images could not be removed: " + exception.GetType().Name);
            }
        }

        private bool IsExpired(string path, DateTime now)
        {
            var writtenAt = File.GetLastWriteTimeUtc(path);
            return now - writtenAt >= lifetime;
        }

        private string GetFilePath(string imageUrl)
        {
            return Path.Combine(folder, GetFileName(imageUrl));
        }

        /// <summary>
        /// The URL is trimmed before hashing, so " a " and "a" share one file, while a difference
        /// in case gives a different file. The name is 64 lowercase hex characters plus ".img",
        /// which keeps URL characters out of the file system path.
        /// </summary>
        private static string GetFileName(string imageUrl)
        {
            using (var sha = SHA256.Create())
            {
                var bytes = Encoding.UTF8.GetBytes(imageUrl.Trim());
                var hash = sha.ComputeHash(bytes);
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant() + FileExtension;
            }
        }

        private static string GetDefaultFolder()
        {
            var localProfile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(localProfile, "RALROTO", "StandardProductImages");
        }

        /// <summary>
        /// Used as a catch filter: any other exception type, such as an ArgumentException from a
        /// malformed folder path, propagates to the caller.
        /// </summary>
        private static bool IsFileSystemException(Exception exception)
        {
            return exception is IOException ||
                exception is UnauthorizedAccessException ||
                exception is SecurityException;
        }
    }
}
