using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.Fastboot;
using AndroidCtrl.Internal;
using AndroidCtrl.Tools;
using SharedUI.XTools;

namespace AndroidCtrlUI.Control.Models
{
  /// <summary>
  /// View model for the Fastboot menu: deploys fastboot and starts, stops and scans the fastboot
  /// device monitor. Fastboot is static, so there is no bridge to own.
  /// </summary>
  public sealed class ControlMenuFastboot : INotify, IDisposable
  {
    #region Constructors

    public ControlMenuFastboot()
      : this(false)
    { }

    /// <summary>
    /// When actOnDllSelection is true, the device follows the Fastboot selection events instead of
    /// the Device setter.
    /// </summary>
    public ControlMenuFastboot(bool actOnDllSelection, IDeviceInfo device = null)
    {
      lock (syncDevice)
      {
        _device = device;
        _actOnDllSelection = actOnDllSelection;

        if (_actOnDllSelection)
        {
          // Fastboot events are static, so these subscriptions keep this instance reachable until
          // Dispose removes them.
          Fastboot.Removed += Removed;
          Fastboot.Selected += Selected;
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
        if (_actOnDllSelection)
        {
          Fastboot.Removed -= Removed;
          Fastboot.Selected -= Selected;
        }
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
              _device = value;
              OnPropertyChanged("Device");
            }
          }
        }
      }
    }

    public bool IsMonitorStarted
    {
      get { return Fastboot.Monitor.IsStarted; }
    }

    public bool UseDeploy
    {
      get { return _useDeploy; }
      set
      {
        if (_useDeploy != value)
        {
          _useDeploy = value;
          OnPropertyChanged("UseDeploy");
        }
      }
    }
    private bool _useDeploy;

    public bool UseForceStop
    {
      get { return _useForceStop; }
      set
      {
        if (_useForceStop != value)
        {
          _useForceStop = value;
          OnPropertyChanged("UseForceStop");
        }
      }
    }
    private bool _useForceStop;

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
                  _device = device;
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

    private IDeviceInfo _device;

    private void Removed(object sender, DeviceRemovedEventArgs e)
    {
      if (Device?.Serial == e.ID)
      {
        lock (syncDevice)
        {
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
          _device = ADBridge.FindDevice(e.ID);
          OnPropertyChanged("Device");
        }
      }
      else
        UpdateDevice(ADBridge.FindDevice(e.ID));
    }

    #endregion

    //--------------------------------------------------------------------------------

    #region ICommand

    public ICommand IDeploy
    {
      get
      {
        return _iDeploy ?? (_iDeploy = new UICommandSemiAsync(async p =>
        {
          if (UseDeploy)
            await Task.Run(() =>
            {
              Deploy.Fastboot();
            }).ConfigureAwait(true);
        }, p => UseDeploy));
      }
    }

    public ICommand IForceScan
    {
      get
      {
        return _iForceScan ?? (_iForceScan = new UICommand(p =>
        {
          Fastboot.Monitor.ForceScan();
        }, p => IsMonitorStarted));
      }
    }

    public ICommand IStartMonitor
    {
      get
      {
        return _iStartMonitor ?? (_iStartMonitor = new UICommand(p =>
        {
          Fastboot.Monitor.Start();
          // The static monitor has no start event, so the state is re-announced here.
          OnPropertyChanged("IsMonitorStarted");
        }, p => !IsMonitorStarted));
      }
    }

    /// <summary>
    /// The boolean command parameter is passed to Close as "force"; the view offers it when
    /// UseForceStop is set.
    /// </summary>
    public ICommand IStopMonitor
    {
      get
      {
        return _iStopMonitor ?? (_iStopMonitor = new UICommand<bool>(p =>
        {
          Fastboot.Monitor.Close(p);
          OnPropertyChanged("IsMonitorStarted");
        }, p => IsMonitorStarted));
      }
    }

    private ICommand _iDeploy;
    private ICommand _iForceScan;
    private ICommand _iStartMonitor;
    private ICommand _iStopMonitor;

    #endregion
  }
}
