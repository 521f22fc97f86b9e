namespace Socks.Internal;

/// <summary>
/// Extensions for Span&lt;byte&gt;.
/// </summary>
internal static class SpanExtensions
{
    /// <summary>
    /// Gets a big indian short from Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to read.</param>
    public static short GetInt16BE(this Span<byte> b, int pos)
    {
        // The high byte is shifted as an int before the cast, so 0xFF 0xFE gives -2.
        return (short)((b[pos] << 8) | b[pos + 1]);
    }

    /// <summary>
    /// Gets a big indian ushort from Span&lt;byte&gt; at given position.
    /// </summary>
    /// <param name="pos">The position to read.</param>
    public static ushort GetUInt16BE(this Span<byte> b, int pos)
    {
        // 0x1F 0x90 gives 8080.
        return (ushort)((b[pos] << 8) | b[pos + 1]);
    }

    /// <summary>
    /// Gets a little indian short from Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to read.</param>
    public static short GetInt16LE(this Span<byte> b, int pos)
    {
        // Little-endian: 0x90 0x1F gives 8080.
        return (short)(b[pos] | (b[pos + 1] << 8));
    }

    /// <summary>
    /// Gets a little indian ushort from Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to read.</param>
    public static ushort GetUInt16LE(this Span<byte> b, int pos)
    {
        return (ushort)(b[pos] | (b[pos + 1] << 8));
    }

    /// <summary>
    /// Gets a big indian int from Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to read.</param>
    public static int GetInt32BE(this Span<byte> b, int pos)
    {
        // A top byte of 0x80 or more makes the result negative.
        return (b[pos] << 24) | (b[pos + 1] << 16) | (b[pos + 2] << 8) | b[pos + 3];
    }

    /// <summary>
    /// Gets a big indian uint from Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to read.</param>
    public static uint GetUInt32BE(this Span<byte> b, int pos)
    {
        // Combines in int and then reinterprets the bits, so 0xFF 0xFF 0xFF 0xFF gives 4294967295.
        return (uint)((b[pos] << 24) | (b[pos + 1] << 16) | (b[pos + 2] << 8) | b[pos + 3]);
    }

    /// <summary>
    /// Gets a little indian int from Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to read.</param>
    public static int GetInt32LE(this Span<byte> b, int pos)
    {
        // The last byte takes the sign bit.
        return b[pos] | (b[pos + 1] << 8) | (b[pos + 2] << 16) | (b[pos + 3] << 24);
    }

    /// <summary>
    /// Gets a little indian uint from Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to read.</param>
    public static uint GetUInt32LE(this Span<byte> b, int pos)
    {
        return (uint)(b[pos] | (b[pos + 1] << 8) | (b[pos + 2] << 16) | (b[pos + 3] << 24));
    }

    /// <summary>
    /// Gets a big indian uint from Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to read.</param>
    public static uint GetUInt24BE(this Span<byte> b, int pos)
    {
        // The uint casts keep the top byte from going through sign arithmetic.
        return ((uint)b[pos] << 16) | ((uint)b[pos + 1] << 8) | b[pos + 2];
    }

    /// <summary>
    /// Always non-negative, because 24 bits never reach the sign bit of an int.
    /// </summary>
    public static int GetInt24BE(this Span<byte> b, int pos)
    {
        return (b[pos] << 16) | (b[pos + 1] << 8) | b[pos + 2];
    }

    /// <summary>
    /// Gets a little indian int from Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to read.</param>
    public static int GetInt24LE(this Span<byte> b, int pos)
    {
        return b[pos] | (b[pos + 1] << 8) | (b[pos + 2] << 16);
    }

    /// <summary>
    /// Gets a little indian uint from Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to read.</param>
    public static uint GetUInt24LE(this Span<byte> b, int pos)
    {
        // 0x01 0x02 0x03 gives 0x030201.
        return b[pos] | ((uint)b[pos + 1] << 8) | ((uint)b[pos + 2] << 16);
    }

    /// <summary>
    /// Gets a big indian long from Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to read.</param>
    public static long GetInt64BE(this Span<byte> b, int pos)
    {
        // Each byte is widened to long before shifting, because a shift by 32 or more on an int
        // would wrap around.
        return ((long)b[pos] << 56) | ((long)b[pos + 1] << 48) | ((long)b[pos + 2] << 40) | ((long)b[pos + 3] << 32) |
               ((long)b[pos + 4] << 24) | ((long)b[pos + 5] << 16) | ((long)b[pos + 6] << 8) | b[pos + 7];
    }

