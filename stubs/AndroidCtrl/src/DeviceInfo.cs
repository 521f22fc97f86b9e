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
