using System.Collections.Generic;
using AndroidCtrl;
using AndroidCtrlUI.Explorer.Actions.Models;

namespace AndroidCtrlUI.Explorer
{
    /// <summary>
    /// Shows the tar dialog of an explorer; the default handler opens
    /// <see cref="Actions.Windows.Tar"/> and refreshes the explorer when it closes.
    /// </summary>
    /// <param name="view">The explorer that asks.</param>
    /// <param name="device">The device of the elements.</param>
    /// <param name="tarList">The elements to pack, or the archives to unpack.</param>
    /// <param name="create">True to pack, false to unpack.</param>
    /// <param name="scanMedia">True if the media scanner should see the results.</param>
    /// <param name="refreshPath">The path the explorer shows, refreshed afterwards.</param>
    public delegate void TarWindow(object view, IDeviceInfo device, IList<TarItem> tarList, bool create, bool scanMedia, string refreshPath);
}
