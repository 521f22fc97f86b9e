// Stand-in for the Android device control library (AndroidCtrl): event data telling that
// a device was removed from the list. Plain data.
namespace AndroidCtrl;

/// <summary>
/// Event data telling that a device was removed from the list.
/// </summary>
public class DeviceRemovedEventArgs : EventArgs
{
    /// <summary>
    /// Gets the device's serial number.
    /// </summary>
    public string ID { get; }
}
