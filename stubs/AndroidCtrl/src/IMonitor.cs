// Stand-in for the Android device control library (AndroidCtrl): the watcher of the adb or fastboot
// device list. The stand-in's monitors (Internal/NoDeviceMonitor.cs) run without the programs and
// without a device, so they never start and never raise these events.
namespace AndroidCtrl;

/// <summary>
/// Watches the device list of adb or fastboot and reports devices that come, change or go.
/// </summary>
public interface IMonitor
{
    /// <summary>
    /// Gets a value indicating whether the monitor runs.
    /// </summary>
    bool IsStarted { get; }

    /// <summary>
    /// Gets what the monitor watches.
    /// </summary>
    MonitorMode Mode { get; }

    /// <summary>
    /// Occurs when devices were added to the list.
    /// </summary>
    event EventHandler<MonitorAddedEventArgs> Added;

    /// <summary>
    /// Occurs when listed devices changed (state or mode).
    /// </summary>
    event EventHandler<MonitorChangedEventArgs> Changed;

    /// <summary>
    /// Occurs when devices were removed from the list.
    /// </summary>
    event EventHandler<MonitorRemovedEventArgs> Removed;

    /// <summary>
    /// Stops the monitor.
    /// </summary>
    /// <param name="force">True to stop without waiting for a running scan.</param>
    /// <returns>True if the monitor was stopped.</returns>
    bool Close(bool force);

    /// <summary>
    /// Scans the device list at once.
    /// </summary>
    void ForceScan();

    /// <summary>
    /// Starts the monitor.
    /// </summary>
    /// <returns>True if the monitor runs.</returns>
    bool Start();
}
