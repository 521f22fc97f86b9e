using Socks.Internal;

using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;

namespace Socks;

/// <summary>
/// Abstracts a Client using Socks.
/// </summary>
public abstract class SocksBase : ISocks
{
    /// <summary>
    /// Gets the port of the Socks-Proxy.
    /// </summary>
    public int Port
    {
        // -1 means there is no endpoint, for example when the address did not resolve.
        get => IPEndPoint?.Port ?? -1;

        set
        {
            // Without an endpoint the new port is dropped, and Address's setter then rebuilds the
            // endpoint with port 0.
            if (IPEndPoint is not null)
            {
                IPEndPoint.Port = value;
            }
        }
    }

    /// <summary>
    /// Gets the IP of the Socks-Proxy.
    /// </summary>
    public IPAddress? IP => IPEndPoint?.Address;

    /// <summary>
    /// Gets the Endpoint of the Socks-Proxy.
    /// </summary>
    public IPEndPoint? IPEndPoint { get; private set; } = null;

    private string _address;

    /// <summary>
    /// Gets the Address (IP or Domain) of the Socks-Proxy.
    /// </summary>
    public string Address
    {
        get => _address;

        set
        {
            // Setting the address resolves it again through DNS; a name that does not resolve
            // leaves no endpoint.
            _address = Regex.Replace(value, RegEx.Replace.HOST_s, RegEx.Replace.HOST_r, RegexOptions.IgnoreCase);

            IPEndPoint = TryGetIPEndPoint(_address, Math.Max(Port, 0));
        }
    }

    public SecureString? SecurePassword { get; set; } = null;

    /// <summary>
    /// Gets/Sets the Username for the Authentication.
    /// </summary>
    public string? Username { get; set; } = null;

    /// <summary>
    /// Gets/Sets the Password for the Authentication.
    /// </summary>
    public string Password
    {
        // Gives null, despite the !, whenever no password is set.
        get => SecureStringConverter(SecurePassword)!;

        // An empty string is stored as a null SecurePassword.
        set => SecurePassword = SecureStringConverter(value);
    }

    /// <summary>
    /// Gets/Sets the Timeout when reading data.
    /// </summary>
    public int ReadTimeout { get; set; } = 30000;

    /// <summary>
    /// Gets/Sets the Timeout when writing data.
    /// </summary>
    public int WriteTimeout { get; set; } = 30000;

    private event SocksLogEventHandler? _log;

    /// <summary>
    /// Represents the method that will handle Log-Events.
    /// </summary>
    /// <remarks>When you attach an handler you'll also receive Socks-Log messages.</remarks>
    public event SocksLogEventHandler? Log
    {
        add { _log += value; }

        // The null check avoids touching an event that has no handlers.
        remove { if (_log is not null) { _log -= value; } }
    }

    /// <summary>
    /// Converts a string to a SecureString.
    /// </summary>
    /// <param name="password">String to convert.</param>
    /// <returns>Converted SecureString, or null if argument is null.</returns>
    private static SecureString? SecureStringConverter(string? password)
    {
        if (!string.IsNullOrEmpty(password))
        {
            var securePassword = new SecureString();

            for (int i = 0; i <= password.Length - 1; i++)
            {
                securePassword.AppendChar(password[i]);
            }

            securePassword.MakeReadOnly();

            return securePassword;
        }

        return null;
    }

    /// <summary>
    /// Converts a SecureString to string.
    /// </summary>
    /// <param name="password">SecureString to convert.</param>
    /// <returns>Converted String, or null if argument is null.</returns>
    /// <exception cref="Exception"/>
    private static string? SecureStringConverter(SecureString? password)
    {
        if (password is not null)
        {
            IntPtr passwordPtr = IntPtr.Zero;

            try
            {
                passwordPtr = Marshal.SecureStringToGlobalAllocUnicode(password);

                return Marshal.PtrToStringUni(passwordPtr);
            }
            finally
            {
                // ZeroFreeGlobalAllocUnicode accepts IntPtr.Zero, so this also runs after a failed
                // allocation.
                Marshal.ZeroFreeGlobalAllocUnicode(passwordPtr);
            }
        }

        return null;
    }

    /// <summary>
    /// Converts a IP/Domain-String to an IPEndPoint.
    /// </summary>
    /// <param name="domain">IP/Domain to convert.</param>
    /// <returns>IPEndPoint or null if the argument is invalid.</returns>
    private static IPEndPoint? TryGetIPEndPoint(string domain, int port)
    {
        if (TryGetIP(domain, out IPAddress? address))
        {
            return new IPEndPoint(address!, port);
        }

        return null;
    }

    /// <summary>
    /// Determinates the IP behind the domain.
    /// </summary>
    /// <param name="domain">IP/URL to resolve.</param>
    /// <param name="address">IP or null if the IP couldn't be determinated.</param>
    /// <returns>true if the IP could be determinated; otherwise false.</returns>
    protected static bool TryGetIP(string domain, out IPAddress? address)
    {
        if (!string.IsNullOrEmpty(domain))
        {
            // Literal IPs skip the DNS lookup.
            if (IPAddress.TryParse(domain, out IPAddress? ip))
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork || ip.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    address = ip;

                    return true;
                }
            }

            IPAddress[] ips;

