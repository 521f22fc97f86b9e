/*
 * Presents a bindable device menu that keeps a current device, a bridge created for it, optional
 * ADB, shell and fastboot sub-menus, and commands that reboot the device, open shell or
 * remote-desktop windows and drive a remote explorer. The device changes through three paths: the
 * Device setter when selection events are not followed, the Removed and Selected handlers when
 * they are, and UpdateDevice, which refreshes the info for the same serial on a background task.
 * Each of these paths clears the cached ADB client and passes the result to the sub-menus, so
 * later commands act on the new device. Commands are built once on first read, and most check a
 * Use flag and the device state before acting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.Fastboot;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Explorer.Models;
using AndroidCtrlUI.RemoteDesktop;
using AndroidCtrlUI.Shell;
using SharedUI.XTools;

namespace AndroidCtrlUI.Control.Models
{
  public sealed class ControlMenu : INotify, IDisposable
  {
    #region Constructors

    public ControlMenu()
      : this(BridgeMode.Current, false)
    { }

    public ControlMenu(bool actOnDllSelection, IDeviceInfo device = null)
      : this(BridgeMode.Current, actOnDllSelection, device)
    { }

    /// <summary>
    /// Rejects BridgeMode.None with an exception before anything else. The bridge is built from the
    /// starting device, which may be null. The selection handlers are attached only when
    /// actOnDllSelection is true; otherwise the device is set by hand through Device.
    /// </summary>
    public ControlMenu(BridgeMode bridge, bool actOnDllSelection, IDeviceInfo device = null)
    {
      if (bridge == BridgeMode.None)
        throw ExFactory.ArgumentADBridgeModeNone(nameof(bridge));

      lock (syncDevice)
      {
        _device = device;
        _actOnDllSelection = actOnDllSelection;
        _bridge = ADBridge.CreateFrom(_device, bridge);

        // A bridge switch can change whether it is started, so the IsStarted binding is refreshed.
        _bridge.Switched += delegate
        {
          OnPropertyChanged("IsStarted");
        };

        if (_actOnDllSelection)
        {
          _bridge.Removed += Removed;
          _bridge.Selected += Selected;
          Fastboot.Removed += Removed;
          Fastboot.Selected += Selected;
        }

        // Start and stop notifications are attached in every mode, unlike the selection handlers
        // above.
        _bridge.Started += Started;
        _bridge.Stopped += Stopped;
      }
    }

    #endregion

    //--------------------------------------------------------------------------------

    #region Dispose

    public void Dispose()
    {
      // Sub-menus held in the properties are disposed together with this menu, so it owns them. A
      // second call does nothing but suppress finalization.
      if (!_disposed)
      {
        // Only the Fastboot handlers are detached explicitly; the bridge itself is disposed a few
        // lines below.
        if (ActOnDllSelection)
        {
          Fastboot.Removed -= Removed;
          Fastboot.Selected -= Selected;
        }
        _menuADB?.Dispose();
        _menuADB2?.Dispose();
        _menuShell?.Dispose();
        _menuFastboot?.Dispose();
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

    public bool ActOnDllSelection
    {
      get
      {
        lock (syncActOnDllSelection)
          return _actOnDllSelection;
      }
      // Toggling this attaches or detaches Removed and Selected on both the bridge and Fastboot.
      // The equality check keeps a repeated assignment from subscribing twice.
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
              Fastboot.Removed += Removed;
              Fastboot.Selected += Selected;
            }
            else
            {
              _bridge.Removed -= Removed;
              _bridge.Selected -= Selected;
              Fastboot.Removed -= Removed;
              Fastboot.Selected -= Selected;
            }
          }
        }
      }
    }
    private bool _actOnDllSelection;

    public IDeviceInfo Device
    {
      get
      {
        lock (syncDevice)
          return _device;
      }
      // Assignments are ignored while ActOnDllSelection is true, because selection events drive
      // the device then. A new device clears the cached client, switches the bridge and is copied
      // to each sub-menu before the change is announced.
      set
      {
        if (!ActOnDllSelection)
        {
          lock (syncDevice)
          {
            if (_device != value)
            {
              _cache = null;
              _device = value;
              _bridge.Switch(_device);
              if (MenuADB != null)
                MenuADB.Device = _device;
              if (MenuShell != null)
                MenuShell.Device = _device;
              if (MenuFastboot != null)
                MenuFastboot.Device = _device;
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

    public bool UseMenuADBReboot
    {
      get { return _useMenuADBReboot; }
      set
      {
        if (_useMenuADBReboot != value)
        {
          _useMenuADBReboot = value;
          OnPropertyChanged("UseMenuADBReboot");
        }
      }
    }
    private bool _useMenuADBReboot;

    public bool UseMenuFastbootReboot
    {
      get { return _useMenuFastbootReboot; }
      set
      {
        if (_useMenuFastbootReboot != value)
        {
          _useMenuFastbootReboot = value;
          OnPropertyChanged("UseMenuFastbootReboot");
        }
      }
    }
    private bool _useMenuFastbootReboot;

    public bool UseMenuRemoteDesktop
    {
      get { return _useMenuRemoteDesktop; }
      set
      {
        if (_useMenuRemoteDesktop != value)
        {
          _useMenuRemoteDesktop = value;
          OnPropertyChanged("UseMenuRemoteDesktop");
        }
      }
    }
    private bool _useMenuRemoteDesktop;

    public bool UseMenuShell
    {
      get { return _useMenuShell; }
      set
      {
        if (_useMenuShell != value)
        {
          _useMenuShell = value;
          OnPropertyChanged("UseMenuShell");
        }
      }
    }
    private bool _useMenuShell;

    public ControlMenuADB MenuADB
    {
      get { return _menuADB; }
      set
      {
        if (_menuADB != value)
        {
          _menuADB = value;
          OnPropertyChanged("MenuADB");
        }
      }
    }

    public ControlMenuADB MenuADB2
    {
      get { return _menuADB2; }
      set
      {
        if (_menuADB2 != value)
        {
          _menuADB2 = value;
          OnPropertyChanged("MenuADB2");
        }
      }
    }

    public ControlMenuShell MenuShell
    {
      get { return _menuShell; }
      set
      {
        if (_menuShell != value)
        {
          _menuShell = value;
          OnPropertyChanged("MenuShell");
        }
      }
    }

    public ControlMenuFastboot MenuFastboot
    {
      get { return _menuFastboot; }
      set
      {
        if (_menuFastboot != value)
        {
          _menuFastboot = value;
          OnPropertyChanged("MenuFastboot");
        }
      }
    }

    public Explorer.Models.Explorer ExplorerRemote
    {
      get { return _explorerRemote; }
      set
      {
        if (_explorerRemote != value)
        {
          _explorerRemote = value;
          OnPropertyChanged("ExplorerRemote");
        }
      }
    }

    public RemoteDesktopWindow WindowRemoteDesktop
    {
      // The handler is built on first read with a default that opens a new window for the device.
      // Assigning null makes the next read build that default again.
      get => _remoteDesktopWindowHandler ?? (_remoteDesktopWindowHandler = new RemoteDesktopWindow((device) => { new RemoteDesktop.Windows.DefaultWindow(device).Show(); }));
      set
      {
        if (_remoteDesktopWindowHandler != value)
          _remoteDesktopWindowHandler = value;
      }
    }

    public ShellWindow WindowShell
    {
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
      // Does nothing unless both a current device and a replacement exist. The work runs on a
      // thread-pool task, so the Device notification and sub-menu updates happen off the caller's
      // thread. It applies only if the serials still match when the task runs: with current serial
      // A, an incoming A refreshes the state and an incoming B is dropped.
      if ((Device != null) && (device != null))
      {
        // The outer lock only serializes scheduling. The task takes syncUpdate and then syncDevice
        // itself, so queued refreshes are applied one at a time.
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
                  _cache = null;
                  _device = device;
                  OnPropertyChanged("Device");
                  _bridge.Switch(_device);
                  MenuADB?.UpdateDevice(device);
                  MenuShell?.UpdateDevice(device);
                  MenuFastboot?.UpdateDevice(device);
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

    private IADBClient Cache
    {
      // Creates the ADB client lazily from the bridge for the current device and keeps it until a
      // device change sets _cache to null. Returns null while no device is set.
      get
      {
        lock (syncDevice)
        {
          if ((_cache == null) && (_device != null))
            _cache = _bridge.Instance(_device);
          return _cache;
        }
      }
    }

    private ControlMenuADB _menuADB;
    private ControlMenuADB _menuADB2;
    private ControlMenuShell _menuShell;
    private ControlMenuFastboot _menuFastboot;
    private IADBClient _cache;
    private IDeviceInfo _device;
    private Explorer.Models.Explorer _explorerRemote;
    private RemoteDesktopWindow _remoteDesktopWindowHandler;
    private ShellWindow _shellWindowHandler;
    private readonly ADBridge _bridge;

    /// <summary>
    /// Reacts only when the removed serial is the current device. It clears the device and the
    /// cached client under the lock, then clears each sub-menu's device outside it.
    /// </summary>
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
        if (MenuADB != null)
          MenuADB.Device = null;
        if (MenuShell != null)
          MenuShell.Device = null;
        if (MenuFastboot != null)
          MenuFastboot.Device = null;
      }
    }

    /// <summary>
    /// A different serial is looked up through ADBridge.FindDevice and made current: the bridge is
    /// switched and the device is copied to the sub-menus. The same serial instead goes through
    /// UpdateDevice, which refreshes its info in the background.
    /// </summary>
    private void Selected(object sender, DeviceSelectedEventArgs e)
    {
      if (Device?.Serial != e.ID)
      {
        lock (syncDevice)
        {
          _cache = null;
          _device = ADBridge.FindDevice(e.ID);
          _bridge.Switch(_device);
          if (MenuADB != null)
            MenuADB.Device = _device;
          if (MenuShell != null)
            MenuShell.Device = _device;
          if (MenuFastboot != null)
            MenuFastboot.Device = _device;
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

    #endregion

    //--------------------------------------------------------------------------------

    #region ICommand

    public ICommand IADBReboot
    {
      get
      {
        return _iADBReboot ?? (_iADBReboot = new UICommand<AndroidCtrl.ADB.BootMode>(p =>
        {
          // Execution rechecks the flag and uses the cached client, which is created here on first
          // use if a device is set.
          if (UseMenuADBReboot && (Cache != null))
            Cache.Reboot(p);
        }, p =>
        {
          if (UseMenuADBReboot && (Device != null))
          {
            // ADB reboot is offered only for Online, Recovery, Sideload and Unauthorized states. A
            // device in Bootloader state disables it; IFastbootReboot covers that state.
            List<DeviceState> rebootStates = new List<DeviceState>
            {
              DeviceState.Online,
              DeviceState.Recovery,
              DeviceState.Sideload,
              DeviceState.Unauthorized
            };
            return rebootStates.Contains(Device.State);
          }
          return false;
        }));
      }
    }

    public ICommand IFastbootReboot
    {
      get
      {
        return _iFastbootReboot ?? (_iFastbootReboot = new UICommand<AndroidCtrl.Fastboot.BootMode>(p =>
        {
          // Builds a fastboot instance for the current device on each run; the command is enabled
          // only in Bootloader state.
          if (UseMenuFastbootReboot)
            Fastboot.Instance(Device).Reboot(p);
        }, p => UseMenuFastbootReboot && (Device != null) && (Device.State == DeviceState.Bootloader)));
      }
    }

    public ICommand IOpenShell
    {
      get
      {
        return _iOpenShell ?? (_iOpenShell = new UICommand(p =>
        {
          // Requires the ADB client to exist, which builds it if needed, then hands the device to
          // the window handler, by default a new shell window. The command is enabled only for
          // Online or Recovery devices.
          if ((Cache != null) && (Device != null))
            WindowShell.Invoke(Device);
        }, p => UseMenuShell && (Device != null) &&
                ((Device.State == DeviceState.Online) || (Device.State == DeviceState.Recovery))));
      }
    }

    public ICommand IOpenRemoteDesktop
    {
      get
      {
        return _iOpenRemoteDesktop ?? (_iOpenRemoteDesktop = new UICommand(p =>
        {
          // Uses the same checks as IOpenShell, but with the remote-desktop window handler.
          if ((Cache != null) && (Device != null))
            WindowRemoteDesktop.Invoke(Device);
        }, p => UseMenuRemoteDesktop && (Device != null) && ((Device.State == DeviceState.Online) ||
                                                              (Device.State == DeviceState.Recovery))));
      }
    }

    public ICommand IRefresh
    {
      get
      {
        return _iRefresh ?? (_iRefresh = new UICommand(p =>
        {
          // Reset is called with false. Both explorer commands are disabled while no explorer is
          // assigned.
          if (ExplorerRemote != null)
            ExplorerRemote.Reset(false);
        }, p => ExplorerRemote != null));
      }
    }

    public ICommand IUseMediaScanner
    {
      get
      {
        return _iUseMediaScanner ?? (_iUseMediaScanner = new UICommand(p =>
        {
          // Flips the explorer's media-scanner setting on each execution.
          if (ExplorerRemote != null)
            ExplorerRemote.UseMediaScanner = !ExplorerRemote.UseMediaScanner;
        }, p => ExplorerRemote != null));
      }
    }

    /// <summary>
    /// Command instances are cached, so every read returns the same object for bindings.
    /// </summary>
    private ICommand _iADBReboot;
    private ICommand _iFastbootReboot;
    private ICommand _iOpenShell;
    private ICommand _iOpenRemoteDesktop;
    private ICommand _iRefresh;
    private ICommand _iUseMediaScanner;

    #endregion
  }
}
