using FtpCtrl;
using FtpCtrl.IO;
using FtpCtrl.Sockets;

namespace FtpCtrl.Tests;

public class TransferTests
{
    /// <summary>
    /// Relative path and content of every file under ROOT.
    /// </summary>
    private static Dictionary<string, string> Tree(string root) => Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories)
        .ToDictionary(f => Path.GetRelativePath(root, f), f => Convert.ToBase64String(File.ReadAllBytes(f)));

    [Fact]
    public async Task DownloadsAndUploadsFilesAndTreesWithEvents()
    {
        string remote = Peer.NewFolder("xfer");
        Directory.CreateDirectory(Path.Combine(remote, "tree", "sub"));
        Peer.WriteFile(Path.Combine(remote, "tree", "a.bin"));
        File.WriteAllText(Path.Combine(remote, "tree", "sub", "b.txt"), "bee");
        Peer.Chown(remote);
        var local = Peer.LocalFolder();
        string down = Path.Combine(local.FullName, "a.bin"), up = remote + "/up.bin";

        var client = Peer.Connect("xfer");
        try
        {
            var events = new Peer.Events();
            Assert.True(client.IO.FileInfo(remote + "/tree/a.bin").PullTo(new FileInfo(down), events.Handler));
            Assert.Equal(File.ReadAllBytes(Path.Combine(remote, "tree", "a.bin")), File.ReadAllBytes(down));
            Assert.Equal(new[] { TransferState.Pending, TransferState.Transfer, TransferState.Done }, events.Select(e => e.State));
            Assert.Equal((remote + "/tree/a.bin", down), (events[0].From, events[0].To));

            events = new Peer.Events();
            Assert.True(await client.IO.FileInfo(up).PushFromAsync(new FileInfo(down), events.Handler));
            Assert.Equal(File.ReadAllBytes(down), File.ReadAllBytes(Path.Combine(remote, "up.bin")));
            Assert.Equal(new[] { (TransferState.Pending, down, up), (TransferState.Transfer, down, up), (TransferState.Done, down, up) }, events);

            Assert.True(await client.IO.FileInfo(up).PullToAsync(new FileInfo(down + ".2")));
            Assert.True(client.IO.FileInfo(remote + "/up2.bin").PushFrom(new FileInfo(down + ".2")));
            Assert.Equal(File.ReadAllBytes(down), File.ReadAllBytes(Path.Combine(remote, "up2.bin")));

            var tree = Tree(Path.Combine(remote, "tree"));
            events = new Peer.Events();
            Assert.True(client.IO.DirectoryInfo(remote + "/tree").PullTo(new DirectoryInfo(Path.Combine(local.FullName, "t1")), events.Handler));
            Assert.Equal(tree, Tree(Path.Combine(local.FullName, "t1")));
            Assert.Equal((TransferState.Done, remote + "/tree/", Path.Combine(local.FullName, "t1")), events[^1]);
            Assert.True(await client.IO.DirectoryInfo(remote + "/tree").PullToAsync(new DirectoryInfo(Path.Combine(local.FullName, "t2"))));
            Assert.Equal(tree, Tree(Path.Combine(local.FullName, "t2")));

            events = new Peer.Events();
            Assert.True(client.IO.DirectoryInfo(remote + "/t3").PushFrom(new DirectoryInfo(Path.Combine(local.FullName, "t1")), events.Handler));
            Assert.Equal(tree, Tree(Path.Combine(remote, "t3")));
            Assert.Equal((TransferState.Done, Path.Combine(local.FullName, "t1"), remote + "/t3/"), events[^1]);
            Assert.True(await client.IO.DirectoryInfo(remote + "/t4").PushFromAsync(new DirectoryInfo(Path.Combine(local.FullName, "t2"))));
            Assert.Equal(tree, Tree(Path.Combine(remote, "t4")));
        }
        finally
        {
            Peer.Drop(client, remote, local.FullName);
        }
    }

    [Fact]
    public void ResumesADownloadAndAnUpload()
    {
        string remote = Peer.NewFolder("resume");
        byte[] data = Peer.WriteFile(Path.Combine(remote, "down.bin"), 200000);
        File.WriteAllBytes(Path.Combine(remote, "up.bin"), new byte[80000]);
        Peer.Chown(remote);
        var local = Peer.LocalFolder();
        string part = Path.Combine(local.FullName, "down.bin");
        File.WriteAllBytes(part, new byte[80000]);
        byte[] expected = new byte[80000].Concat(data[80000..]).ToArray();

        var sent = new List<string>();
        var client = Peer.Connect("resume", c => c.Log += (s, e) => { if (e.Type == LogType.SEND) sent.Add(e.Message.Trim()); });
        try
        {
            Assert.True(client.IO.FileInfo(remote + "/down.bin").PullTo(new FileInfo(part), true, null));
            Assert.Equal(expected, File.ReadAllBytes(part));

            File.WriteAllBytes(part, data);
            Assert.True(client.IO.FileInfo(remote + "/up.bin").PushFrom(new FileInfo(part), true, null));
            Assert.Equal(expected, File.ReadAllBytes(Path.Combine(remote, "up.bin")));
            Assert.Equal(2, sent.Count(s => s == "REST 80000"));
        }
        finally
        {
            Peer.Drop(client, remote, local.FullName);
        }
    }

    [Fact]
    public void ReadsAndWritesThroughStreams()
    {
        string remote = Peer.NewFolder("stream");
        var client = Peer.Connect("stream");
        try
        {
            using (var writer = client.IO.FileInfo(remote + "/t.txt").CreateText()) writer.Write("h\u00e9llo");
            using (var reader = client.IO.FileInfo(remote + "/t.txt").OpenText()) Assert.Equal("h\u00e9llo", reader.ReadToEnd());

            byte[] data = Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray();
            using (var stream = client.IO.FileInfo(remote + "/b.bin").OpenWrite()) stream.Write(data);
            using (var stream = client.IO.FileInfo(remote + "/b.bin").OpenRead())
            using (var copy = new MemoryStream())
            {
                Assert.Equal(data.Length, stream.Length);
                stream.CopyTo(copy);
                Assert.Equal(data, copy.ToArray());
                Assert.Equal(data.Length, stream.Position);
            }

            using (var stream = client.IO.FileInfo(remote + "/c.bin").Open(FFileAccess.Write)) stream.Write(data, 0, 10);
            using (var stream = client.IO.FileInfo(remote + "/c.bin").Open(FFileAccess.Read))
            using (var reader = new StreamReader(stream))
                Assert.Equal(10, reader.ReadToEnd().Length);
            Assert.True(client.IO.DirectoryInfo(remote).Exists);
        }
        finally
        {
            Peer.Drop(client, remote);
        }
    }

    [Fact, System.Runtime.Versioning.SupportedOSPlatform("linux")]
    public void CreatesRenamesMovesChmodsAndDeletes()
    {
        string remote = Peer.NewFolder("manage");
        File.WriteAllText(Path.Combine(remote, "f.txt"), "f");
        Directory.CreateDirectory(Path.Combine(remote, "tree", "sub"));
        File.WriteAllText(Path.Combine(remote, "tree", "sub", "x.txt"), "x");
        Directory.CreateDirectory(Path.Combine(remote, "keep"));
        File.WriteAllText(Path.Combine(remote, "keep", "k.txt"), "k");
        Peer.Chown(remote);

        var client = Peer.Connect("manage");
        try
        {
            var dir = client.IO.DirectoryInfo(remote + "/new");
            Assert.True(dir.Create());
            Assert.True(dir.Rename("renamed"));
            Assert.True(Directory.Exists(Path.Combine(remote, "renamed")));

            var file = client.IO.FileInfo(remote + "/f.txt");
            Assert.True(file.Chmod("rw-------"));
            Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(Path.Combine(remote, "f.txt")));
            Assert.True(file.MoveTo(remote + "/renamed/f.txt"));
            Assert.True(file.Rename("g.txt"));
            Assert.True(file.MoveTo("h.txt")); // relative: the server resolves it in the file's folder
            Assert.True(File.Exists(Path.Combine(remote, "renamed", "h.txt")));
            Assert.True(file.Delete());
            Assert.False(File.Exists(Path.Combine(remote, "renamed", "h.txt")));

            // a link to a folder outside the tree goes, its target stays
            File.CreateSymbolicLink(Path.Combine(remote, "tree", "link"), Path.Combine(remote, "keep"));
            var events = new Peer.Events();
            Assert.True(client.IO.DirectoryInfo(remote + "/tree").Delete(events.Handler));
            Assert.False(Directory.Exists(Path.Combine(remote, "tree")));
            Assert.True(File.Exists(Path.Combine(remote, "keep", "k.txt")));
            Assert.Equal((TransferState.Done, remote + "/tree/", null), events[^1]);
            // the delete dialog lists each item (tree/, link, sub/, x.txt) when its Transfer state arrives
            Assert.Equal(4, events.Count(e => e.State == TransferState.Transfer));
        }
        finally
        {
            Peer.Drop(client, remote);
        }
    }

    [Fact]
    public async Task TransferManagerCopiesAndDeletesOverTlsWhileTheFirstConnectionWorks()
    {
        string remote = Peer.NewFolder("manager");
        Directory.CreateDirectory(Path.Combine(remote, "sub"));
        Peer.Chown(remote);
        var local = Peer.LocalFolder();
        byte[] data = Peer.WriteFile(Path.Combine(local.FullName, "big.bin"), 4000000);

        var client = Peer.Connect("tm", c => { c.SslMode = SslMode.Explicit; c.CertificateValidationCallback = Peer.AcceptTestCert; });
        try
        {
            using (var manager = client.IO.TransferManager)
            {
                var upload = Task.Run(() => manager.FileInfo(remote + "/big.bin").PushFrom(new FileInfo(Path.Combine(local.FullName, "big.bin"))));
                Assert.Contains("sub", client.IO.DirectoryInfo(remote).GetDirectories().Select(d => d.Name));
                Assert.True(await upload);
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(remote, "big.bin")));
                Assert.True(manager.FileInfo(remote + "/big.bin").PullTo(new FileInfo(Path.Combine(local.FullName, "back.bin"))));
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(local.FullName, "back.bin")));
                Assert.True(manager.DirectoryInfo(remote + "/sub").Delete());
            }
            Assert.False(Directory.Exists(Path.Combine(remote, "sub")));
            Assert.True(client.IsConnected);
        }
        finally
        {
            Peer.Drop(client, remote, local.FullName);
        }
    }

    [Fact]
    public void CancelsARunningDownload()
    {
        string remote = Peer.NewFolder("cancel");
        Peer.WriteFile(Path.Combine(remote, "big.bin"), 16000000);
        Peer.Chown(remote);
        var local = Peer.LocalFolder();
        string target = Path.Combine(local.FullName, "big.bin");

        using var cts = new CancellationTokenSource();
        var events = new Peer.Events();
        var client = Peer.Connect("cancel");
        try
        {
            Assert.False(client.IO.FileInfo(remote + "/big.bin").PullTo(new FileInfo(target), (s, e) =>
            {
                events.Handler(s, e);
                e.Message.PropertyChanged += (o, p) => { if (p.PropertyName == nameof(ITransferMessage.Progress)) cts.Cancel(); };
            }, cts.Token));
            Assert.Equal(TransferState.Canceled, events[^1].State);
            Assert.False(File.Exists(target));
            Assert.Equal(new[] { "big.bin" }, client.IO.DirectoryInfo(remote).GetFiles().Select(f => f.Name));
        }
        finally
        {
            Peer.Drop(client, remote, local.FullName);
        }
    }
}
