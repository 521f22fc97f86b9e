// Stand-in for the Android device control library (AndroidCtrl): the identity of a device as adb
// or fastboot lists it. Plain data.
using System.Net;

namespace AndroidCtrl;

/// <summary>
/// Describes one device as the adb or fastboot program lists it.
/// </summary>
public interface IDeviceInfo
{
    /// <summary>
    /// Gets the device name reported by the device (e.g. "sailfish").
    /// </summary>
    string Device { get; }

    /// <summary>
    /// Gets the network address of a device connected over TCP/IP, or null for a USB device.
    /// </summary>
    IPAddress? IP { get; }

    /// <summary>
    /// Gets the program mode the device is listed in.
    /// </summary>
    DeviceMode Mode { get; }

    /// <summary>
    /// Gets the model name reported by the device.
    /// </summary>
    string Model { get; }

    /// <summary>
    /// Gets the network port of a device connected over TCP/IP; -1 means no network endpoint.
    /// </summary>
    int Port { get; }

    /// <summary>
    /// Gets the product name reported by the device.
    /// </summary>
    string Product { get; }

    /// <summary>
    /// Gets the serial number, which identifies the device.
    /// </summary>
    string Serial { get; }

    /// <summary>
    /// Gets the state the device was listed in.
    /// </summary>
    DeviceState State { get; }
}
