using System;

namespace FtpCtrl.IO
{
    /// <summary>
    /// Carries the message of a transfer operation to a <see cref="FileTransferEventHandler"/>.
    /// </summary>
    public class FileTransferEventArgs : EventArgs
    {
        /// <param name="clientID">The client's ID; handlers get it as the sender, and the message carries it too.</param>
        /// <param name="message">The message of the operation.</param>
        public FileTransferEventArgs(string clientID, TransferMessage message)
        {
            Message = message;
        }

        public TransferMessage Message { get; }
    }
}
