using System.Runtime.InteropServices;
using System.Security;
using FtpCtrl.Internal;
using FtpCtrl.Sockets;

namespace FtpCtrl.Tools;

/// <summary>
/// FtpCtrl: ToolBox class for diverse string operations and type convertions.
/// </summary>
public static class ToolBox
{
    /// <summary>
    /// Converts Unix chmod values between int and char / Number2Char or Char2Number.
    /// <para>E.g.:</para>
    /// <para>[rnd] chmod: <see langword="string"/>.Concat("0", Generator.NumberToken(1), Generator.NumberToken(1), 
    /// Generator.NumberToken(1));</para>
    /// <para>[777] convert to char -> <see cref="ConvertUnixChmod(string)"/>.rwx, rwx, rwx)</para>
    /// <para>[rwx,rwx,rwx] convert to numeric -> <see cref="ConvertUnixChmod(string)"/>.777</para>
    /// <para xml:space="preserve"></para>
    /// <para>Note:</para>
    /// <para>This method does not consider suid (s|S) / sgid (s|S) / sticky (t) Bit right now!</para>
    /// <para>These three bits can be isolated by using the FEAT-__command with "MLST/SIZE*/PERM*" params 
    /// -> see [RFC 3659 - Extensions to FTP: Update to the MLST Feature].</para>
    /// </summary>
    /// <param name="chmod">The Unix chmod value to convert (number-chmod|char-chmod).</param>
    /// <returns>A converted Unix chmod value as <see langword="string"/> on success, 
    /// <see cref="string.Empty"/> on fail.</returns>
    public static string ConvertUnixChmod(string chmod)
    {
        if (chmod == null)
            throw ExFactory.ArgumentNull("chmod", typeof(string));

        // arrays
        var cA = new char[3][]; // "rwx"
        // Index 0 holds the special bits (suid, sgid, sticky) and indices 1 to 3 hold owner, group
        // and other.
        var iA = new int[4]; // [753] -> [0] = 7/5/3; [1] = 7; [2] = 5; [3] = 3;

        // Any length other than 9 or 4 falls through and returns string.Empty.
        if (chmod.Length == 9) // IN: chmod 666 [rw-rw-rw-] -> convert to numeric (0666)
        {
            // Collect data in char array and store them to "rwx" arrays
            cA[0] = chmod.Substring(0, 3).ToCharArray();
            cA[1] = chmod.Substring(3, 3).ToCharArray();
            cA[2] = chmod.Substring(6, 3).ToCharArray();

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    switch (cA[i][j])
                    {
                        case 'u' or 'g' or 'o' or '-': // nothing set
                            break;

                        case 'r': // read-access
                            iA[i + 1] += (int)Chmod.Read;
                            break;

                        case 'w': // write-access
                            iA[i + 1] += (int)Chmod.Write;
                            break;

                        case 'x':
                            iA[i + 1] += (int)Chmod.Execute;
                            break;

                        case 's': // suid / sgid
                            // The owner triplet (i=0) adds 4 and the group (i=1) adds 2; the same
                            // letter in the other triplet (i=2) adds 4/3=1.
                            iA[0] += 4 / (i + 1); // suid = 4; sgid = 2
                            iA[i + 1] += (int)Chmod.Execute;
                            break;

                        case 'S':
                            iA[0] += 4 / (i + 1); // suid = 4; sgid = 2
                            break;

                        case 't': // sticky
                            iA[0]++;
                            // 't' adds the sticky bit and also counts as execute, so "rwxrwxrwt"
                            // gives "1777".
                            iA[i + 1]++;
                            break;

                        case 'T': // sticky without execute
                            iA[0]++;
                            break;
                    }
                }
            }

