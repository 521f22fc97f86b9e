/*
 * Runs a batch of tar create or extract jobs on an Android device through the BusyBox tar helper
 * of one cached ADB client, and reports progress to the UI. The constructor checks its input,
 * caches the client and starts one background task at once. That task walks the item list in
 * order, updates Element and CurrentElement, and adds one transfer message per item to ElementList
 * on the UI dispatcher. The _closed flag and the token source are shared by the task's final
 * block, Dispose and ICancel, and decide which of them raises the close event and disposes the
 * token source.
 */
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.BusyBox;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Internal;
using SharedUI.ComponentModel;
using SharedUI.Explorer;
using SharedUI.XTools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace AndroidCtrlUI.Explorer.Actions.Models
{
    /// <summary>
    /// Model that implements the helper used in tar
    /// </summary>
    public sealed class Tar : INotify, IDisposable
    {
        #region Fields
        /// <summary>
        /// Checked before each item and passed into every tar call. ICancel or Dispose cancels it,
        /// and it is disposed by whichever of the task's final block or Dispose finds _closed still
        /// false.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Becomes true as soon as the close sequence starts, whether from the task's final block
        /// or from Dispose; ICancel is disabled from then on.
        /// </summary>
        private bool _closed;
        private bool _disposed;
        private bool _useMediaScanner;
        private int _element;
        private int _elements;
        private string? _currentElement;
        /// <summary>
        /// The ADB client taken from a bridge that is disposed when the constructor ends; Dispose
        /// clears it.
        /// </summary>
        private IADBClient? _cache;
        private readonly IList<TarItem> _tarElements;
        /// <summary>
        /// The running background task; DoCreateTar or DoExtractTar assign it as the last step of
        /// construction, so Dispose expects it to be set.
        /// </summary>
        private Task? _tar;
        private event EventHandler? _onClose;
        private ICommand? _iCancel;
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="device">The device to use</param>
        /// <param name="elements">The elements to tar/untar</param>
        /// <param name="create">Create or extract?</param>
        /// <param name="scanMedia">If true then every actions is done with media scanner</param>
        /// <param name="onClose">The event handler for the close event</param>
        public Tar(IDeviceInfo device, IList<TarItem> elements, bool create, bool scanMedia, EventHandler? onClose = null)
        {
            if (device is null) { throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo)); }
            // An empty list is rejected as well as a null one, so every run has at least one item
            // and Elements is at least 1.
            if (elements is null || elements.Count == 0) { throw ExFactory.ArgumentNullOrEmpty(nameof(elements), typeof(IList<TarItem>)); }
            // Cache device
            using ADBridge? bridge = ADBridge.CreateFrom(device);
            // A null bridge means the device cannot serve any ADB process, as the message states.
            if (bridge is null) { throw ExFactory.NullReference($"The provided {typeof(IDeviceInfo)} ({nameof(device)}) is from Fastboot and not valid for any ADB process."); }
            // Instance returns the ADB client for the device; a null client throws here, before
            // any task is started.
            _cache = bridge.Instance(device) ?? throw ExFactory.NullReferenceADBridgeNoClient();
            // State
            _closed = false;
            // On close event
            _onClose = onClose;
            // Set elements and count
            _tarElements = elements;
            // The total is taken once from the list count; items added to the list later are
            // walked but not counted here.
            _elements = _tarElements.Count;
            // Use the media scanner
            _useMediaScanner = scanMedia;
            // Extract or create tar?
            if (create)
            {
                // Work starts inside the constructor, so the constructor returns while items are
                // still being processed.
                DoCreateTar();
                return;
            }
            DoExtractTar();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Dispose the current instance
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                // Skipped when the task has already started its own close, which avoids a second
                // close and a second disposal of the token source.
                if (!_closed && _cts != null)
                {
                    // Setting the flag before waiting means the task's final block, when it runs,
                    // skips the delayed close event and the token-source disposal.
                    _closed = true;
                    // Only a task that is still running is cancelled, and Dispose waits at most
                    // 2.5 seconds for it to stop.
                    if (!_tar!.IsCompleted && !_tar.IsFaulted && !_cts.IsCancellationRequested)
                    {
                        _cts.Cancel(false);
                        // WaitAny only waits, so a task that ends faulted meanwhile does not throw
                        // out of Dispose.
                        Task.WaitAny(new[] { _tar }, TimeSpan.FromMilliseconds(2500));
                    }
                    _cts.Dispose();
                }
                // Dropping the handler means a close event can no longer reach the owner after
                // disposal.
                _cache = null;
                _onClose = null;
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Properties
        /// <summary>
        /// The current element of the tar/extract
        /// </summary>
        public int Element
        {
            get => _element;
            // The setter is called from the background task, so change notifications are raised
            // off the UI thread.
            private set
            {
                if (_element != value)
                {
                    _element = value;
                    OnPropertyChanged(nameof(Element));
                }
            }
        }
        /// <summary>
        /// The total amount of elements to be done
        /// </summary>
        public int Elements
        {
            get => _elements;
            private set
            {
                if (_elements != value)
                {
                    _elements = value;
                    OnPropertyChanged(nameof(Elements));
                }
            }
        }
        /// <summary>
        /// The current element to be tar/untar
        /// </summary>
        public string? CurrentElement
        {
            get => _currentElement;
            private set
            {
                if (_currentElement != value)
                {
                    _currentElement = value;
                    OnPropertyChanged(nameof(CurrentElement));
                }
            }
        }
        /// <summary>
        /// List of messages with already processed elements
        /// </summary>
        public ObservableCollection<ITransferMessage> ElementList { get; } = new ObservableCollection<ITransferMessage>();
        /// <summary>
        /// If true scan tars with <see cref="MediaScanner"/>
        /// </summary>
        public bool UseMediaScanner
        {
            get => _useMediaScanner;
            set
            {
                if (_useMediaScanner != value)
                {
                    _useMediaScanner = value;
                    OnPropertyChanged(nameof(UseMediaScanner));
                }
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// Starts the create task and stores it in _tar; each item becomes one archive next to its
        /// path, using the item's own compression.
        /// </summary>
        private void DoCreateTar()
        {
            _tar = Task.Run(async () =>
            {
                // A 1-based counter copied into Element; for three items, Element goes 1, 2, 3.
                int element = 0;
                bool result;
                TransferMessage msg;
                try
                {
                    foreach (TarItem tarElement in _tarElements)
                    {
                        // Cancellation is checked only between items; a tar call that is already
                        // running gets the token itself.
                        if (_cts.IsCancellationRequested) { break; }
                        element++;
                        Element = element;
                        CurrentElement = tarElement.Path;

                        result = false;
                        // With no Elements the whole path is archived: file, config file, pipe and
                        // socket use CreateFromFile, while directory and other use
                        // CreateFromDirectory. Any other type leaves result false and is reported
                        // as Failure. With Elements set, only a directory gets
                        // CreateFromDirectoryList, and any other type also fails.
                        if (tarElement.Elements is null)
                        {
                            if (tarElement.Type == ElementType.file || tarElement.Type == ElementType.configFile || tarElement.Type == ElementType.pipe || tarElement.Type == ElementType.socket)
                            {
                                // It's only one file, not a dir
                                result = _cache!.Device!.BusyBox!.Tar!.CreateFromFile(tarElement.Path, tarElement.Compression, _cts.Token);
                            }
                            else if (tarElement.Type == ElementType.directory || tarElement.Type == ElementType.other)
                            {
                                // It's a folder (other could also be a folder but reporting wrong)
                                result = _cache!.Device!.BusyBox!.Tar!.CreateFromDirectory(tarElement.Path, tarElement.Compression, _cts.Token);
                            }
                        }
                        else if (tarElement.Type == ElementType.directory)
                        {
                            // One or more entries of the directory
                            result = _cache!.Device!.BusyBox!.Tar!.CreateFromDirectoryList(tarElement.Path, tarElement.Elements, tarElement.Compression, _cts.Token);
                        }
                        // Records the item's path and whether its tar call returned true.
                        msg = new TransferMessage(TransferMode.tar, _cache!.ID!, tarElement.Path, null, result ? TransferState.Success : TransferState.Failure, -1, 0);
                        // ElementList is bound to the UI, so the add is marshalled to the
                        // dispatcher thread; with no current Application the message is built but
                        // never listed.
                        Application.Current?.Dispatcher.Invoke(new Action(() => { ElementList.Add(msg); }));
                        // UseMediaScanner is read for each item, so changing it during a run
                        // affects only the items that follow.
                        if (UseMediaScanner) { _cache.Device.IO!.MediaScanner!.ScanObject(msg, MediaScanMode.create); }
                    }
                }
                finally
                {
                    // The close step runs also when an item throws, so the window still closes.
                    // The _closed flag keeps this block and Dispose from both closing and disposing
                    // the token source.
                    if (!_closed)
                    {
                        _closed = true;
                        // The close event comes 2.5 seconds after the last item, or after
                        // cancellation or an exception, and the token source is disposed after
                        // that.
                        await Task.Delay(2500).ConfigureAwait(false);
                        _onClose?.Invoke(this, EventArgs.Empty);
                        _cts.Dispose();
                    }
                }
            });
        }
        /// <summary>
        /// Starts the extract task and stores it in _tar; the compression is chosen from the path,
        /// not from the item's Compression.
        /// </summary>
        private void DoExtractTar()
        {
            _tar = Task.Run(async () =>
            {
                int element = 0;
                bool result;
                TransferMessage msg;
                try
                {
                    foreach (TarItem tarElement in _tarElements)
                    {
                        if (_cts.IsCancellationRequested) { break; }
                        element++;
                        Element = element;
                        CurrentElement = tarElement.Path;

                        result = false;
                        // The order matters: the unanchored pattern \.tar also matches inside
                        // "x.tar.gz", so the compressed suffixes are tested first. For example,
                        // "a.tar.xz" fails bz2, gz and lz and then matches xz. A path with no
                        // ".tar" anywhere leaves result false and is reported as Failure.
                        if (Regex.IsMatch(tarElement.Path, @"\.tar\.bz2"))
                        {
                            result = _cache!.Device!.BusyBox!.Tar!.Extract(tarElement.Path, CompressionTar.bz2, _cts.Token);
                        } 
                        else if (Regex.IsMatch(tarElement.Path, @"\.tar\.gz"))
                        {
                            result = _cache!.Device!.BusyBox!.Tar!.Extract(tarElement.Path, CompressionTar.gzip, _cts.Token);
                        }
                        else if (Regex.IsMatch(tarElement.Path, @"\.tar\.lz"))
                        {
                            result = _cache!.Device!.BusyBox!.Tar!.Extract(tarElement.Path, CompressionTar.lzip, _cts.Token);
                        }
                        else if (Regex.IsMatch(tarElement.Path, @"\.tar\.xz"))
                        {
                            result = _cache!.Device!.BusyBox!.Tar!.Extract(tarElement.Path, CompressionTar.xz, _cts.Token);
                        }
                        else if (Regex.IsMatch(tarElement.Path, @"\.tar"))
                        {
                            result = _cache!.Device!.BusyBox!.Tar!.Extract(tarElement.Path, CompressionTar.none, _cts.Token);
                        }
                        // Extracted items are only listed; unlike created archives, they are never
                        // passed to the media scanner.
                        msg = new TransferMessage(TransferMode.extract, _cache!.ID!, tarElement.Path, null, result ? TransferState.Success : TransferState.Failure, -1, 0);
                        Application.Current?.Dispatcher.Invoke(new Action(() => { ElementList.Add(msg); }));
                    }
                }
                finally
                {
                    // The close step runs also when an item throws, so the window still closes.
                    if (!_closed)
                    {
                        _closed = true;
                        await Task.Delay(2500).ConfigureAwait(false);
                        _onClose?.Invoke(this, EventArgs.Empty);
                        _cts.Dispose();
                    }
                }
            });
        }
        #endregion

        #region UICommands
        /// <summary>
        /// Cancel command that break the copy
        /// </summary>
        public ICommand ICancel
        { get => _iCancel ?? (_iCancel = new UICommand(p => { if (!_cts?.IsCancellationRequested ?? true) { _cts!.Cancel(false); } }, p => !_closed && !(_cts?.IsCancellationRequested ?? true))); }
        #endregion
    }
}
