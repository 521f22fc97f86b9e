// Stand-in for the Android device control library (AndroidCtrl): event data of a device monitor
// that found devices removed. Plain data.
namespace AndroidCtrl;

/// <summary>
/// Event data of a device monitor: the devices that were removed.
/// </summary>
public class MonitorRemovedEventArgs : EventArgs
{
    /// <summary>
    /// Gets the devices that were removed.
    /// </summary>
    public IEnumerable<IDeviceInfo> Devices { get; }
}