    /// <summary>
    /// Gets a big indian ulong from Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to read.</param>
    public static ulong GetUInt64BE(this Span<byte> b, int pos)
    {
        return ((ulong)b[pos] << 56) | ((ulong)b[pos + 1] << 48) | ((ulong)b[pos + 2] << 40) | ((ulong)b[pos + 3] << 32) |
               ((ulong)b[pos + 4] << 24) | ((ulong)b[pos + 5] << 16) | ((ulong)b[pos + 6] << 8) | b[pos + 7];
    }

    /// <summary>
    /// Gets a little indian long from Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to read.</param>
    public static long GetInt64LE(this Span<byte> b, int pos)
    {
        return b[pos] | ((long)b[pos + 1] << 8) | ((long)b[pos + 2] << 16) | ((long)b[pos + 3] << 24) |
               ((long)b[pos + 4] << 32) | ((long)b[pos + 5] << 40) | ((long)b[pos + 6] << 48) | ((long)b[pos + 7] << 56);
    }

    /// <summary>
    /// Gets a little indian ulong from Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to read.</param>
    public static ulong GetUInt64LE(this Span<byte> b, int pos)
    {
        // The ulong casts keep the high bytes intact.
        return b[pos] | ((ulong)b[pos + 1] << 8) | ((ulong)b[pos + 2] << 16) | ((ulong)b[pos + 3] << 24) |
               ((ulong)b[pos + 4] << 32) | ((ulong)b[pos + 5] << 40) | ((ulong)b[pos + 6] << 48) | ((ulong)b[pos + 7] << 56);
    }

    /// <summary>
    /// Sets a big indian short to Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to write.</param>
    public static void SetInt16BE(this Span<byte> b, int pos, short val)
    {
        // The arithmetic shift keeps the bit pattern, so -2 is written as 0xFF 0xFE.
        b[pos] = (byte)(val >> 8);
        b[pos + 1] = (byte)val;
    }

    /// <summary>
    /// Sets a big indian ushort to Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to write.</param>
    public static void SetUInt16BE(this Span<byte> b, int pos, ushort val)
    {
        // 8080 is written as 0x1F 0x90.
        b[pos] = (byte)(val >> 8);
        b[pos + 1] = (byte)val;
    }

    /// <summary>
    /// Sets a little indian short to Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to write.</param>
    public static void SetInt16LE(this Span<byte> b, int pos, short val)
    {
        // The low byte goes first.
        b[pos] = (byte)val;
        b[pos + 1] = (byte)(val >> 8);
    }

    /// <summary>
    /// Sets a little indian ushort to Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to write.</param>
    public static void SetUInt16LE(this Span<byte> b, int pos, ushort val)
    {
        b[pos] = (byte)val;
        b[pos + 1] = (byte)(val >> 8);
    }

    /// <summary>
    /// Sets a big indian int to Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to write.</param>
    public static void SetInt32BE(this Span<byte> b, int pos, int val)
    {
        // The most significant byte goes first.
        b[pos] = (byte)(val >> 24);
        b[pos + 1] = (byte)(val >> 16);
        b[pos + 2] = (byte)(val >> 8);
        b[pos + 3] = (byte)val;
    }

    /// <summary>
    /// Sets a big indian uint to Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to write.</param>
    public static void SetUInt32BE(this Span<byte> b, int pos, uint val)
    {
        b[pos] = (byte)(val >> 24);
        b[pos + 1] = (byte)(val >> 16);
        b[pos + 2] = (byte)(val >> 8);
        b[pos + 3] = (byte)val;
    }

    /// <summary>
    /// Sets a little indian int to Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to write.</param>
    public static void SetInt32LE(this Span<byte> b, int pos, int val)
    {
        b[pos] = (byte)val;
        b[pos + 1] = (byte)(val >> 8);
        b[pos + 2] = (byte)(val >> 16);
        b[pos + 3] = (byte)(val >> 24);
    }

