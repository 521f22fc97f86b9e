/*
 * Reads and writes signed and unsigned integers of 2, 3, 4 and 8 bytes at a given position in a
 * byte array, in big-endian (most significant byte first) or little-endian (least significant byte
 * first) order. Each Get method builds the value by shifting every byte into place and OR-ing them
 * together, and each Set method mirrors it, storing the value shifted right and cut to one byte
 * per slot. No method checks bounds: the array itself throws IndexOutOfRangeException when pos is
 * negative or the value would run past its end.
 */
namespace FtpCtrl.Internal;
internal static class ByteArrayExtensions
{
    #region Get
    /// <summary>
    /// Bytes 0x12, 0x34 give 0x1234 (4660); the cast to short makes 0xFF, 0xFE read as -2.
    /// </summary>
    public static short GetInt16BE(this byte[] b, int pos)
        => (short)((b[pos] << 8) | (b[pos + 1]));
    /// <summary>
    /// Same bytes in reverse order: 0x34, 0x12 at pos and pos + 1 give 0x1234.
    /// </summary>
    public static short GetInt16LE(this byte[] b, int pos)
        => (short)(b[pos] | (b[pos + 1] << 8));
    /// <summary>
    /// The result is not sign-extended, so it ranges from 0 to 16777215; bytes 0xFF, 0xFF, 0xFF
    /// give 16777215.
    /// </summary>
    public static int GetInt24BE(this byte[] b, int pos)
        => b[pos] << 16 | b[pos + 1] << 8 | b[pos + 2];
    public static int GetInt24LE(this byte[] b, int pos)
        => b[pos] | b[pos + 1] << 8 | b[pos + 2] << 16;
    /// <summary>
    /// Shifting the first byte by 24 reaches the sign bit, so a first byte of 0x80 or above yields
    /// a negative int.
    /// </summary>
    public static int GetInt32BE(this byte[] b, int pos)
        => b[pos] << 24 | b[pos + 1] << 16 | b[pos + 2] << 8 | b[pos + 3];
    public static int GetInt32LE(this byte[] b, int pos)
        => b[pos] | b[pos + 1] << 8 | b[pos + 2] << 16 | b[pos + 3] << 24;
    /// <summary>
    /// Each byte is widened to long before shifting, because an int shift uses only the low five
    /// bits of the count, so shifting by 32 or more would lose the upper bytes.
    /// </summary>
    public static long GetInt64BE(this byte[] b, int pos)
        => ((long)b[pos]) << 56 | ((long)b[pos + 1]) << 48 | ((long)b[pos + 2]) << 40 | ((long)b[pos + 3]) << 32 | ((long)b[pos + 4]) << 24 | ((long)b[pos + 5]) << 16 | ((long)b[pos + 6]) << 8 | ((long)b[pos + 7]);
    public static long GetInt64LE(this byte[] b, int pos)
        => b[pos] | ((long)b[pos + 1]) << 8 | ((long)b[pos + 2]) << 16 | ((long)b[pos + 3]) << 24 | ((long)b[pos + 4]) << 32 | ((long)b[pos + 5]) << 40 | ((long)b[pos + 6]) << 48 | ((long)b[pos + 7]) << 56;
    public static ushort GetUInt16BE(this byte[] b, int pos)
        => (ushort)((b[pos] << 8) | (b[pos + 1]));
    public static ushort GetUInt16LE(this byte[] b, int pos)
        => (ushort)(b[pos] | (b[pos + 1] << 8));
    public static uint GetUInt24BE(this byte[] b, int pos)
        => ((uint)b[pos]) << 16 | ((uint)b[pos + 1]) << 8 | ((uint)b[pos + 2]);
    public static uint GetUInt24LE(this byte[] b, int pos)
        => b[pos] | ((uint)b[pos + 1]) << 8 | ((uint)b[pos + 2]) << 16;
    /// <summary>
    /// Casting each byte to uint keeps the whole expression unsigned; an int operand OR-ed with a
    /// uint would promote the result to long.
    /// </summary>
    public static uint GetUInt32BE(this byte[] b, int pos)
        => ((uint)b[pos]) << 24 | ((uint)b[pos + 1]) << 16 | ((uint)b[pos + 2]) << 8 | ((uint)b[pos + 3]);
    public static uint GetUInt32LE(this byte[] b, int pos)
        => b[pos] | ((uint)b[pos + 1]) << 8 | ((uint)b[pos + 2]) << 16 | ((uint)b[pos + 3]) << 24;
    public static ulong GetUInt64BE(this byte[] b, int pos)
        => ((ulong)b[pos]) << 56 | ((ulong)b[pos + 1]) << 48 | ((ulong)b[pos + 2]) << 40 | ((ulong)b[pos + 3]) << 32 | ((ulong)b[pos + 4]) << 24 | ((ulong)b[pos + 5]) << 16 | ((ulong)b[pos + 6]) << 8 | ((ulong)b[pos + 7]);
    public static ulong GetUInt64LE(this byte[] b, int pos)
        => b[pos] | ((ulong)b[pos + 1]) << 8 | ((ulong)b[pos + 2]) << 16 | ((ulong)b[pos + 3]) << 24 | ((ulong)b[pos + 4]) << 32 | ((ulong)b[pos + 5]) << 40 | ((ulong)b[pos + 6]) << 48 | ((ulong)b[pos + 7]) << 56;
    #endregion
    #region Set
    /// <summary>
    /// Copies all of arr; a null arr throws NullReferenceException when its Length is read.
    /// </summary>
    public static void SetBytes(this byte[] b, int pos, byte[] arr)
    {
        SetBytes(b, pos, arr, 0, arr.Length);
    }
    /// <summary>
    /// Copies arrCount bytes one at a time from arr[arrOffset] to b[pos]; a zero or negative count
    /// writes nothing, and an index past either end throws after the earlier bytes are already
    /// copied.
    /// </summary>
    public static void SetBytes(this byte[] b, int pos, byte[] arr, int arrOffset, int arrCount)
    {
        for (int i = 0; i < arrCount; i++)
        {
            b[pos + i] = arr[arrOffset + i];
        }
    }
    public static void SetInt16BE(this byte[] b, int pos, short val)
    {
        // val >> 8 moves the high byte down and the byte cast keeps only the low 8 bits, so -2 is
        // written as 0xFF, 0xFE.
        b[pos] = (byte)(val >> 8);
        b[pos + 1] = (byte)(val);
    }
    public static void SetInt16LE(this byte[] b, int pos, short val)
    {
        b[pos] = (byte)(val);
        b[pos + 1] = (byte)(val >> 8);
    }
    public static void SetInt24BE(this byte[] b, int pos, int val)
    {
        // Only the low 24 bits of val are stored: 0x01020304 writes 0x02, 0x03, 0x04.
        b[pos] = (byte)(val >> 16);
        b[pos + 1] = (byte)(val >> 8);
        b[pos + 2] = (byte)(val);
    }
    public static void SetInt24LE(this byte[] b, int pos, int val)
    {
        b[pos] = (byte)(val);
        b[pos + 1] = (byte)(val >> 8);
        b[pos + 2] = (byte)(val >> 16);
    }
    public static void SetInt32BE(this byte[] b, int pos, int val)
    {
        b[pos] = (byte)(val >> 24);
        b[pos + 1] = (byte)(val >> 16);
        b[pos + 2] = (byte)(val >> 8);
        b[pos + 3] = (byte)(val);
    }
    /// <summary>
    /// Little-endian reverses the order, so 0x01020304 is written as 0x04, 0x03, 0x02, 0x01.
    /// </summary>
    public static void SetInt32LE(this byte[] b, int pos, int val)
    {
        b[pos] = (byte)(val);
        b[pos + 1] = (byte)(val >> 8);
        b[pos + 2] = (byte)(val >> 16);
        b[pos + 3] = (byte)(val >> 24);
    }
    public static void SetInt64BE(this byte[] b, int pos, long val)
    {
        b[pos] = (byte)(val >> 56);
        b[pos + 1] = (byte)(val >> 48);
        b[pos + 2] = (byte)(val >> 40);
        b[pos + 3] = (byte)(val >> 32);
        b[pos + 4] = (byte)(val >> 24);
        b[pos + 5] = (byte)(val >> 16);
        b[pos + 6] = (byte)(val >> 8);
        b[pos + 7] = (byte)(val);
    }
    public static void SetInt64LE(this byte[] b, int pos, long val)
    {
        b[pos] = (byte)(val);
        b[pos + 1] = (byte)(val >> 8);
        b[pos + 2] = (byte)(val >> 16);
        b[pos + 3] = (byte)(val >> 24);
        b[pos + 4] = (byte)(val >> 32);
        b[pos + 5] = (byte)(val >> 40);
        b[pos + 6] = (byte)(val >> 48);
        b[pos + 7] = (byte)(val >> 56);
    }
    public static void SetUInt16BE(this byte[] b, int pos, ushort val)
    {
        b[pos] = (byte)(val >> 8);
        b[pos + 1] = (byte)(val);
    }
    public static void SetUInt16LE(this byte[] b, int pos, ushort val)
    {
        b[pos] = (byte)(val);
        b[pos + 1] = (byte)(val >> 8);
    }
    public static void SetUInt24BE(this byte[] b, int pos, uint val)
    {
        b[pos] = (byte)(val >> 16);
        b[pos + 1] = (byte)(val >> 8);
        b[pos + 2] = (byte)(val);
    }
    public static void SetUInt24LE(this byte[] b, int pos, uint val)
    {
        b[pos] = (byte)(val);
        b[pos + 1] = (byte)(val >> 8);
        b[pos + 2] = (byte)(val >> 16);
    }
    public static void SetUInt32BE(this byte[] b, int pos, uint val)
    {
        b[pos] = (byte)(val >> 24);
        b[pos + 1] = (byte)(val >> 16);
        b[pos + 2] = (byte)(val >> 8);
        b[pos + 3] = (byte)(val);
    }
    public static void SetUInt32LE(this byte[] b, int pos, uint val)
    {
        b[pos] = (byte)(val);
        b[pos + 1] = (byte)(val >> 8);
        b[pos + 2] = (byte)(val >> 16);
        b[pos + 3] = (byte)(val >> 24);
    }
    public static void SetUInt64BE(this byte[] b, int pos, ulong val)
    {
        b[pos] = (byte)(val >> 56);
        b[pos + 1] = (byte)(val >> 48);
        b[pos + 2] = (byte)(val >> 40);
        b[pos + 3] = (byte)(val >> 32);
        b[pos + 4] = (byte)(val >> 24);
        b[pos + 5] = (byte)(val >> 16);
        b[pos + 6] = (byte)(val >> 8);
        b[pos + 7] = (byte)(val);
    }
    /// <summary>
    /// Mirror of GetUInt64LE: writing a value and reading it back at the same pos returns the same
    /// value.
    /// </summary>
    public static void SetUInt64LE(this byte[] b, int pos, ulong val)
    {
        b[pos] = (byte)(val);
        b[pos + 1] = (byte)(val >> 8);
        b[pos + 2] = (byte)(val >> 16);
        b[pos + 3] = (byte)(val >> 24);
        b[pos + 4] = (byte)(val >> 32);
        b[pos + 5] = (byte)(val >> 40);
        b[pos + 6] = (byte)(val >> 48);
        b[pos + 7] = (byte)(val >> 56);
    }
    #endregion
}
