using System;
using System.Windows;

using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Explorer.Actions.Models;

namespace AndroidCtrlUI.Explorer.Actions.Windows
{
    /// <summary>A user control that edits a text file on the device.</summary>
    public partial class Edit : Window
    {
        /// <summary>The constructor.</summary>
        /// <param name="fileInfo">The text file to edit.</param>
        /// <param name="openAs">True, if the text file should be opened for select the application to open.</param>
        /// <param name="onClose">A method to invoke when the control was closed.</param>
        public Edit(AFileInfo fileInfo, Boolean openAs, EventHandler onClose)
        {
            if (fileInfo == null) throw ExFactory.ArgumentNull(nameof(fileInfo), typeof(AFileInfo));

            InitializeComponent();
            // The view model gets no close callback, so only the user closes this window.
            Models.Edit vm = new Models.Edit(fileInfo, openAs);
            Closed += (s, e) =>
            {
                // The caller is notified before the view model is disposed, so it still runs while
                // the view model is alive.
                onClose?.Invoke(this, EventArgs.Empty);
                vm?.Dispose();
            };
            DataContext = vm;
        }
    }
}
