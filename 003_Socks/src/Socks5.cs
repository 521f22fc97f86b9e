using Socks.Internal;

using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace Socks;

/// <summary>
/// Represents a Socks5-Client.
/// </summary>
public sealed class Socks5 : SocksBase
{
    /// <summary>
    /// Represents a Socks5-Client.
    /// </summary>
    /// <param name="ipEndPoint">IP of the Socks5-Server.</param>
    public Socks5(IPEndPoint ipEndPoint) : this(ipEndPoint, "anonymous", "anonymous")
    { }

    /// <summary>
    /// Bind calls serialize on this lock, so one Bind's two-reply exchange is never interleaved
    /// with another Bind on the same instance.
    /// </summary>
    private readonly object syncBind = new();
    /// <summary>
    /// Connect(string, int, byte) holds this lock across login and sending the request, so Bind and
    /// Connect share it for that phase only.
    /// </summary>
    private readonly object syncConnect = new();

    /// <summary>
    /// Represents a Socks5-Client.
    /// </summary>
    /// <param name="ipEndPoint">IP of the Socks5-Server.</param>
    /// <param name="username">Username for Authentication.</param>
    /// <param name="password">Password for Authentication.</param>
    /// <exception cref="ArgumentNullException">Throws when <paramref name="ipEndPoint"/> is null.</exception>
    public Socks5(IPEndPoint ipEndPoint, string username, string password) : base(ipEndPoint)
    {
        Username = username;
        Password = password;
    }

    /// <summary>
    /// Represents a Socks5-Client.
    /// </summary>
    /// <param name="ipEndPoint">IP of the Socks5-Server.</param>
    /// <param name="username">Username for Authentication.</param>
    /// <param name="password">Password for Authentication.</param>
    /// <exception cref="ArgumentNullException">Throws when <paramref name="ipEndPoint"/> is null.</exception>
    public Socks5(IPEndPoint ipEndPoint, string username, SecureString password) : base(ipEndPoint)
    {
        Username = username;
        SecurePassword = password;
    }

    /// <summary>
    /// Represents a Socks5-Client.
    /// </summary>
    /// <param name="ip">IP of the Socks5-Server.</param>
    /// <param name="port">Port of the Socks5-Server.</param>
    /// <exception cref="ArgumentException">Throws when <paramref name="ip"/> is null.</exception>
    /// <exception cref="ArgumentOutOfRangeException">Throws when <paramref name="port"/> is invalid.</exception>
    public Socks5(string ip, int port) : this(ip, port, "anonymous", "anonymous")
    { }

    /// <summary>
    /// Represents a Socks5-Client.
    /// </summary>
    /// <param name="ip">IP of the Socks5-Server.</param>
    /// <param name="port">Port of the Socks5-Server.</param>
    /// <param name="username">Username for Authentication.</param>
    /// <param name="password">Password for Authentication.</param>
    /// <exception cref="ArgumentException">Throws when <paramref name="ip"/> is null.</exception>
    /// <exception cref="ArgumentOutOfRangeException">Throws when <paramref name="port"/> is invalid.</exception>
    public Socks5(string ip, int port, string username, string password) : base(ip, port)
    {
        Username = username;
        Password = password;
    }

    /// <summary>
    /// Represents a Socks5-Client.
    /// </summary>
    /// <param name="ip">IP of the Socks5-Server.</param>
    /// <param name="port">Port of the Socks5-Server.</param>
    /// <param name="username">Username for Authentication.</param>
    /// <param name="password">Password for Authentication.</param>
    /// <exception cref="ArgumentException">Throws when <paramref name="ip"/> is null.</exception>
    /// <exception cref="ArgumentOutOfRangeException">Throws when <paramref name="port"/> is invalid.</exception>
    public Socks5(string ip, int port, string username, SecureString password) : base(ip, port)
    {
        Username = username;
        SecurePassword = password;
    }

    /// <inheritdoc/>
    protected override void Dispose(bool dispose)
    {
        base.Dispose(dispose);
    }

