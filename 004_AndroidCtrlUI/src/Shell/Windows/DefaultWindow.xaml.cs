/*
 * Opens a shell window for a non-null device. It builds a ShellModel, shows the shell version,
 * process ID and device serial in the title, and disposes the model when the window closes, which
 * stops the shell and releases the bridge.
 */
using System;
using System.Globalization;
using AndroidCtrl;
using AndroidCtrlUI.Internal;
using AndroidCtrl.Internal;

namespace AndroidCtrlUI.Shell.Windows;

public partial class DefaultWindow : System.Windows.Window 
{
    public DefaultWindow(IDeviceInfo device)
    {
        if (device == null)
        {
            throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo));
        }

        InitializeComponent();

        var vm = new ShellModel(device);

        Title = string.Format(CultureInfo.InvariantCulture, Helper.GetString("shell"), (int)vm.Version, vm.ID) + " - " + device.Serial;

        Closing += (s, e) =>
        {
            vm?.Dispose();
        };

        DataContext = vm;
    }
}
