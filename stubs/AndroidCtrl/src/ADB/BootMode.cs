// Stand-in for the Android device control library (AndroidCtrl): the targets of "adb reboot".
namespace AndroidCtrl.ADB;

/// <summary>
/// What a device reboots into when adb restarts it.
/// </summary>
public enum BootMode
{
    /// <summary>
    /// The system.
    /// </summary>
    Normal,

    /// <summary>
    /// The bootloader (fastboot).
    /// </summary>
    Bootloader,

    /// <summary>
    /// The recovery.
    /// </summary>
    Recovery,

    /// <summary>
    /// The recovery, waiting for a sideload.
    /// </summary>
    Sideload
}
