// Stand-in for the Android device control library (AndroidCtrl): what a device monitor watches.
namespace AndroidCtrl;

/// <summary>
/// What a device monitor watches.
/// </summary>
public enum MonitorMode
{
    /// <summary>
    /// Scans the device list on request only.
    /// </summary>
    DevicesScanOnly,

    /// <summary>
    /// Watches the device list and reports every change.
    /// </summary>
    DevicesMonitor
}
