// Stand-in for the Android device control library (AndroidCtrl): the adb client of one device. No
// device is attached in this stand-in, so ADBridge.Instance never hands out a client and nothing
// implements this interface.
using AndroidCtrl.ADB.Device;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.ADB.Device.Manager;
using AndroidCtrl.ADB.Device.Screen;
using AndroidCtrl.ADB.Device.Shell;

namespace AndroidCtrl.ADB;

/// <summary>
/// The adb client of one device.
/// </summary>
public interface IADBClient
{
    /// <summary>
    /// Gets the tools that work on the device (file system, busybox, dumpsys, packages, phone,
    /// content providers).
    /// </summary>
    IADBDevice Device { get; }

    /// <summary>
    /// Gets the device's serial number.
    /// </summary>
    string ID { get; }

    /// <summary>
    /// Gets the state the device had at the last command.
    /// </summary>
    DeviceState LastState { get; }

    /// <summary>
    /// Gets a value indicating whether busybox is installed on the device.
    /// </summary>
    bool UseBusyBox { get; }

    /// <summary>
    /// Gets a frame buffer reader of the device's screen, or null.
    /// </summary>
    IFramebuffer? GetFramebuffer();

    /// <summary>
    /// Gets an interactive shell on the device, or null.
    /// </summary>
    IShell? GetShell();

    /// <summary>
    /// Installs an APK file from this computer ("adb install").
    /// </summary>
    /// <param name="localApkPath">The path of the APK file on this computer.</param>
    /// <param name="args">The install options.</param>
    /// <returns>True if the package was installed.</returns>
    Task<bool> InstallAsync(string localApkPath, PackageInstallArgs args);

    /// <summary>
    /// Reboots the device.
    /// </summary>
    /// <param name="mode">What the device reboots into.</param>
    /// <returns>True if the device accepted the command.</returns>
    bool Reboot(BootMode mode);

    /// <summary>
    /// Sideloads a ZIP file from this computer ("adb sideload").
    /// </summary>
    /// <param name="localZipPath">The path of the ZIP file on this computer.</param>
    /// <param name="isInSideload">True if the device already waits for a sideload.</param>
    /// <param name="transferHandler">Receives the progress messages.</param>
    /// <param name="cancellationToken">Cancels the transfer.</param>
    /// <returns>True if the file was sideloaded.</returns>
    Task<bool> SideloadAsync(string localZipPath, bool isInSideload, FileTransferEventHandler transferHandler, CancellationToken cancellationToken);
}
