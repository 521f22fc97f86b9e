// Stand-in for the Android device control library (AndroidCtrl): the fastboot client of one device.
// No device is attached in this stand-in, so Fastboot.Instance never hands out a client and nothing
// implements this interface.
namespace AndroidCtrl.Fastboot;

/// <summary>
/// The fastboot client of one device.
/// </summary>
public interface IFastbootClient
{
    /// <summary>
    /// Reboots the device.
    /// </summary>
    /// <param name="mode">What the device reboots into.</param>
    /// <returns>True if the device accepted the command.</returns>
    bool Reboot(BootMode mode);
}
