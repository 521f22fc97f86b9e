// Stand-in for the missing SharedUI UI helper library: what a "new" command creates.
namespace SharedUI.Explorer
{
    /// <summary>
    /// The kind of element a create command makes; names that mean the same share one value.
    /// </summary>
    public enum CreationMode
    {
        None,
        Directory,
        Folder,
        File,
        Link,
        Shortcut,
        TextDoc,

        // Other spellings of the modes above.
        SymbolicLink = Link,
        SHORTCUT = Shortcut,
        TextFile = TextDoc
    }
}
