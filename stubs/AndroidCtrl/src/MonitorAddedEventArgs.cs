// Stand-in for the Android device control library (AndroidCtrl): event data of a device monitor
// that found devices added. Plain data.
namespace AndroidCtrl;

/// <summary>
/// Event data of a device monitor: the devices that were added.
/// </summary>
public class MonitorAddedEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of <see cref="MonitorAddedEventArgs"/>.
    /// </summary>
    /// <param name="devices">The devices that were added.</param>
    public MonitorAddedEventArgs(IEnumerable<IDeviceInfo> devices)
    {
        Devices = devices ?? Array.Empty<IDeviceInfo>();
    }

    /// <summary>
    /// Gets the devices that were added.
    /// </summary>
    public IEnumerable<IDeviceInfo> Devices { get; }
}
