// Stand-in for the Android device control library (AndroidCtrl): the exception factory its callers
// throw from. Works for real.
namespace AndroidCtrl.Internal;

/// <summary>
/// Each method builds an exception and returns it without throwing, so callers write "throw
/// ExFactory.X(...)" and the stack trace starts at the caller.
/// </summary>
public static class ExFactory
{
    /// <summary>
    /// ArgumentException takes the message first, ArgumentNullException the parameter name first;
    /// the argument order here is always (paramName, ...).
    /// </summary>
    public static ArgumentException Argument(string paramName, string msg)
        => new ArgumentException(msg, paramName);

    /// <summary>
    /// A bridge cannot be built from <see cref="BridgeMode.None"/>.
    /// </summary>
    public static ArgumentException ArgumentADBridgeModeNone(string paramName)
        => Argument(paramName, $"The provided {typeof(BridgeMode)} ({BridgeMode.None}) can't create a bridge.");

    public static ArgumentNullException ArgumentNull(string paramName, string msg)
        => new ArgumentNullException(paramName, msg);

    public static ArgumentNullException ArgumentNull(string paramName, Type paramType)
        => ArgumentNull(paramName, $"The provided {paramType} is null.");

    public static ArgumentNullException ArgumentNullOrEmpty(string paramName, Type paramType)
        => ArgumentNull(paramName, $"The provided {paramType} is null or empty.");

    public static NotSupportedException NotSupported(string msg)
        => new NotSupportedException(msg);

    public static NullReferenceException NullReference(string msg)
        => new NullReferenceException(msg);

    /// <summary>
    /// The bridge handed out no client for the device, e.g. because the device is not attached.
    /// </summary>
    public static NullReferenceException NullReferenceADBridgeNoClient()
        => NullReference("The bridge has no client for the provided device.");
}
