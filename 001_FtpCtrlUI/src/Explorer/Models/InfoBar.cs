using System;
using System.Windows.Media.Imaging;
using FtpCtrl.IO;
using FtpCtrlUI.Internal;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;

namespace FtpCtrlUI.Explorer.Models
{
    /// <summary>
    /// The <see cref="InfoBar"/> class.
    /// </summary>
    public sealed class InfoBar
        : InfoBarBase<ListView, ListViewItem>
    {
        #region Ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoBar"/> class.
        /// </summary>
        public InfoBar(ListView basemodel)
            : base(basemodel)
        {
            // The status bar starts on the server icon, which is the same icon shown for the root
            // "/".
            LocationIcon = Helper.GetIcon(ElementType.Ftp, "Ftp", true);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the icon.
        /// </summary>
        protected override BitmapSource? GetIcon(string path)
        {
            // An empty path has no icon, and callers get null.
            if (String.IsNullOrEmpty(path))
                return null;

            // The root "/" gets the server icon; any other path is looked up as a file.
            if (path == "/")
                return Helper.GetIcon(ElementType.Ftp, "Ftp", true);
            
            return Helper.GetIcon(ElementType.File, path);
        }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        protected override BitmapSource? GetIcon(ElementType type, string path, bool small)
        {
            if (String.IsNullOrEmpty(path))
                return null;

            // Only the last path segment is passed on, so the icon depends on the name and not on
            // the folder it sits in.
            return Helper.GetIcon(type, UPath.GetName(path), small);
        }

        #endregion
    }
}
