// Stand-in for the Android device control library (AndroidCtrl): how a device mount point is
// mounted.
namespace AndroidCtrl.ADB.Device.IO;

/// <summary>
/// How a mount point is mounted.
/// </summary>
public enum AMountAccess
{
    /// <summary>
    /// Read only ("ro").
    /// </summary>
    READ_ONLY,

    /// <summary>
    /// Read and write ("rw").
    /// </summary>
    READ_WRITE
}
