using System;
using System.Runtime.InteropServices;

namespace AndroidCtrlUI.Internal
{
	/// <summary>
	/// The Win32 declarations <see cref="Shell"/> opens files with.
	/// </summary>
	internal static class NativeMethods
	{
		#region Enums

		/// <summary>
		/// How the window of the started application is shown (the SW_* values).
		/// </summary>
		internal enum AW_State
		{
			SHOW = 5
		}

		/// <summary>
		/// The SEE_MASK_* flags of <see cref="SHELLEXECUTEINFO.fMask"/>.
		/// </summary>
		[Flags]
		internal enum ShellExecuteInfoFlags : uint
		{
			SEE_MASK_INVOKEIDLIST = 0x0000000C
		}

		/// <summary>
		/// The shell verbs; the name is passed as the verb.
		/// </summary>
		internal enum SHEXInfoVerb
		{
			/// <summary>
			/// Opens the file with its associated application.
			/// </summary>
			OPEN,

			/// <summary>
			/// Shows the "Open with" dialog.
			/// </summary>
			OPENAS
		}

		#endregion Enums

		#region Structs

		/// <summary>
		/// The SHELLEXECUTEINFO structure of ShellExecuteEx, in its native layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct SHELLEXECUTEINFO
		{
			public int cbSize;
			public uint fMask;
			public IntPtr hwnd;
			public string lpVerb;
			public string lpFile;
			public string lpParameters;
			public string lpDirectory;
			public AW_State nShow;
			public IntPtr hInstApp;
			public IntPtr lpIDList;
			public string lpClass;
			public IntPtr hkeyClass;
			public uint dwHotKey;
			public IntPtr hIcon;
			public IntPtr hProcess;
		}

		#endregion Structs

		#region Methods

		[DllImport("shell32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

		#endregion Methods
	}
}
