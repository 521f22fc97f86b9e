// Stand-in for the Android device control library (AndroidCtrl): the type a device file system
// entry is cached under.
namespace AndroidCtrl.ADB.Device.IO;

/// <summary>
/// The type a file system entry is cached under (<see cref="IFileSystemCache.ID"/>). Callers cast
/// it by number to their own element types.
/// </summary>
public enum FileType
{
    /// <summary>
    /// A file the media scanner indexes (picture, audio, video).
    /// </summary>
    MediaFile
}
