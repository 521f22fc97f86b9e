/*
 * Int enum with seven letter-named values numbered 0 to 6.
 */
namespace FtpCtrl.Sockets
{
  public enum TType : int
  {
    A = 0,
    C = 1,
    E = 2,
    I = 3,
    L = 4,
    N = 5,
    T = 6
  }
}
