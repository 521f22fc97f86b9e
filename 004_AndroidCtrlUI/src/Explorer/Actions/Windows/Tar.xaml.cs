using System;
using System.Collections.Generic;
using System.Windows;

using AndroidCtrl;
using AndroidCtrl.ADB.ClientIO;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Explorer.Actions.Models;
using AndroidCtrlUI.Internal;

namespace AndroidCtrlUI.Explorer.Actions.Windows
{
    /// <summary>A user control that tar/untar directoris on the device into/ from tar files.</summary>
    public sealed partial class Tar : Window
    {
        /// <summary>The constructor.</summary>
        /// <param name="device">The device of the source (and destination).</param>
        /// <param name="elements">The directories to tar or untar files to.</param>
        /// <param name="create">True, if the files should be tared, elsewhere the will be untared</param>
        /// <param name="scanMedia">True, if all destination files should be scanned by the media scanner so that they are usable by Android media applications.</param>
        /// <param name="onClose">A method to invoke when the control was closed.</param>
        public Tar(IDeviceInfo device, IList<TarItem> elements, Boolean create, Boolean scanMedia, EventHandler onClose)
        {
            if (device == null) throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo));
            if (elements == null) throw ExFactory.ArgumentNull(nameof(elements), typeof(IList<TarItem>));

            // The combined delegate lets the view model both notify the caller and close this
            // window when the operation ends.
            onClose += OnClose;
            InitializeComponent();
            // This replaces any XAML title and must follow InitializeComponent, which would
            // otherwise overwrite it. The next line appends the serial.
            Title = Helper.GetString(create ? "explorer_tar_title" : "explorer_untar_title");
            Title += " - (" + device.Serial + ")";
            Models.Tar vm = new Models.Tar(device, elements, create, scanMedia, onClose);
            // The view model is disposed whenever the window closes, including a close before tar
            // or untar finishes.
            Closed += (s, e) => { vm?.Dispose(); };
            DataContext = vm;
        }
        private void OnClose(object? sender, EventArgs e)
        {
            // Close must run on the window's UI thread, whichever thread raised onClose.
            Dispatcher.Invoke(new Action(() => { Close(); }));
        }
    }
}
