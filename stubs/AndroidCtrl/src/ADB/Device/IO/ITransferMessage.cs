// Stand-in for the Android device control library (AndroidCtrl): the progress report of a transfer.
// Plain data.
using System.ComponentModel;

namespace AndroidCtrl.ADB.Device.IO;

/// <summary>
/// The progress report of one transfer; <see cref="Progress"/>, <see cref="State"/> and
/// <see cref="EndTime"/> change while it runs and are announced through PropertyChanged.
/// </summary>
public interface ITransferMessage : INotifyPropertyChanged
{
    /// <summary>
    /// Gets the destination path, or null.
    /// </summary>
    string DestPath { get; }

    /// <summary>
    /// Gets the time the transfer reached a final state; null until then.
    /// </summary>
    DateTime? EndTime { get; }

    /// <summary>
    /// Gets the kind of work.
    /// </summary>
    TransferMode Mode { get; }

    /// <summary>
    /// Gets the progress, 0 to 100.
    /// </summary>
    double Progress { get; }

    /// <summary>
    /// Gets the source path, or a text describing the work.
    /// </summary>
    string SrcPath { get; }

    /// <summary>
    /// Gets the state.
    /// </summary>
    TransferState State { get; }
}
