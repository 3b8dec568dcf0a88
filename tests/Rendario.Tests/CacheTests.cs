/*
 * Exercises BitmapCache and the shared reference types of Rendario.Common.Cache: adding, reading,
 * evicting, moving, removing, clearing and disposing bitmaps, handing back unreferenced bitmaps,
 * and reference counting that releases a resource only when its last holder lets go. A bitmap
 * counts as disposed when reading its width throws.
 */
using System;
using System.Drawing;
using System.Threading;
using Rendario.Common.Cache;
using Xunit;

namespace Rendario.Tests
{
    public class CacheTests
    {
        /// <summary>
        /// A 10 x 10 bitmap of 32 bits per pixel counts 4 * 100 + 1024 bytes.
        /// </summary>
        private const long BitmapSize = 1424;

        private static bool IsDisposed(Bitmap bitmap)
        {
            return Record.Exception(() => bitmap.Width) != null;
        }

        [Fact]
        public void BitmapCacheAddsGetsAndEvictsTheOldest()
        {
            // A limit of 3000 holds two 1424-byte bitmaps (2848) but not three (4272), so adding
            // the third must evict one entry.
            var cache = new BitmapCache(3000);
            Bitmap first = new Bitmap(10, 10), second = new Bitmap(10, 10), third = new Bitmap(10, 10);
            Assert.True(cache.Add("first", first));
            Assert.True(cache.Add("second", second));
            Assert.Equal(2 * BitmapSize, cache.CurrentCacheSize);

            // The using statement disposes the returned reference before the next add.
            using (var reference = cache.Get("first"))
                Assert.Same(first, reference.Resource);
            Assert.Null(cache.Get("missing"));

            // Reading "first" made "second" the oldest entry.
            Assert.True(cache.Add("third", third));
            Assert.False(cache.IsCached("second"));
            Assert.True(IsDisposed(second));
            Assert.True(cache.IsCached("first"));
            string key;
            Assert.True(cache.IsCached(third, out key));
            Assert.Equal("third", key);
            // A 30 x 30 bitmap counts 4 * 900 + 1024 = 4624 bytes, more than the whole 3000 limit,
            // so Add returns false.
            Assert.False(cache.Add("big", new Bitmap(30, 30)));
        }

        [Fact]
        public void BitmapCacheMovesRemovesClearsAndDisposes()
        {
            var cache = new BitmapCache();
            Bitmap first = new Bitmap(10, 10), second = new Bitmap(10, 10);
            cache.Add("first", first);
            cache.Add("second", second);
            Assert.True(cache.Move("first", "moved"));
            // After a move the old key is gone, so a second move from it fails.
            Assert.False(cache.Move("first", "again"));
            // A move onto a key that is already taken is refused.
            Assert.False(cache.Move("moved", "second"));
            Assert.True(cache.IsCached("moved"));

            Assert.True(cache.Remove("moved"));
            Assert.False(cache.Remove("moved"));
            // Removing "moved" disposes the bitmap first was added as and leaves one 1424-byte
            // entry.
            Assert.True(IsDisposed(first));
            Assert.Equal(BitmapSize, cache.CurrentCacheSize);

            // Keys are moved while the loop runs over them; only "second" is left to move here.
            foreach (var key in cache.Keys)
                cache.Move(key, "moved " + key);
            Assert.True(cache.IsCached("moved second"));

            cache.Clear();
            Assert.Equal(0, cache.CurrentCacheSize);
            Assert.False(cache.IsCached("moved second"));
            Assert.True(IsDisposed(second));

            var third = new Bitmap(10, 10);
            cache.Add("third", third);
            // Disposing the cache also disposes the bitmaps still in it.
            cache.Dispose();
            Assert.True(IsDisposed(third));
        }

        [Fact]
        public void GetFreeItemHandsBackAnOldUnreferencedBitmap()
        {
            var cache = new BitmapCache(3000);
            Bitmap first = new Bitmap(10, 10), second = new Bitmap(10, 10);
            cache.Add("first", first);
            // With only "first" cached, no free bitmap is found yet.
            Assert.Null(cache.GetFreeItem(bitmap => true, TimeSpan.Zero));
            cache.Add("second", second);
            // The pause gives both entries some age before the free-item lookups.
            Thread.Sleep(20);

            using (cache.Get("first"))
            {
                // "first" is referenced, so only "second" is free.
                Assert.Same(second, cache.GetFreeItem(bitmap => true, TimeSpan.Zero));
            }
            // A handed-back bitmap leaves the cache without being disposed, so the caller now owns
            // it.
            Assert.False(cache.IsCached("second"));
            Assert.False(IsDisposed(second));
            // No cached bitmap is wider than 10, so the predicate matches nothing.
            Assert.Null(cache.GetFreeItem(bitmap => bitmap.Width > 10, TimeSpan.Zero));
        }

        private sealed class Resource : IDisposable
        {
            public int Disposals;

            public void Dispose()
            {
                Disposals++;
            }
        }

        [Fact]
        public void SharedResourceIsDisposedWithTheLastCount()
        {
            var resource = new Resource();
            var shared = new SharedDisposable<Resource>(resource);
            var firstReference = shared.AddReference();
            var secondReference = shared.AddReference();
            // Neither the holder's own Dispose nor a repeated Dispose of one reference releases
            // the resource while the second reference lives.
            shared.Dispose();
            firstReference.Dispose();
            firstReference.Dispose();
            Assert.Equal(0, resource.Disposals);
            Assert.Same(resource, secondReference.Resource);

            secondReference.Dispose();
            Assert.Equal(1, resource.Disposals);
            // Once the last reference is released, reading Resource throws
            // ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => secondReference.Resource);

            var single = new Resource();
            // A single reference disposes its resource as soon as it is disposed itself.
            Reference<Resource>.CreateSingleReference(single).Dispose();
            Assert.Equal(1, single.Disposals);
        }
    }
}
