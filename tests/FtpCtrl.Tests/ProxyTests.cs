using System.Net;
using FtpCtrl;

namespace FtpCtrl.Tests;

/// <summary>
/// FTP through the SOCKS proxies of tests/peers.sh: dante on 1080 (4 and 5, bind) and 1081 (5 with
/// username), ssh -D on 1082 (4a).
/// </summary>
public class ProxyTests
{
    [Theory]
    [InlineData(ProxyType.Socks4, 1080, null, true)]
    [InlineData(ProxyType.Socks4, 1080, null, false)]
    [InlineData(ProxyType.Socks4a, 1082, null, true)]
    [InlineData(ProxyType.Socks5, 1080, null, true)]
    [InlineData(ProxyType.Socks5, 1080, null, false)]
    [InlineData(ProxyType.Socks5, 1081, Peer.User, true)]
    public void ListsAndDownloadsThroughTheProxy(ProxyType mode, int proxyPort, string proxyUser, bool passive)
    {
        string local = Peer.NewFolder("proxy");
        byte[] data = Peer.WriteFile(Path.Combine(local, "p.bin"));
        Peer.Chown(local);
        var target = new FileInfo(Path.Combine(Peer.LocalFolder().FullName, "p.bin"));

        var client = Peer.Connect($"proxy-{mode}-{proxyPort}-{passive}", c =>
        {
            if (proxyUser is null)
                c.SetProxy(Peer.Host, proxyPort, mode);
            else
                c.SetProxy(Peer.Host, proxyPort, mode, proxyUser, Peer.Password);
            c.PassiveMode = passive;
            c.ActiveClientIP = IPAddress.Loopback;
        });
        try
        {
            Assert.Equal(new[] { "p.bin" }, client.IO.DirectoryInfo(local).GetFileSystemInfos().Select(i => i.Name));
            Assert.True(client.IO.FileInfo(Path.Combine(local, "p.bin")).PullTo(target));
            Assert.Equal(data, File.ReadAllBytes(target.FullName));
        }
        finally
        {
            Peer.Drop(client, local, target.DirectoryName);
        }
    }
}
