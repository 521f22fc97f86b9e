// Stand-in for the Android device control library (AndroidCtrl): event data of a device monitor
// that found devices changed. Plain data.
namespace AndroidCtrl;

/// <summary>
/// Event data of a device monitor: the devices that were changed.
/// </summary>
public class MonitorChangedEventArgs : EventArgs
{
    /// <summary>
    /// Gets the devices that were changed.
    /// </summary>
    public IEnumerable<IDeviceInfo> Devices { get; }
}
