using System.Numerics;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using FtpCtrl;
using FtpCtrl.Config;
using FtpCtrl.Tools;

namespace FtpCtrl.Tests;

/// <summary>
/// Creates the ConfigManager singleton once for the config tests: first with a wrong key for the
/// config.ftp.bin placed next to the assembly, then with the right key while a plain
/// config.ftp.xml lies beside it, which takes its place.
/// </summary>
public sealed class ConfigFixture : IDisposable
{
    public static readonly string Default = Path.Combine(AppContext.BaseDirectory, "config.ftp.bin");
    public static readonly string Plain = Path.Combine(AppContext.BaseDirectory, "config.ftp.xml");
    public readonly Exception WrongKey;
    public readonly string[] Groups;

    public ConfigFixture()
    {
        ConfigTests.Write(Default, "<config version=\"2.0.0.0\"><groups/><servers/></config>", "key");
        WrongKey = Record.Exception(() => ConfigManager.Create(ConfigTests.Secure("wrong"), ConfigTests.Secure("iv")));
        File.WriteAllText(Plain, "<config version=\"2.0.0.0\"><groups><group id=\"3\"><parent>0</parent><name>kept</name><expanded>True</expanded></group></groups><servers/></config>");
        ConfigManager.Create(ConfigTests.Secure("key"), ConfigTests.Secure("iv"));
        Groups = ConfigManager.Instance.GetGroups().Select(g => g.Name).ToArray();
    }

    public void Dispose() => File.Delete(Default);
}

public class ConfigTests : IClassFixture<ConfigFixture>, IDisposable
{
    private readonly ConfigFixture _fixture;
    private readonly List<string> _files = new();

    public ConfigTests(ConfigFixture fixture) => _fixture = fixture;

    public void Dispose() => _files.ForEach(File.Delete);

    internal static SecureString Secure(string text)
    {
        var secure = new SecureString();
        foreach (char c in text) secure.AppendChar(c);
        return secure;
    }

    private static string Plain(SecureString secure) => Marshal.PtrToStringUni(Marshal.SecureStringToGlobalAllocUnicode(secure), secure.Length);

    /// <summary>
    /// Writes XML as a config file encrypted for KEY and the IV "iv" (HMAC-SHA256 of the AES-CBC
    /// ciphertext, then the ciphertext; key material from SHA-256(key)^11 * SHA-256(iv)).
    /// </summary>
    internal static void Write(string path, string xml, string key)
    {
        var k = new BigInteger(SHA256.HashData(Encoding.UTF8.GetBytes(key)));
        byte[] token = (BigInteger.Pow(k, 11) * new BigInteger(SHA256.HashData(Encoding.UTF8.GetBytes("iv")))).ToByteArray();
        using var aes = Aes.Create();
        aes.Key = token[..32];
        byte[] data = aes.EncryptCbc(Encoding.UTF8.GetBytes(xml), token[^16..]);
        File.WriteAllBytes(path, HMACSHA256.HashData(token, data).Concat(data).ToArray());
    }

    private string NewFile(string xml, string key = "key")
    {
        string path = Path.Combine(Path.GetTempPath(), $"cfg-{Guid.NewGuid():N}.bin");
        _files.Add(path);
        Write(path, xml, key);
        return path;
    }

