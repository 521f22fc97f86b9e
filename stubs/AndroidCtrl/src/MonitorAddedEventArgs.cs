// Stand-in for the Android device control library (AndroidCtrl): event data of a device monitor
// that found devices added. Plain data.
namespace AndroidCtrl;

/// <summary>
/// Event data of a device monitor: the devices that were added.
/// </summary>
public class MonitorAddedEventArgs : EventArgs
{
    /// <summary>
    /// Gets the devices that were added.
    /// </summary>
    public IEnumerable<IDeviceInfo> Devices { get; }
}
