/*
 * Window that shows a battery monitor for one device, with the device serial added to the title.
 * It creates the model, starts polling at once and disposes the model when the window closes.
 */
using System.Windows;
using AndroidCtrl;
using AndroidCtrl.Internal;

namespace AndroidCtrlUI.Battery.Windows;

public partial class DefaultMonitorWindow : Window
{
    public DefaultMonitorWindow(IDeviceInfo device)
    {
        if (device == null)
        {
            throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo));
        }

        InitializeComponent();

        Title = $"{Title} - {device.Serial}";

        var vm = new MonitorModel(device);
        Closing += (_, _) =>
        {
            vm?.Dispose();
        };
        DataContext = vm;

        vm.Start();
    }
}
