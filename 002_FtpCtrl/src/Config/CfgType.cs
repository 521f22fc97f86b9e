/*
 * Tags a configuration entry as a group (0) or a server (1).
 */
namespace FtpCtrl.Config
{
  public enum CfgType : int
  {
    Group = 0,
    Server = 1
  }
}
