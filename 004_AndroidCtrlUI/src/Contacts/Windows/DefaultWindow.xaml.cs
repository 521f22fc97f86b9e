using AndroidCtrl;
using AndroidCtrl.Internal;
using System;
using System.Windows;

namespace AndroidCtrlUI.Contacts.Windows
{
    /// <summary>
    /// Represents a generic <see cref="Contacts"/> window.
    /// </summary>
    public partial class DefaultWindow : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultWindow"/> class.
        /// </summary>
        ///
        /// <param name="device">
        /// The Android device.
        /// </param>
        ///
        /// <exception cref="ArgumentNullException"/>
        public DefaultWindow(IDeviceInfo device)
        {
            // A device is required because the title and the model both depend on it.
            if (device is null) { throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo)); }

            this.InitializeComponent();
            // The serial in the title tells windows for different phones apart.
            this.Title += " - " + device.Serial;

            var vm = new ContactsModel(device);
            // Disposing on Closing releases the bridge along with the window.
            this.Closing += (s, e) =>
            {
                vm?.Dispose();
            };
            this.DataContext = vm;
        }
    }
}
