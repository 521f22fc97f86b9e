// Stand-in for the Android device control library (AndroidCtrl): the package manager ("pm") of one
// device. No device is attached in this stand-in, so nothing implements this interface.
namespace AndroidCtrl.ADB.Device.Manager;

/// <summary>
/// The package manager ("pm") of one device.
/// </summary>
public interface IPackageManager
{
    /// <summary>
    /// Installs an APK file that is already on the device ("pm install").
    /// </summary>
    /// <param name="devicePath">The path of the APK file on the device.</param>
    /// <param name="args">The install options.</param>
    /// <returns>True if the package was installed.</returns>
    Task<bool> InstallAsync(string devicePath, PackageInstallArgs args);
}
