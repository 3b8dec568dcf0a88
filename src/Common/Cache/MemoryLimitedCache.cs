/*
 * Keeps disposable items under string keys within a memory budget, with each item's size supplied
 * by the subclass through SizeOf. Each item sits in a CacheEntry whose SharedDisposable holds one
 * count for the cache itself. Get hands out extra counted References that callers must dispose, so
 * an entry is free when its count is back to one. Add evicts the least recently accessed entries
 * until the new item fits. GetFreeItem lets a caller take over an old, unreferenced item for reuse
 * once the cache nears its limit. All dictionary work happens under cacheSyncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace Rendario.Common.Cache
{
    public abstract class MemoryLimitedCache<T>
        where T : class, IDisposable
    {
        public delegate bool IsItemSuitableDelegate(T item);

        /// <summary>
        /// Pairs a cached item with its memory size and last access time; the mark flag is scratch
        /// state used only within a single GetFreeItem pass.
        /// </summary>
        private class CacheEntry : IDisposable
        {
            private readonly SharedDisposable<T> sharedDisposable;

            private bool marked;

            private bool disposed;

            public long MemorySize { get; private set; }

            public DateTime LastAccessed { get; set; }

            public T Item { get { return sharedDisposable.Resource; } }

            #region Constructor
            public CacheEntry(T item, long memorySize)
            {
                // A new SharedDisposable starts with a count of one, and that count is the cache's
                // own hold on the item.
                sharedDisposable = new SharedDisposable<T>(item, Guid.NewGuid());
                MemorySize = memorySize;
                LastAccessed = DateTime.Now;
                marked = false;
            }
            #endregion

            public bool IsMarked()
            {
                return marked;
            }

            public void Mark()
            {
                marked = true;
            }

            public void Unmark()
            {
                marked = false;
            }

            /// <summary>
            /// True when no Reference handed out by Get is still undisposed, because the only
            /// remaining count is the one taken at construction.
            /// </summary>
            public bool IsFree()
            {
                return (sharedDisposable.GetNumReferences() == 1);
            }

            /// <summary>
            /// The flag makes this idempotent, so the cache's count is given up at most once; the
            /// item itself is disposed only when every outstanding Reference has also been
            /// disposed.
            /// </summary>
            public void Dispose()
            {
                if (!disposed)
                {
                    sharedDisposable.Dispose();
                    disposed = true;
                }
            }

            public Reference<T> AddReference()
            {
                return sharedDisposable.AddReference();
            }
        }

        private Dictionary<string, CacheEntry> cache = new Dictionary<string, CacheEntry>();

        private readonly object cacheSyncRoot = new object();

        private long maximumCacheSize;

        private bool disposed;

        protected MemoryLimitedCache(long maximumCacheSize)
        {
            this.maximumCacheSize = maximumCacheSize;
        }

        protected abstract long SizeOf(T item);

        public long CurrentCacheSize { get; private set; }

        /// <summary>
        /// Integer mean of entry sizes, and 0 when the cache is empty; Monitor locks are
        /// re-entrant, so GetFreeItem can read this while it already holds cacheSyncRoot.
        /// </summary>
        private long AverageItemSize { get { lock (cacheSyncRoot) { return ((cache.Count == 0) ? 0 : CurrentCacheSize/cache.Count); } } }

        /// <summary>
        /// The maximum amount of memory that this cache should use.
        /// </summary>
        public long MaximumCacheSize
        {
            get
            {
                return maximumCacheSize;
            }
            set
            {
                lock (cacheSyncRoot)
                {
                    maximumCacheSize = value;
                }
            }
        }

        public void Clear()
        {
            lock (cacheSyncRoot)
            {
                foreach (var entry in cache.Values)
                    entry.Dispose();
                cache.Clear();
                CurrentCacheSize = 0; // Always resetting CurrentCacheSize = 0 should be right
            }
        }

        /// <summary>
        /// Gets a value indicating whether a specific item is stored in the cache.
        /// </summary>
        /// <param name="uniqueKey">The item to check for.</param>
        public bool IsCached(string uniqueKey)
        {
            bool isCached = false;

            lock (cacheSyncRoot)
            {
                if (cache.ContainsKey(uniqueKey))
                    isCached = true;
            }

            return isCached;
        }

        public bool IsCached(T item, out string cacheKey)
        {
            cacheKey = null;
            lock (cacheSyncRoot)
            {
                foreach (var pair in cache)
                {
                    // Linear scan that uses the item's Equals, where the first matching key wins.
                    if (pair.Value.Item.Equals(item))
                    {
                        cacheKey = pair.Key;
                        break;
                    }
                }
            }
            return (cacheKey != null);
        }

        public Reference<T> Get(string uniqueKey)
        {
            Reference<T> item = null;
            lock (cacheSyncRoot)
            {
                // Each hit counts as a use, so refreshing LastAccessed moves the entry to the back
                // of the eviction order.
                if (cache.ContainsKey(uniqueKey))
                {
                    CacheEntry cacheEntry = cache[uniqueKey];
                    // The returned Reference holds a count on the item, so until the caller
                    // disposes it the entry is not free for GetFreeItem.
                    item = cacheEntry.AddReference();
                    cacheEntry.LastAccessed = DateTime.Now;
                }
            }
            return item;
        }

        public bool Add(string uniqueKey, T item)
        {
            lock (cacheSyncRoot)
            {
                // An existing key leaves the cache unchanged and still returns true, and the
                // passed item is not stored.
                if (!cache.ContainsKey(uniqueKey))
                {
                    CacheEntry cacheEntry = new CacheEntry(item, SizeOf(item));
                    // An item larger than the whole budget is refused with false, and the cache
                    // neither stores it nor disposes it.
                    if (cacheEntry.MemorySize > MaximumCacheSize)
                        return false;

                    // Eviction runs before insertion, so the new entry can never be picked as the
                    // oldest.
                    EnsureCacheSpace(cacheEntry);
                    cache.Add(uniqueKey, cacheEntry);
                    // The size is recomputed from all entries, because ReleaseCacheItems tracked
                    // its evictions only in a local variable.
                    CurrentCacheSize = CalcCacheSize();
                }
            }
            return true;
        }

        public bool Move(string srcKey, string destKey)
        {
            lock (cacheSyncRoot)
            {
                // Fails when the source is missing or the destination is already taken; on success
                // the entry keeps its size and access time.
                if (cache.ContainsKey(srcKey) && !cache.ContainsKey(destKey))
                {
                    CacheEntry cacheEntry = cache[srcKey];
                    cache.Remove(srcKey);

                    cache.Add(destKey, cacheEntry);

                    return true;
                }
            }
            return false;
        }

        public bool Remove(string uniqueKey)
        {
            bool itemRemoved = false;
            lock (cacheSyncRoot)
            {
                if (cache.ContainsKey(uniqueKey))
                {
                    // Disposing first still works because the entry stays in the dictionary until
                    // the Remove below, and its MemorySize is readable after Dispose.
                    cache[uniqueKey].Dispose();
                    CurrentCacheSize -= cache[uniqueKey].MemorySize;
                    itemRemoved = cache.Remove(uniqueKey);
                }
            }
            return itemRemoved;
        }

        public T GetFreeItem(IsItemSuitableDelegate isItemSuitable)
        {
            return GetFreeItem(isItemSuitable, TimeSpan.FromSeconds(15));
        }

        public T GetFreeItem(IsItemSuitableDelegate isItemSuitable, TimeSpan protectedTime)
        {
            // Entries accessed after this moment are protected and will not be handed out.
            DateTime readTimeLimit = (DateTime.Now - protectedTime);

            lock (cacheSyncRoot)
            {
                // Under no pressure nothing is given up: if one more average-sized item still
                // fits, the method returns null. Example: a limit of 100, a size of 90 and three
                // entries give an average of 30, and 120 exceeds 100, so the search continues.
                if ((AverageItemSize + CurrentCacheSize) <= maximumCacheSize)
                    return null;

                #region Mark nodes eligible for release
                // A candidate has no outstanding References, was last accessed before the
                // protected window, and passes the caller's test.
                foreach (KeyValuePair<string, CacheEntry> pair in cache)
                {
                    if (pair.Value.IsFree() && (pair.Value.LastAccessed < readTimeLimit) && isItemSuitable(pair.Value.Item))
                        pair.Value.Mark();
                    else
                        pair.Value.Unmark();
                }
                #endregion

                #region Find oldest marked item
                string oldestItemKey = null;
                CacheEntry oldestItemEntry = null;
                // The start time lies a month ahead, so any marked entry's access time is earlier
                // than it.
                DateTime oldestTime = DateTime.Now.AddMonths(1);
                foreach (KeyValuePair<string, CacheEntry> pair in cache)
                {
                    if (pair.Value.IsMarked() && (pair.Value.LastAccessed < oldestTime))
                    {
                        oldestTime = pair.Value.LastAccessed;
                        oldestItemKey = pair.Key;
                        oldestItemEntry = pair.Value;
                    }
                }
                #endregion

                // Marks are cleared so that no state carries over into the next call.
                foreach (KeyValuePair<string, CacheEntry> pair in cache)
                {
                    pair.Value.Unmark();
                }

                if (oldestItemKey != null)
                {
                    // The entry leaves the cache without being disposed, so the caller receives
                    // the live item and takes over its lifetime.
                    T item = oldestItemEntry.Item;
                    CurrentCacheSize -= oldestItemEntry.MemorySize;
                    cache.Remove(oldestItemKey);
                    return item;
                }

                return null;
            }
        }

        #region Keys

        public IEnumerable<string> Keys
        {
            get
            {
                // A copy taken under the lock, so that it stays valid while the cache changes.
                lock (cacheSyncRoot)
                {
                    return cache.Keys.ToList();
                }
            }
        }

        #endregion

        private long CalcCacheSize()
        {
            long memorySize = 0;
            foreach (var entry in cache.Values)
            {
                memorySize += entry.MemorySize;
            }
            return memorySize;
        }

        private void EnsureCacheSpace(CacheEntry newEntry)
        {
            // The target leaves exactly enough room for the new entry. Example: a limit of 100 MB,
            // a current size of 95 MB and a new 10 MB entry give a target of 90 MB, so the oldest
            // entries go until at most 90 MB remain.
            if ((CurrentCacheSize + newEntry.MemorySize) > MaximumCacheSize)
            {
                ReleaseCacheItems(MaximumCacheSize - newEntry.MemorySize);
            }
        }

        private void ReleaseCacheItems(long targetSize)
        {
            // Add has already refused items larger than the limit, so the target is non-negative
            // from there; any other negative target is clamped to zero.
            if (targetSize < 0)
                targetSize = 0;

            long cacheSize = CurrentCacheSize;
            while (cacheSize > targetSize)
            {
                string key = GetOldestEntry();
                if (key != null)
                {
                    cacheSize -= cache[key].MemorySize;
                    CacheEntry cacheEntry = cache[key];
                    cache.Remove(key);
                    // Eviction ignores outstanding References: disposing the entry drops only the
                    // cache's count, so a caller still holding a Reference keeps a usable item
                    // until it disposes that Reference.
                    cacheEntry.Dispose();
                }
                else
                {
                    // An empty cache yields no key, and setting the local to zero ends the loop.
                    cacheSize = 0;
                }
            }
        }

        private string GetOldestEntry()
        {
            string oldestKey = null;

            // The sentinel lies a day ahead, so ordinary access times, which are set from
            // DateTime.Now, come out older.
            DateTime oldestTime = DateTime.Now.AddDays(1);

            foreach (KeyValuePair<string, CacheEntry> pair in cache)
            {
                if (pair.Value.LastAccessed < oldestTime)
                {
                    oldestTime = pair.Value.LastAccessed;
                    oldestKey = pair.Key;
                }
            }

            return oldestKey;
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                lock (cacheSyncRoot)
                {
                    disposed = true;

                    // Entries are disposed only on an explicit Dispose; the finalizer path just
                    // drops the dictionary.
                    if (disposing)
                    {
                        if (cache != null)
                        {
                            // Set each cached item to be released
                            foreach (KeyValuePair<string, CacheEntry> pair in cache)
                                pair.Value.Dispose();

                            cache.Clear();
                        }
                    }

                    cache = null;
                }
            }
        }

        ~MemoryLimitedCache()
        {
            Dispose(false);
        }
        #endregion
    }
}
