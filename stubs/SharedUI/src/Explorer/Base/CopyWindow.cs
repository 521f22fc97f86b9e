// Stand-in for the missing SharedUI UI helper library: the delegate that starts a copy.
namespace SharedUI.Explorer.Base
{
    /// <summary>
    /// Starts the copy or move of dropped or pasted items, usually by opening a progress window.
    /// </summary>
    /// <param name="view">The explorer that receives the items.</param>
    /// <param name="id">The data of the handler's type found in the data object (e.g. the source client or device).</param>
    /// <param name="sender">The text payload naming the source kind ("ftp", "local", ...).</param>
    /// <param name="receiver">The kind of the receiving explorer.</param>
    /// <param name="dest">The destination folder.</param>
    /// <param name="dropList">The paths of the items.</param>
    /// <param name="moveElements">True to move, false to copy.</param>
    public delegate void CopyWindow(object view, object id, string sender, string receiver, string dest, string[] dropList, bool moveElements);
}
