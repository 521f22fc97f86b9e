// Stand-in for the Android device control library (AndroidCtrl): the busybox tools of one device.
// No device is attached in this stand-in, so nothing implements this interface.
namespace AndroidCtrl.ADB.Device.BusyBox;

/// <summary>
/// The busybox tools of one device.
/// </summary>
public interface IBusyBox
{
    /// <summary>
    /// Gets the tar tool.
    /// </summary>
    ITar Tar { get; }
}
