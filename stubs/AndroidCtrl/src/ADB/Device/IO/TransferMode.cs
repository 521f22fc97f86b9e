// Stand-in for the Android device control library (AndroidCtrl): the kind of work a transfer
// message reports.
namespace AndroidCtrl.ADB.Device.IO;

/// <summary>
/// The kind of work a transfer message reports.
/// </summary>
public enum TransferMode
{
    /// <summary>
    /// Packing a tar archive.
    /// </summary>
    tar,

    /// <summary>
    /// Unpacking a tar archive.
    /// </summary>
    extract
}
