using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Internal;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using SharedUI.XTools;

namespace AndroidCtrlUI.Explorer.Actions.Models
{
  /// <summary>
  /// Copying/Moving Task  
  /// </summary>
  public sealed class Copy : INotify, IDisposable
  {
    #region Private fields
    /// <summary>
    /// Paths collected from finished transfers for a media scan on the destination device; filled
    /// only when a destination device client exists.
    /// </summary>
    private readonly List<string> _toScanDest;
    /// <summary>
    /// Paths to scan on the source device, covering same-device copies and removed sources of
    /// moves.
    /// </summary>
    private readonly List<string> _toScanSrc;
    private readonly Task _copy;
    private readonly string _sender;
    private readonly string _receiver;
    private readonly string[] _data;

    private int _element;
    private bool _closed;
    private bool _disposed;
    private readonly CancellationTokenSource _cts;
    private bool _useMediaScanner;
    private string _destination;
    private IADBClient _sCache;
    private IADBClient _dCache;

    private ITransferMessage _currentElement;
    private ICommand _iCancel;
    private event EventHandler _onClose;
    #endregion Private fields

    /// <summary>
    /// Creates a new copy task with TransferEvent Action
    /// </summary>
    /// <param name="device">The <see cref="IDeviceInfo"/> of the device that should be used. (Source and destiny device)</param>
    /// <param name="sender">The sender: null, android or local. With null/android the receiver must be local. With local the receiver can also be android.</param>
    /// <param name="receiver">The receiver: android or local</param>
    /// <param name="destDirName">The destiny folder</param>
    /// <param name="data">An array of full paths to copy</param>
    /// <param name="moveElements">If the elements should moved (deleted on success)?</param>
    /// <param name="scanMedia">Should a media scan operation see this element?</param>
    /// <param name="onClose">This event occurs, when the work is complete.</param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    /// <exception cref="NullReferenceException"></exception>
    public Copy(IDeviceInfo device, string sender, string receiver, string destDirName, string[] data, bool moveElements, bool scanMedia, EventHandler onClose)
      : this(device, sender, null, receiver, destDirName, data, moveElements, scanMedia, onClose)
    {
    }

    /// <summary>
    /// Creates a new copy task with TransferEvent Action
    /// </summary>
    /// <param name="srcDevice">The <see cref="IDeviceInfo"/> of the device that should be used. (Source device)</param>
    /// <param name="sender">The sender: null, android or local. With null/android the receiver must be local. With local the receiver can also be android.</param>
    /// <param name="destDevice">The <see cref="IDeviceInfo"/> of the destiny device. (Destiny device, required if the receiver is android)</param>
    /// <param name="receiver">The receiver: android or local</param>
    /// <param name="destDirName">The destiny folder</param>
    /// <param name="data">An array of full paths to copy</param>
    /// <param name="moveElements">If the elements should moved (deleted on success)?</param>
    /// <param name="scanMedia">Should a media scan operation see this element?</param>
    /// <param name="onClose">This event occurs, when the work is complete.</param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    /// <exception cref="NullReferenceException"></exception>
    public Copy(IDeviceInfo srcDevice, string sender, IDeviceInfo destDevice, string receiver, string destDirName, string[] data, bool moveElements, bool scanMedia, EventHandler onClose)
    {
      // Argument checks run before any device client is created, so an invalid call leaves nothing
      // to release.
      if (srcDevice is null)
      {
        throw ExFactory.ArgumentNull(nameof(srcDevice), typeof(IDeviceInfo));
      }

      // Null or empty sender is accepted and later taken as the side the receiver is not.
      if (!string.IsNullOrEmpty(sender) && sender != "android" && sender != "local")
      {
        throw ExFactory.Argument(nameof(sender), $"The provided {typeof(string)} is not valid. Only null, android and local are allowed.");
      }

      // Only null is rejected here; an empty receiver falls through to the value check below and
      // fails there.
      _receiver = receiver ?? throw ExFactory.ArgumentNullOrEmpty(nameof(receiver), typeof(string));
      if (receiver != "android" && receiver != "local")
      {
        throw ExFactory.Argument(nameof(receiver), $"The provided {typeof(string)} is not valid. Only android and local are allowed.");
      }

      if (string.IsNullOrEmpty(destDirName))
      {
        throw ExFactory.ArgumentNullOrEmpty(nameof(destDirName), typeof(string));
      }

      _data = data ?? throw ExFactory.ArgumentNull(nameof(data), typeof(string[]));

      // The bridge is disposed at the end of this block, but the client it produced is kept for
      // the whole job.
      using (var srcBridge = ADBridge.CreateFrom(srcDevice))

      {
        if (srcBridge is null)
        {
          throw ExFactory.NullReference($"The provided {typeof(IDeviceInfo)} ({nameof(srcDevice)}) is from Fastboot and not valid for any ADB process.");
        }

        _sCache = srcBridge.Instance(srcDevice) ?? throw ExFactory.NullReferenceADBridgeNoClient();
      }

      // Without a destination device, android-to-android jobs stay on the source device and run as
      // local copies or moves there.
      if (destDevice is not null)
      {
        using var destBridge = ADBridge.CreateFrom(destDevice);
        if (destBridge is null)
        {
          throw ExFactory.NullReference($"The provided {typeof(IDeviceInfo)} ({nameof(destDevice)}) is from Fastboot and not valid for any ADB process.");
        }

        _dCache = destBridge.Instance(destDevice) ?? throw ExFactory.NullReferenceADBridgeNoClient();
      }

      _closed = false;
      _cts = new CancellationTokenSource();
      _onClose = onClose;

      ElementList = new ObservableCollection<ITransferMessage>();
      Elements = data.Length;
      _toScanDest = new List<string>();
      _toScanSrc = new List<string>();

      _destination = destDirName;
      IsMoving = moveElements;
      _useMediaScanner = scanMedia;

      // Any sender other than "local" or empty is "android", since the constructor already
      // rejected other values. A null or empty sender is the other side of the receiver: "android"
      // for a local receiver, as documented, and "local" for files dropped from the computer.
      _sender = sender is "local" || (string.IsNullOrEmpty(sender) && _receiver == "android") ? "local" : "android";
      IsAndroid = _receiver == "android";
      Sender = Helper.GetString("explorer_copy_", _sender);
      Receiver = Helper.GetString("explorer_copy_", _receiver);

      // The work starts from the constructor, so every field the job reads must be assigned before
      // this line.
      _copy = DoCopy();
    }

