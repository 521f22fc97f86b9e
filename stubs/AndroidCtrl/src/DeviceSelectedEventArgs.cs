// Stand-in for the Android device control library (AndroidCtrl): event data telling that
// the device selection changed. Plain data.
namespace AndroidCtrl;

/// <summary>
/// Event data telling that the device selection changed.
/// </summary>
public class DeviceSelectedEventArgs : EventArgs
{
    /// <summary>
    /// Gets the device's serial number.
    /// </summary>
    public string ID { get; }
}
