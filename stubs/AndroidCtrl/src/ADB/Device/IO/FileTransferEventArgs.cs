// Stand-in for the Android device control library (AndroidCtrl): event data carrying a transfer
// message. Plain data.
namespace AndroidCtrl.ADB.Device.IO;

/// <summary>
/// Event data carrying the message of a transfer.
/// </summary>
public class FileTransferEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of <see cref="FileTransferEventArgs"/>.
    /// </summary>
    /// <param name="message">The transfer message.</param>
    public FileTransferEventArgs(ITransferMessage message)
    {
        Message = message;
    }

    /// <summary>
    /// Gets the transfer message.
    /// </summary>
    public ITransferMessage Message { get; }
}
