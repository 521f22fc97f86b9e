// Stand-in for the Android device control library (AndroidCtrl): the cached listing entry behind a
// device file or directory. Nothing implements it here: no device is attached, so nothing is
// listed.
namespace AndroidCtrl.ADB.Device.IO;

/// <summary>
/// The cached listing entry behind a device file or directory.
/// </summary>
public interface IFileSystemCache
{
    /// <summary>
    /// Gets the type the entry is cached under.
    /// </summary>
    FileType ID { get; }
}
