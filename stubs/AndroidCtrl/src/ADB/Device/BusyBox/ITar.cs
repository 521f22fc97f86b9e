// Stand-in for the Android device control library (AndroidCtrl): busybox tar on one device. No
// device is attached in this stand-in, so nothing implements this interface.
namespace AndroidCtrl.ADB.Device.BusyBox;

/// <summary>
/// Packs and unpacks tar archives on the device; each archive is written next to its source.
/// </summary>
public interface ITar
{
    /// <summary>
    /// Packs a directory into an archive.
    /// </summary>
    /// <returns>True if the archive was written.</returns>
    bool CreateFromDirectory(string path, CompressionTar compression, CancellationToken cancellationToken);

    /// <summary>
    /// Packs the named entries of a directory into one archive.
    /// </summary>
    /// <param name="directory">The directory holding the entries.</param>
    /// <param name="names">The names of the entries.</param>
    /// <returns>True if the archive was written.</returns>
    bool CreateFromDirectoryList(string directory, List<string> names, CompressionTar compression, CancellationToken cancellationToken);

    /// <summary>
    /// Packs a file into an archive.
    /// </summary>
    /// <returns>True if the archive was written.</returns>
    bool CreateFromFile(string path, CompressionTar compression, CancellationToken cancellationToken);

    /// <summary>
    /// Unpacks an archive into its directory.
    /// </summary>
    /// <returns>True if the archive was unpacked.</returns>
    bool Extract(string archive, CompressionTar compression, CancellationToken cancellationToken);
}
