namespace AndroidCtrlUI.Explorer
{
    /// <summary>
    /// Shows the properties dialog of an explorer; the default handler opens
    /// <see cref="Actions.Windows.Properties"/> and refreshes the explorer after a save.
    /// </summary>
    /// <param name="view">The explorer that asks.</param>
    /// <param name="item">The directory, file or mount point.</param>
    /// <param name="refreshPath">The path the explorer shows, refreshed afterwards.</param>
    public delegate void PropertiesWindow(object view, object item, string refreshPath);
}
