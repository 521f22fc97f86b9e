/*
 * Provides static helpers for the UI. They find an unused file or folder name, locally or on a
 * device over ADB, by adding a " (n)" counter, and they load and cache icons. They also build pack
 * URIs for embedded images and look up localized strings in application resources. Both free-path
 * methods use GetCopyNum, which strips an existing trailing counter from a name and returns the
 * next number to try. GetIcon asks BitmapStore first and loads and stores a bitmap only when the
 * store has none.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media.Imaging;

using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.Commands;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.ADB.Device.Logcat;

using SharedUI;
using SharedUI.Explorer;
using SharedUI.Tools;
using SharedUI.XTools;

namespace AndroidCtrlUI.Internal
{
	internal static class Helper
	{
		#region Properties

		public static string BasePath { get; } = AppDomain.CurrentDomain.BaseDirectory;

		#endregion Properties

		#region Methods

		/// <summary>
		/// Returns localPath unchanged when nothing exists there. For an existing file "report
		/// (2).txt" it gets ("report", 3) from GetCopyNum, then tries "report (3).txt", "report
		/// (4).txt" and so on in the same folder until a name is free.
		/// </summary>
		public static string CheckFreeLocalPath(string localPath)
		{
			int copyNum;
			string name;
			if (File.Exists(localPath))
			{
				FileInfo info = new FileInfo(localPath);

				// The name is cut at the first dot, so "a.tar.gz" gives name "a" and extension
				// ".tar.gz", and the whole extension is kept on every candidate.
				name = info.Name.Split('.')[0];
				string ext = info.Name[name.Length..];

				Tuple<string, int> tuple = GetCopyNum(name);
				name = tuple.Item1;
				copyNum = tuple.Item2;

				// The original path exists, so the loop runs at least once; each pass tests the
				// candidate it just built, so copyNum climbs past every taken name.
				while (File.Exists(localPath))
				{
					localPath = Path.Combine(info.DirectoryName, $"{name} ({copyNum}){ext}");
					copyNum++;
				}
			}
			else if (Directory.Exists(localPath))
			{
				DirectoryInfo info = new DirectoryInfo(localPath);
				Tuple<string, int> tuple = GetCopyNum(info.Name);
				name = tuple.Item1;
				copyNum = tuple.Item2;

				while (Directory.Exists(localPath))
				{
					localPath = Path.Combine(info.Parent.FullName, $"{name} ({copyNum})");
					copyNum++;
				}
			}

			return localPath;
		}

		/// <summary>
		/// Works like CheckFreeLocalPath but on the device. Every existence test is a fresh
		/// FileInfo or DirectoryInfo query through adb.Device.IO, and candidates are joined with
		/// UPath.Combine.
		/// </summary>
		public static string CheckFreeRemotePath(IADBClient adb, string remotePath)
		{
			int copyNum;
			string name;
			// The directory branch is reached only when the path is not an existing file.
			if (adb.Device.IO.FileInfo(remotePath) is AFileInfo fileInfo && fileInfo.Exists)
			{
				name = fileInfo.Name.Split('.')[0];
				string ext = fileInfo.Name[name.Length..];

				Tuple<string, int> tuple = GetCopyNum(name);
				name = tuple.Item1;
				copyNum = tuple.Item2;

				while (adb.Device.IO.FileInfo(remotePath).Exists)
				{
					remotePath = UPath.Combine(fileInfo.DirectoryName, $"{name} ({copyNum}){ext}");
					copyNum++;
				}
			}
			else if (adb.Device.IO.DirectoryInfo(remotePath) is ADirectoryInfo directoryInfo && directoryInfo.Exists)
			{
				Tuple<string, int> tuple = GetCopyNum(directoryInfo.Name);
				name = tuple.Item1;
				copyNum = tuple.Item2;

				while (adb.Device.IO.DirectoryInfo(remotePath).Exists)
				{
					remotePath = UPath.Combine(directoryInfo.Parent.FullName, $"{name} ({copyNum})");
					copyNum++;
				}
			}

			return remotePath;
		}

		/// <summary>
		/// Bitmaps are cached in BitmapStore under id, path and size. RootAndroid always uses the
		/// key "Android" with large size, the SD card, block and folder kinds ignore path, and the
		/// final branch keys by path so each extension gets its own icon.
		/// </summary>
		public static BitmapSource GetIcon(ElementType id, string path = null, bool small = true)
		{
			BitmapSource bitmap = null;
			if (id == ElementType.RootAndroid)
			{
				bitmap = BitmapStore.Get(id, "Android", false);
				if (bitmap == null)
				{
					bitmap = GetImage("fs/root_android.ico");
					BitmapStore.Add(bitmap, id, "Android", false);
				}
			}
			else if (id == ElementType.RootSdCard)
			{
				bitmap = BitmapStore.Get(id, null, small);
				if (bitmap == null)
				{
					bitmap = GetImage("fs/folder_sdcard.ico");
					BitmapStore.Add(bitmap, id, null, small);
				}
			}
			else if (id == ElementType.File_Block)
			{
				bitmap = BitmapStore.Get(id, null, small);
				if (bitmap == null)
				{
					bitmap = GetImage("fs/file_block.ico");
					BitmapStore.Add(bitmap, id, null, small);
				}
			}
			else if (id == ElementType.Folder || id == ElementType.Folder_Closed)
			{
				bitmap = BitmapStore.Get(id, null, small);
				if (bitmap == null)
				{
					bitmap = ImgConverter.IconToBitmapImage(Icons.OfFolder(id == ElementType.Folder_Closed, small));
					BitmapStore.Add(bitmap, id, null, small);
				}
			}
			else
			{
				bitmap = BitmapStore.Get(id, path, small);
				if (bitmap == null)
				{
					// Whether the element is File_Link is passed to Icons.OfExtension along with
					// the path and size.
					bitmap = ImgConverter.IconToBitmapImage(Icons.OfExtension(path, id == ElementType.File_Link, small));
					BitmapStore.Add(bitmap, id, path, small);
				}
			}

			return bitmap;
		}

		public static BitmapSource GetImage(string path)
		{
			return GetImage("AndroidCtrlUI", path);
		}

		public static BitmapSource GetImage(string ns, string path)
		{
			try
			{
				return new BitmapImage(new Uri($"pack://application:,,,/{ns};component/Resources/{path}"));
			}
			catch (FileNotFoundException) { }
			catch (UriFormatException) { }
			// A missing resource or a malformed URI yields null instead of throwing; other
			// exceptions still propagate.
			return null;
		}

		public static string GetString(string res)
		{
			return GetStringEx("androidctrlui", res);
		}

		public static string GetString(string res, object part)
		{
			return GetStringEx("androidctrlui", $"{res}{part}");
		}

		public static string GetStringEx(string ns, string res)
		{
			// Keys are lowercased "ns_res", so GetString("Title", 2) looks up
			// "androidctrlui_title2". With no application or no such resource the key itself is
			// returned, and literal "\n" sequences in found text become real newlines.
			string key = $"{ns}_{res}".ToLowerInvariant();
			return Application.Current?.TryFindResource(key)?.ToString() is string str ? str.Replace("\\n", "\n", StringComparison.Ordinal) : key;
		}

		public static string GetStringEx(string ns, string res, object part)
		{
			return GetStringEx(ns, $"{res}{part}");
		}

		private static Tuple<string, int> GetCopyNum(string name)
		{
			// Only a parenthesized number at the very end counts. "photo (7)" yields ("photo", 8),
			// while "photo" yields ("photo", 1). A number too large for int fails TryParse, so it
			// stays in the name and counting starts at 1.
			Match match = Regex.Match(name, @"\((?<NUM>[0-9]{1,})\)$");
			if (match.Success && int.TryParse(match.Groups["NUM"].Value, out int num))
			{
				// The replacement removes "(7)" together with at most one whitespace character
				// before it.
				return Tuple.Create(Regex.Replace(name, @"\s{0,1}\(" + match.Groups["NUM"].Value + @"\)", ""), num + 1);
			}
			else
			{
				return Tuple.Create(name, 1);
			}
		}

		#endregion Methods
	}
}