    [Fact]
    public void CreatesUpdatesDeletesAndKeepsPasswordsOverSaveLoadAndKeyChange()
    {
        var config = ConfigManager.Instance;
        Assert.IsType<InvalidOperationException>(_fixture.WrongKey);
        Assert.Equal(new[] { "kept" }, _fixture.Groups);
        Assert.False(File.Exists(ConfigFixture.Plain));
        Assert.True(config.Load(Secure("key"), Secure("iv"), ConfigFixture.Default)); // the plain file's data, now encrypted
        Assert.Equal(new[] { "kept" }, config.GetGroups().Select(g => g.Name));
        Assert.Throws<InvalidOperationException>(() => ConfigManager.Create(Secure("key"), Secure("iv")));

        string path = NewFile("<config version=\"2.0.0.0\"><groups/><servers/></config>");
        Assert.True(config.Load(Secure("key"), Secure("iv"), path));
        var group = config.CreateGroup(0, "team");
        var server = config.CreateServer(group.ID, "srv");
        server.Host = "ftp.test";
        server.Ssl = SslMode.Explicit;
        server.Password = Secure("pa55");
        server.ProxyPassword = Secure("proxy");
        Assert.True(config.Update(server));
        group.Name = "crew";
        group.Expanded = false;
        Assert.True(config.Update(group));
        config.Save();
        config.Refresh();

        var back = config.GetServer(server.ID);
        Assert.Equal(("srv", group.ID, "ftp.test", SslMode.Explicit, "pa55", "proxy"),
            (back.Name, back.Group, back.Host, back.Ssl, Plain(back.Password), Plain(back.ProxyPassword)));
        Assert.Equal(("crew", false), (config.GetGroup(group.ID).Name, config.GetGroup(group.ID).Expanded));
        Assert.Equal(new[] { server.ID }, config.GetServers().Select(s => s.ID));
        Assert.Equal(new[] { group.ID }, config.GetGroups().Select(g => g.ID));

        Assert.True(config.ChangeAccessData(Secure("key"), Secure("iv"), Secure("key2"), Secure("iv2")));
        Assert.True(config.Load(Secure("key2"), Secure("iv2"), path));
        Assert.Equal("pa55", Plain(config.GetServer(server.ID).Password));

        var child = config.CreateGroup(group.ID, "child");
        config.CreateServer(group.ID, "srv2");
        config.CreateServer(child.ID, "srv3");
        Assert.True(config.Delete(group));
        Assert.Empty(config.GetServers());
        Assert.Empty(config.GetGroups());
        Assert.Null(config.GetGroup(group.ID));
    }

    [Fact]
    public void MigratesTheOlderFormats()
    {
        var config = ConfigManager.Instance;
        string v0 = Convert.ToBase64String(Encoding.UTF8.GetBytes("pw0".Select(c => (char)(c + 10)).ToArray()));
        Assert.True(config.Load(Secure("key"), Secure("iv"), NewFile("<Configuration><GroupConfig><Group ID=\"4\" Group=\"0\" Name=\"old\" Expanded=\"False\"/></GroupConfig>"
            + $"<ServerConfig><Server ID=\"7\" Group=\"4\"><Name>s0</Name><IP>h0</IP><Port>2100</Port><Username>u0</Username><Password>{v0}</Password><Ssl>Explicit</Ssl></Server></ServerConfig></Configuration>")));
        var s0 = config.GetServer(7);
        Assert.Equal(("s0", 4L, "h0", 2100, "u0", "pw0", SslMode.Explicit), (s0.Name, s0.Group, s0.Host, s0.Port, s0.Username, Plain(s0.Password), s0.Ssl));
        Assert.Equal(("old", false), (config.GetGroup(4).Name, config.GetGroup(4).Expanded));
        Assert.Equal(new Version(2, 0, 0, 0), config.Version);

        char[] v1 = Hex.FromString("pw1").ToCharArray();
        Array.Reverse(v1, v1.Length / 2, v1.Length - v1.Length / 2 - 1);
        Array.Reverse(v1, 0, v1.Length / 2 - 1);
        using var rsa = new RSACryptoServiceProvider();
        rsa.FromXmlString(new ResourceManager("FtpCtrl.Properties.Resources", typeof(FtpManager).Assembly).GetString("RSA")!);
        foreach (var (version, password) in new[] { ("1.0.0.0", Convert.ToBase64String(Encoding.UTF8.GetBytes(v1))),
                                                     ("1.0.1.0", Hex.FromBytes(rsa.Encrypt(Encoding.UTF8.GetBytes("pw1"), false))) })
        {
            Assert.True(config.Load(Secure("key"), Secure("iv"), NewFile($"<config version=\"{version}\"><groups/><servers><server id=\"1\"><name>s1</name><host>h1</host>"
                + $"<port>21</port><password>{password}</password><proxy-password></proxy-password></server></servers></config>")));
            Assert.Equal(("h1", "pw1"), (config.GetServer(1).Host, Plain(config.GetServer(1).Password)));
            Assert.Equal(new Version(2, 0, 0, 0), config.Version);
        }
    }

    [Fact]
    public void AWrongKeyLeavesTheLoadedConfigInPlace()
    {
        var config = ConfigManager.Instance;
        string path = NewFile("<config version=\"2.0.0.0\"><groups/><servers/></config>");
        Assert.True(config.Load(Secure("key"), Secure("iv"), path));
        config.CreateServer(0, "srv");
        config.Save();

        Assert.False(config.Load(Secure("wrong"), Secure("iv"), path));
        Assert.Single(config.GetServers());
        config.Save();
        Assert.True(config.Load(Secure("key"), Secure("iv"), path));
        Assert.Equal(new[] { "srv" }, config.GetServers().Select(s => s.Name));
    }
}
