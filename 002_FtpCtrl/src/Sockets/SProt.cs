/*
 * Int enum with four letter-named values numbered 0 to 3.
 */
namespace FtpCtrl.Sockets
{
  public enum SProt : int
  {
    C = 0,
    E = 1,
    P = 2,
    S = 3
  }
}
