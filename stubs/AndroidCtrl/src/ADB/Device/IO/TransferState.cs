// Stand-in for the Android device control library (AndroidCtrl): the states a transfer message
// reports.
namespace AndroidCtrl.ADB.Device.IO;

/// <summary>
/// The state a transfer message reports. <see cref="OperationEnd"/>, <see cref="Success"/>,
/// <see cref="Failure"/> and <see cref="Error"/> are final: the message gets its end time with
/// them.
/// </summary>
public enum TransferState
{
    /// <summary>
    /// An element of the operation started; for a single transfer, the transfer started.
    /// </summary>
    OperationStart,

    /// <summary>
    /// Other spelling of <see cref="OperationStart"/>.
    /// </summary>
    Started = OperationStart,

    /// <summary>
    /// An element of the operation ended.
    /// </summary>
    OperationEnd,

    /// <summary>
    /// The transfer stopped with an error.
    /// </summary>
    Error,

    /// <summary>
    /// The work succeeded.
    /// </summary>
    Success,

    /// <summary>
    /// The work failed.
    /// </summary>
    Failure,

    /// <summary>
    /// The transfer is being prepared (e.g. the device is brought into sideload).
    /// </summary>
    Preparing,

    /// <summary>
    /// The data is being moved.
    /// </summary>
    Moving
}
