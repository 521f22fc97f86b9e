namespace Socks.Tests;

/// <summary>
/// The proxies and the FTP server that tests/peers.sh starts on loopback, and socket helpers.
/// </summary>
public static class Peer
{
    public const string Host = "127.0.0.1";
    public const int Ftp = 2121;
    public const int DanteNone = 1080;
    public const int DanteUsername = 1081;
    public const int SshSocks = 1082;
    public const string User = "ftptest";
    public const string Password = "ftptest123";

    /// <summary>
    /// Reads exactly count bytes (or fails on timeout) and returns them as text.
    /// </summary>
    public static string Read(Socket socket, int count)
    {
        Assert.NotNull(socket);
        var buffer = new byte[count];
        socket.ReceiveTimeout = 5000;
        for (int read = 0, n; read < count; read += n)
        {
            n = socket.Receive(buffer, read, count - read, SocketFlags.None);
            Assert.True(n > 0, "the peer closed before all bytes came");
        }
        return Encoding.ASCII.GetString(buffer);
    }

    /// <summary>
    /// Reads one line and returns it without its line end.
    /// </summary>
    public static string ReadLine(Socket socket)
    {
        var line = new StringBuilder();
        while (!line.ToString().EndsWith('\n'))
        {
            line.Append(Read(socket, 1));
        }
        return line.ToString().TrimEnd('\r', '\n');
    }

    /// <summary>
    /// A port that nothing listens on at the moment.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Any, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
