// Stand-in for the Android device control library (AndroidCtrl): the file system of one device. No
// device is attached in this stand-in, so no client hands this out and nothing implements it.
using AndroidCtrl.ADB.Device.IO;

namespace AndroidCtrl.ADB.ClientIO;

/// <summary>
/// The file system of one device: files, directories, mount points and the media scanner.
/// </summary>
public interface IClientIO
{
    /// <summary>
    /// Gets the media scanner of the device.
    /// </summary>
    MediaScanner MediaScanner { get; }

    /// <summary>
    /// Gets a directory of the device; check <see cref="AFileSystemInfo.Exists"/>.
    /// </summary>
    /// <param name="path">The path on the device.</param>
    ADirectoryInfo DirectoryInfo(string path);

    /// <summary>
    /// Gets a file of the device; check <see cref="AFileSystemInfo.Exists"/>.
    /// </summary>
    /// <param name="path">The path on the device.</param>
    AFileInfo FileInfo(string path);

    /// <summary>
    /// Gets the mount points of the device.
    /// </summary>
    IEnumerable<AMountPointInfo> GetMountPoints();
}
