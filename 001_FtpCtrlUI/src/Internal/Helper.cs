/*
 * Shared helpers for the FTP explorer UI. They find a free name for a copied file or folder on
 * disk or on the server, fetch cached icons, load images packed into an assembly, and look up
 * localised strings. Both path methods rely on GetCopyNum, which strips an existing " (n)" suffix
 * so that repeated copies count upward instead of stacking suffixes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media.Imaging;
using SharedUI.Explorer;
using static SharedUI.Tools.BitmapStore;
using static SharedUI.Tools.ImgConverter;
using static SharedUI.Tools.Icons;

namespace FtpCtrlUI.Internal
{
	internal static class Helper
	{
		#region Variables

		public static string BasePath { get; } = AppDomain.CurrentDomain.BaseDirectory;
		/// <summary>
		/// UTF-8 without a byte-order mark.
		/// </summary>
		public static Encoding UTF8 { get; } = new UTF8Encoding(false);

		#endregion

		#region Methods

		/// <summary>
		/// Returns localPath unchanged when nothing exists there. Otherwise it inserts " (n)"
		/// before the extension and counts up until a free name turns up. Example: with
		/// "report.txt" present, name is "report" and ext is ".txt", so it tries "report (1).txt".
		/// With "report (2).txt" present, GetCopyNum gives "report" and 3, so it tries "report
		/// (3).txt".
		/// </summary>
		public static string CheckFreeLocalPath(string localPath)
		{
			if (File.Exists(localPath))
			{
				var fi = new FileInfo(localPath);
				// Splits at the first dot, so "a.tar.gz" gives name "a" and extension ".tar.gz".
				string name = fi.Name.Split('.')[0];
				string ext = fi.Name[name.Length..];

				(name, int i) = GetCopyNum(name);
				while (File.Exists(localPath))
				{
					localPath = Path.Combine(fi.DirectoryName, $"{name} ({i}){ext}");
					i++;
				}
			}
			else if (Directory.Exists(localPath))
			{
				var di = new DirectoryInfo(localPath);
				(string name, int i) = GetCopyNum(di.Name);

				while (Directory.Exists(localPath))
				{
					// Folders take no extension: "Data" becomes "Data (1)" in the same parent
					// folder.
					localPath = Path.Combine(di.Parent.FullName, $"{name} ({i})");
					i++;
				}
			}

			return localPath;
		}
		/// <summary>
		/// Uses the same naming as CheckFreeLocalPath, but each existence test goes through the
		/// client's IO, so every attempt queries the server.
		/// </summary>
		public static string CheckFreeRemotePath(FtpCtrl.IFtpClient client, string remotePath)
		{
			FtpCtrl.IO.FFileInfo f;
			FtpCtrl.IO.FDirectoryInfo di;
			if ((f = client.IO.FileInfo(remotePath)).Exists)
			{
				string name = f.Name.Split('.')[0];
				string ext = f.Name[name.Length..];

				(name, int i) = GetCopyNum(name);
				while (client.IO.FileInfo(remotePath).Exists)
				{
					remotePath = FtpCtrl.IO.UPath.Combine(f.DirectoryName, $"{name} ({i}){ext}");
					i++;
				}
			}
			else if ((di = client.IO.DirectoryInfo(remotePath)).Exists)
			{
				(string name, int i) = GetCopyNum(di.Name);

				while (client.IO.DirectoryInfo(remotePath).Exists)
				{
					remotePath = FtpCtrl.IO.UPath.Combine(di.Parent.FullName, $"{name} ({i})");
					i++;
				}
			}

			return remotePath;
		}
		/// <summary>
		/// Caches each image in BitmapStore under element type, key and size, and builds it only on
		/// a miss. Credential uses the fixed key "Ftp" and the large size whatever small says.
		/// Drive and FileSystem use no key, so there is one image per size. File and the remaining
		/// types are keyed by path, with FileLink taking an extension icon and all other types a
		/// folder icon.
		/// </summary>
		public static BitmapSource GetIcon(ElementType id, string path, bool small = true)
		{
			BitmapSource img;
			if (id == ElementType.Credential)
			{
				if ((img = Get(id, "Ftp", false)) == null)
				{
					img = GetImage("fs/root_ftp.ico");
					Add(img, id, "Ftp", false);
				}
			}
			else if (id == ElementType.Drive)
			{
				if ((img = Get(id, null, small)) == null)
				{
					img = IconToBitmapImage(OfFolder(false, small));
					Add(img, id, null, small);
				}
			}
			else if (id == ElementType.FileSystem)
			{
				if ((img = Get(id, null, small)) == null)
				{
					img = IconToBitmapImage(OfFolder(true, small));
					Add(img, id, null, small);
				}
			}
			else if (id == ElementType.File)
			{
				if ((img = Get(id, path, small)) == null)
				{
					img = IconToBitmapImage(OfExtension(path, false, small));
					Add(img, id, path, small);
				}
			}
			else if ((img = Get(id, path, small)) == null)
			{
				img = IconToBitmapImage(id == ElementType.FileLink ? OfExtension(path, true, small) : OfFolder(true, small));
				Add(img, id, path, small);
			}

			return img;
		}

		/// <summary> Gets the icon of current Assembly with the given source URL. </summary>
		public static BitmapSource GetImage(string path)
		{
			return GetImage("FtpCtrlUI", path);
		}

		/// <summary> Gets the icon of target Assembly with the given source URL. </summary>
		public static BitmapSource GetImage(string ns, string path)
		{
			try
			{
				// Builds a pack URI into the named assembly's Resources folder. A
				// FileNotFoundException or UriFormatException makes this return null.
				return new BitmapImage(new Uri("pack://application:,,,/" + ns + ";component/Resources/" + path));
			}
			catch (FileNotFoundException)
			{
			}
			catch (UriFormatException)
			{
			}

			return null;
		}

		/// <summary> Gets the string value with the given resource key. </summary>
		public static string GetString(string res)
		{
			return GetStringEx("ftpctrlui", res);
		}

		/// <summary> Gets the string value with the given resource key. </summary>
		public static string GetString(string res, object part)
		{
			return GetStringEx("ftpctrlui", res + part);
		}

		/// <summary> Gets the string value with the given resource key within the namespace. </summary>
		public static string GetStringEx(string ns, string res)
		{
			// The key is lowercased after joining, e.g. GetString("Title", 2) looks up
			// "ftpctrlui_title2".
			string key = ns + "_" + res;
			key = key.ToLowerInvariant();

			string val = Application.Current?.TryFindResource(key)?.ToString();
			if (!string.IsNullOrEmpty(val))
			{
				// A literal backslash-n in the stored text becomes a real line break. A missing or
				// empty resource, or no running Application, returns the key itself.
				return val.Replace(@"\n", "\n", StringComparison.Ordinal);
			}
			else
			{
				return key;
			}
		}

		/// <summary> Gets the string value with the given resource key within the namespace. </summary>
		public static string GetStringEx(string ns, string res, object part)
		{
			return GetStringEx(ns, res + part);
		}

		private static System.Tuple<string, int> GetCopyNum(string name)
		{
			// Matches only a trailing "(digits)". A number too large for int fails TryParse and
			// counts as no suffix. Example: "report (2)" gives "report" and 3, while "report"
			// gives itself and 1.
			var mc = Regex.Match(name, @"\((?<NUM>[0-9]{1,})\)$");
			if (mc.Success && int.TryParse(mc.Groups["NUM"].Value, out int i))
			{
				return new System.Tuple<string, int>(Regex.Replace(name, @"\s{0,1}\(" + mc.Groups["NUM"].Value + @"\)", ""), i + 1);
			}
			return new System.Tuple<string, int>(name, 1);
		}

		#endregion
	}
}
