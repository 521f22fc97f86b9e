using FtpCtrl.IO;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security;

namespace FtpCtrl
{
  public interface IFtpClient
  {
    /// <summary>
    /// Address announced to the server for active-mode data connections.
    /// </summary>
    IPAddress ActiveClientIP { get; set; }
    /// <summary>
    /// Lower and upper bounds of the local port range used for active-mode listening.
    /// </summary>
    int ActiveClientPortStart { get; set; }
    int ActiveClientPortEnd { get; set; }

    string ID { get; }

    /// <summary>
    /// Called to accept or reject the server certificate when SslMode is not None.
    /// </summary>
    RemoteCertificateValidationCallback CertificateValidationCallback { get; set; }

    FtpCredentials Credentials { get; }

    string Host { get; set; }

    bool IsConnected { get; }

    bool KeepAlive { get; set; }

    bool PassiveMode { get; set; }

    int Port { get; set; }

    /// <summary>
    /// Timeouts for the control connection streams, in the units the implementation uses.
    /// </summary>
    int ReadTimeout { get; set; }

    SslMode SslMode { get; set; }

    /// <summary>
    /// Features reported by the server, keyed by feature name with its parameters.
    /// </summary>
    Dictionary<string, string[]> FeaturesServer { get; }

    int WriteTimeout { get; set; }

    /// <summary>
    /// Directory
    /// </summary>
    string WorkingDirectory { get; }

    /// <summary>
    /// IO Command interface
    /// </summary>
    IO.IO IO { get; }

    /// <summary>
    /// Connect to FTP server
    /// </summary>
    bool Connect();

    /// <summary>
    /// Set username, password and optional account
    /// </summary>
    void SetCredentials(string username, string password, string account = null);

    /// <summary>
    /// Set username, password (SecureString) and optional account
    /// </summary>
    void SetCredentials(string username, SecureString password, string account = null);

    /// <summary>
    /// Disconnection from FTP server
    /// </summary>
    void Disconnect();

    /// <summary>
    /// Disable proxy
    /// </summary>
    void SetProxy();

    /// <summary>
    /// Set proxy without username and password
    /// </summary>
    void SetProxy(string ip, int port, ProxyType mode);

    /// <summary>
    /// Set proxy with username and password
    /// </summary>
    void SetProxy(string ip, int port, ProxyType mode, string username, string password);

    /// <summary>
    /// Set proxy with username and password (SecureString)
    /// </summary>
    void SetProxy(string ip, int port, ProxyType mode, string username, SecureString password);

    /// <summary>
    /// Raised after a connection attempt succeeds; Disconnected after the session closes.
    /// </summary>
    event ClientConnectedEventHandler Connected;

    event ClientDisconnectedEventHandler Disconnected;

    /// <summary>
    /// Reports sent commands, replies, errors and system messages, tagged with a LogType.
    /// </summary>
    event Sockets.LogEventHandler Log;
  }
}
