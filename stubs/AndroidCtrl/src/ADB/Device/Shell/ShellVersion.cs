// Stand-in for the Android device control library (AndroidCtrl): the shell protocol versions of
// adb.
namespace AndroidCtrl.ADB.Device.Shell;

/// <summary>
/// The shell protocol version a shell runs with.
/// </summary>
public enum ShellVersion
{
    /// <summary>
    /// The original protocol: one stream, no exit code.
    /// </summary>
    V1 = 1
}
