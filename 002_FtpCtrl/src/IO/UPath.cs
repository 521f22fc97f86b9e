using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace FtpCtrl.IO
{
    /// <summary>
    /// Path operations on remote paths, which use '/' as separator.
    /// </summary>
    public static class UPath
    {
        public const char DirectorySeparatorChar = '/';

        public const string DirectorySeparator = "/";

        /// <summary>
        /// Gives the directory form: absolute, single separators and a trailing separator.
        /// </summary>
        /// <param name="path">Contains the remote path.</param>
        /// <param name="up">Contains the number of trailing segments to drop.</param>
        public static string AdjustDirectory(string path, int up = 0)
        {
            string[] parts = Split(path);
            return DirectorySeparator + String.Concat(parts.Take(Math.Max(0, parts.Length - up)).Select(p => p + DirectorySeparator));
        }

        /// <summary>
        /// Gives the file form: absolute, single separators and no trailing separator.
        /// </summary>
        /// <param name="path">Contains the remote path.</param>
        /// <param name="up">Contains the number of trailing segments to drop.</param>
        public static string AdjustFile(string path, int up = 0)
        {
            string[] parts = Split(path);
            return DirectorySeparator + String.Join(DirectorySeparator, parts.Take(Math.Max(0, parts.Length - up)));
        }

        /// <summary>
        /// Joins the parts with single separators; a last part "/" keeps a trailing separator.
        /// </summary>
        public static string Combine(params string[] parts)
        {
            return Regex.Replace(String.Join(DirectorySeparator, parts.Where(p => !String.IsNullOrEmpty(p))), "/{2,}", DirectorySeparator);
        }

        /// <summary>
        /// Gives the parent directory in directory form; the root is its own parent.
        /// </summary>
        public static string GetDirectory(string path) => AdjustDirectory(path, 1);

        /// <summary>
        /// Gives the last segment; the root gives an empty name.
        /// </summary>
        public static string GetName(string path) => Split(path).LastOrDefault() ?? String.Empty;

        /// <summary>
        /// Turns a remote name into a local relative path.
        /// </summary>
        public static string NormalizePath(string remoteName)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            return String.Join(Path.DirectorySeparatorChar, Split(remoteName).Select(p => new string(p.Where(c => !invalid.Contains(c)).ToArray())));
        }

        private static string[] Split(string path) => (path ?? String.Empty).Split(DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
    }
}
