namespace FtpCtrl.IO
{
  /// <summary>
  /// Pending is the only state before a transfer starts; the others are final.
  /// </summary>
  public enum TransferState
  {
    Canceled,

    Done,

    Error,

    /// <summary>
    /// Waiting to be started
    /// </summary>
    Pending
  }
}
