/*
 * Opens a remote desktop window for one device: it builds a RemoteDesktopModel, binds it as
 * DataContext and starts its framebuffer stream at once.
 */
using System.Windows;
using AndroidCtrl;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Internal;

namespace AndroidCtrlUI.RemoteDesktop.Windows
{
    public partial class DefaultWindow : Window
    {
        public DefaultWindow(IDeviceInfo device)
        {
            // -- Note: 7.0.3u version change (exception handling for null parameters, etc.)
            if (device == null)
            {
                throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo));
            }

            InitializeComponent();
            Title += " - " + device.Serial;

            RemoteDesktopModel vm = new(device);

            // Closing disposes the model, which frees its shell, framebuffer and bridge and
            // unhooks its input-language handler.
            Closing += (s, e) => vm?.Dispose();

            DataContext = vm;
            vm.Start();
        }
    }
}
