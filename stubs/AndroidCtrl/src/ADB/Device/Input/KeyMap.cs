// Stand-in for the Android device control library (AndroidCtrl): the key maps that translate keys of
// this computer into device key events.
namespace AndroidCtrl.ADB.Device.Input;

/// <summary>
/// Selects how a key of this computer is translated into a device key event.
/// </summary>
public enum KeyMap
{
    /// <summary>
    /// From a WPF virtual key, using the input language, to the key event or text it stands for.
    /// </summary>
    VirtualToObject
}
