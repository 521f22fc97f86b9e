// Stand-in for the Android device control library (AndroidCtrl): the targets of "fastboot reboot".
namespace AndroidCtrl.Fastboot;

/// <summary>
/// What a device reboots into when fastboot restarts it.
/// </summary>
public enum BootMode
{
    /// <summary>
    /// The system.
    /// </summary>
    Normal,

    /// <summary>
    /// The bootloader again.
    /// </summary>
    Bootloader
}
