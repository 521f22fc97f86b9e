namespace FtpCtrl.Sockets
{
  /// <summary>
  /// MODE letters; the name is sent as the argument.
  /// </summary>
  public enum TMode : int
  {
    S = 0,//Stream
    B = 1,//Block
    C = 2,//Compressed
    Z = 3
  }
}
