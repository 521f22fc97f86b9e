// Stand-in for the Android device control library (AndroidCtrl): a mount point of a device. No
// device is attached in this stand-in, so no mount point is ever listed and the class stays
// abstract.
namespace AndroidCtrl.ADB.Device.IO;

/// <summary>
/// A mount point of a device.
/// </summary>
public abstract class AMountPointInfo
{
    #region Properties

    /// <summary>
    /// Gets a value indicating whether it is mounted read and write.
    /// </summary>
    public abstract bool IsReadWrite { get; }

    /// <summary>
    /// Gets the file system format, e.g. "ext4".
    /// </summary>
    public abstract string MountFormat { get; }

    /// <summary>
    /// Gets the mount options.
    /// </summary>
    public abstract IEnumerable<string> Options { get; }

    /// <summary>
    /// Gets the mount path.
    /// </summary>
    public abstract string RootDirectory { get; }

    /// <summary>
    /// Gets the mounted source (block device).
    /// </summary>
    public abstract string Source { get; }

    /// <summary>
    /// Gets the free space in bytes.
    /// </summary>
    public abstract long TotalFreeSpace { get; }

    /// <summary>
    /// Gets the size in bytes.
    /// </summary>
    public abstract long TotalSize { get; }

    /// <summary>
    /// Gets the used space in bytes.
    /// </summary>
    public abstract long TotalUsedSize { get; }

    /// <summary>
    /// Gets the used space in percent.
    /// </summary>
    public abstract int Usage { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Reads the mount point from the device again.
    /// </summary>
    public abstract Task RefreshAsync();

    /// <summary>
    /// Mounts it again with other access.
    /// </summary>
    /// <returns>True if it was mounted again.</returns>
    public abstract Task<bool> RemountAsync(AMountAccess access);

    #endregion
}
