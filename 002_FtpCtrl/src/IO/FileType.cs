namespace FtpCtrl.IO
{
  /// <summary>
  /// Symlink entries are split by whether the target is a directory, so callers can browse into
  /// them.
  /// </summary>
  public enum FileType
  {
    /// <summary>
    /// Regular file
    /// </summary>
    File,

    /// <summary>
    /// Directory
    /// </summary>
    Directory,

    /// <summary>
    /// Symboliclink file
    /// </summary>
    SymlinkFile,

    /// <summary>
    /// Symboliclink directory
    /// </summary>
    SymlinkDirectory
  }
}
