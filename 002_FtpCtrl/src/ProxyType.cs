/*
 * Proxy choices: None, or one of three SOCKS protocol versions.
 */
namespace FtpCtrl
{
  public enum ProxyType
  {
    None,
    Socks4,
    Socks4a,
    Socks5
  }
}
