// Stand-in for the Android device control library (AndroidCtrl): Android key codes ("input
// keyevent").
namespace AndroidCtrl.ADB.Device.Input;

/// <summary>
/// Android key codes, with the values of the Android KeyEvent constants.
/// </summary>
public enum AKey
{
    /// <summary>
    /// The power key (KEYCODE_POWER).
    /// </summary>
    POWER = 26
}
