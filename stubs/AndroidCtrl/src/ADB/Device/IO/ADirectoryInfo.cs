// Stand-in for the Android device control library (AndroidCtrl): a directory on a device. No device
// is attached in this stand-in, so no directory is ever handed out and the class stays abstract.
namespace AndroidCtrl.ADB.Device.IO;

/// <summary>
/// A directory on a device.
/// </summary>
public abstract class ADirectoryInfo : AFileSystemInfo
{
    /// <summary>
    /// Gets the parent directory.
    /// </summary>
    public abstract ADirectoryInfo Parent { get; }

    /// <summary>
    /// Copies the directory with its content to another device.
    /// </summary>
    /// <param name="destClient">The client of the destination device.</param>
    /// <param name="dest">The destination directory.</param>
    /// <returns>True if it was copied.</returns>
    public abstract Task<bool> CopyToAsync(IADBClient destClient, ADirectoryInfo dest, FileTransferEventHandler transferHandler, CancellationToken cancellationToken);

    /// <summary>
    /// Creates the directory.
    /// </summary>
    /// <returns>True if it was created.</returns>
    public abstract bool Create();

    /// <summary>
    /// Lists the subdirectories.
    /// </summary>
    public abstract IEnumerable<ADirectoryInfo> GetDirectories(CancellationToken cancellationToken);

    /// <summary>
    /// Lists the files and subdirectories.
    /// </summary>
    public abstract IEnumerable<AFileSystemInfo> GetFileSystemInfos(CancellationToken cancellationToken);

    /// <summary>
    /// Copies the directory with its content to this computer ("adb pull").
    /// </summary>
    /// <returns>True if it was copied.</returns>
    public abstract Task<bool> PullToAsync(DirectoryInfo local, FileTransferEventHandler transferHandler, CancellationToken cancellationToken);

    /// <summary>
    /// Copies a directory of this computer with its content into this directory ("adb push").
    /// </summary>
    /// <returns>True if it was copied.</returns>
    public abstract Task<bool> PushFromAsync(DirectoryInfo local, FileTransferEventHandler transferHandler, CancellationToken cancellationToken);
}
