/*
 * Turns a raw device framebuffer dump into a frozen WPF BitmapImage. The pixel bytes are reordered
 * in place to fit a GDI+ pixel format and copied into a System.Drawing bitmap. That bitmap is
 * encoded into a memory stream, TIFF unless a format is given, and decoded again by WPF. Null
 * input or an unlisted color format gives null.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.Screen;

using SystemBitmap = System.Drawing.Bitmap;

namespace AndroidCtrlUI.Internal
{
	internal static class UnitTest
	{
		#region Methods

		public static BitmapImage FramebufferImageToBitmapImage(IFramebufferInfo info, byte[] pixelData, ImageFormat format = null)
		{
			if (info != null && pixelData != null)
			{
				byte b;

				PixelFormat pixelFormat = PixelFormat.DontCare;

				switch (info.ColorFormat)
				{
					case ColorFormat.RGBA_8888:
					{
						pixelFormat = PixelFormat.Format32bppArgb;
						// GDI+ 32bpp ARGB keeps each pixel as B,G,R,A in memory, so swapping bytes
						// 0 and 2 turns R,G,B,A into that order. This changes the caller's array.
						for (int i = 0; i < pixelData.Length; i += 4)
						{
							b = pixelData[i + 2];

							pixelData[i + 2] = pixelData[i];
							pixelData[i] = b;
						}
					}
					break;

					case ColorFormat.BGRA_8888:
					{
						pixelFormat = PixelFormat.Format32bppArgb;
					}
					break;

					case ColorFormat.RGBX_8888:
					{
						pixelFormat = PixelFormat.Format32bppRgb;
						for (int i = 0; i < pixelData.Length; i += 4)
						{
							b = pixelData[i + 2];

							// For RGBX the unused fourth byte is also set to 255 while red and
							// blue are swapped.
							pixelData[i + 3] = 255;
							pixelData[i + 2] = pixelData[i];
							pixelData[i] = b;
						}
					}
					break;

					case ColorFormat.RGB_888:
					{
						pixelFormat = PixelFormat.Format24bppRgb;
					}
					break;

					case ColorFormat.RGB_565:
					{
						pixelFormat = PixelFormat.Format16bppRgb565;
					}
					break;
				}

				if (pixelFormat != PixelFormat.DontCare)
				{
					using (SystemBitmap bmp = new SystemBitmap(Convert.ToInt32(info.Width), Convert.ToInt32(info.Height), pixelFormat))
					{
						BitmapData bd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, pixelFormat);
						// The buffer is copied as one block from Scan0. Its rows must therefore
						// match the bitmap stride, and its length must not exceed the locked area.
						Marshal.Copy(pixelData, 0, bd.Scan0, pixelData.Length);
						bmp.UnlockBits(bd);

						MemoryStream stream = new MemoryStream();
						bmp.Save(stream, format ?? ImageFormat.Tiff);

						// The stream is rewound so that WPF decodes from the first byte that Save
						// wrote.
						stream.Position = 0;

						return StreamToBitmapImage(stream);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Freeze makes the image read-only, so it can be used on threads other than the one that
		/// created it.
		/// </summary>
		private static BitmapImage StreamToBitmapImage(Stream stream)
		{
			if (stream != null)
			{
				BitmapImage image = new BitmapImage();
				image.BeginInit();
				image.StreamSource = stream;
				image.EndInit();
				image.Freeze();

				return image;
			}

			return null;
		}

		#endregion Methods
	}
}
