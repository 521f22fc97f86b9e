namespace FtpCtrl.Sockets
{
  /// <summary>
  /// Kind of log entry; SEND and ANSWER trace the control channel.
  /// </summary>
  public enum LogType
  {
    /// <summary>Send command</summary>
    SEND,

    /// <summary>Answer</summary>
    ANSWER,

    /// <summary>Error</summary>
    ERROR,

    /// <summary>System message</summary>
    SYSTEM
  }
}
