// Stand-in for the missing SharedUI UI helper library: kinds of explorer rows and nodes.
namespace SharedUI.Explorer
{
    /// <summary>
    /// The kind of an explorer row or tree node; it is also the key of the icon cache. Names that
    /// mean the same kind share one value (see the end of the list).
    /// </summary>
    public enum ElementType
    {
        // The first four are numbered like FtpCtrl.IO.FileType (File, Directory, SymlinkFile,
        // SymlinkDirectory), so a cached entry kind converts to a row kind by cast.

        /// <summary>
        /// Regular file.
        /// </summary>
        File = 0,

        /// <summary>
        /// Directory.
        /// </summary>
        Folder = 1,

        /// <summary>
        /// Symbolic link to a file.
        /// </summary>
        FileLink = 2,

        /// <summary>
        /// Symbolic link to a directory.
        /// </summary>
        FolderLink = 3,

        BrokenLink,
        FileError,
        File_Block,
        DirectoryNoAccess,
        MountPoint,
        MountPointVirtual,
        Folder_Closed,
        UpDirectory,

        /// <summary>
        /// Root node of a tree.
        /// </summary>
        Root,

        /// <summary>
        /// Tree node of a remote file system.
        /// </summary>
        Remote,

        /// <summary>
        /// Node or row of the local file system.
        /// </summary>
        Local,

        Drive,
        FileSystem,

        /// <summary>
        /// A server (its login).
        /// </summary>
        Credential,

        /// <summary>
        /// Root of a device's storage.
        /// </summary>
        Storage,

        SdCard,
        OtherDevice,
        TreeViewItem,
        SubTreeViewFolder,
        DEVICE,
        HARD_LINK,
        SOFT_LINK,
        configFile,
        pipe,
        socket,
        other,

        // Other spellings of the kinds above.
        FILE = File,
        file = File,
        FOLDER = Folder,
        Directory = Folder,
        TreeViewFolder = Folder,
        DIRECTORY = Folder,
        directory = Folder,
        SYMBOLIC_FILE = FileLink,
        File_Link = FileLink,
        SYMBOLIC_FOLDER = FolderLink,
        DirectoryLink = FolderLink,
        Alias = FolderLink,
        MOUNT_POINT = MountPoint,
        ADBRoot = Root,
        LOCAL = Local,
        Ftp = Credential,
        RootAndroid = Storage,
        RootSdCard = SdCard
    }
}
