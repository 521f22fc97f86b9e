// Stand-in for the Android device control library (AndroidCtrl): the compressions of busybox tar.
namespace AndroidCtrl.ADB.Device.BusyBox;

/// <summary>
/// The compression of a tar archive.
/// </summary>
public enum CompressionTar
{
    /// <summary>
    /// Plain ".tar".
    /// </summary>
    none,

    /// <summary>
    /// ".tar.gz".
    /// </summary>
    gzip,

    /// <summary>
    /// ".tar.bz2".
    /// </summary>
    bz2,

    /// <summary>
    /// ".tar.lz".
    /// </summary>
    lzip,

    /// <summary>
    /// ".tar.xz".
    /// </summary>
    xz
}
