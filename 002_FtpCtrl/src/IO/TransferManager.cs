using FtpCtrl.Sockets;
using System;

namespace FtpCtrl.IO
{
    /// <summary>
    /// A second connection of the same client for background transfers, so the first stays usable.
    /// </summary>
    public sealed class TransferManager : IDisposable
    {
        private readonly FtpSocket _soc;

        internal TransferManager(FtpSocket socket)
        {
            _soc = socket.Duplicate();
            _soc?.Connect();
        }

        public FDirectoryInfo DirectoryInfo(string remotePath) => new(_soc, remotePath);

        public FFileInfo FileInfo(string remotePath) => new(_soc, remotePath);

        public void Dispose()
        {
            _soc?.Disconnect();
            _soc?.Dispose();
        }
    }
}
