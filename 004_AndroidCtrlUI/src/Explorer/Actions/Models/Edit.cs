/*
 * Lets the user edit a file on the device through a local copy in a shared temp folder. The
 * constructor starts a pull. After a successful pull the copy is opened through the shell once,
 * and a watcher on the copy pushes it back to the device after each save, once the file is no
 * longer locked. Pull and push share the _isBusy flag and the _cts field, so neither command
 * starts while the other runs, and ICancel cancels whichever one is running. Transfer events feed
 * Mode, State, Progress and Timestamp and mirror progress onto TaskbarInfo. Dispose cancels any
 * running transfer, stops the watcher and deletes the copy when no transfer is running.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Shell;
using AndroidCtrl.Internal;
using System.Windows.Threading;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrlUI.Internal;
using SharedUI.XTools;
using static AndroidCtrlUI.Internal.Extensions;

namespace AndroidCtrlUI.Explorer.Actions.Models
{
    public sealed class Edit : INotify, IDisposable
    {
        /// <summary>
        /// True while a pull or push runs. It blocks both transfer commands, enables ICancel and
        /// keeps Dispose from deleting the local copy.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Set once the shell has opened the copy, so later pulls refresh the file without opening
        /// it again.
        /// </summary>
        private bool _isOpen;
        private bool _disposed;
        private double _progress;
        private DateTime? _timestamp;
        private TransferMode _mode;
        private TransferState _state;
        /// <summary>
        /// Message of the current transfer, stored on its Started event so later events can unhook
        /// TaskbarProgress from it.
        /// </summary>
        private ITransferMessage _msg;
        /// <summary>
        /// Created for each transfer and reset to null afterwards; null means no transfer is
        /// running.
        /// </summary>
        private CancellationTokenSource _cts;
        private FileSystemWatcher _fsw;
        private readonly bool _openAs;
        private readonly FileInfo _lfi;
        /// <summary>
        /// Signalled whenever no push is running. Dispose waits on it, at most 2.5 seconds, so an
        /// upload in progress can finish before the token is cancelled.
        /// </summary>
        private readonly ManualResetEvent _wPush = new(true);
        private readonly AFileInfo _rfi;
        /// <summary>
        /// Every instance uses the same folder, and the copy is named only after the remote file
        /// name. Two remote files with the same name therefore map to the same local path.
        /// </summary>
        private readonly string _tempFolder = Path.Combine(Path.GetTempPath(), "ADB-File-Exchange");

        public TaskbarItemInfo TaskbarInfo { get; }
            = new()
            {
                ProgressState = TaskbarItemProgressState.None,
                ProgressValue = 0
            };

        public Edit(AFileInfo fileInfo, bool openAs)
        {
            _rfi = fileInfo ?? throw ExFactory.ArgumentNull(nameof(fileInfo), typeof(AFileInfo));
            _openAs = openAs;

            if (!Directory.Exists(_tempFolder))
            {
                Directory.CreateDirectory(_tempFolder);
            }

            _lfi = new(Path.Combine(_tempFolder, _rfi.Name));

            // Starts the first pull as soon as the object is built.
            IPull.Execute(null);
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                // A null source counts as idle. Cancellation happens only while a transfer owns a
                // source that is not yet cancelled.
                if (!(_cts?.IsCancellationRequested ?? true))
                {
                    // Only a push resets this event. A running pull passes straight through and is
                    // cancelled on the next line. The wait is bounded: a push started from the UI
                    // thread sets the event only once this thread is free again.
                    _wPush.WaitOne(2500);
                    _cts?.Cancel();
                }

                // The event is not disposed: a push still running sets it when it ends. A transfer
                // still running keeps the local copy open, so the copy stays in the temp folder.
                _fsw?.Dispose();
                if (!_isBusy)
                    _lfi?.Delete();

                _disposed = true;
            }

            GC.SuppressFinalize(this);
        }

        public string FullName => _rfi?.FullName ?? string.Empty;

        public TransferMode Mode
        {
            get => _mode;
            private set
            {
                if (_mode != value)
                {
                    _mode = value;
                    OnPropertyChanged(nameof(Mode));
                }
            }
        }

        public double Progress
        {
            get => _progress;
            private set
            {
                if (_progress != value)
                {
                    _progress = value;
                    OnPropertyChanged(nameof(Progress));
                }
            }
        }

        public TransferState State
        {
            get => _state;
            private set
            {
                if (_state != value)
                {
                    _state = value;
                    OnPropertyChanged(nameof(State));
                }
            }
        }

        public DateTime? Timestamp
        {
            get => _timestamp;
            private set
            {
                if (_timestamp != value)
                {
                    _timestamp = value;
                    OnPropertyChanged(nameof(Timestamp));
                }
            }
        }

        public string TmpName => _lfi?.FullName ?? string.Empty;

        public ICommand ICancel => _iCancel ??= new UICommand
        (
            execute: p =>
            {
                if (!(_cts?.IsCancellationRequested ?? true))
                {
                    _cts.Cancel();
                }
            },
            canExecute: p => _isBusy && !_disposed
        );
        private ICommand _iCancel;

        public ICommand IOpenFolder => _iOpenFolder ??= new UICommand
        (
            execute: p =>
            {
                if (!_disposed)
                {
                    // Opens the temp folder in the shell, not the file itself.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(_lfi.DirectoryName) { UseShellExecute = true });
                }
            },
            canExecute: p => !_disposed
        );
        private ICommand _iOpenFolder;

        public ICommand IPull => _iPull ??= new UICommandSemiAsync
        (
            executeAsync: async p =>
            {
                if (!_isBusy && !_disposed)
                {
                    _isBusy = true;
                    // The watcher is dropped before pulling, so the pull's own writes to the copy
                    // do not trigger AutoUpload and push the file straight back.
                    _fsw?.Dispose();

                    using (_cts = new())
                    {
                        // ConfigureAwait(true) resumes on the captured context. A failed or
                        // cancelled pull leaves no watcher, so nothing uploads automatically until
                        // a later pull succeeds.
                        if (await _rfi.PullToAsync(_lfi, TransferEventHandler, _cts.Token).ConfigureAwait(true))
                        {
                            if (!_isOpen)
                            {
                                _isOpen = Internal.Shell.Open(_lfi, _openAs);
                            }

                            // Refreshes the cached file data so the watcher is set up from the
                            // file as it stands after the pull.
                            _lfi.Refresh();

                            _fsw = new()
                            {
                                Path = _lfi.DirectoryName,
                                EnableRaisingEvents = true,
                                IncludeSubdirectories = false,
                                NotifyFilter = NotifyFilters.LastWrite,
                                Filter = _lfi.Name
                            };
                            _fsw.Changed += AutoUpload;
                        }
                    }

                    _cts = null;
                    _isBusy = false;
                }
            },
            canExecute: p => !_isBusy && !_disposed
        );
        private ICommand _iPull;

        public ICommand IPush => _iPush ??= new UICommandSemiAsync
        (
            executeAsync: async p =>
            {
                if (!_isBusy && !_disposed)
                {
                    _isBusy = true;
                    // Marks a push as running so Dispose waits for it before cancelling.
                    _wPush.Reset();

                    using (_cts = new())
                    {
                        await _rfi.PushFromAsync(_lfi, TransferEventHandler, _cts.Token).ConfigureAwait(true);
                    }

                    _cts = null;
                    _wPush.Set();
                    _isBusy = false;
                }
            },
            canExecute: p => !_isBusy && !_disposed
        );
        private ICommand _iPush;

        private async void AutoUpload(object sender, FileSystemEventArgs e)
        {
            // Unhooked while waiting, so further Changed events from the same save do not start
            // parallel uploads.
            _fsw.Changed -= AutoUpload;

            int checksLeft = 5;
            bool inUse = true;

            await Task.Delay(2000).ConfigureAwait(true);

            // The loop makes at most five checks: checksLeft is tested at 5, 4, 3, 2 and 1, and at
            // 0 the short-circuit skips IsInUse. If the file stays locked, the total wait is 2 + 5
            // × 2.5 = 14.5 seconds.
            while (checksLeft-- > 0 && (inUse = _lfi.IsInUse()))
            {
                await Task.Delay(2500).ConfigureAwait(true);
            }

            // inUse is still true only if the file stayed locked through every check. In that case
            // this save is not uploaded.
            if (!inUse)
            {
                // The push goes through the command, so its _isBusy guard applies: if another
                // transfer is running, this save is not pushed.
                await ((UICommandSemiAsync)IPush).ExecuteAsync(null).ConfigureAwait(true);
            }

            // Rehooked to whatever watcher _fsw holds at this point, which a pull during the wait
            // may have replaced.
            _fsw.Changed += AutoUpload;
        }

        private void TaskbarProgress(object sender, PropertyChangedEventArgs e)
        {
            if
            (
                e.PropertyName == nameof(ITransferMessage.Progress)
            )
            {
                Progress = _msg.Progress;
                // Transfer progress runs from 0 to 100, while the taskbar takes 0 to 1; for
                // example, 40 becomes 0.4. The update runs on the taskbar item's dispatcher.
                TaskbarInfo.Dispatcher.Invoke(() => TaskbarInfo.ProgressValue = _msg.Progress / 100);
            }
        }

        private void TransferEventHandler(object sender, FileTransferEventArgs e)
        {
            // Cleared on every event; only the ending states below set it again, so the timestamp
            // shows just for finished transfers.
            Timestamp = null;
            Mode = e.Message.Mode;
            State = e.Message.State;

            // Any state other than Started and Error is treated as a normal end. Error gets its
            // own case so the taskbar shows a full bar in the error state.
            switch (e.Message.State)
            {
                case TransferState.Started:
                    _msg = e.Message;
                    TaskbarInfo.Dispatcher.Invoke(() => TaskbarInfo.ProgressState = TaskbarItemProgressState.Normal);
                    _msg.PropertyChanged += TaskbarProgress;
                    break;

                default:
                    Timestamp = e.Message.EndTime;
                    TaskbarInfo.Dispatcher.Invoke(() => TaskbarInfo.ProgressState = TaskbarItemProgressState.None);
                    // Unhooking relies on _msg having been set by this transfer's Started event.
                    _msg.PropertyChanged -= TaskbarProgress;
                    break;

                case TransferState.Error:
                    Timestamp = e.Message.EndTime;
                    TaskbarInfo.Dispatcher.Invoke
                    (
                        () =>
                        {
                            TaskbarInfo.ProgressValue = 1;
                            TaskbarInfo.ProgressState = TaskbarItemProgressState.Error;
                        }
                    );
                    _msg.PropertyChanged -= TaskbarProgress;
                    break;
            }
        }
    }
}
