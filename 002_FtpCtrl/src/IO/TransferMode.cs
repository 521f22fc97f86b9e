/*
 * Operation kinds for a transfer, implicitly numbered from 0 (Copy) to 5 (Push).
 */
namespace FtpCtrl.IO
{
  public enum TransferMode : int
  {
    Copy,
    Create,
    Delete,
    Move,
    Pull,
    Push
  }
}
