// Stand-in for the Android device control library (AndroidCtrl): the bridge between the callers and
// the adb program. Neither the adb program nor a device is there: no device is listed, the server
// never starts, connects fail, no client is handed out and the device events never fire.
using AndroidCtrl.Internal;

namespace AndroidCtrl.ADB;

/// <summary>
/// Connects callers to the adb program: starts and stops the server, lists and selects devices and
/// hands out the client of a device.
/// </summary>
public sealed class ADBridge : IDisposable
{
    #region Constructor & Dispose

    private ADBridge(BridgeMode mode)
    {
        BridgeMode = mode;
        // A bridge watches the device list of the adb it reaches, so its monitor is that adb's.
        Monitor = mode == BridgeMode.SOCKET ? Sockets.ADB.Monitor : Binary.ADB.Monitor;
    }

    /// <summary>
    /// Creates a bridge for a device.
    /// </summary>
    /// <param name="device">The device to work with; may be null and be set later by <see cref="Switch"/>.</param>
    /// <param name="mode">How the bridge reaches adb; <see cref="BridgeMode.None"/> is rejected.</param>
    /// <returns>The bridge, never null.</returns>
    public static ADBridge CreateFrom(IDeviceInfo device, BridgeMode mode)
    {
        if (mode == BridgeMode.None)
            throw ExFactory.ArgumentADBridgeModeNone(nameof(mode));

        return new ADBridge(mode);
    }

    /// <summary>
    /// Creates a bridge with the default mode for a device that adb can reach.
    /// </summary>
    /// <param name="device">The device to work with.</param>
    /// <returns>The bridge, or null for a device in fastboot mode, which adb can't reach.</returns>
    public static ADBridge? CreateFrom(IDeviceInfo device)
    {
        if (device?.Mode == DeviceMode.Fastboot)
            return null;

        return new ADBridge(BridgeMode.Default);
    }

    /// <summary>
    /// Nothing is held, so nothing is released.
    /// </summary>
    public void Dispose()
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets how the bridge reaches adb.
    /// </summary>
    public BridgeMode BridgeMode { get; }

    /// <summary>
    /// Gets a value indicating whether the adb server runs; always false, there is no adb program.
    /// </summary>
    public bool IsStarted => false;

    /// <summary>
    /// Gets the device monitor of the adb this bridge reaches (the static one of
    /// <see cref="Binary.ADB"/> or, for <see cref="BridgeMode.SOCKET"/>, <see cref="Sockets.ADB"/>),
    /// never null.
    /// </summary>
    public IMonitor Monitor { get; }

    #endregion

    #region Events

    /// <summary>
    /// Occurs when the bridge was pointed at another device.
    /// </summary>
    public event EventHandler? Switched;

    /// <summary>
    /// Never raised: the monitor never finds a device.
    /// </summary>
    public event EventHandler<MonitorAddedEventArgs> MonitorAdded { add { } remove { } }

    /// <summary>
    /// Never raised: the monitor lists no device.
    /// </summary>
    public event EventHandler<MonitorChangedEventArgs> MonitorChanged { add { } remove { } }

    /// <summary>
    /// Never raised: the monitor lists no device.
    /// </summary>
    public event EventHandler<MonitorRemovedEventArgs> MonitorRemoved { add { } remove { } }

    /// <summary>
    /// Never raised: the monitor never starts. The sender would be the <see cref="IMonitor"/>.
    /// </summary>
    public event EventHandler MonitorStarted { add { } remove { } }

    /// <summary>
    /// Never raised: the monitor never starts. The sender would be the <see cref="IMonitor"/>.
    /// </summary>
    public event EventHandler MonitorStopped { add { } remove { } }

    /// <summary>
    /// Never raised: no device is listed, so none is removed.
    /// </summary>
    public event EventHandler<DeviceRemovedEventArgs> Removed { add { } remove { } }

    /// <summary>
    /// Never raised: no device is listed, so none is selected.
    /// </summary>
    public event EventHandler<DeviceSelectedEventArgs> Selected { add { } remove { } }

    /// <summary>
    /// Never raised: the adb server never starts.
    /// </summary>
    public event EventHandler Started { add { } remove { } }

    /// <summary>
    /// Never raised: the adb server never starts.
    /// </summary>
    public event EventHandler Stopped { add { } remove { } }

    #endregion

    #region Methods

    /// <summary>
    /// Looks a device up in the device list by its serial number.
    /// </summary>
    /// <param name="id">The serial number.</param>
    /// <returns>Always null: no device is listed.</returns>
    public static IDeviceInfo? FindDevice(string id) => null;

    /// <summary>
    /// Connects a device over TCP/IP ("adb connect").
    /// </summary>
    /// <returns>Always false: there is no adb program.</returns>
    public bool Connect(string ip, int port) => false;

    /// <summary>
    /// Disconnects a device connected over TCP/IP ("adb disconnect").
    /// </summary>
    /// <returns>Always false: there is no adb program.</returns>
    public bool Disconnect(string ip, int port) => false;

    /// <summary>
    /// Gets the client of a device.
    /// </summary>
    /// <param name="device">The device.</param>
    /// <returns>Always null: no device is attached.</returns>
    public IADBClient? Instance(IDeviceInfo device) => null;

    /// <summary>
    /// Starts the adb server.
    /// </summary>
    /// <returns>The output lines of the server; none, there is no adb program.</returns>
    public IEnumerable<string> Start() => Array.Empty<string>();

    /// <summary>
    /// Stops the adb server.
    /// </summary>
    /// <param name="force">True to end the server process instead of asking it to stop.</param>
    /// <returns>Always false: no server runs.</returns>
    public bool Stop(bool force) => false;

    /// <summary>
    /// Points the bridge at another device, or at none, and raises <see cref="Switched"/>. No
    /// device is attached, so there is nothing to keep for it.
    /// </summary>
    /// <param name="device">The device, or null.</param>
    public void Switch(IDeviceInfo? device)
    {
        Switched?.Invoke(this, EventArgs.Empty);
    }

    #endregion
}
