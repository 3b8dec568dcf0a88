/*
 * Caches Bitmaps under a memory limit, which is 100 MB unless another limit is given. Each image
 * is sized as whole bytes per pixel times pixel count, plus a fixed 1024-byte overhead.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace Rendario.Common.Cache
{
    public class BitmapCache : MemoryLimitedCache<Bitmap>
    {
        public const long DefaultMaximumCacheSize = 100 * 1024 * 1024; //100MB
        private const long ImageMemoryOverhead = 1024;

        public BitmapCache()
            : this(DefaultMaximumCacheSize)
        {
        }

        public BitmapCache(long maximumCacheSize)
            : base(maximumCacheSize)
        {
        }

        protected override long SizeOf(Bitmap item)
        {
            if (item == null)
                return ImageMemoryOverhead;

            // Integer division gives whole bytes per pixel, so a 32 bpp image of 100x100 counts as
            // 4*10000+1024 = 41024 bytes.
            return ((Image.GetPixelFormatSize(item.PixelFormat)/8)*(item.Width*item.Height))+ImageMemoryOverhead;
        }
    }
}
