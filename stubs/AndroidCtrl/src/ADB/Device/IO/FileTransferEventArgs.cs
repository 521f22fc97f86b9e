// Stand-in for the Android device control library (AndroidCtrl): event data carrying a transfer
// message. Plain data.
namespace AndroidCtrl.ADB.Device.IO;

/// <summary>
/// Event data carrying the message of a transfer.
/// </summary>
public class FileTransferEventArgs : EventArgs
{
    /// <summary>
    /// Gets the transfer message.
    /// </summary>
    public ITransferMessage Message { get; }
}
