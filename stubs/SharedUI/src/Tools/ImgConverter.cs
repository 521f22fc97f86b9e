// Stand-in for the missing SharedUI UI helper library: image conversions.
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace SharedUI.Tools
{
    /// <summary>
    /// Turns icons and encoded image bytes into WPF images.
    /// </summary>
    public static class ImgConverter
    {
        /// <summary>
        /// Returns the icon as a frozen WPF image, or null for a null icon.
        /// </summary>
        public static BitmapSource IconToBitmapImage(Icon icon)
        {
            if (icon is null)
                return null;

            BitmapSource img = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            img.Freeze();
            return img;
        }

        /// <summary>
        /// Decodes an encoded image (PNG, JPEG, BMP, ...) held in bytes; null or empty bytes give
        /// null.
        /// </summary>
        public static BitmapSource HexToImage(byte[] data)
        {
            if (data is null || data.Length == 0)
                return null;

            var img = new BitmapImage();
            using (var stream = new MemoryStream(data))
            {
                img.BeginInit();
                // OnLoad reads the whole stream now, so it can be closed right after.
                img.CacheOption = BitmapCacheOption.OnLoad;
                img.StreamSource = stream;
                img.EndInit();
            }
            img.Freeze();
            return img;
        }
    }
}
