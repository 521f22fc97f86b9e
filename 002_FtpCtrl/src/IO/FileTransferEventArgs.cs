using System;

namespace FtpCtrl.IO
{
    /// <summary>
    /// Carries the message of a transfer operation to a <see cref="FileTransferEventHandler"/>.
    /// </summary>
    public class FileTransferEventArgs : EventArgs
    {
        public FileTransferEventArgs(string clientID, TransferMessage message)
        {
            ID = clientID;
            Message = message;
        }

        public string ID { get; }

        public TransferMessage Message { get; }
    }
}
