/*
 * Exposes ADB bridge controls for binding. Commands start and stop the ADB server and the device
 * monitor, force a scan and run a deploy step, while properties report whether the bridge and the
 * monitor are running. The current device is set by hand through Device, or followed through the
 * bridge's Removed and Selected events when ActOnDllSelection is true. Setting or selecting a
 * device switches the bridge and passes it to the Connector if one is assigned. Bridge start,
 * stop, switch and monitor events become property-change notifications, so command availability
 * can refresh.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.Internal;
using AndroidCtrl.Tools;
using SharedUI.XTools;

namespace AndroidCtrlUI.Control.Models
{
  public sealed class ControlMenuADB : INotify, IDisposable
  {
    #region Constructors

    public ControlMenuADB()
      : this(BridgeMode.Current, false)
    { }

    public ControlMenuADB(bool actOnDllSelection, IDeviceInfo device = null)
      : this(BridgeMode.Current, actOnDllSelection, device)
    { }

    /// <summary>
    /// Throws for BridgeMode.None. The selection handlers are attached only when actOnDllSelection
    /// is true, while start, stop and monitor events are always attached.
    /// </summary>
    public ControlMenuADB(BridgeMode bridge, bool actOnDllSelection, IDeviceInfo device = null)
    {
      if (bridge == BridgeMode.None)
        throw ExFactory.ArgumentADBridgeModeNone(nameof(bridge));

      lock (syncDevice)
      {
        _device = device;
        _actOnDllSelection = actOnDllSelection;
        _bridge = ADBridge.CreateFrom(_device, bridge);

        // Switching can change the bridge mode and both running states, so all three bindings are
        // refreshed.
        _bridge.Switched += delegate
        {
          OnPropertyChanged("BridgeMode");
          OnPropertyChanged("IsStarted");
          OnPropertyChanged("IsMonitorStarted");
        };

        if (_actOnDllSelection)
        {
          _bridge.Removed += Removed;
          _bridge.Selected += Selected;
        }

        _bridge.Started += Started;
        _bridge.Stopped += Stopped;
        _bridge.MonitorStarted += MonitorStarted;
        _bridge.MonitorStopped += MonitorStopped;
      }
    }

    #endregion

    //--------------------------------------------------------------------------------

    #region Dispose

    public void Dispose()
    {
      // Disposes an assigned Connector along with the bridge, so this menu owns it. Repeated calls
      // only suppress finalization.
      if (!_disposed)
      {
        _connector?.Dispose();
        _bridge?.Dispose();
        _disposed = true;
      }

      GC.SuppressFinalize(this);
    }

    private bool _disposed;

    #endregion

    //--------------------------------------------------------------------------------

    #region Proprietà

    public bool ActOnDllSelection
    {
      get
      {
        lock (syncActOnDllSelection)
          return _actOnDllSelection;
      }
      // The equality check keeps repeated assignments from attaching the handlers twice.
      set
      {
        lock (syncActOnDllSelection)
        {
          if (_actOnDllSelection != value)
          {
            _actOnDllSelection = value;
            OnPropertyChanged("ActOnDllSelection");

            if (_actOnDllSelection)
            {
              _bridge.Removed += Removed;
              _bridge.Selected += Selected;
            }
            else
            {
              _bridge.Removed -= Removed;
              _bridge.Selected -= Selected;
            }
          }
        }
      }
    }
    private bool _actOnDllSelection;

    public BridgeMode BridgeMode
    {
      get => _bridge.BridgeMode;
    }

    public IDeviceInfo Device
    {
      get
      {
        lock (syncDevice)
          return _device;
      }
      // Ignored while ActOnDllSelection is true. A new device switches the bridge and is pushed to
      // the Connector before the change is announced.
      set
      {
        if (!ActOnDllSelection)
        {
          lock (syncDevice)
          {
            if (_device != value)
            {
              _device = value;
              _bridge.Switch(_device);
              Connector?.UpdateDevice(_device);
              OnPropertyChanged("Device");
            }
          }
        }
      }
    }

    public bool IsStarted
    {
      get { return _bridge?.IsStarted ?? false; }
    }

    public bool IsMonitorStarted
    {
      // Reads the running state of the bridge's monitor, or false when there is no bridge.
      get { return _bridge?.Monitor.IsStarted ?? false; }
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

    public Connector Connector
    {
      get { return _connector; }
      set
      {
        if (_connector != value)
        {
          _connector = value;
          OnPropertyChanged("Connector");
        }
      }
    }

    #endregion

    //--------------------------------------------------------------------------------

    #region Metodi

    public void UpdateDevice(IDeviceInfo device)
    {
      // Works like the matching method of ControlMenu. Both devices must exist, and the work is
      // queued on a thread-pool task and applied only if the serials still match. The change
      // notification and the Connector update therefore happen off the caller's thread.
      if ((Device != null) && (device != null))
      {
        lock (syncUpdate)
        {
          _ = Task.Factory.StartNew(() =>
          {
            lock (syncUpdate)
            {
              lock (syncDevice)
              {
                if (_device?.Serial == device?.Serial)
                {
                  _device = device;
                  _bridge.Switch(_device);
                  OnPropertyChanged("Device");
                  Connector?.UpdateDevice(_device);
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

    private readonly object syncActOnDllSelection = new object();
    private readonly object syncDevice = new object();
    private readonly object syncUpdate = new object();

    #endregion

    //--------------------------------------------------------------------------------

    #region Privati

    private Connector _connector;
    private IDeviceInfo _device;
    private readonly ADBridge _bridge;

    /// <summary>
    /// Clears the device only when the removed serial matches the current one; the bridge is not
    /// switched here.
    /// </summary>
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

    /// <summary>
    /// A new serial is looked up and made current, with the bridge and Connector updated. The same
    /// serial is refreshed through UpdateDevice instead.
    /// </summary>
    private void Selected(object sender, DeviceSelectedEventArgs e)
    {
      if (Device?.Serial != e.ID)
      {
        lock (syncDevice)
        {
          _device = ADBridge.FindDevice(e.ID);
          _bridge.Switch(_device);
          Connector?.UpdateDevice(Device);
          OnPropertyChanged("Device");
        }
      }
      else
        UpdateDevice(ADBridge.FindDevice(e.ID));
    }

    private void Started(object sender, EventArgs e)
    {
      OnPropertyChanged("IsStarted");
    }

    private void Stopped(object sender, EventArgs e)
    {
      OnPropertyChanged("IsStarted");
    }

    private void MonitorStarted(object sender, EventArgs e)
    {
      // Only monitors in DevicesScanOnly or DevicesMonitor mode refresh IsMonitorStarted; events
      // from monitors in other modes are ignored.
      if (sender is IMonitor monitor)
      {
        if ((monitor.Mode == MonitorMode.DevicesScanOnly) || (monitor.Mode == MonitorMode.DevicesMonitor))
          OnPropertyChanged("IsMonitorStarted");
      }
    }

    private void MonitorStopped(object sender, EventArgs e)
    {
      if (sender is IMonitor monitor)
      {
        if ((monitor.Mode == MonitorMode.DevicesScanOnly) || (monitor.Mode == MonitorMode.DevicesMonitor))
          OnPropertyChanged("IsMonitorStarted");
      }
    }

    #endregion

    //--------------------------------------------------------------------------------

    #region ICommand

    public ICommand IDeploy
    {
      get
      {
        // Deploy.ADB runs on a worker task so the caller's thread is not blocked.
        // ConfigureAwait(true) resumes on the captured context afterwards.
        return _iDeploy ?? (_iDeploy = new UICommandSemiAsync(async p =>
        {
          if (UseDeploy)
            await Task.Run(() =>
            {
              Deploy.ADB();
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
          // Enabled only while the monitor is running.
          _bridge.Monitor.ForceScan();
        }, p => IsMonitorStarted));
      }
    }

    public ICommand IStartADB
    {
      get
      {
        return _iStartADB ?? (_iStartADB = new UICommandSemiAsync(async p =>
        {
          // Start runs on a worker task and the strings it returns are discarded. The command is
          // enabled only while the bridge is stopped.
          _ = await Task.Run<IEnumerable<string>>(() =>
          {
            return _bridge.Start();
          }).ConfigureAwait(true);
        }, p => !IsStarted));
      }
    }

    public ICommand IStartMonitor
    {
      get
      {
        return _iStartMonitor ?? (_iStartMonitor = new UICommand(p =>
        {
          _bridge.Monitor.Start();
        }, p => !IsMonitorStarted));
      }
    }

    public ICommand IStopADB
    {
      get
      {
        // The bool command parameter is passed straight to Stop, which runs on a worker task.
        return _iStopADB ?? (_iStopADB = new UICommandSemiAsync<bool>(async p =>
        {
          await Task.Run(() =>
          {
            _bridge.Stop(p);
          }).ConfigureAwait(true);
        }, p => IsStarted));
      }
    }

    public ICommand IStopMonitor
    {
      get
      {
        return _iStopMonitor ?? (_iStopMonitor = new UICommand(p =>
        {
          // Close is called with false; the command is enabled only while the monitor is running.
          _bridge.Monitor.Close(false);
        }, p => IsMonitorStarted));
      }
    }

    /// <summary>
    /// Each command is created on first read and reused for every later read.
    /// </summary>
    private ICommand _iDeploy;
    private ICommand _iForceScan;
    private ICommand _iStartADB;
    private ICommand _iStartMonitor;
    private ICommand _iStopADB;
    private ICommand _iStopMonitor;

    #endregion
  }
}
