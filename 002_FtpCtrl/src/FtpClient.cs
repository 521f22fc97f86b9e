/*
 * Exposes one FTP connection through a client that keeps almost no state of its own: connection
 * settings, credentials, server features, working directory and the Connected, Disconnected and
 * Log events are all read from or written to the wrapped FtpSocket. The config-based constructor
 * copies a ServerConfig onto that socket, then installs credentials and either clears or builds a
 * SOCKS proxy. Connect logs socket errors and returns false instead of throwing them. The IO
 * helper is created on first access and discarded on Dispose, which also disposes the socket.
 */
using System.Net;
using System.Net.Security;
using System.Security;
using FtpCtrl.Config;
using FtpCtrl.IO;
using FtpCtrl.Sockets;
using FtpCtrl.Tools;
using Socks;

namespace FtpCtrl;

/// <summary>
/// Represents a FTP client instance.
/// </summary>
public sealed class FtpClient : IFtpClient, IDisposable
{
    #region Internals

    private IO.IO _io;

    internal FtpClient(string id)
    {
        ID = id;
        // The socket must exist before anything else runs, because every property setter writes
        // through to it; assigning Host or Port first would dereference a null Socket.
        Socket = new FtpSocket(ID);
    }

    internal FtpClient(string id, ServerConfig cfg)
    {
        ID = id;
        Socket = new FtpSocket(ID);
        Host = cfg.Host;
        Port = cfg.Port;
        SslMode = cfg.Ssl;
        KeepAlive = cfg.KeepAlive;
        PassiveMode = cfg.Passive;
        // An ActiveIP that does not parse as an address, including null or an empty string, leaves
        // ActiveClientIP null rather than throwing.
        ActiveClientIP = IPAddress.TryParse(cfg.ActiveIP, out var result) ? result : null;
        ActiveClientPortStart = cfg.ActivePortStart;
        ActiveClientPortEnd = cfg.ActivePortEnd;
        SetCredentials(cfg.Username, cfg.Password.Copy(), cfg.Account);

        // ProxyType.None clears any proxy; every other mode goes through the credentialed
        // overload, which builds a proxy only for the three SOCKS types it recognises.
        if (cfg.ProxyMode == ProxyType.None)
        {
            SetProxy();
        }
        else
        {
            SetProxy(cfg.ProxyIP, cfg.ProxyPort, cfg.ProxyMode, cfg.ProxyUsername, cfg.ProxyPassword.Copy());
        }
    }

    /// <summary>
    /// Gets the underlying FTP socket.
    /// </summary>
    internal FtpSocket Socket { get; }

