// Stand-in for the Android device control library (AndroidCtrl): event data carrying a line a shell
// wrote. Plain data.
namespace AndroidCtrl.ADB.Device.Shell;

/// <summary>
/// Event data carrying one line a shell wrote.
/// </summary>
public class ShellDataEventArgs : EventArgs
{
    /// <summary>
    /// Gets the line.
    /// </summary>
    public string Data { get; }
}
