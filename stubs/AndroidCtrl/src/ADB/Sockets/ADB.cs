// Stand-in for the Android device control library (AndroidCtrl): the adb server reached over its
// socket ("socket ADB"). Neither the server nor a device is there: selecting fails and the monitor
// never runs.
using AndroidCtrl.Internal;

namespace AndroidCtrl.ADB.Sockets;

/// <summary>
/// The adb server reached over its socket: its device monitor and its library-wide device selection.
/// </summary>
public static class ADB
{
    /// <summary>
    /// Gets the monitor of the server's device list, never null.
    /// </summary>
    public static IMonitor Monitor { get; } = new NoDeviceMonitor(MonitorMode.DevicesMonitor);

    /// <summary>
    /// Selects a device for all bridges that follow the library-wide selection.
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
