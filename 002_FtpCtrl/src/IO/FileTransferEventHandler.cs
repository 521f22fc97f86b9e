/*
 * Delegate signature for file transfer notifications, passing the sender and
 * FileTransferEventArgs.
 */
namespace FtpCtrl.IO
{
  public delegate void FileTransferEventHandler(object sender, FileTransferEventArgs e);
}
