// Stand-in for the missing SharedUI UI helper library: what a list view lists.
namespace SharedUI.Explorer
{
    /// <summary>
    /// What a list view lists: the storages of a device or the contents of a directory.
    /// </summary>
    public enum ListMode
    {
        Directory,
        Storage
    }
}
