using FtpCtrl;

namespace FtpCtrl.Tests;

public class ListingTests
{
    [Fact]
    public void RegisteredClientListsTheFilesOfADirectory()
    {
        string local = Peer.NewFolder("list");
        File.WriteAllText(Path.Combine(local, "a.txt"), "alpha");
        Directory.CreateDirectory(Path.Combine(local, "sub"));
        Peer.Chown(local);

        var client = Peer.Connect("listing");
        try
        {
            var items = client.IO.DirectoryInfo(local).GetFileSystemInfos().ToList();

            Assert.Equal(new[] { "a.txt", "sub" }, items.Select(i => i.Name).OrderBy(n => n));
            Assert.Same(client, FtpManager.Instance("listing"));
        }
        finally
        {
            client.Disconnect();
            FtpManager.Remove(client.ID);
        }
    }
}
