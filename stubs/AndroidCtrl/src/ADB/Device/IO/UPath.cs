// Stand-in for the Android device control library (AndroidCtrl): path operations on device paths.
// Works for real.
using System.Text.RegularExpressions;

namespace AndroidCtrl.ADB.Device.IO;

/// <summary>
/// Path operations on device paths, which use '/' as separator.
/// </summary>
public static class UPath
{
    #region Constants

    public const char DirectorySeparatorChar = '/';

    public const string DirectorySeparator = "/";

    /// <summary>
    /// The directory adb offers every device for temporary files.
    /// </summary>
    private const string TempPath = "/data/local/tmp/";

    #endregion

    #region Methods

    /// <summary>
    /// Gives the directory form: absolute, single separators and a trailing separator, e.g.
    /// "sdcard//Download" gives "/sdcard/Download/".
    /// </summary>
    /// <param name="path">The device path.</param>
    public static string AdjustDirectory(string path) => AdjustDirectory(path, 0);

    /// <summary>
    /// Joins the parts with single separators; a last part "/" keeps a trailing separator, e.g.
    /// ("/sdcard/", "a", "/") gives "/sdcard/a/".
    /// </summary>
    /// <param name="parts">The path parts; null and empty parts are skipped.</param>
    public static string Combine(params string[] parts)
    {
        return Regex.Replace(String.Join(DirectorySeparator, parts.Where(p => !String.IsNullOrEmpty(p))), "/{2,}", DirectorySeparator);
    }

    /// <summary>
    /// Gives the parent directory in directory form; the root is its own parent, e.g.
    /// "/sdcard/a.txt" and "/sdcard/a/" both give "/sdcard/".
    /// </summary>
    /// <param name="path">The device path.</param>
    public static string GetDirectory(string path) => AdjustDirectory(path, 1);

    /// <summary>
    /// Gives the last segment; the root gives an empty name, e.g. "/sdcard/a/" gives "a".
    /// </summary>
    /// <param name="path">The device path.</param>
    public static string GetName(string path) => Split(path).LastOrDefault() ?? String.Empty;

    /// <summary>
    /// Gives the device's directory for temporary files, in directory form.
    /// </summary>
    public static string GetTempPath() => TempPath;

    /// <summary>
    /// Turns a device name into a relative path that is valid on this computer: the characters
    /// this computer forbids in file names are dropped and each segment becomes a local directory.
    /// </summary>
    /// <param name="remoteName">The device name or relative path.</param>
    public static string NormalizePath(string remoteName)
    {
        char[] invalid = Path.GetInvalidFileNameChars();
        return String.Join(Path.DirectorySeparatorChar, Split(remoteName).Select(p => new string(p.Where(c => !invalid.Contains(c)).ToArray())));
    }

    private static string AdjustDirectory(string path, int up)
    {
        string[] parts = Split(path);
        return DirectorySeparator + String.Concat(parts.Take(Math.Max(0, parts.Length - up)).Select(p => p + DirectorySeparator));
    }

    private static string[] Split(string path) => (path ?? String.Empty).Split(DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);

    #endregion
}
