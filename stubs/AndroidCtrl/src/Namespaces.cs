// Stand-in for the Android device control library (AndroidCtrl): namespaces that AndroidCtrlUI
// imports without using any of their types.
namespace AndroidCtrl.ADB.Device.Commands
{
    /// <summary>
    /// Keeps the namespace; nothing in it is used.
    /// </summary>
    internal static class NamespaceDoc { }
}

namespace AndroidCtrl.ADB.Device.Logcat
{
    /// <summary>
    /// Keeps the namespace; nothing in it is used.
    /// </summary>
    internal static class NamespaceDoc { }
}

namespace AndroidCtrl.Decoder
{
    /// <summary>
    /// Keeps the namespace; nothing in it is used.
    /// </summary>
    internal static class NamespaceDoc { }
}
