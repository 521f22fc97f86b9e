// Stand-in for the Android device control library (AndroidCtrl): how the media scanner is asked.
namespace AndroidCtrl.ADB.Device.IO;

/// <summary>
/// How the media scanner is asked to look at paths.
/// </summary>
public enum MediaScanMode
{
    /// <summary>
    /// Only the media store is updated.
    /// </summary>
    MediaStoreOnly,

    /// <summary>
    /// The paths were created and are added.
    /// </summary>
    create
}
