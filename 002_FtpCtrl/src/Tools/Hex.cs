using System.Text;
using System.Text.RegularExpressions;
using FtpCtrl.Internal;

namespace FtpCtrl.Tools;

/// <summary>
/// A Hexadecimal tool class.
/// </summary>
public static class Hex
{
    /// <summary>
    /// Converts bytes into a Hexadecimal representation.
    /// </summary>
    /// <param name="bytes">Bytes to compute.</param>
    /// <returns>A string hexadecmial representation.</returns>
    public static string FromBytes(byte[] bytes)
    {
        if (bytes == null)
            throw ExFactory.ArgumentNull("bytes", typeof(byte[]));

        int tmp;
        var hex = new char[bytes.Length * 2];

        for (int i = 0; i < bytes.Length; i++)
        {
            // high
            tmp = bytes[i] >> 4;
            // Branchless nibble to uppercase: (tmp-10)>>31 is -1 below 10, which adds -7, so 3
            // gives 3+55-7=51 ('3') and 11 gives 66 ('B').
            hex[i * 2] = (char)(tmp + 55 + (((tmp - 10) >> 31) & -7));

            // low
            tmp = bytes[i] & 0xF;
            hex[i * 2 + 1] = (char)(tmp + 55 + (((tmp - 10) >> 31) & -7));
        }

        return new string(hex);
    }

    /// <summary>
    /// Converts a string into Hexadecimal representation [Text-Encoding: UTF8].
    /// <paramref name="str">String to compute.</paramref>
    /// </summary>
    /// <returns>A string hexadecmial representation.</returns>
    public static string FromString(string str)
    {
        return FromString(str, Helper.UTF8);
    }

    /// <summary>
    /// Converts a string into Hexadecimal representation [Text-Encoding: specified].
    /// </summary>
    /// <param name="str">String to compute.</param>
    /// <param name="enc">Text-Encoding to use.</param>
    /// <returns>A string hexadecmial representation.</returns>
    public static string FromString(string str, Encoding enc)
    {
        // Unlike Hash.FromString, an empty string is rejected here.
        if (string.IsNullOrEmpty(str))
            throw ExFactory.ArgumentNull("str", typeof(string));

        if (enc == null)
            throw ExFactory.ArgumentNull("enc", typeof(Encoding));

        return FromBytes(enc.GetBytes(str));
    }

    /// <summary>
    /// Converts a Hexadecimal into a Bytes[].
    /// </summary>
    /// <param name="str">The string hexadecimal to parse.</param>
    /// <returns>Bytes[] of the hexadecimal.</returns>
    public static byte[] ToBytes(string str)
    {
        if (string.IsNullOrEmpty(str))
            throw ExFactory.ArgumentNull("str", typeof(string));

        // Requires an even length of at least 2 with only hex digits, in either case.
        if (((str.Length % 2) != 0) || !Regex.IsMatch(str, "^[0-9a-f]{2,}$", RegexOptions.IgnoreCase))
            throw ExFactory.Format($"The provided {typeof(string)} has no valid HEX-format.");

        int tmp;
        var bytes = new byte[str.Length / 2];

        for (int i = 0; i < bytes.Length; i++)
        {
            // Offsets from 'A' (65): for letters tmp>=0 gives tmp+10, masked to 4 bits so
            // lowercase works too ('a' gives 32+10 masked to 10). For digits tmp<0 adds 7: '5'
            // gives -12+10+7=5.
            tmp = str[i * 2 + 1] - 65;
            bytes[i] = (byte)(tmp + 10 + ((tmp >> 31) & 7) & 0x0F);
            tmp = str[i * 2] - 65;
            // The high nibble is shifted into the top four bits; the byte cast drops any overflow
            // from a lowercase input.
            bytes[i] |= (byte)(((tmp + 10) + ((tmp >> 31) & 7)) << 4);
        }

        return bytes;
    }

    /// <summary>
    /// Converts a Hexadecimal into a normal string [Text-Encoding: UTF8].
    /// </summary>
    /// <param name="str">The string hexadecimal to parse.</param>
    /// <returns>A normal string.</returns>
    public static string ToString(string str)
    {
        return ToString(str, Helper.UTF8);
    }

    /// <summary>
    /// Coverts a Hexadecimal into a default readable string [Text-Encoding: specified].
    /// </summary>
    /// <param name="str">The string hexadecimal to parse.</param>
    /// <param name="enc">Text-Encoding to use.</param>
    /// <returns>A normal string.</returns>
    public static string ToString(string str, Encoding enc)
    {
        if (string.IsNullOrEmpty(str))
            throw ExFactory.ArgumentNull("str", typeof(string));

        if (enc == null)
            throw ExFactory.ArgumentNull("enc", typeof(Encoding));

        // The bytes are decoded with the given encoding; invalid sequences follow that encoding's
        // replacement behaviour.
        return enc.GetString(ToBytes(str));
    }
}
