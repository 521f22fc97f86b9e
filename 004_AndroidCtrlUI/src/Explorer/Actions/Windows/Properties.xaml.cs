using System;
using System.Windows;

using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Explorer.Actions.Models;

namespace AndroidCtrlUI.Explorer.Actions.Windows
{
    /// <summary>A user control tha shows the properties of a file, directory or mount point.</summary>
    public sealed partial class Properties : Window
    {
        /// <summary>The constructor.</summary>
        /// <param name="element">The element to show its properties.</param>
        /// <param name="onClose">A method to invoke when the control was closed.</param>
        public Properties(Object element, EventHandler onClose)
        {
            // The view model raises the combined delegate, which notifies the caller and then
            // closes this window.
            onClose += OnClose;
            InitializeComponent();
            // A null element matches no pattern and ends in the ArgumentException below.
            if (element is ADirectoryInfo di)
            {
                Title += " " + di.Name;
                DataContext = new Models.Properties(di, onClose);
            }
            else if (element is AFileInfo fi)
            {
                Title += " " + fi.Name;
                DataContext = new Models.Properties(fi, onClose);
            }
            else if (element is AMountPointInfo mp)
            {
                // A mount point has no Name here, so its root directory goes in the title.
                Title += " " + mp.RootDirectory;
                DataContext = new Models.Properties(mp, onClose);
            }
            else
            {
                throw ExFactory.Argument(nameof(element), $"The provided object is no {typeof(ADirectoryInfo)}, {typeof(AFileInfo)} or {typeof(AMountPointInfo)}.");
            }
        }
        /// <summary>
        /// Invoke marshals Close to the UI thread that owns the window.
        /// </summary>
        private void OnClose(object? sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() => { Close(); }));
        }
    }
}
