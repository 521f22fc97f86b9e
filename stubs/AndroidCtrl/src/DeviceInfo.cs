// Stand-in for the Android device control library (AndroidCtrl): the device record handed out by
// the bridge, also used as clipboard and drag data. Plain data.
using System.Net;

namespace AndroidCtrl;

/// <summary>
/// The one <see cref="IDeviceInfo"/> implementation; every device record has exactly this runtime
/// type, so it can be looked up on a data object by <c>typeof(DeviceInfo)</c>.
/// </summary>
public sealed class DeviceInfo : IDeviceInfo
{
    /// <summary>
    /// Initializes a new instance of <see cref="DeviceInfo"/>.
    /// </summary>
    /// <param name="serial">The serial number.</param>
    /// <param name="state">The listed state.</param>
    /// <param name="mode">The listed program mode.</param>
    /// <param name="product">The product name, if reported.</param>
    /// <param name="model">The model name, if reported.</param>
    /// <param name="device">The device name, if reported.</param>
    /// <param name="ip">The network address of a TCP/IP device, or null.</param>
    /// <param name="port">The network port of a TCP/IP device, or -1.</param>
    public DeviceInfo(string serial, DeviceState state, DeviceMode mode, string product = null, string model = null, string device = null, IPAddress? ip = null, int port = -1)
    {
        Serial = serial;
        State = state;
        Mode = mode;
        Product = product;
        Model = model;
        Device = device;
        IP = ip;
        Port = port;
    }

    /// <inheritdoc/>
    public string Device { get; }

    /// <inheritdoc/>
    public IPAddress? IP { get; }

    /// <inheritdoc/>
    public DeviceMode Mode { get; }

    /// <inheritdoc/>
    public string Model { get; }

    /// <inheritdoc/>
    public int Port { get; }

    /// <inheritdoc/>
    public string Product { get; }

    /// <inheritdoc/>
    public string Serial { get; }

    /// <inheritdoc/>
    public DeviceState State { get; }
}
