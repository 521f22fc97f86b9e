/*
 * Delegate signature for log notifications, passing the sender and LogEventArgs.
 */
namespace FtpCtrl.Sockets
{
  public delegate void LogEventHandler(object sender, LogEventArgs e);
}
