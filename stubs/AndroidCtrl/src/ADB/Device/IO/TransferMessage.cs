// Stand-in for the Android device control library (AndroidCtrl): the progress report of a transfer.
// Works for real.
using AndroidCtrl.Internal;

namespace AndroidCtrl.ADB.Device.IO;

/// <summary>
/// The progress report of one transfer.
/// </summary>
public class TransferMessage : INotify, ITransferMessage
{
    #region Fields

    private DateTime? _endTime;
    private double _progress;
    private TransferState _state;

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of <see cref="TransferMessage"/>; a final state sets the end time
    /// at once.
    /// </summary>
    /// <param name="mode">The kind of work.</param>
    /// <param name="id">The serial number of the device, or null.</param>
    /// <param name="srcPath">The source path, or a text describing the work.</param>
    /// <param name="destPath">The destination path, or null.</param>
    /// <param name="state">The state.</param>
    /// <param name="size">The size in bytes; -1 if unknown.</param>
    /// <param name="progress">The progress, 0 to 100.</param>
    public TransferMessage(TransferMode mode, string id, string srcPath, string destPath, TransferState state, long size = -1, double progress = 0)
    {
        Mode = mode;
        SrcPath = srcPath;
        DestPath = destPath;
        _state = state;
        _progress = progress;

        if (IsFinal(state))
            _endTime = DateTime.Now;
    }

    #endregion

    #region Properties

    /// <inheritdoc/>
    public string DestPath { get; }

    /// <inheritdoc/>
    public DateTime? EndTime
    {
        get => _endTime;
        private set
        {
            if (_endTime != value)
            {
                _endTime = value;
                OnPropertyChanged(nameof(EndTime));
            }
        }
    }

    /// <inheritdoc/>
    public TransferMode Mode { get; }

    /// <inheritdoc/>
    public double Progress => _progress;

    /// <inheritdoc/>
    public string SrcPath { get; }

    /// <inheritdoc/>
    public TransferState State => _state;

    #endregion

    #region Methods

    /// <summary>
    /// Sets the progress, 0 to 100.
    /// </summary>
    public void SetProgress(double progress)
    {
        if (_progress != progress)
        {
            _progress = progress;
            OnPropertyChanged(nameof(Progress));
        }
    }

    /// <summary>
    /// Sets the state; the first final state also sets the end time.
    /// </summary>
    public void UpdateState(TransferState state)
    {
        if (_state != state)
        {
            _state = state;
            OnPropertyChanged(nameof(State));

            if (IsFinal(state) && EndTime is null)
                EndTime = DateTime.Now;
        }
    }

    private static bool IsFinal(TransferState state)
        => state is TransferState.OperationEnd or TransferState.Success or TransferState.Failure or TransferState.Error;

    #endregion
}
