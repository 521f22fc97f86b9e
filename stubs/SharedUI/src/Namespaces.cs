// Stand-in for the missing SharedUI UI helper library: namespaces that FtpCtrlUI and AndroidCtrlUI
// import without using any of their types.
namespace SharedUI.ComponentModel
{
    /// <summary>
    /// Keeps the namespace; nothing in it is used.
    /// </summary>
    internal static class NamespaceDoc { }
}

namespace SharedUI.Explorer.Properties
{
    /// <summary>
    /// Keeps the namespace; nothing in it is used.
    /// </summary>
    internal static class NamespaceDoc { }
}

namespace SharedUI.Log
{
    /// <summary>
    /// Keeps the namespace; nothing in it is used.
    /// </summary>
    internal static class NamespaceDoc { }
}
