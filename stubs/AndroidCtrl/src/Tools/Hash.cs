// Stand-in for the Android device control library (AndroidCtrl): checksums of files on this
// computer. Works for real.
using System.Security.Cryptography;
using AndroidCtrl.Internal;

namespace AndroidCtrl.Tools;

/// <summary>
/// Computes checksums.
/// </summary>
public static class Hash
{
    /// <summary>
    /// Computes the checksum of a file on this computer.
    /// </summary>
    /// <param name="path">The file path.</param>
    /// <param name="hash">The algorithm.</param>
    /// <returns>The checksum as lowercase hex, two characters per byte, or null for an unknown algorithm.</returns>
    public static string FromFile(string path, HashMode hash = HashMode.Md5)
    {
        if (string.IsNullOrEmpty(path))
            throw ExFactory.ArgumentNullOrEmpty(nameof(path), typeof(string));

        // A missing file throws FileNotFoundException from the stream.
        using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
        {
            switch (hash)
            {
                case HashMode.Md5:
                    using (var md5 = MD5.Create()) return Convert.ToHexStringLower(md5.ComputeHash(fs));

                default:
                    return null;
            }
        }
    }
}
