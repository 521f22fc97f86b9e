namespace FtpCtrl
{
  /// <summary>
  /// Hash algorithms a checksum request can name; MD5 and SHA1 suit integrity checks, not tamper
  /// resistance.
  /// </summary>
  public enum HashMode
  {
    /// <summary>
    /// Not collision resistant
    /// </summary>
    MD5,
    /// <summary>
    /// Not collision resistant
    /// </summary>
    SHA1,
    SHA256,
    SHA384,
    SHA512
  }
}
