namespace FtpCtrl.IO
{
    /// <summary>
    /// Gives the file objects of a <see cref="FtpClient"/>.
    /// </summary>
    public sealed class IO
    {
        private readonly FtpClient _client;

        internal IO(FtpClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Gets a new <see cref="IO.TransferManager"/> with its own connection; the caller disposes it.
        /// </summary>
        public TransferManager TransferManager => new(_client.Socket);

        public FDirectoryInfo DirectoryInfo(string remotePath) => new(_client.Socket, remotePath);

        public FFileInfo FileInfo(string remotePath) => new(_client.Socket, remotePath);
    }
}