    /// <summary>
    /// Sets a little indian uint to Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to write.</param>
    public static void SetUInt32LE(this Span<byte> b, int pos, uint val)
    {
        b[pos] = (byte)val;
        b[pos + 1] = (byte)(val >> 8);
        b[pos + 2] = (byte)(val >> 16);
        b[pos + 3] = (byte)(val >> 24);
    }

    /// <summary>
    /// Sets a big indian uint to Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to write.</param>
    public static void SetUInt24BE(this Span<byte> b, int pos, uint val)
    {
        // Bits above 24 are dropped.
        b[pos] = (byte)(val >> 16);
        b[pos + 1] = (byte)(val >> 8);
        b[pos + 2] = (byte)val;
    }

    /// <summary>
    /// Sets a little indian uint to Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to write.</param>
    public static void SetUInt24LE(this Span<byte> b, int pos, uint val)
    {
        b[pos] = (byte)val;
        b[pos + 1] = (byte)(val >> 8);
        b[pos + 2] = (byte)(val >> 16);
    }

    /// <summary>
    /// Sets a big indian int to Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to write.</param>
    public static void SetInt24BE(this Span<byte> b, int pos, int val)
    {
        // Only the low 24 bits are written, so the sign of negative values is lost.
        b[pos] = (byte)(val >> 16);
        b[pos + 1] = (byte)(val >> 8);
        b[pos + 2] = (byte)val;
    }
    /// <summary>
    /// Sets a little indian int to Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to write.</param>
    public static void SetInt24LE(this Span<byte> b, int pos, int val)
    {
        b[pos] = (byte)val;
        b[pos + 1] = (byte)(val >> 8);
        b[pos + 2] = (byte)(val >> 16);
    }

    /// <summary>
    /// Sets a little indian long to Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to write.</param>
    public static void SetInt64LE(this Span<byte> b, int pos, long val)
    {
        // Casting to byte keeps the low 8 bits after each shift.
        b[pos] = (byte)val;
        b[pos + 1] = (byte)(val >> 8);
        b[pos + 2] = (byte)(val >> 16);
        b[pos + 3] = (byte)(val >> 24);
        b[pos + 4] = (byte)(val >> 32);
        b[pos + 5] = (byte)(val >> 40);
        b[pos + 6] = (byte)(val >> 48);
        b[pos + 7] = (byte)(val >> 56);
    }

    /// <summary>
    /// Sets a little indian ulong to Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to write.</param>
    public static void SetUInt64LE(this Span<byte> b, int pos, ulong val)
    {
        b[pos] = (byte)val;
        b[pos + 1] = (byte)(val >> 8);
        b[pos + 2] = (byte)(val >> 16);
        b[pos + 3] = (byte)(val >> 24);
        b[pos + 4] = (byte)(val >> 32);
        b[pos + 5] = (byte)(val >> 40);
        b[pos + 6] = (byte)(val >> 48);
        b[pos + 7] = (byte)(val >> 56);
    }

    /// <summary>
    /// Sets a big indian long to Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to write.</param>
    public static void SetInt64BE(this Span<byte> b, int pos, long val)
    {
        // The most significant byte goes first; this mirrors GetInt64BE.
        b[pos] = (byte)(val >> 56);
        b[pos + 1] = (byte)(val >> 48);
        b[pos + 2] = (byte)(val >> 40);
        b[pos + 3] = (byte)(val >> 32);
        b[pos + 4] = (byte)(val >> 24);
        b[pos + 5] = (byte)(val >> 16);
        b[pos + 6] = (byte)(val >> 8);
        b[pos + 7] = (byte)val;
    }

    /// <summary>
    /// Sets a big indian ulong to Span&lt;byte&gt; at the given position.
    /// </summary>
    /// <param name="pos">The position to write.</param>
    public static void SetUInt64BE(this Span<byte> b, int pos, ulong val)
    {
        b[pos] = (byte)(val >> 56);
        b[pos + 1] = (byte)(val >> 48);
        b[pos + 2] = (byte)(val >> 40);
        b[pos + 3] = (byte)(val >> 32);
        b[pos + 4] = (byte)(val >> 24);
        b[pos + 5] = (byte)(val >> 16);
        b[pos + 6] = (byte)(val >> 8);
        b[pos + 7] = (byte)val;
    }
}
