/*
 * Keeps one explorer tab for each connected Android device, matched by serial, and keeps the list
 * in step with the device monitors of ADB, the optional socket ADB bridge and fastboot. The
 * constructor attaches three callbacks to each monitor, and Dispose detaches them again. The
 * callbacks hand their work to background tasks that run one at a time under syncUpdate. These
 * tasks update tabs that already exist and send the creation of new tabs to the UI dispatcher.
 * RegisterDevice copies the copy handlers, dialog windows, layout and integration settings held
 * here into each tab it builds. Selecting a tab can also make its device the target of the
 * library's static ADB and fastboot selectors.
 */
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Binary;
using AndroidCtrl.Fastboot;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Control.Models;
using AndroidCtrlUI.Explorer.Models;
using AndroidCtrlUI.Tools;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;
using SharedUI.XTools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
namespace AndroidCtrlUI.Explorer
{
    public sealed class MultiExplorerModel : INotify, IDisposable
    {
        #region Instance fields

        /// <summary>
        /// Set on the first Dispose call, so later calls skip the teardown.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Whether the socket ADB bridge runs beside the default one. It is fixed at construction,
        /// and Dispose uses it to detach from the same monitors the constructor joined.
        /// </summary>
        private bool _multiBridge;

        /// <summary>
        /// Guards reads and writes of the selected tab, including the library selection calls made
        /// in the setter.
        /// </summary>
        private readonly object syncSelectedDevice = new object();
        /// <summary>
        /// Guards _copyHandler in RegisterCopyHandler and UnregisterCopyHandler.
        /// </summary>
        private readonly object syncCopyHandler = new object();
        /// <summary>
        /// Each monitor callback takes this lock, and so does the task it starts, so the background
        /// updates never overlap one another.
        /// </summary>
        private readonly object syncUpdate = new object();

        private bool _syncTreeView;
        private bool _useDllSelection;
        private bool _useMediaScanner;
        /// <summary>
        /// Holds at most one entry per sender name, because registering a sender replaces its
        /// earlier entry. RegisterDevice reads this list when it builds a new tab.
        /// </summary>
        private readonly List<CopyHandler> _copyHandler = new List<CopyHandler>();

        private ViewLayout _layout = ViewLayout.Diagram;
        private Models.Explorer? _selectedDevice;
        private Integrations? _integrations;
        private EditWindow? _editWindowHandler;
        private DeleteWindow? _deleteWindowHandler;
        private PropertiesWindow? _propertiesWindowHandler;
        private TarWindow? _tarWindowHandler;
        #endregion

        #region Instance properties

