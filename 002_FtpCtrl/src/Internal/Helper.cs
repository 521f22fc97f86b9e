using System;
using System.Text;
namespace FtpCtrl.Internal;
/// <summary>
/// The split separators list CRLF before LF, so a Windows line break is consumed whole rather than
/// leaving a trailing carriage return.
/// </summary>
internal static class Helper
{
    /// <summary>
    /// Gets the path to the directory in which the assembly is located (includes directory separator character at the end).
    /// </summary>
    public static string BasePath { get; } = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// Gets an array of strings to split the lines by (Both CRLF(Windows) and LF(Unix/ISO) are supported).
    /// </summary>
    public static string[] SPLIT_CRLF { get; } = new string[] { "\r\n", "\n" };
    /// <summary>
    /// Gets a UTF8 encoding with no BOM support.
    /// </summary>
    public static Encoding UTF8 { get; } = new UTF8Encoding(false);
}
