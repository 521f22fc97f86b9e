using System.Diagnostics;
using FtpCtrl;

namespace FtpCtrl.Tests;

public class ListingTests
{
    [Fact]
    public void RegisteredClientListsAndStatsTheEntriesOfADirectory()
    {
        string local = Peer.NewFolder("list");
        File.WriteAllText(Path.Combine(local, "a.txt"), "alpha");
        Directory.CreateDirectory(Path.Combine(local, "sub"));
        Peer.Chown(local);

        var client = Peer.Connect("listing");
        try
        {
            var dir = client.IO.DirectoryInfo(local);
            Assert.Equal(new[] { "a.txt", "sub" }, dir.GetFileSystemInfos().Select(i => i.Name).OrderBy(n => n));
            Assert.Equal(new[] { "sub" }, dir.GetDirectories().Select(i => i.Name));
            Assert.Equal(new[] { "a.txt" }, dir.GetFiles().Select(i => i.Name));
            Assert.Same(client, FtpManager.Instance("listing"));

            var file = client.IO.FileInfo(local + "/a.txt");
            Assert.True(file.Exists);
            Assert.Equal(5, file.Size);
            Assert.Equal(File.GetLastWriteTimeUtc(Path.Combine(local, "a.txt")).ToString("yyyyMMddHHmmss"), file.GetDateTime());
            file.Refresh();
            Assert.Equal(("rw-r--r--", "txt"), (file.Permission, file.Type));
            Assert.Equal(DateTime.UtcNow.Date, file.CreationTime.Date);
            Assert.True(client.IO.DirectoryInfo(local + "/sub").Exists);
            Assert.False(client.IO.FileInfo(local + "/b.txt").Exists);
            Assert.Equal(-1, dir.FreeSpace); // vsftpd offers no AVBL
        }
        finally
        {
            Peer.Drop(client, local);
        }
    }

    [Fact, System.Runtime.Versioning.SupportedOSPlatform("linux")]
    public void StatsOverMlstAndSetsTheModifyTime()
    {
        string local = Peer.NewFolder("mlst");
        File.WriteAllText(Path.Combine(local, "a.txt"), "alpha");
        File.WriteAllText(Path.Combine(local, "data.txt"), "data");
        Directory.CreateDirectory(Path.Combine(local, "locked"));
        Peer.Chown(local);
        File.SetUnixFileMode(Path.Combine(local, "locked"), UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        var client = Peer.Connect("mlst", c => c.Port = Peer.MlstPort);
        try
        {
            Assert.True(client.FeaturesServer.ContainsKey("MLST"));
            var file = client.IO.FileInfo(Peer.OnMlstPeer(local) + "/a.txt");
            file.Refresh();
            Assert.True(file.Exists);
            Assert.Equal(("a.txt", 5L, "txt"), (file.GetCache()!.Name, file.Size, file.Type));

            Assert.True(file.ModifyDateTime(new DateTime(2020, 1, 2, 3, 4, 5)));
            Assert.Equal("20200102030405", file.GetDateTime());
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), File.GetLastWriteTimeUtc(Path.Combine(local, "a.txt")));

            // a refused listing (550) is its own last reply: no wait for another
            var watch = Stopwatch.StartNew();
            Assert.Empty(client.IO.DirectoryInfo(Peer.OnMlstPeer(local) + "/locked").GetFileSystemInfos());
            Assert.InRange(watch.ElapsedMilliseconds, 0, client.ReadTimeout / 2);
        }
        finally
        {
            Peer.Drop(client, local);
        }
    }
}