    /// <summary>
    /// Binds to a Socks5-Server.
    /// </summary>
    /// <param name="destAddress">IP of the Host you want to bind.</param>
    /// <param name="destPort">Port of the Host you want to bind.</param>
    /// <param name="callback">Callback for receiving bind.</param>
    /// <returns>The established and binded Socket or null if bind failed.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="callback"/> is null.</exception>
    /// <remarks>Use <see cref="SocksBase.IP"/>, <see cref="SocksBase.IPEndPoint"/> or <see cref="SocksBase.Log"/> to get further information.</remarks>
    public override Socket? Bind(string destAddress, int destPort, SocksBindEventHandler callback)
    {
        ArgumentNullException.ThrowIfNull(callback);

        lock (syncBind)
        {
            Socket? socks = null;

            Span<byte> response = new byte[512];

            try
            {
                // 0x02 asks the server for a bind; the first reply carries the address and port
                // the server listens on for the incoming connection.
                socks = Connect(destAddress, destPort, 0x02);

                // A null socket counts as zero bytes received, so the length check below fails and
                // the method falls through to dispose and return null.
                var received = socks is null ? 0 : ReceiveReply(socks, response);

                // Ten bytes is the smallest reply: version, status, reserved, address type, four
                // IPv4 bytes and a two-byte port.
                if (received >= 10 && Verify(response, destAddress, destPort))
                {
                    var port = 0;

                    string? host = null;

                    IPAddress? ip = null;

                    switch (response[3])
                    {
                        case 0x01:
                            // Address type 0x01 holds four IPv4 bytes at offsets 4 to 7, with the
                            // port in the two bytes after them.
                            ip = new IPAddress(response[4..8]);

                            port = SpanExtensions.GetUInt16BE(response, 8);

                            break;

                        case 0x03:
                            // Address type 0x03 stores a length byte at offset 4 and then that
                            // many ASCII bytes, so the host name starts at offset 5.
                            host = Encoding.ASCII.GetString(response[5..(5 + response[4])]);

                            // The port follows the name directly; with a 9-byte name, it is read
                            // from offsets 14 and 15 (5 + 9 = 14).
                            port = SpanExtensions.GetUInt16BE(response, 5 + response[4]);

                            break;

                        case 0x04:
                            // Address type 0x04 holds sixteen IPv6 bytes at offsets 4 to 19, with
                            // the port at 20 and 21.
                            ip = new IPAddress(response[4..20]);

                            port = SpanExtensions.GetUInt16BE(response, 20);

                            break;

                        default:
                            RaiseLog($"The Socks5-Server returned an unknown address type (0x{response[3]:X2}).", LogType.ERROR);
                            break;
                    }

                    // Both stay null only for an unknown address type, and that case skips the
                    // callback and the second receive.
                    if (host is not null || ip is not null)
                    {
                        if (ip is null)
                        {
                            callback?.Invoke(Address, new SocksBindEventArgs(host, port));
                        }
                        else
                        {
                            // A wildcard or loopback address from the server cannot be reached
                            // from outside, so the proxy's own address is reported instead.
                            if (ip.Equals(IPAddress.Any)
                                || ip.Equals(IPAddress.IPv6Any)
                                || ip.Equals(IPAddress.Loopback)
                                || ip.Equals(IPAddress.IPv6Loopback))
                            {
                                ip = IPEndPoint!.Address;
                            }

                            callback?.Invoke(Address, new SocksBindEventArgs(ip, port));
                        }

                        // Doubled braces keep a literal {host} in the message text.
                        RaiseLog(destAddress, destPort, $"Socks5-Socket ready on {ip?.ToString() ?? host}:{port} and waiting for connection from {{host}}...", LogType.SYSTEM);

                        try
                        {
                            // The second reply arrives only once a peer has connected to the bound
                            // port; this receive blocks until then or until ReadTimeout ends it.
                            received = ReceiveReply(socks!, response);

                            if (received >= 10 && Verify(response, destAddress, destPort))
                            {
                                RaiseLog(destAddress, destPort, "Socks5-Tunnel to {host} established!", LogType.SYSTEM);

                                return socks;
                            }
                        }
                        catch (SocketException ex)
                        {
                            RaiseLog(ex);
                        }
                    }
                }
            }
            catch (SocketException ex)
            {
                RaiseLog(ex);
            }

            // Every failure path of Bind reaches this point, and the socket is disposed so a
            // half-finished tunnel never leaks.
            RaiseLog("Socks5-Connection to {host} has been closed!", LogType.SYSTEM);

            socks?.Dispose();
        }

        return null;
    }

