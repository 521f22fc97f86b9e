using System.Security;
using FtpCtrl;
using FtpCtrl.Config;

namespace FtpCtrl.Tests;

public class ManagerTests
{
    [Fact]
    public void RegistersSelectsAndRemovesClientsWithEvents()
    {
        var events = new List<string>();
        ClientSelectedEventHandler selected = (s, e) => events.Add("selected " + e.ID);
        ClientRemovedEventHandler removed = (s, e) => { if (e.ID.StartsWith("mgr") || e.ID == "localhost") lock (events) events.Add("removed " + e.ID); };
        FtpManager.Selected += selected;
        FtpManager.Removed += removed;
        var password = new SecureString();
        foreach (char c in Peer.Password) password.AppendChar(c);
        var cfg = new ServerConfig(1, 0, "peer") { Host = "localhost", Port = Peer.Port, Username = Peer.User, Password = password };
        try
        {
            var first = FtpManager.Register("mgr");
            var second = FtpManager.Register("mgr");
            var byConfig = FtpManager.Register(cfg);
            Assert.Equal(("mgr", "mgr-1", "localhost"), (first.ID, second.ID, byConfig.ID));
            Assert.Same(second, FtpManager.Instance("mgr-1"));
            Assert.Equal((Peer.User, Peer.Port, SslMode.None), (byConfig.Credentials.Username, byConfig.Port, byConfig.SslMode));
            Assert.True(byConfig.Connect());
            Assert.True(byConfig.IO.DirectoryInfo(Peer.Home).Exists);

            FtpManager.Select("mgr-1");
            Assert.Same(second, FtpManager.Instance());
            Assert.Same(second, FtpManager.Instance(null));
            FtpManager.Select();
            Assert.Null(FtpManager.Instance());

            FtpManager.Select("mgr");
            Assert.True(FtpManager.Remove("mgr"));
            Assert.Null(FtpManager.Instance());
            Assert.False(FtpManager.Remove("mgr"));
            Assert.True(FtpManager.Remove("mgr-1"));
            Assert.True(FtpManager.Remove(byConfig.ID));
            Assert.False(byConfig.IsConnected);
            Assert.Equal(new[] { "selected mgr-1", "selected ", "selected mgr", "removed mgr", "removed mgr-1", "removed localhost" }, events);
        }
        finally
        {
            FtpManager.Selected -= selected;
            FtpManager.Removed -= removed;
            foreach (var id in new[] { "mgr", "mgr-1", cfg.Host }) FtpManager.Remove(id);
        }
    }
}