        public Models.Explorer? SelectedDevice
        {
            get
            {
                lock (syncSelectedDevice)
                {
                    return _selectedDevice;
                }
            }
            set
            {
                lock (syncSelectedDevice)
                {
                    // Assigning the tab that is already selected does nothing and raises no change
                    // notification.
                    if (_selectedDevice != value)
                    {
                        _selectedDevice = value;
                        // With UseDllSelection off, only the property change is raised. With it
                        // on, the device also becomes the current target of the library's static
                        // selectors.
                        if (UseDllSelection)
                        {
                            if (_selectedDevice?.Device is not null)
                            {
                                // In multi-bridge mode, a recovery device is selected on the ADB
                                // class in scope and an ADB-mode device on the socket bridge;
                                // other modes are selected on neither. Without multi-bridge mode,
                                // every device goes to the ADB class in scope.
                                if (_multiBridge)
                                {
                                    if (_selectedDevice.Device is not null)
                                    {
                                        if (_selectedDevice.Device.Mode == DeviceMode.Recovery)
                                        {
                                            ADB.Select(_selectedDevice.Device);
                                        }
                                        else if (_selectedDevice.Device.Mode == DeviceMode.ADB)
                                        {
                                            AndroidCtrl.ADB.Sockets.ADB.Select(_selectedDevice.Device);
                                        }
                                    }
                                }
                                else
                                {
                                    ADB.Select(_selectedDevice.Device);
                                }
                                // Fastboot selection happens whatever the device mode, and the
                                // tray icon shows the device only while the tray is active.
                                AndroidCtrl.Fastboot.Fastboot.Select(_selectedDevice.Device);
                                if (TrayNotify.IsActive)
                                {
                                    TrayNotify.Instance.SetDeviceInfo(_selectedDevice.Device);
                                }
                            }
                            else
                            {
                                // A null selection, or a tab without a device, clears the
                                // selection on each bridge in use and on fastboot.
                                ADB.Select();
                                if (_multiBridge)
                                {
                                    AndroidCtrl.ADB.Sockets.ADB.Select();
                                }
                                AndroidCtrl.Fastboot.Fastboot.Select();
                            }
                        }
                        OnPropertyChanged(nameof(SelectedDevice));
                    }
                }
            }
        }
        public ViewLayout Layout
        {
            get
            {
                return _layout;
            }
            set
            {
                if (_layout != value)
                {
                    _layout = value;
                    OnPropertyChanged(nameof(Layout));
                }
            }
        }
        public bool SyncTreeView
        {
            get
            {
                return _syncTreeView;
            }
            set
            {
                if (_syncTreeView != value)
                {
                    _syncTreeView = value;
                    OnPropertyChanged(nameof(SyncTreeView));
                }
            }
        }
        public bool UseDllSelection
        {
            get
            {
                return _useDllSelection;
            }
            set
            {
                if (_useDllSelection != value)
                {
                    _useDllSelection = value;
                    OnPropertyChanged(nameof(UseDllSelection));
                }
            }
        }
        public bool UseMediaScanner
        {
            get
            {
                return _useMediaScanner;
            }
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
        /// Created on first read and reused afterwards. RegisterDevice reads its flags and windows
        /// for each new tab.
        /// </summary>
        public Integrations Integrations
        {
            get
            {
                return _integrations ?? (_integrations = new Integrations());
            }
        }
        /// <summary>
        /// The list itself serves as the lock object for every read and change of it in this class.
        /// </summary>
        public ObservableCollection<Models.Explorer> Devices { get; } = new ObservableCollection<Models.Explorer>();

        public ControlMenu ControlMenu { get; }
        /// <summary>
        /// The four window properties only store the value. RegisterDevice passes the non-null ones
        /// to tabs created afterwards, so tabs that already exist keep what they had.
        /// </summary>
        public DeleteWindow? WindowDelete
        {
            get
            {
                return _deleteWindowHandler;
            }
            set
            {
                if (_deleteWindowHandler != value)
                {
                    _deleteWindowHandler = value;
                }
            }
        }
        public EditWindow? WindowEdit
        {
            get
            {
                return _editWindowHandler;
            }
            set
            {
                if (_editWindowHandler != value)
                {
                    _editWindowHandler = value;
                }
            }
        }
        public PropertiesWindow? WindowProperties
        {
            get
            {
                return _propertiesWindowHandler;
            }
            set
            {
                if (_propertiesWindowHandler != value)
                {
                    _propertiesWindowHandler = value;
                }
            }
        }
        public TarWindow? WindowTar
        {
            get
            {
                return _tarWindowHandler;
            }
            set
            {
                if (_tarWindowHandler != value)
                {
                    _tarWindowHandler = value;
                }
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Defaults to a single bridge, with library selection and the media scanner turned off.
        /// </summary>
        public MultiExplorerModel() : this(false, false, false)
        { }
        public MultiExplorerModel(bool useDllSelection, bool useMediaScanner) : this(false, useDllSelection, useMediaScanner)
        { }
        public MultiExplorerModel(bool multiBridge, bool useDllSelection, bool useMediaScanner)
        {
            _multiBridge = multiBridge;
            _useDllSelection = useDllSelection;
            _useMediaScanner = useMediaScanner;
            // MenuADB2 exists only in multi-bridge mode and drives the socket bridge.
            ControlMenu = new ControlMenu
            {
                MenuADB = new ControlMenuADB
                {
                    Connector = new Connector(),
                    UseDeploy = true,
                    UseForceStop = true
                },
                MenuADB2 = multiBridge ? new ControlMenuADB(BridgeMode.SOCKET, false)
                {
                    Connector = new Connector(BridgeMode.SOCKET, false)
                } : null,
                MenuFastboot = new ControlMenuFastboot
                {
                    UseDeploy = true,
                    UseForceStop = true
                }
            };

            // The same three callbacks serve every monitor, because they match tabs by serial
            // alone. Dispose must detach exactly this set.
            ADB.Monitor.Added += CMAddedCallback;
            ADB.Monitor.Changed += CMChangedCallback;
            ADB.Monitor.Removed += CMRemovedCallback;
            if (multiBridge)
            {
                AndroidCtrl.ADB.Sockets.ADB.Monitor.Added += CMAddedCallback;
                AndroidCtrl.ADB.Sockets.ADB.Monitor.Changed += CMChangedCallback;
                AndroidCtrl.ADB.Sockets.ADB.Monitor.Removed += CMRemovedCallback;
            }
            AndroidCtrl.Fastboot.Fastboot.Monitor.Added += CMAddedCallback;
            AndroidCtrl.Fastboot.Fastboot.Monitor.Changed += CMChangedCallback;
            AndroidCtrl.Fastboot.Fastboot.Monitor.Removed += CMRemovedCallback;
        }

        #endregion

        #region Instance methods

        public void Dispose()
        {
            // Teardown runs once; any later call only suppresses finalization.
            if (!_disposed)
            {
                _disposed = true;

                ControlMenu.Dispose();

                ADB.Monitor.Added -= CMAddedCallback;
                ADB.Monitor.Changed -= CMChangedCallback;
                ADB.Monitor.Removed -= CMRemovedCallback;
                if (_multiBridge)
                {
                    AndroidCtrl.ADB.Sockets.ADB.Monitor.Added -= CMAddedCallback;
                    AndroidCtrl.ADB.Sockets.ADB.Monitor.Changed -= CMChangedCallback;
                    AndroidCtrl.ADB.Sockets.ADB.Monitor.Removed -= CMRemovedCallback;
                }
                AndroidCtrl.Fastboot.Fastboot.Monitor.Added -= CMAddedCallback;
                AndroidCtrl.Fastboot.Fastboot.Monitor.Changed -= CMChangedCallback;
                AndroidCtrl.Fastboot.Fastboot.Monitor.Removed -= CMRemovedCallback;

                // Clearing the selection before the tabs are disposed also clears the library
                // selectors when UseDllSelection is on.
                SelectedDevice = null;
                lock (Devices)
                {
                    foreach (Models.Explorer explorer in Devices)
                    {
                        explorer?.Dispose();
                    }
                    Devices.Clear();
                }
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Throws on an empty or null sender, a null type or a null action, then swaps any entry
        /// with the same sender for the new one. For example, registering sender "A" twice leaves
        /// one entry holding the second action. Tabs built before the call do not receive the new
        /// handler.
        /// </summary>
        public void RegisterCopyHandler(string sender, Type dataType, CopyWindow action)
        {
            if (string.IsNullOrEmpty(sender))
            { throw ExFactory.ArgumentNullOrEmpty(nameof(sender), typeof(string)); }
            if (dataType == null)
            { throw ExFactory.ArgumentNull(nameof(dataType), typeof(Type)); }
            if (action == null)
            { throw ExFactory.ArgumentNull(nameof(action), typeof(CopyWindow)); }

            lock (syncCopyHandler)
            {
                for (int i = 0; i < _copyHandler.Count; i++)
                {
                    if (_copyHandler[i].Sender == sender)
                    {
                        _copyHandler.Remove(_copyHandler[i]);
                        break;
                    }
                }
                _copyHandler.Add(new CopyHandler(sender, dataType, action));
            }
        }
        /// <summary>
        /// Returns false for null, or for a serial that already has a tab. Otherwise it builds,
        /// wires and adds a tab and returns true. Layout and SyncTreeView are copied with their
        /// current values, and this method does not pass later changes on to the tab.
        /// </summary>
        public bool RegisterDevice(IDeviceInfo device)
        {
            if (device is not null)
            {
                lock (Devices)
                {
                    foreach (Models.Explorer existing in Devices)
                    {
                        if (device.Serial == existing.Device.Serial)
                        {
                            return false;
                        }
                    }

                    Models.Explorer explorer = new Models.Explorer(false, UseMediaScanner, device)
                    {
                        ControlMenu = new ControlMenu(false, device)
                        {
                            MenuADB = new ControlMenuADB(false, device)
                            {
                                Connector = new Connector(false, device)
                            },
                            MenuShell = new ControlMenuShell(false, device),
                            MenuFastboot = new ControlMenuFastboot(false, device),
                            UseMenuADBReboot = true,
                            UseMenuFastbootReboot = true,
                            UseMenuRemoteDesktop = Integrations.RemoteDesktop,
                            UseMenuShell = Integrations.Shell
                        },
                        Layout = Layout,
                        SyncTreeView = SyncTreeView
                    };
                    // The menu needs a back reference to its own tab; this cannot be set inside
                    // the initializer because explorer is not assigned yet.
                    explorer.ControlMenu.ExplorerRemote = explorer;
                    // Closing the tab calls UnregisterDevice with its device, which disposes the
                    // tab and removes it from the list.
                    explorer.IClose = new UICommand<object>(p => UnregisterDevice(explorer.Device));

                    // Gives the new tab every copy handler registered so far.
                    for (int i = 0; i < _copyHandler.Count; i++)
                    {
                        explorer.RegisterCopyHandler(_copyHandler[i].Sender, _copyHandler[i].DataType, _copyHandler[i].Action);
                    }
                    // Only non-null windows are assigned, so a window that was never set leaves
                    // the tab's own value untouched.
                    if (WindowDelete != null)
                    {
                        explorer.WindowDelete = WindowDelete;
                    }
                    if (WindowEdit != null)
                    {
                        explorer.WindowEdit = WindowEdit;
                    }
                    if (WindowProperties != null)
                    {
                        explorer.WindowProperties = WindowProperties;
                    }
                    if (WindowTar != null)
                    {
                        explorer.WindowTar = WindowTar;
                    }

                    // An integration window is handed over only when its feature flag is on and a
                    // window has been set.
                    if (Integrations.RemoteDesktop && Integrations.RemoteDesktopWindow is not null)
                    {
                        explorer.ControlMenu.WindowRemoteDesktop = Integrations.RemoteDesktopWindow;
                    }
                    if (Integrations.Shell && Integrations.ShellWindow is not null)
                    {
                        explorer.ControlMenu.WindowShell = Integrations.ShellWindow;
                    }

                    Devices.Add(explorer);

                    // When nothing is selected yet, the first registered tab becomes selected
                    // automatically.
                    if (SelectedDevice == null && Devices.Count > 0)
                    {
                        SelectedDevice = Devices[0];
                    }

                    return true;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Removes the entry for this sender if there is one; an unknown sender is ignored. Tabs
        /// that already received the handler keep it.
        /// </summary>
        public void UnregisterCopyHandler(string sender)
        {
            if (string.IsNullOrEmpty(sender))
            { throw ExFactory.ArgumentNullOrEmpty(nameof(sender), typeof(string)); }

            lock (syncCopyHandler)
            {
                for (int i = 0; i < _copyHandler.Count; i++)
                {
                    if (_copyHandler[i].Sender == sender)
                    {
                        _copyHandler.Remove(_copyHandler[i]);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Matches tabs by serial, then disposes and removes the first match and returns true. It
        /// returns false for null or when no tab matches. If the removed tab was selected and
        /// others remain, the first remaining tab becomes selected.
        /// </summary>
        public bool UnregisterDevice(IDeviceInfo device)
        {
            if (device is not null)
            {
                lock (Devices)
                {
                    Models.Explorer? disconnectedDevice = null;
                    for (int i = 0; i < Devices.Count; i++)
                    {
                        if (Devices[i].Device.Serial == device.Serial)
                        {
                            if (SelectedDevice == Devices[i])
                            {
                                disconnectedDevice = Devices[i];
                            }
                            Devices[i].Dispose();
                            Devices.Remove(Devices[i]);
                            if (disconnectedDevice != null && Devices.Count > 0)
                            {
                                SelectedDevice = Devices[0];
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        #region Event callbacks

        /// <summary>
        /// Moves the work off the monitor's thread. Serials that already have a tab get that tab
        /// updated, and unknown serials are registered through the dispatcher.
        /// </summary>
        private void CMAddedCallback(object? sender, MonitorAddedEventArgs e)
        {
            lock (syncUpdate)
            {
                Task.Factory.StartNew(() =>
                {
                    lock (syncUpdate)
                    {
                        IDeviceInfo[] devices = e.Devices.ToArray();
                        for (int d = 0; d < devices.Length; d++)
                        {
                            bool isNewDevice = true;
                            int i;
                            // The Devices lock is released before Dispatcher.Invoke. Invoke blocks
                            // until the UI thread has run RegisterDevice, which needs that lock,
                            // so holding it here would deadlock.
                            lock (Devices)
                            {
                                for (i = 0; i < Devices.Count; i++)
                                {
                                    if (devices[d].Serial == Devices[i]?.Device?.Serial)
                                    {
                                        isNewDevice = false;
                                        Devices[i].UpdateDevice(devices[d]);
                                        break;
                                    }
                                }
                            }
                            if (isNewDevice)
                            {
                                // When Application.Current is null there is no dispatcher, so new
                                // devices are not registered.
                                Application.Current?.Dispatcher.Invoke(new Action(() =>
                                {
                                    _ = RegisterDevice(devices[d]);
                                }));
                                // Waits 20 ms after each registration before handling the next
                                // reported device.
                                Thread.Sleep(20);
                            }
                        }
                    }
                }, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
            }
        }
        /// <summary>
        /// A change report only refreshes tabs that already exist. Unknown serials are ignored,
        /// because no tab is created here.
        /// </summary>
        private void CMChangedCallback(object? sender, MonitorChangedEventArgs e)
        {
            lock (syncUpdate)
            {
                Task.Factory.StartNew(() =>
                {
                    lock (syncUpdate)
                    {
                        lock (Devices)
                        {
                            IDeviceInfo[] devices = e.Devices.ToArray();
                            for (int d = 0; d < devices.Length; d++)
                            {
                                for (int i = 0; i < Devices.Count; i++)
                                {
                                    if (devices[d].Serial == Devices[i]?.Device?.Serial)
                                    {
                                        Devices[i].UpdateDevice(devices[d]);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
            }
        }
        /// <summary>
        /// A removal report updates the matching tab with the reported device info and does not
        /// remove the tab. Tabs leave the list through UnregisterDevice or Dispose.
        /// </summary>
        private void CMRemovedCallback(object? sender, MonitorRemovedEventArgs e)
        {
            lock (syncUpdate)
            {
                Task.Factory.StartNew(() =>
                {
                    lock (syncUpdate)
                    {
                        lock (Devices)
                        {
                            IDeviceInfo[] devices = e.Devices.ToArray();
                            for (int d = 0; d < devices.Length; d++)
                            {
                                for (int i = 0; i < Devices.Count; i++)
                                {
                                    if (devices[d].Serial == Devices[i]?.Device?.Serial)
                                    {
                                        Devices[i].UpdateDevice(devices[d]);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
            }
        }
        #endregion
    }
}