    /// <inheritdoc />
    public void Dispose()
    {
        // Dropping the cached IO makes the IO property build a fresh instance bound to this client
        // if it is read again.
        _io = null;
        Socket?.Dispose();
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets the client's ID.
    /// </summary>
    public string ID { get; }

    /// <inheritdoc />
    public IPAddress ActiveClientIP
    {
        get => Socket.ActiveClientIP;
        set => Socket.ActiveClientIP = value;
    }

    /// <inheritdoc />
    public int ActiveClientPortStart
    {
        get => Socket.ActiveClientPortStart;
        set => Socket.ActiveClientPortStart = value;
    }

    /// <inheritdoc />
    public int ActiveClientPortEnd
    {
        get => Socket.ActiveClientPortEnd;
        set => Socket.ActiveClientPortEnd = value;
    }

    /// <inheritdoc />
    public RemoteCertificateValidationCallback CertificateValidationCallback
    {
        get => Socket.CertificateValidationCallback;
        set => Socket.CertificateValidationCallback = value;
    }

    /// <inheritdoc />
    public FtpCredentials Credentials => Socket.Credentials;

    /// <inheritdoc />
    public string Host
    {
        get => Socket.Host;
        set => Socket.Host = value;
    }

    /// <inheritdoc />
    public bool IsConnected => Socket.IsConnected;

    /// <inheritdoc />
    public bool KeepAlive
    {
        get => Socket.KeepAlive;
        set => Socket.KeepAlive = value;
    }

    /// <inheritdoc />
    public bool PassiveMode
    {
        get => Socket.PassiveMode;
        set => Socket.PassiveMode = value;
    }

    /// <inheritdoc />
    public int Port
    {
        get => Socket.Port;
        set => Socket.Port = value;
    }

    /// <inheritdoc />
    public int ReadTimeout
    {
        get => Socket.ReadTimeout;
        set => Socket.ReadTimeout = value;
    }

    /// <inheritdoc />
    public SslMode SslMode
    {
        get => Socket.SslMode;
        set => Socket.SslMode = value;
    }

    /// <inheritdoc />
    public static string FeaturesClient => FtpSocket.FeaturesClient;

    /// <inheritdoc />
    public Dictionary<string, string[]> FeaturesServer => Socket.Features;

    /// <inheritdoc />
    public int WriteTimeout
    {
        get => Socket.WriteTimeout;
        set => Socket.WriteTimeout = value;
    }

    /// <inheritdoc />
    public string WorkingDirectory => Socket.WorkingDirectory;

    /// <inheritdoc />
    public IO.IO IO => _io ?? (_io = new IO.IO(this));
    #endregion

    #region Events

    /// <inheritdoc />
    public event ClientConnectedEventHandler Connected
    {
        add => Socket.Connected += value;
        remove => Socket.Connected -= value;
    }

    /// <inheritdoc />
    public event ClientDisconnectedEventHandler Disconnected
    {
        add => Socket.Disconnected += value;
        remove => Socket.Disconnected -= value;
    }

    /// <inheritdoc />
    public event LogEventHandler Log
    {
        add => Socket.Log += value;
        remove => Socket.Log -= value;
    }
    #endregion

    #region Methods

    /// <inheritdoc />
    public bool Connect()
    {
        if (Socket != null)
        {
            // An already connected client also returns false, so false does not by itself mean the
            // connection failed.
            if (!IsConnected)
            {
                try
                {
                    return Socket.Connect();
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    // Only SocketException is caught; it is reported through the socket's Log
                    // event as an ERROR entry, and the method then returns false. Other exception
                    // types propagate to the caller.
                    Socket.RaiseLogHandler(ex.Message, Sockets.LogType.ERROR);
                }
            }
        }

        return false;
    }

    /// <inheritdoc />
    public void SetCredentials(string username, string password, string account = null)
    {
        // A null or empty password becomes a null SecureString, because
        // ToolBox.SecureStringConverter returns null for both cases.
        SetCredentials(username, ToolBox.SecureStringConverter(password), account);
    }

    /// <inheritdoc />
    public void SetCredentials(string username, SecureString password, string account = null)
    {
        // The credentials object is replaced as a whole, so any account from earlier credentials
        // is lost unless it is passed again.
        Socket.Credentials = new FtpCredentials(username, password, account);
    }

    /// <inheritdoc />
    public void Disconnect()
    {
        Socket.Disconnect();
    }

    /// <inheritdoc />
    public void SetProxy()
    {
        // The old proxy is disposed before the reference is cleared, so each SetProxy overload
        // that starts by calling this method releases the previous proxy before it assigns a new
        // one.
        Socket.Proxy?.Dispose();
        Socket.Proxy = null;
    }

    /// <inheritdoc />
    public void SetProxy(string ip, int port, ProxyType mode)
    {
        // If mode matches none of the three branches below, for example ProxyType.None, the client
        // is left with no proxy.
        SetProxy();

        if (mode == ProxyType.Socks4)
        {
            Socket.Proxy = new Socks4(ip, port);
        }
        else if (mode == ProxyType.Socks4a)
        {
            Socket.Proxy = new Socks4a(ip, port);
        }
        else if (mode == ProxyType.Socks5)
        {
            Socket.Proxy = new Socks5(ip, port);
        }
    }

    /// <inheritdoc />
    public void SetProxy(string ip, int port, ProxyType mode, string username, string password)
    {
        SetProxy(ip, port, mode, username, ToolBox.SecureStringConverter(password));
    }

    /// <inheritdoc />
    public void SetProxy(string ip, int port, ProxyType mode, string username, SecureString password)
    {
        SetProxy();

        if (mode == ProxyType.Socks4)
        {
            // For Socks4 and Socks4a only the username is passed on; the password is used only by
            // the Socks5 branch.
            Socket.Proxy = new Socks4(ip, port, username);
        }
        else if (mode == ProxyType.Socks4a)
        {
            Socket.Proxy = new Socks4a(ip, port, username);
        }
        else if (mode == ProxyType.Socks5)
        {
            Socket.Proxy = new Socks5(ip, port, username, password);
        }
    }
    #endregion
}
