// Stand-in for the Android device control library (AndroidCtrl): the device monitor of the bridges
// and of the static ADB and Fastboot classes. Neither the adb/fastboot programs nor a device are
// there, so it never starts, lists nothing and never raises its events.
namespace AndroidCtrl.Internal;

/// <summary>
/// The monitor of a device list that has no program behind it: it cannot start, a scan finds
/// nothing, and no event is ever raised.
/// </summary>
internal sealed class NoDeviceMonitor : IMonitor
{
    /// <summary>
    /// Initializes a new instance of <see cref="NoDeviceMonitor"/>.
    /// </summary>
    /// <param name="mode">What the monitor would watch.</param>
    internal NoDeviceMonitor(MonitorMode mode)
    {
        Mode = mode;
    }

    /// <summary>
    /// Always false: there is no program to watch.
    /// </summary>
    public bool IsStarted => false;

    /// <inheritdoc/>
    public MonitorMode Mode { get; }

    /// <summary>
    /// Never raised: no device comes.
    /// </summary>
    public event EventHandler<MonitorAddedEventArgs> Added { add { } remove { } }

    /// <summary>
    /// Never raised: no device is listed.
    /// </summary>
    public event EventHandler<MonitorChangedEventArgs> Changed { add { } remove { } }

    /// <summary>
    /// Never raised: no device is listed.
    /// </summary>
    public event EventHandler<MonitorRemovedEventArgs> Removed { add { } remove { } }

    /// <summary>
    /// Fails: the monitor never runs.
    /// </summary>
    public bool Close(bool force) => false;

    /// <summary>
    /// Finds nothing.
    /// </summary>
    public void ForceScan()
    {
    }

    /// <summary>
    /// Fails: there is no adb or fastboot program to watch.
    /// </summary>
    public bool Start() => false;
}
