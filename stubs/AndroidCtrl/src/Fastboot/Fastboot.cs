// Stand-in for the Android device control library (AndroidCtrl): the fastboot program. Neither the
// program nor a device is there: selecting fails, no client is handed out, the monitor never runs
// and the events never fire.
using AndroidCtrl.Internal;

namespace AndroidCtrl.Fastboot;

/// <summary>
/// The fastboot program: its device monitor, its library-wide device selection and the clients of
/// its devices.
/// </summary>
public static class Fastboot
{
    /// <summary>
    /// Gets the monitor of the fastboot device list, never null.
    /// </summary>
    public static IMonitor Monitor { get; } = new NoDeviceMonitor(MonitorMode.DevicesMonitor);

    /// <summary>
    /// Never raised: no device is listed, so none is removed.
    /// </summary>
    public static event EventHandler<DeviceRemovedEventArgs> Removed { add { } remove { } }

    /// <summary>
    /// Never raised: no device is listed, so none is selected.
    /// </summary>
    public static event EventHandler<DeviceSelectedEventArgs> Selected { add { } remove { } }

    /// <summary>
    /// Gets the client of a device.
    /// </summary>
    /// <param name="device">The device.</param>
    /// <returns>Always null: no device is attached.</returns>
    public static IFastbootClient? Instance(IDeviceInfo device) => null;

    /// <summary>
    /// Selects a device for all callers that follow the library-wide selection.
    /// </summary>
    /// <param name="device">The device.</param>
    /// <returns>Always false: the device is not attached.</returns>
    public static bool Select(IDeviceInfo device) => false;

    /// <summary>
    /// Clears the library-wide selection; nothing is ever selected here.
    /// </summary>
    public static void Select()
    {
    }
}
