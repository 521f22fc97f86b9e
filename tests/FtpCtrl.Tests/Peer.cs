using System.Diagnostics;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using FtpCtrl;
using FtpCtrl.IO;

namespace FtpCtrl.Tests;

/// <summary>
/// The test peers that tests/peers.sh starts on loopback (vsftpd on 2121 with explicit TLS and on
/// 990 with implicit TLS, pyftpdlib with MLST on 2122), and a fresh folder per test in the test
/// user's home.
/// </summary>
public static class Peer
{
    public const string Host = "127.0.0.1";
    public const int Port = 2121, ImplicitPort = 990, MlstPort = 2122;
    public const string User = "ftptest";
    public const string Password = "ftptest123";
    public const string Home = "/home/ftptest";

    /// <summary>
    /// The self-signed certificate the peers serve.
    /// </summary>
    private static readonly X509Certificate2 Cert = X509Certificate2.CreateFromPem(File.ReadAllText(
        Path.Combine(Environment.GetEnvironmentVariable("PEERS_DIR") ?? "/tmp/ftpctrl-peers", "cert.pem")));

    /// <summary>
    /// Accepts exactly the test certificate.
    /// </summary>
    public static bool AcceptTestCert(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
        => cert?.GetCertHashString() == Cert.GetCertHashString();

    /// <summary>
    /// Makes /home/ftptest/NAME-GUID owned by the test user and returns its local path.
    /// </summary>
    public static string NewFolder(string name)
    {
        string path = Path.Combine(Home, $"{name}-{Guid.NewGuid():N}");
        Directory.CreateDirectory(path);
        Chown(path);
        return path;
    }

    /// <summary>
    /// Makes a local scratch folder outside the FTP home.
    /// </summary>
    public static DirectoryInfo LocalFolder() => Directory.CreateTempSubdirectory("ftpctrl-");

    /// <summary>
    /// Writes a file of SIZE pseudo-random bytes and returns its content.
    /// </summary>
    public static byte[] WriteFile(string path, int size = 70000)
    {
        var data = new byte[size];
        new Random(size).NextBytes(data);
        File.WriteAllBytes(path, data);
        return data;
    }

    /// <summary>
    /// Gives the test user the path (recursively), so the server can change it.
    /// </summary>
    public static void Chown(string path) => Process.Start("chown", new[] { "-R", $"{User}:{User}", path })!.WaitForExit();

    /// <summary>
    /// The path pyftpdlib shows for a local path in the home (its root is the home).
    /// </summary>
    public static string OnMlstPeer(string local) => local[Home.Length..];

    /// <summary>
    /// Registers a client with FtpManager and connects it as the test user.
    /// </summary>
    public static IFtpClient Connect(string id, Action<IFtpClient> setup = null)
    {
        var client = FtpManager.Register(id);
        client.Host = Host;
        client.Port = Port;
        client.ReadTimeout = 10000;
        client.SetCredentials(User, Password);
        setup?.Invoke(client);
        Assert.True(client.Connect(), "connect and log in");
        return client;
    }

    /// <summary>
    /// Disconnects and removes the client, and deletes the FOLDERS (local paths).
    /// </summary>
    public static void Drop(IFtpClient client, params string[] folders)
    {
        client.Disconnect();
        FtpManager.Remove(client.ID);
        foreach (string folder in folders) Directory.Delete(folder, true);
    }

    /// <summary>
    /// Collects the transfer events of one operation.
    /// </summary>
    public sealed class Events : List<(TransferState State, string From, string To)>
    {
        public FileTransferEventHandler Handler => (s, e) => { lock (this) Add((e.Message.State, e.Message.PathFrom, e.Message.PathTo)); };
    }
}
