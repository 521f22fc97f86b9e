/*
 * Holds one server entry's connection settings: host and port, TLS mode, login credentials,
 * passive or active mode with its port range, keep-alive, proxy and a note. The short constructor
 * fills in defaults, and the long one stores every setting as given without checks. Both passwords
 * are SecureString objects owned by the entry, and Dispose releases them and sets them to null.
 * Equals compares every setting plus the base fields, and GetHashCode folds the same settings in a
 * fixed order.
 */
using System;
using System.Security;

namespace FtpCtrl.Config
{
  public sealed class ServerConfig : ConfigItem
  {
    /// <summary>
    /// First and last port of the default inclusive range that active mode listens on.
    /// </summary>
    public const int DefaultPortRangeStart = 1050;
    /// <summary>
    /// The range is inclusive, so the default spans 6550 - 1050 + 1 = 5501 ports.
    /// </summary>
    public const int DefaultPortRangeEnd = 6550;

    public ServerConfig(long id, long group, string name)
      : base(CfgType.Server, id, group, name)
    {
      // Text settings start as empty strings rather than null, and addresses start as 0.0.0.0.
      // ProxyMode is not assigned, so it keeps its default, ProxyType.None.
      Host = "0.0.0.0";
      Port = 21;

      Ssl = SslMode.None;

      Account = string.Empty;
      Username = string.Empty;
      // These fresh SecureString instances belong to this entry and are disposed with it.
      Password = new SecureString();

      Note = string.Empty;

      Passive = true;

      ActiveIP = "0.0.0.0";
      ActivePortStart = DefaultPortRangeStart;
      ActivePortEnd = DefaultPortRangeEnd;

      KeepAlive = false;

      ProxyIP = "0.0.0.0";
      ProxyPort = 2121;
      ProxyUsername = string.Empty;
      ProxyPassword = new SecureString();
    }

    /// <summary>
    /// Argument ip is stored as Host. The SecureString arguments are stored by reference, so
    /// disposing this entry disposes the caller's instances too.
    /// </summary>
    public ServerConfig(long id, long group, string name,
                        string ip, int port, SslMode ssl,
                        string account, string username, SecureString password,
                        bool passive, string activeIP, int activePortStart, int activePortEnd, bool keepAlive,
                        string proxyIP, int proxyPort, ProxyType proxyMode, string proxyUsername, SecureString proxyPassword, string note)
      : base(CfgType.Server, id, group, name)
    {
      Host = ip;
      Port = port;
      Ssl = ssl;

      Account = account;
      Username = username;
      Password = password;

      Note = note;

      Passive = passive;
      ActiveIP = activeIP;
      ActivePortStart = activePortStart;
      ActivePortEnd = activePortEnd;

      KeepAlive = keepAlive;

      ProxyIP = proxyIP;
      ProxyPort = proxyPort;
      ProxyMode = proxyMode;
      ProxyUsername = proxyUsername;
      ProxyPassword = proxyPassword;
    }

    /// <summary>
    /// Cleanup runs only when disposing is true. Each password is set to null after it is disposed,
    /// so a repeated call skips both through the null-conditional.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        Password?.Dispose();
        Password = null;

        ProxyPassword?.Dispose();
        ProxyPassword = null;
      }
    }

    public string Account { get; set; }
    public string ActiveIP { get; set; }
    public int ActivePortStart { get; set; }
    public int ActivePortEnd { get; set; }
    /// <summary>
    /// Neither constructor sets Expanded, so it stays false until assigned.
    /// </summary>
    public bool Expanded { get; set; }
    public string Host { get; set; }
    public bool KeepAlive { get; set; }
    public string Note { get; set; }
    public bool Passive { get; set; }
    public SecureString Password { get; set; }
    public int Port { get; set; }
    public string ProxyIP { get; set; }
    public int ProxyPort { get; set; }
    public ProxyType ProxyMode { get; set; }
    public string ProxyUsername { get; set; }
    public SecureString ProxyPassword { get; set; }
    public SslMode Ssl { get; set; }
    public string Username { get; set; }

    /// <summary>
    /// Strings compare ordinally with ==, while both SecureString fields compare by reference, so
    /// equal entries must share the same password instances.
    /// </summary>
    public bool Equals(ServerConfig other)
    {
      if (other == null)
        return false;

      return base.Equals(other)
          && other.Account == Account
          && other.ActiveIP == ActiveIP
          && other.ActivePortEnd == ActivePortEnd
          && other.ActivePortStart == ActivePortStart
          && other.Expanded == Expanded
          && other.Group == Group
          && other.ID == ID
          && other.Host == Host
          && other.KeepAlive == KeepAlive
          && other.Name == Name
          && other.Passive == Passive
          && other.Password == Password
          && other.Port == Port
          && other.ProxyIP == ProxyIP
          && other.ProxyMode == ProxyMode
          && other.ProxyPassword == ProxyPassword
          && other.ProxyPort == ProxyPort
          && other.ProxyUsername == ProxyUsername
          && other.Ssl == Ssl
          && other.Type == Type
          && other.Username == Username;
    }

    /// <summary>
    /// The as cast yields null for any argument that is not a ServerConfig, and the typed overload
    /// treats null as unequal.
    /// </summary>
    public override bool Equals(object obj)
    {
      return Equals(obj as ServerConfig);
    }

    /// <summary>
    /// Starts from the base hash, then for each setting multiplies by 167 and adds that setting's
    /// hash. With two terms x then y, the result is (base*167 + x)*167 + y. Ordinal string hashing
    /// matches the ordinal == used in Equals.
    /// </summary>
    public override int GetHashCode()
    {
      int hash = base.GetHashCode() * 167 + Account?.GetHashCode(StringComparison.Ordinal) ?? 0;
      hash = hash * 167 + ActiveIP?.GetHashCode(StringComparison.Ordinal) ?? 0;
      hash = hash * 167 + ActivePortEnd.GetHashCode();
      hash = hash * 167 + ActivePortStart.GetHashCode();
      hash = hash * 167 + Expanded.GetHashCode();
      hash = hash * 167 + Host?.GetHashCode(StringComparison.Ordinal) ?? 0;
      hash = hash * 167 + KeepAlive.GetHashCode();
      hash = hash * 167 + Passive.GetHashCode();
      hash = hash * 167 + Password?.GetHashCode() ?? 0;
      hash = hash * 167 + Port.GetHashCode();
      hash = hash * 167 + ProxyIP?.GetHashCode(StringComparison.Ordinal) ?? 0;
      hash = hash * 167 + ProxyMode.GetHashCode();
      hash = hash * 167 + ProxyPassword?.GetHashCode() ?? 0;
      hash = hash * 167 + ProxyPort.GetHashCode();
      hash = hash * 167 + ProxyUsername?.GetHashCode(StringComparison.Ordinal) ?? 0;
      hash = hash * 167 + Ssl.GetHashCode();
      return hash * 167 + Username?.GetHashCode(StringComparison.Ordinal) ?? 0;
    }
  }
}
