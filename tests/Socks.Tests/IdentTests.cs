using IrcCtrl.Sockets;

namespace Socks.Tests;

public class IdentTests
{
    [Fact]
    public void IdentAnswersAQueryAndStopFreesThePort()
    {
        int port = Peer.FreePort();
        using var ident = new Ident(port) { OS = "UNIX", Username = Peer.User };
        ident.Start();

        using (var client = new TcpClient(Peer.Host, port))
        {
            client.Client.Send("6191, 23\r\n"u8);
            Assert.Equal($"6191, 23 : USERID : UNIX : {Peer.User}", Peer.ReadLine(client.Client));
        }

        ident.Stop();
        var again = new TcpListener(IPAddress.Any, port);
        again.Start(); // throws while the Ident server still holds the port
        again.Stop();
    }
}
