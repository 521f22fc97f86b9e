namespace FtpCtrl
{
  /// <summary>
  /// Implicit starts TLS at connect time, usually on its own port; Explicit upgrades a plain
  /// connection with AUTH.
  /// </summary>
  public enum SslMode
  {
    /// <summary>
    /// Create an non-secure connection.
    /// </summary>
    None,

    /// <summary>
    /// Create an implicit secure connection.
    /// Control channel and per connection the data channel are secured by TLS.
    /// </summary>
    Implicit,

    /// <summary>
    /// Create an explicit secure connection.
    /// Control channel and per connection the data channel are secured by TLS.
    /// </summary>
    Explicit
  }
}
