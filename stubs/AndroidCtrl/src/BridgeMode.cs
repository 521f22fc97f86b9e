// Stand-in for the Android device control library (AndroidCtrl): the ways an ADBridge may be set
// up. This stand-in keeps the value and otherwise treats every mode except None alike.
namespace AndroidCtrl;

/// <summary>
/// Selects how an <see cref="ADB.ADBridge"/> reaches the adb program; every value except
/// <see cref="None"/> builds a bridge.
/// </summary>
public enum BridgeMode
{
    /// <summary>
    /// No bridge; rejected by every constructor.
    /// </summary>
    None,

    /// <summary>
    /// A bridge owned by the caller.
    /// </summary>
    Local,

    /// <summary>
    /// The system-wide bridge; a device must be given.
    /// </summary>
    System,

    /// <summary>
    /// The bridge currently in use.
    /// </summary>
    Current,

    /// <summary>
    /// The adb server reached over its socket.
    /// </summary>
    SOCKET,

    /// <summary>
    /// The adb program.
    /// </summary>
    ADB,

    /// <summary>
    /// The built-in adb client.
    /// </summary>
    ADBLib,

    /// <summary>
    /// The default bridge, set up with the default settings.
    /// </summary>
    Default,

    /// <summary>
    /// Other spelling of <see cref="Default"/>.
    /// </summary>
    InitWithDefault = Default,

    /// <summary>
    /// The adb program, called directly.
    /// </summary>
    Real,

    /// <summary>
    /// The adb program, called directly, with events relayed to the caller.
    /// </summary>
    RealWithRelay
}
