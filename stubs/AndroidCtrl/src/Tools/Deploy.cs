// Stand-in for the Android device control library (AndroidCtrl): unpacks the adb and fastboot
// programs the library ships. The stand-in ships none, so deploying fails.
namespace AndroidCtrl.Tools;

/// <summary>
/// Unpacks the programs the library ships next to the application.
/// </summary>
public static class Deploy
{
    /// <summary>
    /// Unpacks the adb program.
    /// </summary>
    /// <returns>Always false: no adb program is shipped.</returns>
    public static bool ADB() => false;

    /// <summary>
    /// Unpacks the fastboot program.
    /// </summary>
    /// <returns>Always false: no fastboot program is shipped.</returns>
    public static bool Fastboot() => false;
}
