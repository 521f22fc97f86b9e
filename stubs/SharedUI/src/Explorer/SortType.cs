// Stand-in for the missing SharedUI UI helper library: sort columns of a list view.
namespace SharedUI.Explorer
{
    /// <summary>
    /// The column a list view is sorted by. The base item compares the first six; the others are
    /// compared by the derived items. Names that mean the same share one value.
    /// </summary>
    public enum SortType
    {
        Name,
        Size,
        Type,
        CreationTime,
        LastAccessTime,
        LastWriteTime,
        Permission,
        Owner,
        Group,
        Symlink,
        INode,
        SizeFree,
        SizeUse,
        SizeUsed,

        // Other spellings of the columns above.
        PERMISSION = Permission,
        OWNER = Owner,
        GROUP = Group,
        SYM_PATH = Symlink
    }
}
