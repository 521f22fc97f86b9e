namespace FtpCtrl.IO
{
  /// <summary>
  /// Pending is reported before an item's work starts and Transfer when it starts; the others are
  /// final. New states go last, so stored numbers keep their meaning.
  /// </summary>
  public enum TransferState
  {
    Canceled,

    Done,

    Error,

    /// <summary>
    /// Waiting to be started
    /// </summary>
    Pending,

    /// <summary>
    /// The item's transfer has started
    /// </summary>
    Transfer
  }
}