    /// <summary>
    /// Cancels a running job and waits at most 2.5 seconds for it, so disposing never blocks longer
    /// than that.
    /// </summary>
    public void Dispose()
    {
      if (!_disposed)
      {
        // When _closed is already set, the job finished on its own and disposed the token source
        // itself, so it is not touched again.
        if (!_closed && _cts is not null)
        {
          _closed = true;
          if (!_copy.IsCompleted && !_copy.IsFaulted && !_cts.IsCancellationRequested)
          {
            _cts.Cancel();
            // WaitAny only waits, so a job that ends cancelled or faulted meanwhile does not throw
            // out of Dispose.
            Task.WaitAny(new[] { _copy }, 2500);
          }
          _cts.Dispose();
        }

        _sCache = null;
        _dCache = null;
        _onClose = null;
        _toScanDest.Clear();
        _toScanSrc.Clear();
        ElementList.Clear();
        _disposed = true;
      }
      // Suppression runs even on repeated calls; there is no finalizer, so it has no other effect.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Gets the current file, folder, etc., that is being copied/moved.
    /// </summary>
    public int Element
    {
      get => _element;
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
    /// The number of files, folders, etc., to copy/move.
    /// </summary>
    public int Elements { get; }

    /// <summary>
    /// Gets the <see cref="ITransferMessage"/> that is currently being processed.
    /// </summary>
    public ITransferMessage CurrentElement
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
    /// Gets a <see cref="ObservableCollection{ITransferMessage}"/> with the log entries.
    /// </summary>
    public ObservableCollection<ITransferMessage> ElementList { get; }

    /// <summary>
    /// Gets or sets a value indicating whether the media scanner is to be run after copying/moving.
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

    /// <summary>
    /// Gets the descriptions of the recipient.
    /// </summary>
    public string Receiver { get; }

    /// <summary>
    /// Gets the descriptions of the sender.
    /// </summary>
    public string Sender { get; }

    /// <summary>
    /// Gets a value indicating if the destination is on an Android device.
    /// </summary>
    public bool IsAndroid { get; }

    /// <summary>
    /// Gets a value indicating whether the elements are to be moved or copied.
    /// </summary>
    public bool IsMoving { get; }

    /// <summary>
    /// Runs in the background with ConfigureAwait(false); UI-bound collections are changed only
    /// through the dispatcher in the transfer handler.
    /// </summary>
    private async Task DoCopy()
    {
      int i = 0;
      try
      {
        // Local-to-local is not handled: a "local" receiver with a "local" sender copies nothing and
        // goes straight to the scan and close steps.
        if (_receiver == "android")
        {
          if (_sender == "android")
          {

            foreach (string path in _data)
            {
              if (_cts.IsCancellationRequested)
              {
                break;
              }
              if (string.IsNullOrEmpty(path))
              {
                continue;
              }

              // Element is one-based, as in Delete and Tar: the first item reports 1.
              Element = ++i;

              ADirectoryInfo di = _sCache.Device.IO.DirectoryInfo(path);
              if (di.Exists)
              {

                if (_dCache is not null)
                {
                  // With a move, the source is deleted only when the cross-device copy reports
                  // success.
                  if (await di.CopyToAsync(_dCache, _dCache.Device.IO.DirectoryInfo(UPath.Combine(_destination, di.Name)), TransferEventHandler, _cts.Token).ConfigureAwait(false) && IsMoving)
                  {
                    await di.DeleteAsync().ConfigureAwait(false);
                  }
                }
                else
                {
                  // Skips an item whose target would be its own path, so copying or moving into the
                  // same folder does nothing.
                  if (path != UPath.Combine(_destination, di.Name, UPath.DirectorySeparator))
                  {
                    if (IsMoving)
                    {
                      await di.MoveToAsync(UPath.Combine(_destination, di.Name, UPath.DirectorySeparator), TransferEventHandler, _cts.Token).ConfigureAwait(false);
                    }
                    else
                    {
                      await di.CopyToAsync(UPath.Combine(_destination, di.Name, UPath.DirectorySeparator), TransferEventHandler, _cts.Token).ConfigureAwait(false);
                    }
                  }
                }
              }
              else
              {
                AFileInfo fi = _sCache.Device.IO.FileInfo(path);
                if (fi.Exists)
                {

                  if (_dCache is not null)
                  {
                    if (await fi.CopyToAsync(_dCache, _dCache.Device.IO.FileInfo(UPath.Combine(_destination, fi.Name)), TransferEventHandler, _cts.Token).ConfigureAwait(false) && IsMoving)
                    {
                      await fi.DeleteAsync().ConfigureAwait(false);
                    }
                  }
                  else
                  {
                    if (path != UPath.Combine(_destination, fi.Name))
                    {
                      if (IsMoving)
                      {
                        await fi.MoveToAsync(UPath.Combine(_destination, fi.Name), TransferEventHandler, _cts.Token).ConfigureAwait(false);
                      }
                      else
                      {
                        await fi.CopyToAsync(UPath.Combine(_destination, fi.Name), TransferEventHandler, _cts.Token).ConfigureAwait(false);
                      }
                    }
                  }

                }
              }

            }
          }
          else
          {
            foreach (string path in _data)
            {
              if (_cts.IsCancellationRequested)
              {
                break;
              }
              if (string.IsNullOrEmpty(path))
              {
                continue;
              }

              Element = ++i;

              // Each local path is tried as a folder first and then as a file; a path that is
              // neither is skipped without a log entry. Items go to the destination device when
              // one is given, else to the source device.
              DirectoryInfo di = new(path);
              if (di.Exists)
              {
                if (await (_dCache ?? _sCache).Device.IO.DirectoryInfo(UPath.Combine(_destination, di.Name)).PushFromAsync(di, TransferEventHandler, _cts.Token).ConfigureAwait(false) && IsMoving)
                {
                  di.Delete();
                }
              }
              else
              {
                FileInfo fi = new(path);
                if (fi.Exists)
                {
                  if (await (_dCache ?? _sCache).Device.IO.FileInfo(UPath.Combine(_destination, fi.Name)).PushFromAsync(fi, TransferEventHandler, _cts.Token).ConfigureAwait(false) && IsMoving)
                  {
                    fi.Delete();
                  }
                }
              }

            }
          }
        }
        else if (_receiver == "local")
        {
          // A destination that names an existing file is reduced to its folder, so pulled items land
          // next to it.
          if (File.Exists(_destination))
          {
            _destination = Path.GetDirectoryName(_destination);
          }

          if (_sender == "android")
          {
            foreach (string path in _data)
            {
              if (_cts.IsCancellationRequested)
              {
                break;
              }
              if (string.IsNullOrEmpty(path))
              {
                continue;
              }

              Element = ++i;

              ADirectoryInfo di = _sCache.Device.IO.DirectoryInfo(path);
              if (di.Exists)
              {
                // The free-path helper picks the local target, and the name is normalised before use
                // as a Windows path.
                if (await di.PullToAsync(new DirectoryInfo(Helper.CheckFreeLocalPath(Path.Combine(_destination, UPath.NormalizePath(di.Name)))), TransferEventHandler, _cts.Token).ConfigureAwait(false) && IsMoving)
                {
                  await di.DeleteAsync().ConfigureAwait(false);
                }
              }
              else
              {
                AFileInfo fi = _sCache.Device.IO.FileInfo(path);
                if (fi.Exists)
                {
                  if (await fi.PullToAsync(new FileInfo(Helper.CheckFreeLocalPath(Path.Combine(_destination, UPath.NormalizePath(fi.Name)))), TransferEventHandler, _cts.Token).ConfigureAwait(false) && IsMoving)
                  {
                    await fi.DeleteAsync().ConfigureAwait(false);
                  }
                }
              }

            }
          }
        }

        if (UseMediaScanner)
        {
          // CurrentElement must be non-null because the scan message reuses its transfer mode; if no
          // transfer started, the scan is skipped.
          if ((_toScanDest.Count > 0 || _toScanSrc.Count > 0) && CurrentElement is not null)
          {
            TransferMessage scanMessage = new(CurrentElement.Mode, null, Helper.GetString("explorer_mediascanner_run"), null, TransferState.OperationStart, -1, 0);
            CurrentElement = scanMessage;
            if (_dCache is not null && _toScanDest.Count > 0)
            {
              // Scan progress is shown in two halves: 50 after the destination device scan, then the
              // end state after the source scan.
              await _dCache.Device.IO.MediaScanner.ScanFileAsync(_toScanDest, MediaScanMode.MediaStoreOnly, _cts.Token).ConfigureAwait(false);
            }
            scanMessage.SetProgress(50);
            if (_toScanSrc.Count > 0)
            {
              await _sCache.Device.IO.MediaScanner.ScanFileAsync(_toScanSrc, MediaScanMode.MediaStoreOnly, _cts.Token).ConfigureAwait(false);
            }
            scanMessage.UpdateState(TransferState.OperationEnd);
          }
        }
      }
      finally
      {
        // The close step runs also when the job throws or is cancelled during the scan, so the
        // window still closes.
        // _closed is set before the 2.5-second pause so a Dispose during that pause does not dispose
        // the token source again.
        if (!_closed)
        {
          _closed = true;
          await Task.Delay(2500).ConfigureAwait(false);
          _onClose?.Invoke(this, EventArgs.Empty);
          _cts.Dispose();
        }
      }
    }

    /// <summary>
    /// Called from transfer callbacks; only OperationStart messages reach the UI, and through the
    /// dispatcher, because ElementList is bound to the view.
    /// </summary>
    private void TransferEventHandler(object sender, FileTransferEventArgs e)
    {

      if (e.Message.State == TransferState.OperationStart)
      {
        Application.Current?.Dispatcher.Invoke(() =>
        {
          CurrentElement = e.Message;
          ElementList.Add(e.Message);
        });
      }
      else if (UseMediaScanner && e.Message.State == TransferState.OperationEnd)
      {
        if (_receiver == "android")
        {
          if (_dCache is not null)
          {
            _toScanDest.Add(e.Message.DestPath);
            if (IsMoving && _sender == "android")
            {
              _toScanSrc.Add(e.Message.SrcPath);
            }
          }
          else
          {
            // Without a destination device the copy stays on the source device, so the new path
            // goes to the source scan list.
            _toScanSrc.Add(e.Message.DestPath);
            if (IsMoving && _sender == "android")
            {
              _toScanSrc.Add(e.Message.SrcPath);
            }
          }

        }
        else if (_receiver == "local" && IsMoving)
        {
          // A pull to the computer only changes the device when the source is removed, so only
          // moves queue a scan.
          _toScanSrc.Add(e.Message.SrcPath);
        }
      }
    }

    /// <summary>
    /// Gets an <see cref="ICommand"/> that can cancel the work.
    /// </summary>
    public ICommand ICancel => _iCancel ??= new UICommand(p =>
    {
      // The token source can already be disposed after the job ends; the command's CanExecute uses
      // _closed to stop further use.
      if (!_cts?.IsCancellationRequested ?? false)
      {
        _cts.Cancel(false);
      }
    },
    p => !_closed && !(_cts?.IsCancellationRequested ?? true));
  }
}
