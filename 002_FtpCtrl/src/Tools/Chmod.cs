namespace FtpCtrl.Tools;

/// <summary>
/// FtpCtrl: Unix permission bits of one chmod triplet.
/// </summary>
public enum Chmod
{
    /// <summary>
    /// Execute access.
    /// </summary>
    Execute = 1,

    /// <summary>
    /// Write access.
    /// </summary>
    Write = 2,

    /// <summary>
    /// Read access.
    /// </summary>
    Read = 4
}
