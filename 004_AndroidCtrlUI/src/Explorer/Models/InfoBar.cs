namespace AndroidCtrlUI.Explorer.Models
{
	using AndroidCtrl.ADB.Device.IO;
	using AndroidCtrlUI.Internal;
	using System.Text.RegularExpressions;
	using System.Windows.Media.Imaging;

	using Base = SharedUI.Explorer.Base;

	/// <summary>Represents an infobar object used to manage user information about items on ListView.</summary>
	public sealed class InfoBar : Base.InfoBarBase<ListView, ListViewItem>
	{
		/// <summary>Represents an infobar object used to manage user information about items on ListView.</summary>
		/// <param name="listView">Receives an instance of the ListView object to manage.</param>
		public InfoBar(ListView listView) : base(listView)
		{
			// The location icon starts as the Android storage icon, matching the root path each
			// Reset begins with.
			LocationIcon = Helper.GetIcon(SharedUI.Explorer.ElementType.Storage, "Android");
		}

		/// <summary>Gets the icon for the current path used to navigate the ListView.</summary>
		/// <param name="path">Path used to navigate the ListView.</param>
		/// <returns>Returns the <see cref="BitmapSource"/> object, null if path is empty.</returns>
		protected override BitmapSource GetIcon(string path)
		{
			if (string.IsNullOrEmpty(path))
				return null;

			if (path == "/" || path == "[Device]")
				return Helper.GetIcon(SharedUI.Explorer.ElementType.Storage, "Android");

			// Mount points such as "/sdcard/", "/extSdCard/", "/storage/sdcard1/" or
			// "/mnt/media_rw/sdcard-ext/" get the SD card icon, in any case; the path must end with "/".
			if (Regex.IsMatch(path, @"^(/(mnt(/media_rw)?|storage))?/(ext)?sd(card)?(-)?(ext)?[0-9]{0,}/$", RegexOptions.IgnoreCase))
				return Helper.GetIcon(SharedUI.Explorer.ElementType.SdCard, null, false);

			return Helper.GetIcon(SharedUI.Explorer.ElementType.Directory, path, false);
		}

		/// <summary>Gets the icon for the current ElementType used to navigate the ListView.</summary>
		/// <param name="type">Represents the element type for forcing icon extraction.</param>
		/// <param name="path">Current path.</param>
		/// <param name="small">Detect if requested icon is large of small.</param>
		/// <returns>Returns the <see cref="BitmapSource"/> object, null if path is empty.</returns>
		protected override BitmapSource GetIcon(SharedUI.Explorer.ElementType type, string path, bool small)
		{
			if (string.IsNullOrEmpty(path))
				return null;

			// Only the last name of the path is passed on, so the icon is chosen from the element
			// name rather than from the full location.
			return Helper.GetIcon(type, UPath.GetName(path), small);
		}
	}
}