    /// <summary>
    /// Connects to a Socks5-Server.
    /// </summary>
    /// <param name="destAddress">IP/Domain of the Host you want to connect.</param>
    /// <param name="destPort">Port of the Host you want to connect.</param>
    /// <returns>The established Socket or null.</returns>
    /// <remarks>Use <see cref="SocksBase.IP"/> or <see cref="SocksBase.IPEndPoint"/> or <see cref="SocksBase.Log"/> to get further information.</remarks>
    public override Socket? Connect(string destAddress, int destPort)
    {
        Socket? socks = null;

        Span<byte> response = new byte[512];

        try
        {
            // 0x01 asks the server to connect out; one reply follows, and its status byte decides
            // success.
            socks = Connect(destAddress, destPort, 0x01);

            var received = socks is null ? 0 : ReceiveReply(socks, response);

            // The reply is not parsed beyond the status byte; the bound address in it is ignored.
            if (received >= 10 && Verify(response, destAddress, destPort))
            {
                RaiseLog(destAddress, destPort, "Socks5-Tunnel to {host} established!", LogType.SYSTEM);

                return socks;
            }
        }
        catch (SocketException ex)
        {
            RaiseLog(ex);
        }

        RaiseLog("Socks5-Connection to {host} has been closed!", LogType.SYSTEM);

        socks?.Dispose();

        return null;
    }

    /// <summary>
    /// Performs login and sends the request only; the caller reads the server's reply.
    /// </summary>
    private Socket? Connect(string destAddress, int destPort, byte mode)
    {
        lock (syncConnect)
        {
            // Any text that does not parse as an IP is sent as a domain name for the proxy to
            // resolve.
            if (!IPAddress.TryParse(destAddress, out IPAddress? ip)) // Domain
            {
                ip = null;
            }

            Socket? socks = Login();

            if (socks?.Connected ?? false)
            {
                // Strips an optional scheme or \\ prefix and any trailing path, keeping only the
                // host part of the address.
                destAddress = Regex.Replace(destAddress, RegEx.Replace.HOST_s, RegEx.Replace.HOST_r, RegexOptions.IgnoreCase);

                Span<byte> dest = ip is null
                    ? Encoding.ASCII.GetBytes(destAddress) // Host to Bytes
                    : ip.GetAddressBytes();

                // Six bytes cover header, address type and port; a domain needs one more byte for
                // its length. With "example.org" (11 bytes) this gives 18.
                Span<byte> request = new byte[6 + dest.Length + (ip is null ? 1 : 0)];

                // Socks5-Header
                request[0] = 0x05; // Version

                request[1] = mode; // 0x01 = Connect, 0x02 = Bind

                request[2] = 0x00; // Reserved

                if (ip is null) // Host
                {
                    request[3] = 0x03; // Address-Type

                    // The length field is one byte, so a name of 256 bytes or more does not fit in
                    // it.
                    request[4] = (byte)dest.Length; // Host-Length

                    dest.CopyTo(request[5..]); // Host
                }
                else if (ip.AddressFamily == AddressFamily.InterNetwork) // IP-v4
                {
                    request[3] = 0x01; // Address-Type

                    dest.CopyTo(request[4..]); // IP
                }
                else if (ip.AddressFamily == AddressFamily.InterNetworkV6) // IP-v6
                {
                    request[3] = 0x04; // Address-Type

                    dest.CopyTo(request[4..]); // IP
                }

                // The port is written big-endian into the last two bytes; 8080 gives 0x1F 0x90.
                SpanExtensions.SetInt16BE(request, request.Length - 2, (short)destPort); // Destport

                try
                {
                    // A short send is treated as failure, and the socket is disposed below.
                    if (socks!.Send(request) == request.Length)
                    {
                        return socks;
                    }
                }
                catch (SocketException ex)
                {
                    RaiseLog(ex);
                }

                RaiseLog("Socks5-Connection to {host} has been closed!", LogType.SYSTEM);
            }

            socks?.Dispose();
        }

        return null;
    }

    /// <inheritdoc/>
    protected override ISocks InitDuplicate()
    {
        // The copy gets its own SecurePassword copy, so disposing one instance does not clear the
        // other's password.
        return new Socks5(IPEndPoint!)
        {
            ReadTimeout = ReadTimeout,
            SecurePassword = SecurePassword?.Copy(),
            Username = Username,
            WriteTimeout = WriteTimeout
        };
    }

