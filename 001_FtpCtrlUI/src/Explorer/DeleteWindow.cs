using System.Collections.Generic;

namespace FtpCtrlUI.Explorer
{
    /// <summary>
    /// Opens the UI that deletes remote items.
    /// </summary>
    /// <param name="view">The explorer the items were deleted from.</param>
    /// <param name="client">The id of the client the items are on.</param>
    /// <param name="toDelete">The remote paths to delete.</param>
    /// <param name="refreshPath">The folder to list again afterwards.</param>
    public delegate void DeleteWindow(object view, string client, IList<string> toDelete, string refreshPath);
}
