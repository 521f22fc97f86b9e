using System.Collections.Generic;
using AndroidCtrl;

namespace AndroidCtrlUI.Explorer
{
    /// <summary>
    /// Shows the delete dialog of an explorer; the default handler opens
    /// <see cref="Actions.Windows.Delete"/> and refreshes the explorer when it closes.
    /// </summary>
    /// <param name="view">The explorer that asks.</param>
    /// <param name="device">The device of the elements.</param>
    /// <param name="toDelete">The device paths to delete.</param>
    /// <param name="scanMedia">True if the media scanner should see the deletions.</param>
    /// <param name="refreshPath">The path the explorer shows, refreshed afterwards.</param>
    public delegate void DeleteWindow(object view, IDeviceInfo device, IList<string> toDelete, bool scanMedia, string refreshPath);
}
