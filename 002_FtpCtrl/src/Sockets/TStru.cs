/*
 * Int enum with three letter-named values numbered 0 to 2.
 */
namespace FtpCtrl.Sockets
{
  public enum TStru : int
  {
    F = 0,
    P = 1,
    R = 2
  }
}
