using System.Security.Cryptography;
using FtpCtrl.Internal;

namespace FtpCtrl.Tools;

/// <summary>
/// A hash generator utils class.
/// </summary>
public static class Hash
{
    /// <summary>
    /// Creates a formatted-Hash string from the computed bytes[].
    /// </summary>
    /// <param name="bytes">Bytes to compute.</param>
    /// <param name="hash">Desired hash dataformat.</param>
    /// <returns>Hashed bytes as string.</returns>
    public static string FromBytes(byte[] bytes, HashMode hash = HashMode.MD5)
    {
        if (bytes == null)
            throw ExFactory.ArgumentNull("bytes", typeof(byte[]));

        // An undefined HashMode value returns null instead of throwing.
        switch (hash)
        {
            case HashMode.MD5:
                // The result is uppercase hex, two characters per digest byte; for example an MD5
                // gives 32 characters.
                using (var md5 = MD5.Create()) return Hex.FromBytes(md5.ComputeHash(bytes));
            case HashMode.SHA1:
                using (var sha1 = SHA1.Create()) return Hex.FromBytes(sha1.ComputeHash(bytes));
            case HashMode.SHA256:
                using (var sha256 = SHA256.Create()) return Hex.FromBytes(sha256.ComputeHash(bytes));
            case HashMode.SHA384:
                using (var sha384 = SHA384.Create()) return Hex.FromBytes(sha384.ComputeHash(bytes));
            case HashMode.SHA512:
                using (var sha512 = SHA512.Create()) return Hex.FromBytes(sha512.ComputeHash(bytes));

            default:
                return null;
        }
    }

    /// <summary>
    /// Creates a formatted-Hash string from the computed file.
    /// </summary>
    /// <param name="path">File path to compute.</param>
    /// <param name="hash">Desired hash dataformat.</param>
    /// <returns>Hashed file as string.</returns>
    public static string FromFile(string path, HashMode hash = HashMode.MD5)
    {
        if (string.IsNullOrEmpty(path))
            throw ExFactory.ArgumentNullOrEmpty("path", typeof(string));

        if (!File.Exists(path))
            throw ExFactory.FileNotFound(path);

        // The file is opened for reading only and is closed even when the hash throws.
        using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
        {
            switch (hash)
            {
                case HashMode.MD5:
                    using (var md5 = MD5.Create()) return Hex.FromBytes(md5.ComputeHash(fs));
                case HashMode.SHA1:
                    using (var sha1 = SHA1.Create()) return Hex.FromBytes(sha1.ComputeHash(fs));
                case HashMode.SHA256:
                    using (var sha256 = SHA256.Create()) return Hex.FromBytes(sha256.ComputeHash(fs));
                case HashMode.SHA384:
                    using (var sha384 = SHA384.Create()) return Hex.FromBytes(sha384.ComputeHash(fs));
                case HashMode.SHA512:
                    using (var sha512 = SHA512.Create()) return Hex.FromBytes(sha512.ComputeHash(fs));

                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Creates a formatted-Hash string from the computed string [Text-Encoding: UTF8].
    /// </summary>
    /// <param name="str">String to compute.</param>
    /// <param name="hash">Desired hash dataformat.</param>
    /// <returns>Hashed string as string.</returns>
    public static string FromString(string str, HashMode hash = HashMode.MD5)
    {
        if (str == null)
            throw ExFactory.ArgumentNull("str", typeof(string));

        // UTF-8 bytes are hashed, so strings with non-ASCII text hash differently under other
        // encodings.
        return FromBytes(Helper.UTF8.GetBytes(str), hash);
    }

    /// <summary>
    /// Creates a formatted-Hash string from the computed string [Text-Encoding: specified].
    /// </summary>
    /// <param name="str">String to compute.</param>
    /// <param name="enc">Text-Encoding to use.</param>
    /// <param name="hash">Desired hash dataformat.</param>
    /// <returns>Hashed string as string.</returns>
    public static string FromString(string str, System.Text.Encoding enc, HashMode hash = HashMode.MD5)
    {
        if (str == null)
            throw ExFactory.ArgumentNull("str", typeof(string));

        if (enc == null)
            throw ExFactory.ArgumentNull("enc", typeof(System.Text.Encoding));

        return FromBytes(enc.GetBytes(str), hash);
    }
}
