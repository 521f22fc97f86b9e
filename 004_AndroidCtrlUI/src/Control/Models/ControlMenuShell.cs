using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Shell;
using SharedUI.XTools;

namespace AndroidCtrlUI.Control.Models
{
  /// <summary>
  /// View model for the shell menu: tracks one device, owns an ADB bridge bound to it and opens a
  /// shell on it.
  /// </summary>
  public sealed class ControlMenuShell : INotify, IDisposable
  {
    #region Constructors

    public ControlMenuShell(bool actOnDllSelection, IDeviceInfo device = null)
    {
      lock (syncDevice)
      {
        _device = device;
        _actOnDllSelection = actOnDllSelection;
        _bridge = ADBridge.CreateFrom(_device, BridgeMode.Current);

        if (_actOnDllSelection)
        {
          _bridge.Removed += Removed;
          _bridge.Selected += Selected;
        }
      }
    }

    #endregion

    //--------------------------------------------------------------------------------

    #region Dispose

    public void Dispose()
    {
      if (!_disposed)
      {
        _bridge?.Dispose();
        _cache = null;
        _disposed = true;
      }

      GC.SuppressFinalize(this);
    }

    private bool _disposed;

    #endregion

    //--------------------------------------------------------------------------------

    #region Proprietà

    private bool _actOnDllSelection;

    public IDeviceInfo Device
    {
      get
      {
        lock (syncDevice)
          return _device;
      }
      set
      {
        // While selection is driven by the library, outside assignments are ignored silently.
        if (!_actOnDllSelection)
        {
          lock (syncDevice)
          {
            if (_device != value)
            {
              // The cached client belongs to the previous device.
              _cache = null;
              _device = value;
              _bridge.Switch(_device);
              OnPropertyChanged("Device");
            }
          }
        }
      }
    }

    public ShellWindow WindowShell
    {
      // The default handler opens a new window on each invocation; assign a different handler to
      // change how the window is shown.
      get => _shellWindowHandler ?? (_shellWindowHandler = new ShellWindow((device) => { new Shell.Windows.DefaultWindow(device).Show(); }));
      set
      {
        if (_shellWindowHandler != value)
          _shellWindowHandler = value;
      }
    }

    #endregion

    //--------------------------------------------------------------------------------

    #region Metodi

    public void UpdateDevice(IDeviceInfo device)
    {
      if ((Device != null) && (device != null))
      {
        lock (syncUpdate)
        {
          // Outer lock plus the same lock inside the task serialises queued updates in start
          // order.
          _ = Task.Factory.StartNew(() =>
          {
            lock (syncUpdate)
            {
              lock (syncDevice)
              {
                // Updates are applied only while the serial still matches, dropping stale info
                // after a switch.
                if (_device?.Serial == device?.Serial)
                {
                  _cache = null;
                  _device = device;
                  _bridge.Switch(_device);
                  OnPropertyChanged("Device");
                }
              }
            }
          }, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
        }
      }
    }

    #endregion

    //--------------------------------------------------------------------------------

    #region Sync

    private readonly object syncDevice = new object();
    private readonly object syncUpdate = new object();

    #endregion

    //--------------------------------------------------------------------------------

    #region Privati

    private IADBClient Cache
    {
      get
      {
        // Lazily built per device and guarded by syncDevice so concurrent readers share one client
        // instance.
        lock (syncDevice)
        {
          if ((_cache == null) && (_device != null))
            _cache = _bridge.Instance(_device);
          return _cache;
        }
      }
    }

    private IADBClient _cache;
    private IDeviceInfo _device;
    private ShellWindow _shellWindowHandler;
    private readonly ADBridge _bridge;

    private void Removed(object sender, DeviceRemovedEventArgs e)
    {
      if (Device?.Serial == e.ID)
      {
        lock (syncDevice)
        {
          _cache = null;
          _device = null;
          OnPropertyChanged("Device");
        }
      }
    }

    private void Selected(object sender, DeviceSelectedEventArgs e)
    {
      if (Device?.Serial != e.ID)
      {
        lock (syncDevice)
        {
          _cache = null;
          _device = ADBridge.FindDevice(e.ID);
          _bridge.Switch(_device);
          OnPropertyChanged("Device");
        }
      }
      else
        UpdateDevice(ADBridge.FindDevice(e.ID));
    }

    #endregion

    //--------------------------------------------------------------------------------

    #region ICommand

    public ICommand IOpenShell
    {
      get
      {
        return _iOpenShell ?? (_iOpenShell = new UICommand(p =>
        {
          // Touching Cache also creates the ADB client for the device before the window opens.
          if ((Cache != null) && (Device != null))
            WindowShell.Invoke(Device);
        }, p => (Device != null) && ((Device.State == DeviceState.Online) || (Device.State == DeviceState.Recovery))));
      }
    }

    private ICommand _iOpenShell;

    #endregion
  }
}
