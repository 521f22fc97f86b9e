// Stand-in for the missing SharedUI UI helper library: icons of the Windows shell.
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace SharedUI.Tools
{
    /// <summary>
    /// Reads icons from the Windows shell (SHGetFileInfo). Each call returns a new icon the caller
    /// owns; null when the shell has none.
    /// </summary>
    public static class Icons
    {
        #region Methods

        /// <summary>
        /// Returns the shell's folder icon, the closed or the open one.
        /// </summary>
        public static Icon OfFolder(bool closed, bool small)
            => Get("folder", FILE_ATTRIBUTE_DIRECTORY, SHGFI_USEFILEATTRIBUTES | (closed ? 0 : SHGFI_OPENICON), small, false);

        /// <summary>
        /// Returns the shell's icon for the extension of the path (the file need not exist); a
        /// null or empty path gives the icon of a file without extension.
        /// </summary>
        public static Icon OfExtension(string path, bool link, bool small)
            => Get(String.IsNullOrEmpty(path) ? "file" : Path.GetFileName(path.TrimEnd('/', '\\')), FILE_ATTRIBUTE_NORMAL, SHGFI_USEFILEATTRIBUTES, small, link);

        /// <summary>
        /// Returns the icon of the file itself (e.g. the icon of a program), or with checkDisk
        /// false the icon of its extension.
        /// </summary>
        public static Icon OfPath(string path, bool small, bool checkDisk, bool link)
            => Get(path, FILE_ATTRIBUTE_NORMAL, checkDisk ? 0 : SHGFI_USEFILEATTRIBUTES, small, link);

        private static Icon Get(string path, uint attributes, uint flags, bool small, bool link)
        {
            if (!OperatingSystem.IsWindows() || String.IsNullOrEmpty(path))
                return null;

            flags |= SHGFI_ICON | (small ? SHGFI_SMALLICON : SHGFI_LARGEICON) | (link ? SHGFI_LINKOVERLAY : 0);
            var info = new SHFILEINFO();
            if (SHGetFileInfo(path, attributes, ref info, (uint)Marshal.SizeOf(info), flags) == IntPtr.Zero || info.hIcon == IntPtr.Zero)
                return null;

            // The clone owns its own handle, so the shell's handle can be released at once.
            try
            {
                using (Icon icon = Icon.FromHandle(info.hIcon))
                    return (Icon)icon.Clone();
            }
            finally
            {
                DestroyIcon(info.hIcon);
            }
        }

        #endregion

        #region Native

        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_OPENICON = 0x2;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint SHGFI_LINKOVERLAY = 0x8000;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        #endregion
    }
}
