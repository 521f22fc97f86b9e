// Stand-in for the Android device control library (AndroidCtrl): an entry of a device file system.
// No device is attached in this stand-in, so no entry is ever listed and the class stays abstract.
namespace AndroidCtrl.ADB.Device.IO;

/// <summary>
/// An entry of a device file system: what a directory listing gives and what files and directories
/// share.
/// </summary>
public abstract class AFileSystemInfo
{
    #region Properties

    /// <summary>
    /// Gets the time of the last status change.
    /// </summary>
    public abstract DateTime ChangeTime { get; }

    /// <summary>
    /// Gets a value indicating whether the entry exists on the device.
    /// </summary>
    public abstract bool Exists { get; }

    /// <summary>
    /// Gets the full device path.
    /// </summary>
    public abstract string FullName { get; }

    /// <summary>
    /// Gets the owning group.
    /// </summary>
    public abstract string Group { get; }

    /// <summary>
    /// Gets the inode number.
    /// </summary>
    public abstract ulong INode { get; }

    /// <summary>
    /// Gets the time of the last access.
    /// </summary>
    public abstract DateTime LastAccessTime { get; }

    /// <summary>
    /// Gets the time of the last write.
    /// </summary>
    public abstract DateTime LastWriteTime { get; }

    /// <summary>
    /// Gets the name (the last path segment).
    /// </summary>
    public abstract string Name { get; }

    /// <summary>
    /// Gets the owner.
    /// </summary>
    public abstract string Owner { get; }

    /// <summary>
    /// Gets the permissions as nine characters, e.g. "rwxr-xr--".
    /// </summary>
    public abstract string Permission { get; }

    /// <summary>
    /// Gets the size in bytes.
    /// </summary>
    public abstract long Size { get; }

    /// <summary>
    /// Gets the target of a symbolic link, or null.
    /// </summary>
    public abstract string SymbolicPath { get; }

    /// <summary>
    /// Gets the file type as the listing shows it.
    /// </summary>
    public abstract string Type { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Changes the permissions.
    /// </summary>
    /// <param name="permission">The permissions as nine characters, e.g. "rwxr-xr--".</param>
    /// <returns>True if they were changed.</returns>
    public abstract Task<bool> ChmodAsync(string permission);

    /// <summary>
    /// Copies the entry on the device.
    /// </summary>
    /// <returns>True if it was copied.</returns>
    public abstract Task<bool> CopyToAsync(string destPath, FileTransferEventHandler transferHandler, CancellationToken cancellationToken);

    /// <summary>
    /// Deletes the entry.
    /// </summary>
    /// <returns>True if it was deleted.</returns>
    public abstract Task<bool> DeleteAsync();

    /// <summary>
    /// Deletes the entry and reports each deleted element.
    /// </summary>
    /// <param name="scanMedia">True to have the media scanner forget the deleted elements.</param>
    /// <param name="transferHandler">Receives the messages.</param>
    /// <returns>True if it was deleted.</returns>
    public abstract Task<bool> DeleteAsync(bool scanMedia, FileTransferEventHandler transferHandler);

    /// <summary>
    /// Gets the cached listing entry, or null.
    /// </summary>
    public abstract IFileSystemCache? GetCache();

    /// <summary>
    /// Moves the entry on the device.
    /// </summary>
    /// <returns>True if it was moved.</returns>
    public abstract Task<bool> MoveToAsync(string destPath, FileTransferEventHandler transferHandler, CancellationToken cancellationToken);

    /// <summary>
    /// Reads the entry from the device again.
    /// </summary>
    public abstract void Refresh();

    /// <summary>
    /// Reads the entry from the device again.
    /// </summary>
    public abstract Task RefreshAsync();

    /// <summary>
    /// Renames the entry within its directory.
    /// </summary>
    /// <returns>True if it was renamed.</returns>
    public abstract bool Rename(string newName);

    /// <summary>
    /// Renames the entry within its directory.
    /// </summary>
    /// <returns>True if it was renamed.</returns>
    public abstract Task<bool> RenameAsync(string newName);

    #endregion
}
