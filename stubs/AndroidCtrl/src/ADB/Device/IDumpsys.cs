// Stand-in for the Android device control library (AndroidCtrl): the "dumpsys" reports of one
// device. No device is attached in this stand-in, so nothing implements this interface.
namespace AndroidCtrl.ADB.Device;

/// <summary>
/// The "dumpsys" reports of one device.
/// </summary>
public interface IDumpsys
{
    /// <summary>
    /// Reads the battery report ("dumpsys battery").
    /// </summary>
    /// <returns>The report, or null if the device gave none.</returns>
    BatteryInfo? Battery();
}
