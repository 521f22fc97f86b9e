namespace Socks;

/// <summary>
/// Represents the state of a Log.
/// </summary>
public enum LogType
{
    /// <summary>
    /// Represents a error state.
    /// </summary>
    ERROR,

    /// <summary>
    /// Represents a system state.
    /// </summary>
    SYSTEM
}
