using System.Diagnostics;
using FtpCtrl;

namespace FtpCtrl.Tests;

/// <summary>
/// The vsftpd test peer that tests/peers.sh starts on loopback, and a fresh folder per test in the
/// test user's home.
/// </summary>
public static class Peer
{
    public const string Host = "127.0.0.1";
    public const int Port = 2121;
    public const string User = "ftptest";
    public const string Password = "ftptest123";
    public const string Home = "/home/ftptest";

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
    /// Gives the test user the path (recursively), so the server can change it.
    /// </summary>
    public static void Chown(string path) => Process.Start("chown", new[] { "-R", $"{User}:{User}", path })!.WaitForExit();

    /// <summary>
    /// Registers a client with FtpManager and connects it as the test user.
    /// </summary>
    public static IFtpClient Connect(string id, Action<IFtpClient> setup = null)
    {
        var client = FtpManager.Register(id);
        client.Host = Host;
        client.Port = Port;
        client.SetCredentials(User, Password);
        setup?.Invoke(client);
        Assert.True(client.Connect(), "connect and log in");
        return client;
    }
}
