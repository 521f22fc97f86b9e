/*
 * Read-only status of one transfer: source and target paths, mode, size, progress, state and
 * times. EndTime is nullable while StartTime is not, and implementers raise PropertyChanged and
 * support serialization.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace FtpCtrl.IO
{
  public interface ITransferMessage : INotifyPropertyChanged, ISerializable
  {
    DateTime? EndTime { get; }

    string ID { get; }

    TransferMode Mode { get; }

    string PathFrom { get; }

    string PathTo { get; }

    double Progress { get; }

    long Size { get; }

    DateTime StartTime { get; }

    TransferState State { get; }
  }
}
