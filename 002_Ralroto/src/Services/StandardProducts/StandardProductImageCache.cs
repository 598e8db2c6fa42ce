/*
 * Maps an image URL to a decoded bitmap in memory, with one lock guarding the dictionary so
 * lookups and stores may come from different threads. Entries expire lazily: reading an expired
 * entry removes it. Storing a new URL into a full cache first purges every expired entry, then
 * evicts by oldest store time until a slot is free. Shared is the process-wide instance with a
 * 10-minute lifetime and 100 entries, and the internal constructor accepts a clock so that time
 * can be controlled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace ralroto.Services.StandardProducts
{
    /// <summary>
    /// Keeps decoded product images only in the current add-in session.
    /// The cache is bounded by both entry count and age to avoid an indefinitely growing memory footprint.
    /// </summary>
    internal sealed class StandardProductImageCache
    {
        public static readonly StandardProductImageCache Shared = new StandardProductImageCache(
            TimeSpan.FromMinutes(10),
            100);

        private readonly TimeSpan lifetime;
        private readonly int capacity;
        private readonly Func<DateTime> clock;
        private readonly Dictionary<string, CacheEntry> entries =
            new Dictionary<string, CacheEntry>(StringComparer.Ordinal);
        private readonly object sync = new object();

        public StandardProductImageCache(TimeSpan lifetime, int capacity)
            : this(lifetime, capacity, () => DateTime.UtcNow)
        {
        }

        internal StandardProductImageCache(TimeSpan lifetime, int capacity, Func<DateTime> clock)
        {
            this.lifetime = lifetime;
            // A capacity of 0 or less becomes 1; with 0, MakeRoom's loop would keep evicting even
            // after the cache was empty.
            this.capacity = Math.Max(1, capacity);
            this.clock = clock ?? (() => DateTime.UtcNow);
        }

        public bool TryGetImage(string imageUrl, out BitmapSource image)
        {
            image = null;
            if (string.IsNullOrWhiteSpace(imageUrl))
            {
                return false;
            }

            lock (sync)
            {
                CacheEntry entry;
                if (!entries.TryGetValue(imageUrl, out entry))
                {
                    return false;
                }

                // The entry's age is judged at read time, and an expired entry is dropped here
                // instead of waiting for an eviction pass.
                if (IsExpired(entry, clock()))
                {
                    entries.Remove(imageUrl);
                    return false;
                }

                image = entry.Image;
                return true;
            }
        }

        public void SetImage(string imageUrl, BitmapSource image)
        {
            if (string.IsNullOrWhiteSpace(imageUrl))
            {
                return;
            }

            if (!IsShareable(image))
            {
                return;
            }

            lock (sync)
            {
                var now = clock();
                // Replacing an existing URL does not grow the count, so it skips eviction; the new
                // entry also gets a fresh store time, which restarts its age.
                if (!entries.ContainsKey(imageUrl))
                {
                    MakeRoom(now);
                }

                entries[imageUrl] = new CacheEntry(image, now);
            }
        }

        private void MakeRoom(DateTime now)
        {
            // Below capacity there is nothing to free, so no scan is made.
            if (entries.Count < capacity)
            {
                return;
            }

            RemoveExpired(now);
            // Evicts until one slot is free: with capacity 100 and 100 live entries, one entry is
            // removed, leaving 99, and the caller's store brings the count back to 100.
            while (entries.Count >= capacity)
            {
                entries.Remove(GetOldestUrl());
            }
        }

        private void RemoveExpired(DateTime now)
        {
            var expiredUrls = new List<string>();
            foreach (var item in entries)
            {
                if (IsExpired(item.Value, now))
                {
                    expiredUrls.Add(item.Key);
                }
            }

            foreach (var imageUrl in expiredUrls)
            {
                entries.Remove(imageUrl);
            }
        }

        private string GetOldestUrl()
        {
            string oldestUrl = null;
            var oldestStoredAt = DateTime.MaxValue;
            foreach (var item in entries)
            {
                // Only a strictly earlier time replaces the candidate, so among entries stored at
                // the same instant the first one enumerated is evicted.
                if (item.Value.StoredAt >= oldestStoredAt)
                {
                    continue;
                }

                oldestStoredAt = item.Value.StoredAt;
                oldestUrl = item.Key;
            }

            return oldestUrl;
        }

        private bool IsExpired(CacheEntry entry, DateTime now)
        {
            // Expiry is inclusive: with a 10-minute lifetime, an entry stored at 12:00:00 counts
            // as expired at exactly 12:10:00.
            return now - entry.StoredAt >= lifetime;
        }

        /// <summary>
        /// Only frozen bitmaps are cached, because WPF lets a frozen Freezable be read from threads
        /// other than the one that created it. The caller's own instance is frozen in place, and a
        /// bitmap that cannot freeze is not stored.
        /// </summary>
        private static bool IsShareable(BitmapSource image)
        {
            if (image == null)
            {
                return false;
            }

            if (image.IsFrozen)
            {
                return true;
            }

            if (!image.CanFreeze)
            {
                return false;
            }

            image.Freeze();
            return true;
        }

        private sealed class CacheEntry
        {
            public CacheEntry(BitmapSource image, DateTime storedAt)
            {
                Image = image;
                StoredAt = storedAt;
            }

            public BitmapSource Image { get; private set; }
            public DateTime StoredAt { get; private set; }
        }
    }
}
