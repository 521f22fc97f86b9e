using System.Net;
using System.Net.Sockets;
using System.Security;

namespace Socks;

/// <summary>
/// Represents the method that will handle Log-Events.
/// </summary>
public delegate void SocksLogEventHandler(object sender, SocksLogEventArgs e);

/// <summary>
/// Represents the method that will handle bind-Events.
/// </summary>
public delegate void SocksBindEventHandler(object sender, SocksBindEventArgs e);

/// <summary>
/// Provides access the Socks4 or Socks5-Client.
/// </summary>
public interface ISocks : IDisposable
{
    /// <summary>
    /// Gets/Sets the Password for the Authentication.
    /// </summary>
    SecureString? SecurePassword { get; set; }

    /// <summary>
    /// Gets/Sets the Username for the Authentication. (Socks5 only)
    /// </summary>
    string? Username { get; set; }

    /// <summary>
    /// Gets/Sets the Password for the Authentication. (Socks5 only)
    /// </summary>
    string Password { get; set; }

    /// <summary>
    /// Gets/Sets the Timeout when reading data.
    /// </summary>
    int ReadTimeout { get; set; }

    /// <summary>
    /// Gets/Sets the Timeout when writing data.
    /// </summary>
    int WriteTimeout { get; set; }

    /// <summary>
    /// Gets the Port of the Socks-Proxy.
    /// </summary>
    int Port { get; set; }

    /// <summary>
    /// Gets the IP of the Socks-Proxy.
    /// </summary>
    IPAddress? IP { get; }

    /// <summary>
    /// Gets the Endpoint of the Socks-Proxy.
    /// </summary>
    IPEndPoint? IPEndPoint { get; }

    /// <summary>
    /// Gets the Address (IP or Domain) of the Socks-Proxy.
    /// </summary>
    string Address { get; set; }

    /// <summary>
    /// Duplicates the <see cref="ISocks"/>.
    /// </summary>
    /// <returns>Duplicated <see cref="ISocks"/>.</returns>
    ISocks Duplicate();

    /// <summary>
    /// Represents the method that will handle Log-Events.
    /// </summary>
    /// <remarks>When you attach an handler you'll also receive Socks-Log messages.</remarks>
    event SocksLogEventHandler Log;

    /// <summary>
    /// Binds to a Socks-Server.
    /// </summary>
    /// <param name="destIP">IP/URL of the Host you want to bind.</param>
    /// <param name="destPort">Port of the Host you want to bind.</param>
    /// <param name="callback">Callback for receiving bind.</param>
    /// <returns>The established and binded Socket or null if bind failed.</returns>
    Socket? Bind(string destIP, int destPort, SocksBindEventHandler callback);

    /// <summary>
    /// Connects to a Socks-Server.
    /// </summary>
    /// <param name="destAddress">IP/URL of the Host you want to connect.</param>
    /// <param name="destPort">Port of the Host you want to connect.</param>
    /// <returns>The established Socket or null.</returns>
    /// <remarks>Use <see cref="IP"/> or <see cref="IPEndPoint"/> or <see cref="Log"/> to get further information.</remarks>
    Socket? Connect(string destAddress, int destPort);
}
