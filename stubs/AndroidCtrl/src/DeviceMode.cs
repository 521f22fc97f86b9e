// Stand-in for the Android device control library (AndroidCtrl): the program a device is listed by.
namespace AndroidCtrl;

/// <summary>
/// The program mode a device is listed in.
/// </summary>
public enum DeviceMode
{
    /// <summary>
    /// Listed by adb as a running system.
    /// </summary>
    ADB,

    /// <summary>
    /// Listed by adb while it runs the recovery.
    /// </summary>
    Recovery,

    /// <summary>
    /// Listed by fastboot (bootloader).
    /// </summary>
    Fastboot
}
