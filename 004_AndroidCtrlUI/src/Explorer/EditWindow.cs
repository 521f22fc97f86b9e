using AndroidCtrl.ADB.Device.IO;

namespace AndroidCtrlUI.Explorer
{
    /// <summary>
    /// Shows the edit dialog of an explorer; the default handler opens
    /// <see cref="Actions.Windows.Edit"/>.
    /// </summary>
    /// <param name="view">The explorer that asks.</param>
    /// <param name="fileInfo">The device file to edit.</param>
    /// <param name="openAs">True to let the user pick the application.</param>
    public delegate void EditWindow(object view, AFileInfo fileInfo, bool openAs);
}
