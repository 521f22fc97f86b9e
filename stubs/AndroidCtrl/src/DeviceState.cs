// Stand-in for the Android device control library (AndroidCtrl): the state column of a device
// listing.
namespace AndroidCtrl;

/// <summary>
/// The state a device is listed in.
/// </summary>
public enum DeviceState
{
    /// <summary>
    /// Not known, e.g. no device.
    /// </summary>
    Unknown,

    /// <summary>
    /// Reachable by adb ("device" in the listing).
    /// </summary>
    Online,

    /// <summary>
    /// Waiting in the bootloader, reachable by fastboot.
    /// </summary>
    Bootloader,

    /// <summary>
    /// Running the recovery.
    /// </summary>
    Recovery,

    /// <summary>
    /// Waiting for a sideload.
    /// </summary>
    Sideload,

    /// <summary>
    /// Connected, but this computer is not authorized yet.
    /// </summary>
    Unauthorized,

    /// <summary>
    /// Listed, but not reachable ("offline" in the listing).
    /// </summary>
    Offline
}
