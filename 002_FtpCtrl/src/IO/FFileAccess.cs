/*
 * Distinguishes read access from write access, stored as int values 0 and 1.
 */
namespace FtpCtrl.IO
{
  public enum FFileAccess : int
  {
    Read = 0,
    Write = 1
  }
}
