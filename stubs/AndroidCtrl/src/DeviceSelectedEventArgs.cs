// Stand-in for the Android device control library (AndroidCtrl): event data telling that
// the device selection changed. Plain data.
namespace AndroidCtrl;

/// <summary>
/// Event data telling that the device selection changed.
/// </summary>
public class DeviceSelectedEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of <see cref="DeviceSelectedEventArgs"/>.
    /// </summary>
    /// <param name="id">The device's serial number.</param>
    public DeviceSelectedEventArgs(string id)
    {
        ID = id;
    }

    /// <summary>
    /// Gets the device's serial number.
    /// </summary>
    public string ID { get; }
}
