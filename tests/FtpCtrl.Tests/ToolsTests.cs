using System.Security.Cryptography;
using System.Text;
using FtpCtrl;
using FtpCtrl.Tools;

namespace FtpCtrl.Tests;

public class ToolsTests
{
    [Fact]
    public void HashesBytesFilesAndStringsInEachModeAsHex()
    {
        byte[] data = Encoding.UTF8.GetBytes("h\u00e9llo");
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, data);
        var expected = new Dictionary<HashMode, byte[]>
        {
            [HashMode.MD5] = MD5.HashData(data),
            [HashMode.SHA1] = SHA1.HashData(data),
            [HashMode.SHA256] = SHA256.HashData(data),
            [HashMode.SHA384] = SHA384.HashData(data),
            [HashMode.SHA512] = SHA512.HashData(data),
        };
        foreach (var (mode, hash) in expected)
        {
            Assert.Equal(Convert.ToHexString(hash), Hash.FromBytes(data, mode));
            Assert.Equal(Convert.ToHexString(hash), Hash.FromFile(file, mode));
            Assert.Equal(Convert.ToHexString(hash), Hash.FromString("h\u00e9llo", mode));
        }
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Hash.FromString("abc"));
        File.Delete(file);

        Assert.Equal("00FF10AB", Hex.FromBytes(new byte[] { 0x00, 0xFF, 0x10, 0xAB }));
        Assert.Equal(new byte[] { 0x00, 0xFF, 0x10, 0xAB }, Hex.ToBytes("00ff10Ab"));
        Assert.Equal("68C3A96C6C6F", Hex.FromString("h\u00e9llo"));
        Assert.Equal("h\u00e9llo", Hex.ToString("68C3A96C6C6F"));
        Assert.Throws<FormatException>(() => Hex.ToBytes("0G"));
    }
}
