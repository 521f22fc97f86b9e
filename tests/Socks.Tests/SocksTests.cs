namespace Socks.Tests;

public class SocksTests
{
    [Fact]
    public void Socks4ConnectsToTheFtpServer()
    {
        using var socks = new Socks4(Peer.Host, Peer.DanteNone);
        using var socket = socks.Connect(Peer.Host, Peer.Ftp);

        Assert.StartsWith("220", Peer.ReadLine(socket));
    }

    [Fact]
    public void Socks4WithoutUserIdSendsNoStrayByteToTheTarget()
    {
        var target = new TcpListener(IPAddress.Loopback, 0);
        target.Start();
        try
        {
            using var socks = new Socks4(Peer.Host, Peer.DanteNone, "");
            using var socket = socks.Connect(Peer.Host, ((IPEndPoint)target.LocalEndpoint).Port);
            socket.Send("HELLO"u8);

            using var accepted = target.AcceptSocket();
            Assert.Equal("HELLO", Peer.Read(accepted, 5));
        }
        finally
        {
            target.Stop();
        }
    }

    [Fact]
    public void Socks4BindHandsOverTheIncomingConnection() => AssertBindRelays(new Socks4(Peer.Host, Peer.DanteNone));

    [Fact]
    public void Socks4aConnectsToAHostNameTheProxyResolves()
    {
        using var socks = new Socks4a(Peer.Host, Peer.SshSocks);
        using var socket = socks.Connect("localhost", Peer.Ftp);

        Assert.StartsWith("220", Peer.ReadLine(socket));
    }

    [Fact]
    public void Socks5ConnectsWithoutAuthentication()
    {
        using var socks = new Socks5(Peer.Host, Peer.DanteNone);
        using var socket = socks.Connect(Peer.Host, Peer.Ftp);

        Assert.StartsWith("220", Peer.ReadLine(socket));
    }

    [Fact]
    public void Socks5ConnectsWithUsernameAndPassword()
    {
        using var socks = new Socks5(Peer.Host, Peer.DanteUsername, Peer.User, Peer.Password);
        using var socket = socks.Connect(Peer.Host, Peer.Ftp);

        Assert.StartsWith("220", Peer.ReadLine(socket));
    }

    [Fact]
    public void Socks5BindHandsOverTheIncomingConnection() => AssertBindRelays(new Socks5(Peer.Host, Peer.DanteNone));

    [Fact]
    public void DuplicateKeepsCredentialsAndLogHandlersAfterTheOriginalIsDisposed()
    {
        var logs = new List<(object Sender, SocksLogEventArgs Args)>();
        var socks = new Socks5(Peer.Host, Peer.DanteUsername, Peer.User, Peer.Password);
        socks.Log += (sender, e) => logs.Add((sender, e));

        using var copy = socks.Duplicate();
        socks.Dispose();
        using var socket = copy.Connect(Peer.Host, Peer.Ftp);

        Assert.StartsWith("220", Peer.ReadLine(socket));
        Assert.Contains(logs, l => l.Sender is Peer.Host && l.Args.Type == LogType.SYSTEM
            && l.Args.Message == $"Socks5-Tunnel to {Peer.Host}:{Peer.Ftp} established!");
    }

    [Fact]
    public void RefusedRejectedAndUnreachableGiveNoSocketAndLogAnError()
    {
        int closed = Peer.FreePort();

        // dante has no SOCKS4a: it takes the 0.0.0.1 of the request literally
        AssertFails(new Socks4a(Peer.Host, Peer.DanteNone), "localhost", Peer.Ftp, "rejected");
        AssertFails(new Socks5(Peer.Host, Peer.DanteNone), Peer.Host, closed, "refused");
        AssertFails(new Socks5(Peer.Host, Peer.DanteUsername, Peer.User, "wrong"), Peer.Host, Peer.Ftp, "Can't establish Socks5");
        AssertFails(new Socks4(Peer.Host, closed), Peer.Host, Peer.Ftp, "Can't establish Socks4");
    }

    [Fact]
    public void NamesThatDoNotResolveGiveNoEndpointAndNoSocket()
    {
        using var proxy = new Socks5("nohost.invalid", Peer.DanteNone);
        Assert.Null(proxy.IPEndPoint);
        Assert.Null(proxy.Connect(Peer.Host, Peer.Ftp));

        using var target = new Socks4(Peer.Host, Peer.DanteNone);
        Assert.Null(target.Connect("nohost.invalid", Peer.Ftp));
    }

    /// <summary>
    /// Binds through the proxy; in the callback a peer connects to the announced port and sends at
    /// once, as an FTP server does on an active data connection, and waits so that the proxy's
    /// second reply and the data are both pending when Bind reads that reply.
    /// </summary>
    private static void AssertBindRelays(ISocks socks)
    {
        using var peer = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        using (socks)
        using (var socket = socks.Bind(Peer.Host, Peer.Ftp, (_, e) =>
        {
            peer.Connect(e.IP, e.Port);
            peer.Send("HELLO"u8);
            Thread.Sleep(300);
        }))
        {
            Assert.NotNull(socket);
            Assert.Equal("HELLO", Peer.Read(socket, 5));
        }
    }

    private static void AssertFails(ISocks socks, string host, int port, string error)
    {
        var errors = new List<string>();
        socks.Log += (_, e) => { if (e.Type == LogType.ERROR) errors.Add(e.Message); };

        using (socks)
        {
            Assert.Null(socks.Connect(host, port));
        }
        Assert.Contains(errors, m => m.Contains(error));
    }
}