            try
            {
                ips = Dns.GetHostEntry(domain).AddressList;
            }
            catch (SocketException)
            {
                ips = Array.Empty<IPAddress>();
            }

            for (int i = 0; i < ips.Length; i++)
            {
                if (ips[i].AddressFamily == AddressFamily.InterNetwork)
                {
                    address = ips[i];

                    return true;
                }
            }

            for (int i = 0; i < ips.Length; i++)
            {
                if (ips[i].AddressFamily == AddressFamily.InterNetworkV6)
                {
                    address = ips[i];

                    return true;
                }
            }
        }

        address = null;

        return false;
    }

    /// <summary>
    /// Initializes the <see cref="SocksBase"/> class.
    /// </summary>
    /// <param name="ipEndPoint">Endpoint of the Socks-Proxy.</param>
    /// <exception cref="ArgumentNullException"><paramref name="ipEndPoint"/> is null.</exception>
    protected SocksBase(IPEndPoint ipEndPoint)
    {
        ArgumentNullException.ThrowIfNull(ipEndPoint);

        _address = ipEndPoint.Address.ToString();

        IPEndPoint = ipEndPoint;
    }

    /// <summary>
    /// Initializes the <see cref="SocksBase"/> class.
    /// </summary>
    /// <param name="address">Address (IP or URL) of the Socks-Proxy.</param>
    /// <param name="port">Port of the Socks-Proxy.</param>
    /// <exception cref="ArgumentNullException"><paramref name="address"/> is null.</exception>
    protected SocksBase(string address, int port)
    {
        _address = Regex.Replace(address, RegEx.Replace.HOST_s, RegEx.Replace.HOST_r, RegexOptions.IgnoreCase);

        IPEndPoint = TryGetIPEndPoint(_address, port);
    }

    private bool _disposed = false; // To detect redundant Dispose calls.

    public void Dispose()
    {
        Dispose(true);

        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool dispose)
    {
        if (!_disposed && dispose)
        {
            // Clearing handlers lets subscribers be collected and stops later log raising.
            _log = null;

            SecurePassword?.Dispose();

            _disposed = true;
        }
    }

    /// <summary>
    /// Duplicates the <see cref="ISocks"/>.
    /// </summary>
    /// <returns>Duplicated <see cref="ISocks"/>.</returns>
    public ISocks Duplicate()
    {
        var socks = InitDuplicate();

        // The duplicate shares the same log handlers as the original at the moment of copying.
        socks.Log += _log;

        return socks;
    }
    /// <summary>
    /// Initializes a duplicated object.
    /// </summary>
    /// <returns>Duplicated object.</returns>
    protected abstract ISocks InitDuplicate();

    /// <summary>
    /// Binds to a Socks-Server.
    /// </summary>
    /// <param name="destIP">IP/URL of the Host you want to bind.</param>
    /// <param name="destPort">Port of the Host you want to bind.</param>
    /// <param name="callback">Callback for receiving bind.</param>
    /// <returns>The established and binded Socket or null if bind failed.</returns>
    public abstract Socket? Bind(string destIP, int destPort, SocksBindEventHandler callback);

    /// <summary>
    /// Connects to a Socks-Server.
    /// </summary>
    /// <param name="destAddress">IP/URL of the Host you want to connect.</param>
    /// <param name="destPort">Port of the Host you want to connect.</param>
    /// <returns>The established Socket or null.</returns>
    /// <remarks>Use <see cref="IP"/>, <see cref="IPEndPoint"/> or <see cref="Log"/> to get further information.</remarks>
    public abstract Socket? Connect(string destAddress, int destPort);

    /// <summary>
    /// Raises a Log using a <see cref="Exception"/>.
    /// </summary>
    /// <param name="exception"><see cref="Exception"/> of the Log.</param>
    protected void RaiseLog(Exception? exception)
    {
        if (exception is null)
        {
            return;
        }

        // Exceptions are logged against the proxy address, IP and port, not the destination.
        RaiseLog(Address, IP, Port, exception.Message, LogType.ERROR);
    }

    /// <summary>
    /// Raises a Log using a message and type.
    /// </summary>
    /// <param name="msg">Message of the Log.</param>
    /// <param name="type">Type of the Log.</param>
    protected void RaiseLog(string msg, LogType type)
    {
        RaiseLog(Address, IP, Port, msg, type);
    }

    /// <summary>
    /// Raises a Log using a target-address, target-port, a message and type.
    /// </summary>
    /// <param name="address">Target-address or null.</param>
    /// <param name="port">Target-port or -1.</param>
    /// <param name="msg">Message of the Log.</param>
    /// <param name="type">Type of the Log.</param>
    protected void RaiseLog(string? address, int port, string msg, LogType type)
    {
        RaiseLog(address, null, port, msg, type);
    }

    /// <summary>
    /// Raises a Log using a target-address, target-IP, target-port, a message and type.
    /// </summary>
    /// <param name="address">Target-address or null.</param>
    /// <param name="ip">Target-IP or null.</param>
    /// <param name="port">Target-port or -1.</param>
    /// <param name="msg">Message of the Log.</param>
    /// <param name="type">Type of the Log.</param>
    protected void RaiseLog(string? address, IPAddress? ip, int port, string msg, LogType type)
    {
        // The sender is always the proxy address string, not this instance.
        _log?.Invoke(Address, new SocksLogEventArgs(address, ip, port, msg, type));
    }
}
