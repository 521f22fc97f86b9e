// Stand-in for the Android device control library (AndroidCtrl): the managers of one device. No
// device is attached in this stand-in, so nothing implements this interface.
namespace AndroidCtrl.ADB.Device.Manager;

/// <summary>
/// The managers of one device.
/// </summary>
public interface IManager
{
    /// <summary>
    /// Gets the package manager ("pm").
    /// </summary>
    IPackageManager PackageManager { get; }
}
