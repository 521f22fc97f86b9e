namespace FtpCtrlUI.Explorer
{
    /// <summary>
    /// Opens the UI that shows and edits the properties of a remote item.
    /// </summary>
    /// <param name="view">The explorer the item is shown in.</param>
    /// <param name="item">The item, an FDirectoryInfo or an FFileInfo.</param>
    /// <param name="refreshPath">The folder to list again after a saved change.</param>
    public delegate void PropertiesWindow(object view, object item, string refreshPath);
}
