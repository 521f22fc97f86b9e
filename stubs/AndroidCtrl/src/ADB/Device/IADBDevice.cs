// Stand-in for the Android device control library (AndroidCtrl): the tools that work on one
// device. No device is attached in this stand-in, so no client hands this out and nothing
// implements it.
using AndroidCtrl.ADB.ClientIO;
using AndroidCtrl.ADB.Device.BusyBox;
using AndroidCtrl.ADB.Device.Manager;
using AndroidCtrl.ADB.Device.Provider;

namespace AndroidCtrl.ADB.Device;

/// <summary>
/// The tools that work on one device.
/// </summary>
public interface IADBDevice
{
    /// <summary>
    /// Gets the busybox tools of the device.
    /// </summary>
    IBusyBox BusyBox { get; }

    /// <summary>
    /// Gets the dumpsys reports of the device.
    /// </summary>
    IDumpsys Dumpsys { get; }

    /// <summary>
    /// Gets the file system of the device.
    /// </summary>
    IClientIO IO { get; }

    /// <summary>
    /// Gets the managers of the device (packages).
    /// </summary>
    IManager Manager { get; }

    /// <summary>
    /// Gets the phone of the device.
    /// </summary>
    IPhone Phone { get; }

    /// <summary>
    /// Gets the content providers of the device.
    /// </summary>
    IProvider Provider { get; }
}
