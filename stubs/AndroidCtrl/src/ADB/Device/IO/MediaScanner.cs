// Stand-in for the Android device control library (AndroidCtrl): the media scanner of a device. No
// device is attached in this stand-in, so no scanner is ever handed out and the class stays
// abstract.
namespace AndroidCtrl.ADB.Device.IO;

/// <summary>
/// The media scanner of a device, which keeps the media store in step with the file system.
/// </summary>
public abstract class MediaScanner
{
    /// <summary>
    /// Collects the paths below a directory that the scanner should look at.
    /// </summary>
    /// <param name="path">The directory.</param>
    /// <param name="scanList">Receives the paths.</param>
    /// <returns>True if the directory was walked.</returns>
    public abstract bool CreateScanList(string path, List<string> scanList, MediaScanMode mode, CancellationToken cancellationToken);

    /// <summary>
    /// Scans the paths.
    /// </summary>
    /// <returns>True if they were scanned.</returns>
    public abstract Task<bool> ScanFileAsync(List<string> paths, MediaScanMode mode, CancellationToken cancellationToken);

    /// <summary>
    /// Scans the element a transfer message names.
    /// </summary>
    /// <returns>True if it was scanned.</returns>
    public abstract bool ScanObject(TransferMessage message, MediaScanMode mode);
}
