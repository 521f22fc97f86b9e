// Stand-in for the Android device control library (AndroidCtrl): event data carrying a line a shell
// wrote. Plain data.
namespace AndroidCtrl.ADB.Device.Shell;

/// <summary>
/// Event data carrying one line a shell wrote.
/// </summary>
public class ShellDataEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of <see cref="ShellDataEventArgs"/>.
    /// </summary>
    /// <param name="data">The line.</param>
    public ShellDataEventArgs(string data)
    {
        Data = data;
    }

    /// <summary>
    /// Gets the line.
    /// </summary>
    public string Data { get; }
}
