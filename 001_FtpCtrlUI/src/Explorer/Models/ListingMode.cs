namespace FtpCtrlUI.Explorer.Models
{
    /// <summary>
    /// Which part of an explorer is listing the server right now.
    /// </summary>
    internal enum ListingMode
    {
        /// <summary>
        /// Nothing is listing.
        /// </summary>
        None,

        /// <summary>
        /// The list view is listing a folder.
        /// </summary>
        ListView,

        /// <summary>
        /// A tree node is loading its children.
        /// </summary>
        TreeViewItem,

        /// <summary>
        /// The list view has finished; the same as <see cref="None"/>, so the tree may load again.
        /// </summary>
        Done = None
    }
}
