/*
 * Opens local files through the Win32 ShellExecuteEx call, either with the program associated with
 * them or with the "Open with" chooser. Open picks the verb and Execute fills the structure and
 * makes the call.
 */
using System.IO;
using System.Runtime.InteropServices;

using AndroidCtrl.ADB.Device.IO;

namespace AndroidCtrlUI.Internal
{
	internal static class Shell
	{
		#region Methods

		public static bool Execute(string fileName, NativeMethods.SHEXInfoVerb verb, NativeMethods.AW_State state = NativeMethods.AW_State.SHOW)
		{
			// cbSize must hold the marshalled size of the structure, and the verb string is the
			// enum member's name.
			NativeMethods.SHELLEXECUTEINFO info = new NativeMethods.SHELLEXECUTEINFO
			{
				cbSize = Marshal.SizeOf(typeof(NativeMethods.SHELLEXECUTEINFO)),
				lpVerb = verb.ToString(),
				lpFile = fileName,
				nShow = state,
				fMask = (uint)NativeMethods.ShellExecuteInfoFlags.SEE_MASK_INVOKEIDLIST
			};

			return NativeMethods.ShellExecuteEx(ref info);
		}

		/// <summary>
		/// With openAs the chooser is shown only for an existing file. A file without an extension
		/// goes straight to the chooser. Otherwise the chooser runs only when the default open
		/// returns false.
		/// </summary>
		public static bool Open(FileInfo fileInfo, bool openAs)
		{
			if (fileInfo == null)
			{
				return false;
			}

			if (openAs)
			{
				return fileInfo.Exists && Execute(fileInfo.FullName, NativeMethods.SHEXInfoVerb.OPENAS, NativeMethods.AW_State.SHOW);
			}
			if (string.IsNullOrEmpty(fileInfo.Extension))
			{
				return (Execute(fileInfo.FullName, NativeMethods.SHEXInfoVerb.OPENAS, NativeMethods.AW_State.SHOW));
			}
			return Execute(fileInfo.FullName, NativeMethods.SHEXInfoVerb.OPEN, NativeMethods.AW_State.SHOW) || Execute(fileInfo.FullName, NativeMethods.SHEXInfoVerb.OPENAS, NativeMethods.AW_State.SHOW);
		}

		#endregion Methods
	}
}
