using FtpCtrl.Internal;
using System;
using System.Runtime.Serialization;

namespace FtpCtrl.IO
{
    /// <summary>
    /// Describes one transfer operation; State and Progress are announced through PropertyChanged.
    /// </summary>
    public sealed class TransferMessage : INotify, ITransferMessage
    {
        public TransferMessage(TransferMode mode, string id, string pathFrom, string pathTo, TransferState state, long size, double progress)
        {
            Mode = mode;
            ID = id;
            PathFrom = pathFrom;
            PathTo = pathTo;
            State = state;
            Size = size;
            Progress = progress;
            StartTime = DateTime.Now;
        }

        public DateTime? EndTime { get; private set; }

        public string ID { get; }

        public TransferMode Mode { get; }

        public string PathFrom { get; }

        public string PathTo { get; }

        public double Progress { get; private set; }

        public long Size { get; }

        public DateTime StartTime { get; }

        public TransferState State { get; private set; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(nameof(EndTime), EndTime, typeof(DateTime?));
            info.AddValue(nameof(ID), ID);
            info.AddValue(nameof(Mode), (int)Mode);
            info.AddValue(nameof(PathFrom), PathFrom);
            info.AddValue(nameof(PathTo), PathTo);
            info.AddValue(nameof(Progress), Progress);
            info.AddValue(nameof(Size), Size);
            info.AddValue(nameof(StartTime), StartTime);
            info.AddValue(nameof(State), (int)State);
        }

        /// <summary>
        /// Sets the reached byte offset; Progress is the percentage of Size when Size is known.
        /// </summary>
        public void UpdateProgress(long position)
        {
            if (Size > 0) {
                Progress = Math.Min(100d, position * 100d / Size);
                OnPropertyChanged(nameof(Progress));
            }
        }

        /// <summary>
        /// Sets the state; every state but Pending and Transfer is final and sets EndTime.
        /// </summary>
        public void UpdateState(TransferState state)
        {
            State = state;
            if (state is not (TransferState.Pending or TransferState.Transfer)) {
                EndTime = DateTime.Now;
                OnPropertyChanged(nameof(EndTime));
            }
            OnPropertyChanged(nameof(State));
        }
    }
}