            // all arrays to "numeric" string
            return string.Concat(iA);
        }
        else if (chmod.Length == 4 && int.TryParse(chmod[0..1], out iA[0]) && int.TryParse(chmod[1..2], out iA[1]) &&
                                      int.TryParse(chmod[2..3], out iA[2]) && int.TryParse(chmod[3..], out iA[3]))
        {
            // IN: chmod 0666 (numeric) -> convert to char (rw-rw-rw-)
            cA[0] = new char[] { '-', '-', '-' };
            cA[1] = new char[] { '-', '-', '-' };
            cA[2] = new char[] { '-', '-', '-' };

            // format to chmod 777
            for (int i = 0; i < 3; i++)
            {
                // Values 0 or above 7 match no case, which leaves "---".
                switch (iA[i + 1])
                {
                    case (int)Chmod.Execute:
                        cA[i][2] = 'x';
                        break;
                    case (int)Chmod.Write:
                        cA[i][1] = 'w';
                        break;
                    case (int)Chmod.Write + (int)Chmod.Execute:
                        cA[i][1] = 'w';
                        cA[i][2] = 'x';
                        break;
                    case (int)Chmod.Read:
                        cA[i][0] = 'r';
                        break;
                    case (int)Chmod.Read + (int)Chmod.Execute:
                        cA[i][0] = 'r';
                        cA[i][2] = 'x';
                        break;
                    case (int)Chmod.Read + (int)Chmod.Write:
                        cA[i][0] = 'r';
                        cA[i][1] = 'w';
                        break;
                    case (int)Chmod.Read + (int)Chmod.Write + (int)Chmod.Execute:
                        cA[i][0] = 'r';
                        cA[i][1] = 'w';
                        cA[i][2] = 'x';
                        break;
                }

                // suid / sgid
                if (i == 0)
                {
                    // The suid check matches any special digit with 4 set (4 to 7), so 's'
                    // replaces an 'x' and 'S' marks a missing one.
                    if (iA[0] is (int)Chmod.Read + (int)Chmod.Write + (int)Chmod.Execute or
                                 (int)Chmod.Read + (int)Chmod.Write or
                                 (int)Chmod.Read + (int)Chmod.Execute or
                                 (int)Chmod.Read)
                    {
                        cA[i][2] = cA[i][2] == '-' ? 'S' : 's';
                        // continue skips the other special-bit checks for this triplet.
                        continue;
                    }
                }

                if (i == 1)
                {
                    if (iA[0] is (int)Chmod.Read + (int)Chmod.Write + (int)Chmod.Execute or
                                 (int)Chmod.Read + (int)Chmod.Write or
                                 (int)Chmod.Write + (int)Chmod.Execute or
                                 (int)Chmod.Write)
                    {
                        cA[i][2] = cA[i][2] == '-' ? 'S' : 's';
                        continue;
                    }
                }

                // sticky
                if (i == 2)
                {
                    if (iA[0] is (int)Chmod.Read + (int)Chmod.Write + (int)Chmod.Execute or
                                 (int)Chmod.Read + (int)Chmod.Execute or
                                 (int)Chmod.Write + (int)Chmod.Execute or
                                 (int)Chmod.Execute)
                    {
                        // Sticky writes 't' over an execute bit and 'T' where there is none.
                        cA[i][2] = cA[i][2] == '-' ? 'T' : 't';
                        continue;
                    }
                }
            }

            // all arrays to "rwx" string
            return new string(cA[0]) + new string(cA[1]) + new string(cA[2]);
        }

        return string.Empty;
    }

    /// <summary>
    /// Converts a plain text into a <see cref="SecureString"/> (returns <see langword="null"/> on error).
    /// </summary>
    /// <param name="password">Password to convert.</param>
    /// <returns>Password as <see cref="SecureString"/></returns>
    public static SecureString SecureStringConverter(string password)
    {
        // Null and empty both give null, so an empty password cannot be told apart from no
        // password.
        if (!string.IsNullOrEmpty(password))
        {
            var secure = new SecureString();

            foreach (char c in password.ToCharArray())
            {
                secure.AppendChar(c);
            }

            // The result is read-only, so callers cannot append to it later.
            secure.MakeReadOnly();
            return secure;
        }
        else return null;
    }

    /// <summary>
    /// Converts <see cref="SecureString"/> into a plain-text string (returns <see langword="null"/> on error).
    /// </summary>
    /// <param name="password">Secure <see cref="SecureString"/> string to convert.</param>
    /// <returns>Password as <see cref="string"/></returns>
    public static string SecureStringConverter(SecureString password)
    {
        if (password != null)
        {
            var ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.SecureStringToGlobalAllocUnicode(password);
                // The plain copy returned here is a normal managed string; only the unmanaged
                // buffer is wiped.
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                // Runs even if the copy throws.
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
        else return null;
    }

    /// <summary>
    /// Tries to parse the reply into a <see cref="ReplyID"/>.
    /// </summary>
    /// <param name="res">Ftp-Reply to parse.</param>
    /// <returns>The matching <see cref="ReplyID"/> value, <see cref="ReplyID.Unknown"/> for an unknown positive reply,
    /// <see cref="ReplyID.None"/> otherwise.</returns>
    public static ReplyID ParseReply(int res)
    {
        // Linear search over every enum value; a duplicate underlying value returns the first
        // declared name.
        foreach (ReplyID rep in Enum.GetValues(typeof(ReplyID)))
            if (res == (int)rep) return rep;

        // Zero and negative codes map to None.
        if (res > 0) return ReplyID.Unknown;
        return ReplyID.None;
    }
}
