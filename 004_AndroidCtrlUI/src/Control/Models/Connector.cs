using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrlUI.Internal;
using AndroidCtrl.Internal;
using SharedUI.ComponentModel;
using SharedUI.XTools;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AndroidCtrlUI.Control.Models
{
    /// <summary>
    /// Model thats acts as ADB connector
    /// </summary>
    public sealed class Connector : INotify, IDisposable
    {
        #region Fields
        private bool _disposed;
        private bool _actOnDllSelection;
        /// <summary>
        /// 5555 is the default port; a port of 0 marks the field as empty and disables the
        /// commands.
        /// </summary>
        private int _port = 5555;
        private string _ip = "0.0.0.0";
        private readonly ADBridge _bridge;
        private readonly object syncActOnDllSelection = new object();
        private readonly object syncUpdate = new object();
        private ICommand? _iConnect;
        private ICommand? _iDisconnect;
        private ICommand? _iGotFocus;
        private ICommand? _iIPLostFocus;
        private ICommand? _iPortLostFocus;
        #endregion

        #region Constructor
        /// <summary>
        /// Embedded constructor
        /// </summary>
        public Connector() : this(BridgeMode.Local, false) { }
        /// <summary>
        /// Extended constructor
        /// </summary>
        /// <param name="actOnDllSelection">If true connecting to another device outside of the tool will swtich the device</param>
        /// <param name="device">Optional: The <see cref="IDeviceInfo"/> to use (required for <see cref="BridgeMode.System"/>)</param>
        public Connector(bool actOnDllSelection, IDeviceInfo? device = null) : this(BridgeMode.Local, actOnDllSelection, device) { }
        /// <summary>
        /// Extended constructor
        /// </summary>
        /// <param name="bridge">The <see cref="BridgeMode"/> that defines which device should be used</param>
        /// <param name="actOnDllSelection">If true connecting to another device outside of the tool will swtich the device</param>
        /// <param name="device">Optional: The <see cref="IDeviceInfo"/> to use (required for <see cref="BridgeMode.System"/>)</param>
        public Connector(BridgeMode bridge, bool actOnDllSelection, IDeviceInfo? device = null)
        {
            // BridgeMode.None has no bridge to build, so it is rejected before any events are
            // wired.
            if (bridge == BridgeMode.None) { throw ExFactory.ArgumentADBridgeModeNone(nameof(bridge)); }
            _actOnDllSelection = actOnDllSelection;
            _bridge = ADBridge.CreateFrom(device, bridge);
            _bridge.Switched += (s, e) => OnPropertyChanged(nameof(IsStarted));
            _bridge.Started += Started;
            _bridge.Stopped += Stopped;
            // Selected is subscribed only when asked for; the ActOnDllSelection setter adds and
            // removes it to match.
            if (_actOnDllSelection) { _bridge.Selected += Selected; }
            UpdateDevice(device);
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Release the current instance
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _bridge?.Dispose();
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Properties
        /// <summary>
        /// If true reacts on commands (Connect, Disconnect and Shell) from external tools
        /// </summary>
        public bool ActOnDllSelection
        {
            get { lock (syncActOnDllSelection) { return _actOnDllSelection; } }
            set
            {
                lock (syncActOnDllSelection)
                {
                    // The change and the subscribe or unsubscribe happen under one lock, so
                    // Selected is never attached twice.
                    if (_actOnDllSelection != value)
                    {
                        _actOnDllSelection = value;
                        OnPropertyChanged(nameof(ActOnDllSelection));
                        if (_actOnDllSelection) { _bridge.Selected += Selected; }
                        else { _bridge.Selected -= Selected; }
                    }
                }
            }
        }
        /// <summary>
        /// IP to connect to
        /// </summary>
        public string IP
        {
            get => _ip;
            set
            {
                if (_ip != value)
                {
                    _ip = value;
                    OnPropertyChanged(nameof(IP));
                }
            }
        }
        /// <summary>
        /// True if the ADB is running
        /// </summary>
        public bool IsStarted { get => _bridge?.IsStarted ?? false; }
        /// <summary>
        /// Port to use
        /// </summary>
        public string Port
        {
            // Port 0 is shown as an empty field, which is how the focus command clears it.
            get => _port == 0 ? string.Empty : _port.ToString(CultureInfo.InvariantCulture);
            set
            {
                if (_port.ToString(CultureInfo.InvariantCulture) != value)
                {
                    // Any text that does not parse falls back to 5555; TryParse has already
                    // written 0 before that fallback.
                    if (!int.TryParse(value, out _port)) { _port = 5555; }
                    OnPropertyChanged(nameof(Port));
                }
            }
        }
        /// <summary>
        /// Updates current device
        /// </summary>
        /// <param name="device">The <see cref="IDeviceInfo"/> that applies to this connector (<see langword="null"/> disables and shows empty states)</param>
        public void UpdateDevice(IDeviceInfo? device)
        {
            // A null device does nothing here.
            if (device is not null)
            {
                // The outer lock only orders the scheduling, and the inner lock runs the update on
                // a pool thread, so the UI thread never waits on the switch.
                lock (syncUpdate) //This sync parameter is required to have the UI and working update correctly
                {
                    Task.Factory.StartNew(() =>
                    {
                        lock (syncUpdate)
                        {
                            // A Port of -1 means the device has no network endpoint, such as a USB
                            // device; the shown address is then left as it is.
                            if (device!.IP is not null && device.Port != -1)
                            {
                                IP = device.IP.ToString();
                                Port = device.Port.ToString(CultureInfo.InvariantCulture);
                            }
                            _bridge.Switch(device);
                        }
                    }, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
                }
            }
        }
        #endregion

        #region UICommands
        /// <summary>
        /// The command for connecting to the current IP
        /// </summary>
        public ICommand IConnect
        {
            get => _iConnect ?? (_iConnect = new UICommand(p =>
            {
                // Re-checks the same guards as the enable test, because the command can still run
                // with stale input.
                if (!string.IsNullOrEmpty(IP) && IP != "0.0.0.0" && _port != 0)
                {
                    if (!_bridge.Connect(IP, _port))
                    {
                        MessageBox.Show(Helper.GetString("error_connect_fail"), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    MessageBox.Show(Helper.GetString("error_connect_no_ip_port"), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }, p => IP != "0.0.0.0" && _port != 0));
        }
        /// <summary>
        /// The command for disconnecting from the current IP
        /// </summary>
        public ICommand IDisconnect
        {
            get => _iDisconnect ?? (_iDisconnect = new UICommand(p =>
            {
                if (!string.IsNullOrEmpty(IP) && IP != "0.0.0.0" && _port != 0)
                {
                    if (!_bridge.Disconnect(IP, _port))
                    {
                        MessageBox.Show(Helper.GetString("error_disconnect_fail"), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                }
                else
                {
                    MessageBox.Show(Helper.GetString("error_disconnect_no_ip_port"), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }, p => IP != "0.0.0.0" && _port != 0));
        }
        /// <summary>
        /// The command to clear the field for empty IP-bar
        /// </summary>
        public ICommand IGotFocus
        {
            get => _iGotFocus ?? (_iGotFocus = new UICommand<RoutedEventArgs>(p =>
            {
                if (p?.Source is TextBox textBox)
                {
                    // Only the exact defaults are cleared, so text the user typed in is kept when
                    // the field gets focus.
                    if (textBox.Text?.Trim() == "0.0.0.0") { IP = string.Empty; }
                    else if (textBox.Text?.Trim() == "5555") { Port = "0"; }
                }
            }));
        }
        /// <summary>
        /// The command to reset to known default of IP-bar when left empty
        /// </summary>
        public ICommand IIPLostFocus
        {
            get => _iIPLostFocus ?? (_iIPLostFocus = new UICommand<RoutedEventArgs>(p =>
            {
                if (p?.Source is TextBox textBox)
                {
                    if (string.IsNullOrEmpty(textBox.Text)) { IP = "0.0.0.0"; }
                }
            }));
        }
        /// <summary>
        /// The command to reset to known default of port-bar when left empty
        /// </summary>
        public ICommand IPortLostFocus
        {
            get => _iPortLostFocus ?? (_iPortLostFocus = new UICommand<RoutedEventArgs>(p =>
            {
                if (p?.Source is TextBox textBox)
                {
                    if (string.IsNullOrEmpty(textBox.Text)) { Port = "5555"; }
                }
            }));
        }
        #endregion


        #region Events
        private void Selected(object sender, DeviceSelectedEventArgs e)
        {
            // This is raised for selections made outside the tool; an unknown ID is ignored.
            IDeviceInfo? device = ADBridge.FindDevice(e.ID);
            if (device is not null)
            {
                if (device.IP is not null && device.Port != -1)
                {
                    IP = device.IP.ToString();
                    Port = device.Port.ToString(CultureInfo.InvariantCulture);
                }
                _bridge.Switch(device);
            }
        }
        private void Started(object sender, EventArgs e) { OnPropertyChanged(nameof(IsStarted)); }
        private void Stopped(object sender, EventArgs e) { OnPropertyChanged(nameof(IsStarted)); }
        #endregion
    }
}
