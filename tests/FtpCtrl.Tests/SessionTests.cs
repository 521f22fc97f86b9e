using System.Net;
using System.Net.Sockets;
using FtpCtrl;
using FtpCtrl.Sockets;

namespace FtpCtrl.Tests;

public class SessionTests
{
    [Fact]
    public void LogsInAnonymouslyAndAsUserRefusesAWrongPasswordAndRaisesEvents()
    {
        var events = new List<string>();
        var anon = FtpManager.Register("anon");
        anon.Host = Peer.Host;
        anon.Port = Peer.Port;
        anon.ReadTimeout = 10000;
        anon.Connected += (s, e) => events.Add("connected " + e.ID);
        anon.Disconnected += (s, e) => events.Add("disconnected " + e.ID);
        anon.Log += (s, e) => { if (e.Type == LogType.SEND) lock (events) events.Add(e.Message.Trim()); };
        try
        {
            Assert.True(anon.Connect());
            Assert.True(anon.IsConnected);
            Assert.Equal("/", anon.WorkingDirectory);
            anon.Disconnect();
            Assert.False(anon.IsConnected);
            Assert.Equal(new[] { "USER anonymous", "connected " + anon.ID, "QUIT", "disconnected " + anon.ID },
                events.Where(e => !e.StartsWith("FEAT") && !e.StartsWith("SYST") && !e.StartsWith("PWD")));

            anon.SetCredentials(Peer.User, "wrong");
            Assert.False(anon.Connect());
            Assert.False(anon.IsConnected);
            Assert.Equal("disconnected " + anon.ID, events.Last());

            anon.SetCredentials(Peer.User, Peer.Password);
            anon.Host = "nohost.invalid"; // no longer the address of the last connection
            Assert.False(anon.Connect());
            using (var socket = new FtpSocket("dns", "nohost.invalid")) Assert.False(socket.Connect());
            anon.Host = Peer.Host;
            Assert.True(anon.Connect());
            Assert.Equal(Peer.Home, anon.WorkingDirectory);
        }
        finally
        {
            Peer.Drop(anon);
        }
    }

    [Fact]
    public void ActiveModePassesOverATakenPortOfItsRange()
    {
        string remote = Peer.NewFolder("taken");
        File.WriteAllText(Path.Combine(remote, "f.txt"), "f");
        var taken = new TcpListener(IPAddress.Any, 0);
        taken.Start();
        int port = ((IPEndPoint)taken.LocalEndpoint).Port;
        var client = Peer.Connect("taken", c =>
        {
            c.PassiveMode = false;
            c.ActiveClientIP = IPAddress.Loopback;
            c.ActiveClientPortStart = port;
            c.ActiveClientPortEnd = port + 2;
        });
        try
        {
            // each listing draws port or port + 1 anew; the taken one must not end it
            for (int i = 0; i < 8; i++) Assert.Equal(new[] { "f.txt" }, client.IO.DirectoryInfo(remote).GetFileSystemInfos().Select(f => f.Name));
        }
        finally
        {
            taken.Stop();
            Peer.Drop(client, remote);
        }
    }

    [Theory]
    [InlineData(SslMode.None, true)]
    [InlineData(SslMode.None, false)]
    [InlineData(SslMode.Explicit, true)]
    [InlineData(SslMode.Explicit, false)]
    [InlineData(SslMode.Implicit, true)]
    [InlineData(SslMode.Implicit, false)]
    public void ListsAndTransfersInEachSecurityAndDataMode(SslMode ssl, bool passive)
    {
        string remote = Peer.NewFolder("mode");
        File.WriteAllText(Path.Combine(remote, "there.txt"), "there");
        Peer.Chown(remote);
        var local = Peer.LocalFolder();
        byte[] data = Peer.WriteFile(Path.Combine(local.FullName, "up.bin"));

        var client = Peer.Connect($"mode-{ssl}-{passive}", c =>
        {
            c.SslMode = ssl;
            c.CertificateValidationCallback = Peer.AcceptTestCert;
            c.PassiveMode = passive;
            c.ActiveClientIP = IPAddress.Loopback;
        });
        try
        {
            Assert.Equal(ssl == SslMode.Implicit ? Peer.ImplicitPort : Peer.Port, client.Port);
            Assert.Equal(new[] { "there.txt" }, client.IO.DirectoryInfo(remote).GetFileSystemInfos().Select(i => i.Name));

            Assert.True(client.IO.FileInfo(remote + "/up.bin").PushFrom(new FileInfo(Path.Combine(local.FullName, "up.bin"))));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(remote, "up.bin")));
            Assert.True(client.IO.FileInfo(remote + "/there.txt").PullTo(new FileInfo(Path.Combine(local.FullName, "down.txt"))));
            Assert.Equal("there", File.ReadAllText(Path.Combine(local.FullName, "down.txt")));
        }
        finally
        {
            Peer.Drop(client, remote, local.FullName);
        }
    }

    [Fact]
    public void KeepAliveSendsANoopWhileIdle()
    {
        var sent = new List<string>();
        var client = Peer.Connect("keepalive", c =>
        {
            c.KeepAlive = true;
            c.Log += (s, e) => { if (e.Type == LogType.SEND) lock (sent) sent.Add(e.Message.Trim()); };
        });
        try
        {
            Thread.Sleep(32000);
            lock (sent) Assert.Contains("NOOP", sent);
            Assert.True(client.IsConnected);
            Assert.True(client.IO.DirectoryInfo(Peer.Home).Exists);
        }
        finally
        {
            Peer.Drop(client);
        }
    }
}
