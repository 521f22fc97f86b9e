using System;
using System.Windows;

using AndroidCtrl;
using AndroidCtrl.ADB.ClientIO;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Explorer.Actions.Models;
using AndroidCtrlUI.Internal;

namespace AndroidCtrlUI.Explorer.Actions.Windows
{
    /// <summary>A user control that copies or moves files and directoris on the device.</summary>
    public sealed partial class Copy : Window
    {
        /// <summary>The constructor.</summary>
        /// <param name="device">The device of the source (and destination).</param>
        /// <param name="sender">The directory of the source.</param>
        /// <param name="receiver">The directory of the destination.</param>
        /// <param name="destDirName">The name of the destination directory on the device.</param>
        /// <param name="data">The source file and directory paths to copy or move.</param>
        /// <param name="moveElements">True, if source files and directories should be moved to the destination.</param>
        /// <param name="scanMedia">True, if all destination files should be scanned by the media scanner so that they are usable by Android media applications.</param>
        /// <param name="onClose">A method to invoke when the control was closed.</param>
        public Copy(IDeviceInfo device, string sender, string receiver, string destDirName, String[] data, Boolean moveElements, Boolean scanMedia, EventHandler onClose)
            : this(device, sender, null, receiver, destDirName, data, moveElements, scanMedia, onClose)
        {
        }

        /// <summary>The constructor.</summary>
        /// <param name="srcDevice">The device of the source.</param>
        /// <param name="sender">The directory of the source.</param>
        /// <param name="destDevice">The device of the destination.</param>
        /// <param name="receiver">The directory of the destination.</param>
        /// <param name="destDirName">The name of the destination directory.</param>
        /// <param name="data">The source file and directory paths to copy or move.</param>
        /// <param name="moveElements">True, if source files and directories should be moved to the destination.</param>
        /// <param name="scanMedia">True, if all destination files should be scanned by the media scanner so that they are usable by Android media applications.</param>
        /// <param name="onClose">A method to invoke when the control was closed.</param>
        public Copy(IDeviceInfo srcDevice, string sender, IDeviceInfo? destDevice, string receiver, string destDirName, String[] data, Boolean moveElements, Boolean scanMedia, EventHandler onClose)
        {
            // sender is not checked here, so a null or empty source directory reaches the view
            // model unchanged.
            if (srcDevice == null) throw ExFactory.ArgumentNull(nameof(srcDevice), typeof(IDeviceInfo));
            if (string.IsNullOrEmpty(receiver)) throw ExFactory.ArgumentNullOrEmpty(nameof(receiver), typeof(String));
            if (string.IsNullOrEmpty(destDirName)) throw ExFactory.ArgumentNullOrEmpty(nameof(destDirName), typeof(String));
            if (data == null) throw ExFactory.ArgumentNull(nameof(data), typeof(String[]));

            // Delegates are immutable, so this builds a new chain of the caller's handler followed
            // by OnClose and leaves the caller's reference untouched. If onClose is null, the
            // chain is just OnClose. Only the combined delegate given to the view model closes
            // this window.
            onClose += OnClose;
            InitializeComponent();
            // Example title: "<move text> - (A -> B)" for two devices, or "<copy text> - (A)" when
            // destDevice is null. A null destDevice means source and destination are on the same
            // device.
            Title = $"{(moveElements ? Helper.GetString("general_move") : Helper.GetString("general_copy"))} - ({srcDevice.Serial}{(destDevice != null ? " -> " + destDevice.Serial : string.Empty)})";
            Models.Copy vm = new Models.Copy(srcDevice, sender, destDevice, receiver, destDirName, data, moveElements, scanMedia, onClose);
            // The view model lives exactly as long as the window and is disposed on every close,
            // whether the operation finished or the user closed it.
            Closed += (s, e) => { vm?.Dispose(); };
            DataContext = vm;
        }
        private void OnClose(object? sender, EventArgs e)
        {
            // Invoke runs Close on the window's UI thread, so the view model may raise onClose
            // from any thread.
            Dispatcher.Invoke(new Action(() => { Close(); }));
        }
    }
}