    private Socket? Login()
    {
        // Only an IPv4 or IPv6 proxy endpoint is dialed; a null endpoint, for example an
        // unresolved address, returns null without logging.
        if (IPEndPoint?.AddressFamily == AddressFamily.InterNetwork || IPEndPoint?.AddressFamily == AddressFamily.InterNetworkV6) // IP
        {
            Socket socks = new(IPEndPoint!.AddressFamily, SocketType.Stream, ProtocolType.Tcp)
            {
                ReceiveTimeout = ReadTimeout,
                SendTimeout = WriteTimeout
            };

            try
            {
                socks.Connect(IPEndPoint);
            }
            catch (SocketException ex)
            {
                RaiseLog(ex);
            }

            // Connect failures are only logged, so this check decides whether the handshake is
            // attempted at all.
            if (socks.Connected)
            {
                Span<byte> response = new byte[5];

                // Offers two methods, no authentication and username/password, and the server's
                // choice comes back in byte 1 of the reply.
                Span<byte> request = new byte[] { 0x05 /* Version */, 0x02 /* Methods */, 0x00  /* No Authentication */, 0x02 /* Username & Password */ };

                try
                {
                    if (socks.Send(request) == request.Length && socks.Receive(response) >= 2)
                    {
                        switch (response[1])
                        {
                            case 0x00:
                                RaiseLog("Socks5-Connection to {host} established!", LogType.SYSTEM);

                                return socks;

                            case 0x01:
                                RaiseLog("GSSAPI is not supported!", LogType.ERROR);
                                break;

                            case 0x02:
                                Span<byte> username = Encoding.UTF8.GetBytes(Username ?? string.Empty),
                                     password = Encoding.UTF8.GetBytes(Password ?? string.Empty);

                                // Credential request: one version byte, a length byte and the
                                // username, then a length byte and the password.
                                request = new byte[3 + username.Length + password.Length];

                                request[0] = 0x01; // Version (RFC 1929 subnegotiation)

                                request[1] = (byte)username.Length; // Username-Length

                                username.CopyTo(request[2..]); // Username

                                request[2 + username.Length] = (byte)password.Length; // Password-Length

                                password.CopyTo(request[(3 + username.Length)..]); // Password

                                try
                                {
                                    // The reply is a version and a status byte; status 0x00
                                    // means the credentials were accepted.
                                    if (socks.Send(request) == request.Length && socks.Receive(response) >= 2 && response[1] == 0x00)
                                    {
                                        RaiseLog("Socks5-Connection to {host} established!", LogType.SYSTEM);

                                        return socks;
                                    }
                                }
                                catch (SocketException ex)
                                {
                                    RaiseLog(ex);
                                }

                                break;

                            default:
                                RaiseLog($"The Socks5-Server returned an unknown method (0x{response[1]:X2}).", LogType.ERROR);
                                break;
                        }
                    }
                }
                catch (SocketException ex)
                {
                    RaiseLog(ex);
                }
            }

            RaiseLog("Can't establish Socks5-Connection to {host}!", LogType.ERROR);

            socks.Dispose();
        }

        return null;
    }

    /// <summary>
    /// Reads exactly one reply: version, status, reserved, address type, the address and the port,
    /// so data that follows the reply stays in the socket.
    /// </summary>
    private static int ReceiveReply(Socket socks, Span<byte> response)
    {
        int count = 0, length = 5;

        while (count < length)
        {
            var received = socks.Receive(response[count..length]);

            if (received <= 0)
            {
                break;
            }

            count += received;

            // The first five bytes end with the address type's first byte, the length for a domain.
            if (count == 5)
            {
                length += response[3] switch { 0x01 => 5, 0x03 => response[4] + 2, 0x04 => 17, _ => 0 };
            }
        }

        return count;
    }

    /// <summary>
    /// Returns true only for status 0x00 in byte 1; other codes are logged with their meaning.
    /// </summary>
    private bool Verify(Span<byte> bytes, string host, int port)
    {
        // Buffers shorter than 8 bytes always return false, and nothing is logged for them.
        if (bytes.Length >= 8)
        {
            string error = "Socks5-Tunnel to {host} couldn't be established! ";

            switch (bytes[1])
            {
                case 0x00:
                    return true;

                case 0x01:
                    RaiseLog(host, port, error + "There was a general Socks server failure!", LogType.ERROR);
                    break;

                case 0x02:
                    RaiseLog(host, port, error + "The connection is not allowed by ruleset!", LogType.ERROR);
                    break;

                case 0x03:
                    RaiseLog(host, port, error + "Network unreachable!", LogType.ERROR);
                    break;

                case 0x04:
                    RaiseLog(host, port, error + "Host unreachable!", LogType.ERROR);
                    break;

                case 0x05:
                    RaiseLog(host, port, error + "Connection refused!", LogType.ERROR);
                    break;

                case 0x06:
                    RaiseLog(host, port, error + "TTL expired!", LogType.ERROR);
                    break;

                case 0x07:
                    RaiseLog(host, port, error + "Command not supported!", LogType.ERROR);
                    break;

                case 0x08:
                    RaiseLog(host, port, error + "Address type not supported!", LogType.ERROR);
                    break;

                default:
                    RaiseLog(host, port, $"{error}There was an unknown error! Error-Code: (0x{bytes[1]:X2}.", LogType.ERROR);
                    break;
            }
        }

        return false;
    }
}
