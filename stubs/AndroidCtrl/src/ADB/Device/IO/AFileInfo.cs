// Stand-in for the Android device control library (AndroidCtrl): a file on a device. No device is
// attached in this stand-in, so no file is ever handed out and the class stays abstract.
namespace AndroidCtrl.ADB.Device.IO;

/// <summary>
/// A file on a device.
/// </summary>
public abstract class AFileInfo : AFileSystemInfo
{
    /// <summary>
    /// Gets the full device path of the containing directory.
    /// </summary>
    public abstract string DirectoryName { get; }

    /// <summary>
    /// Copies the file to another device.
    /// </summary>
    /// <param name="destClient">The client of the destination device.</param>
    /// <param name="dest">The destination file.</param>
    /// <returns>True if it was copied.</returns>
    public abstract Task<bool> CopyToAsync(IADBClient destClient, AFileInfo dest, FileTransferEventHandler transferHandler, CancellationToken cancellationToken);

    /// <summary>
    /// Creates or truncates the file.
    /// </summary>
    /// <returns>A stream that writes the file.</returns>
    public abstract Stream Create();

    /// <summary>
    /// Copies the file to this computer ("adb pull").
    /// </summary>
    /// <returns>True if it was copied.</returns>
    public abstract Task<bool> PullToAsync(FileInfo local, FileTransferEventHandler transferHandler, CancellationToken cancellationToken);

    /// <summary>
    /// Copies a file of this computer onto this file ("adb push").
    /// </summary>
    /// <returns>True if it was copied.</returns>
    public abstract Task<bool> PushFromAsync(FileInfo local, FileTransferEventHandler transferHandler, CancellationToken cancellationToken);
}
