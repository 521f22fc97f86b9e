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
    /// <summary>A user control that deletes directories and files on the device.</summary>
    public sealed partial class Delete : Window
    {
        /// <summary>The constructor.</summary>
        /// <param name="device">The device of the element to delete.</param>
        /// <param name="todelete">The elements to delete.</param>
        /// <param name="scanMedia">True, if the element should be scanned by media scanner after deleting it else false.</param>
        /// <param name="onClose">A method to invoke when the control was closed.</param>
        public Delete(IDeviceInfo device, IList<String> todelete, Boolean scanMedia, EventHandler onClose)
        {
            if (device == null) throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo));
            if (todelete == null) throw ExFactory.ArgumentNull(nameof(todelete), typeof(IList<String>));

            // The view model gets the combined delegate, so finishing both notifies the caller and
            // closes this window.
            onClose += OnClose;
            InitializeComponent();
            // This appends to the title set in XAML, so it must run after InitializeComponent.
            Title += " - (" + device.Serial + ")";
            Models.Delete vm = new Models.Delete(device, todelete, scanMedia, onClose);
            // The view model is disposed on every close, not only when the delete completes.
            Closed += (s, e) => { vm?.Dispose(); };
            DataContext = vm;
        }
        private void OnClose(object? sender, EventArgs e)
        {
            // Close must run on the UI thread that owns the window.
            Dispatcher.Invoke(new Action(() => { Close(); }));
        }
    }
}
