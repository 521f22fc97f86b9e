// Stand-in for the Android device control library (AndroidCtrl): event data of a device monitor
// that found devices changed. Plain data.
namespace AndroidCtrl;

/// <summary>
/// Event data of a device monitor: the devices that were changed.
/// </summary>
public class MonitorChangedEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of <see cref="MonitorChangedEventArgs"/>.
    /// </summary>
    /// <param name="devices">The devices that were changed.</param>
    public MonitorChangedEventArgs(IEnumerable<IDeviceInfo> devices)
    {
        Devices = devices ?? Array.Empty<IDeviceInfo>();
    }

    /// <summary>
    /// Gets the devices that were changed.
    /// </summary>
    public IEnumerable<IDeviceInfo> Devices { get; }
}
