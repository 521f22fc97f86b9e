// Stand-in for the missing SharedUI UI helper library: the icon cache.
using System.Collections.Concurrent;
using System.Windows.Media.Imaging;
using SharedUI.Explorer;

namespace SharedUI.Tools
{
    /// <summary>
    /// Caches images by element kind, key (may be null) and size, so each icon is made once.
    /// </summary>
    public static class BitmapStore
    {
        private static readonly ConcurrentDictionary<(ElementType, string, bool), BitmapSource> _store = new();

        /// <summary>
        /// Returns the cached image, or null when there is none.
        /// </summary>
        public static BitmapSource Get(ElementType id, string key, bool small)
            => _store.TryGetValue((id, key, small), out BitmapSource img) ? img : null;

        /// <summary>
        /// Caches the image, replacing an earlier one under the same key; null is not cached.
        /// </summary>
        public static void Add(BitmapSource img, ElementType id, string key, bool small)
        {
            if (img is not null)
            {
                // Frozen images can be read from any thread.
                if (img.CanFreeze && !img.IsFrozen)
                    img.Freeze();
                _store[(id, key, small)] = img;
            }
        }
    }
}
