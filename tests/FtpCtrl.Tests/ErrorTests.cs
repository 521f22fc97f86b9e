using FtpCtrl.IO;

namespace FtpCtrl.Tests;

public class ErrorTests
{
    [Fact]
    public void AMissingRemoteFileOrFolderFailsWithoutBreakingTheSession()
    {
        string remote = Peer.NewFolder("missing");
        var local = Peer.LocalFolder();
        string target = Path.Combine(local.FullName, "none.bin");
        var client = Peer.Connect("missing", c => c.ReadTimeout = 3000);
        try
        {
            var file = client.IO.FileInfo(remote + "/none.bin");
            Assert.False(file.Exists);
            var events = new Peer.Events();
            Assert.False(file.PullTo(new FileInfo(target), events.Handler));
            Assert.Equal(new[] { TransferState.Pending, TransferState.Error }, events.Select(e => e.State));
            Assert.False(File.Exists(target));
            Assert.Throws<IOException>(() => file.OpenRead());
            Assert.False(file.Delete());
            Assert.False(file.MoveTo(remote + "/other.bin"));

            var dir = client.IO.DirectoryInfo(remote + "/none");
            Assert.False(dir.Exists);
            Assert.Empty(dir.GetFileSystemInfos());
            Assert.False(dir.PullTo(new DirectoryInfo(Path.Combine(local.FullName, "none"))));
            Assert.True(client.IO.DirectoryInfo(remote).Exists);
        }
        finally
        {
            Peer.Drop(client, remote, local.FullName);
        }
    }

    [Fact]
    public async Task AnExistingTargetIsNotOverwritten()
    {
        string remote = Peer.NewFolder("exists");
        string local = Path.GetTempFileName();
        File.WriteAllText(Path.Combine(remote, "a.txt"), "a");
        File.WriteAllText(Path.Combine(remote, "b.txt"), "b");
        Directory.CreateDirectory(Path.Combine(remote, "d"));
        Directory.CreateDirectory(Path.Combine(remote, "e"));
        Peer.Chown(remote);
        var client = Peer.Connect("exists", c => c.ReadTimeout = 3000);
        try
        {
            Assert.False(client.IO.FileInfo(remote + "/a.txt").Rename("b.txt"));
            Assert.False(client.IO.DirectoryInfo(remote + "/d").Rename("e"));
            Assert.False(client.IO.DirectoryInfo(remote + "/d").Create());
            // an upload whose local source can't be opened leaves the remote file as it was
            using (new FileStream(local, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.False(client.IO.FileInfo(remote + "/a.txt").PushFrom(new FileInfo(local)));
                Assert.False(await client.IO.FileInfo(remote + "/b.txt").PushFromAsync(new FileInfo(local)));
            }
            Assert.Equal(("a", "b"), (File.ReadAllText(Path.Combine(remote, "a.txt")), File.ReadAllText(Path.Combine(remote, "b.txt"))));
            Assert.True(Directory.Exists(Path.Combine(remote, "d")));
        }
        finally
        {
            Peer.Drop(client, remote);
            File.Delete(local);
        }
    }
}
