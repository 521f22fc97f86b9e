using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Internal;
using SharedUI.XTools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace AndroidCtrlUI.Explorer.Actions.Models
{
  /// <summary>
  /// Delete Task
  /// </summary>
  public sealed class Delete : INotify, IDisposable
  {
    #region Private fields
    private readonly Task _delete;
    private readonly IList<string> _toDelete;

    private int _element;
    private bool _closed;
    private bool _disposed;
    private readonly CancellationTokenSource _cts;
    private bool _useMediaScanner;
    private string _currentElement;
    private IADBClient _cache;

    private ICommand _iCancel;
    private event EventHandler _onClose;
    #endregion Private fields

    /// <summary>
    /// Creates a new delete task with TransferEvent Action
    /// </summary>
    /// <param name="device">The <see cref="IDeviceInfo"/> of the device that should be used. (Source and destiny device)</param>
    /// <param name="todelete">File or folder paths which are to be deleted from the android device.</param>
    /// <param name="scanMedia">Should a media scan operation see this element?</param>
    /// <param name="onClose">This event occurs, when the work is complete.</param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    /// <exception cref="NullReferenceException"></exception>
    public Delete(IDeviceInfo device, IList<string> todelete, bool scanMedia, EventHandler onClose = null)
    {
      if (device is null)
      {
        throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo));
      }

      // An empty list is rejected because the job would have nothing to show and would close at
      // once.
      if (todelete is null || todelete.Count == 0)
      {
        throw ExFactory.ArgumentNullOrEmpty(nameof(todelete), typeof(IList<string>));
      }

      // The bridge is released after this block; only the client obtained from it is kept for the
      // job.
      using (var bridge = ADBridge.CreateFrom(device))
      {
        if (bridge is null)
        {
          throw ExFactory.NullReference($"The provided {typeof(IDeviceInfo)} ({nameof(device)}) is from Fastboot and not valid for any ADB process.");
        }

        _cache = bridge.Instance(device) ?? throw ExFactory.NullReferenceADBridgeNoClient();
      }

      _closed = false;
      _cts = new CancellationTokenSource();
      _onClose = onClose;
      _toDelete = todelete;
      ElementList = new ObservableCollection<ITransferMessage>();
      Elements = _toDelete.Count;
      _useMediaScanner = scanMedia;
      // Deletion starts from the constructor, so all fields it reads must be set before this line.
      _delete = DoDelete();
    }

    /// <summary>
    /// Cancels a running deletion and waits at most 2.5 seconds for it to stop.
    /// </summary>
    public void Dispose()
    {
      if (!_disposed)
      {
        // If _closed is already set, DoDelete has disposed the token source, so it is left alone.
        if (!_closed && _cts is not null)
        {
          _closed = true;
          if (!_delete.IsCompleted && !_delete.IsFaulted && !_cts.IsCancellationRequested)
          {
            _cts.Cancel(false);
            // WaitAny only waits, so a deletion that ends cancelled or faulted meanwhile does not
            // throw out of Dispose.
            Task.WaitAny(new[] { _delete }, 2500);
          }

          _cts.Dispose();
        }
        _cache = null;
        _onClose = null;
        _disposed = true;
      }
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Gets the current file, folder, etc., that is being deleted.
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
    /// The number of files, folders, etc., to delete.
    /// </summary>
    public int Elements { get; }

    /// <summary>
    /// Gets the path or status text that is currently being processed.
    /// </summary>
    public string CurrentElement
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
    /// Gets or sets a value indicating whether the media scanner is to be run after deleting.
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
    /// Items already deleted are not restored on cancel; the loop only stops before the next item.
    /// </summary>
    private async Task DoDelete()
    {
      int i = 0;
      List<string> toScan = new();
      try
      {
        foreach (string item in _toDelete)
        {
          if (_cts.IsCancellationRequested)
          {
            break;
          }

          // Element is one-based here: the first item reports 1.
          Element = ++i;
          CurrentElement = item;

          ADirectoryInfo di = _cache.Device.IO.DirectoryInfo(item);
          if (di.Exists)
          {

            // Folder contents are listed before deletion, because once deleted they can no longer be
            // enumerated for the scan.
            if (UseMediaScanner)
            {
              // A folder whose cached type is not a media file (or that has no cache entry) is walked
              // on a worker thread to collect the scan paths inside it.
              if (di.GetCache()?.ID != FileType.MediaFile)
              {
                CurrentElement = Helper.GetString("explorer_mediascanner_collect");
                await Task.Run(() => _cache.Device.IO.MediaScanner.CreateScanList(item, toScan, MediaScanMode.MediaStoreOnly, _cts.Token)).ConfigureAwait(false);
              }
              else
              {
                toScan.Add(di.FullName);
              }
            }

            await di.DeleteAsync(false, (s, e) =>
            {
              if (e.Message.State == TransferState.OperationStart)
              {
                Application.Current?.Dispatcher.Invoke(() => ElementList.Add(e.Message));
              }
            }).ConfigureAwait(false);
          }
          else
          {
            AFileInfo fi = _cache.Device.IO.FileInfo(item);
            if (fi.Exists)
            {
              // For files, the scan path is taken from the end message, so only files reported as
              // deleted are scanned.
              await fi.DeleteAsync(false, (s, e) =>
              {
                if (e.Message.State == TransferState.OperationStart)
                {
                  Application.Current?.Dispatcher.Invoke(() => ElementList.Add(e.Message));
                }
                else if (UseMediaScanner && e.Message.State == TransferState.OperationEnd)
                {
                  toScan.Add(e.Message.SrcPath);
                }
              }).ConfigureAwait(false);
            }
          }

        }
        // The scan runs even after a cancel, with the token already cancelled, so the scan call
        // decides whether it stops.
        if (UseMediaScanner && toScan.Count > 0)
        {
          CurrentElement = Helper.GetString("explorer_mediascanner_run");
          await _cache.Device.IO.MediaScanner.ScanFileAsync(toScan, MediaScanMode.MediaStoreOnly, _cts.Token).ConfigureAwait(false);
        }
      }
      finally
      {
        // The close step runs also when a deletion throws or the scan is cancelled, so the window
        // still closes.
        // _closed is set before the pause so a Dispose during the 2.5-second wait does not dispose
        // the token source twice.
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
    /// Gets an <see cref="ICommand"/> that can cancel this work.
    /// </summary>
    public ICommand ICancel => _iCancel ??= new UICommand(p =>
    {
      if (!_cts?.IsCancellationRequested ?? false)
      {
        _cts.Cancel(false);
      }
    },
    p => !_closed && !(_cts?.IsCancellationRequested ?? true));
  }
}
