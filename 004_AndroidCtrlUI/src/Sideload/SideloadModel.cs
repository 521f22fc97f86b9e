/*
 * Lets a user pick a ZIP file, hash it and sideload it to one Android device through an ADB
 * client, publishing status, progress and busy state as property changes. The shown device lives
 * in _device. The bridge's monitor callbacks replace it when an entry with the same serial
 * arrives, and while ActOnDllSelection is on, the bridge's Selected and Removed events replace it
 * too. _device and the lazily built client in _cache share the syncDevice lock, and device changes
 * outside the monitor callbacks clear _cache so Cache builds a client for the new device. UI
 * refreshes go through the SynchronizationContext captured at construction.
 */
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.Internal;
using AndroidCtrl.Tools;
using Microsoft.Win32;
using SharedUI.XTools;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace AndroidCtrlUI.Sideload
{
	public sealed class SideloadModel : INotify, IDisposable
	{
		private Boolean _disposed = false;
		private Boolean _actOnDllSelection;
		private Boolean _canSideload;
		private Boolean _isBusy;
		private String _filepath;
		private String _checksum;
		private String _status;
		private IADBClient _cache;
		private IDeviceInfo _device;
		private ITransferMessage _progress;
		private CancellationTokenSource _cts;
		private HashMode _hashing = HashMode.Md5;
		private readonly Object syncActOnDllSelection = new Object();
		private readonly Object syncDevice = new Object();
		private readonly Object syncUpdate = new Object();
		private readonly ADBridge _bridge;

		#region Commands
		private ICommand _iCalculateChecksum;
		private ICommand _iCancel;
		private ICommand _iOpenFile;
		private ICommand _iSideload;
		#endregion

		public SideloadModel() : this(BridgeMode.Real, false, null) { }
		public SideloadModel(Boolean actOnDllSelection, IDeviceInfo device = null)
			: this(BridgeMode.Real, actOnDllSelection, device) { }
		public SideloadModel(BridgeMode bridge, Boolean actOnDllSelection, IDeviceInfo device = null)
		{
			if (bridge == BridgeMode.None)
				throw ExFactory.ArgumentADBridgeModeNone(nameof(bridge));
			// Captured here and used by UpdateUI, so background callbacks can raise property
			// changes on the thread that created the model.
			SynchronizationContext = SynchronizationContext.Current;
			lock (syncDevice)
			{
				_device = device;
				_actOnDllSelection = actOnDllSelection;
				_bridge = ADBridge.CreateFrom(_device, bridge);
				_bridge.MonitorAdded += CMAddedCallback;
				_bridge.MonitorChanged += CMChangedCallback;
				_bridge.MonitorRemoved += CMRemovedCallback;
				// Selection events are subscribed only when the flag is set, and the
				// ActOnDllSelection setter later adds or removes the same handlers so the
				// subscriptions follow the flag.
				if (_actOnDllSelection)
				{
					_bridge.Removed += Removed;
					_bridge.Selected += Selected;
				}
			}
		}

		#region Properties
		public Boolean ActOnDllSelection
		{
			get { lock (syncActOnDllSelection) { return _actOnDllSelection; } }
			set
			{
				lock (syncActOnDllSelection)
					if (_actOnDllSelection != value)
					{
						_actOnDllSelection = value;
						OnPropertyChanged(nameof(ActOnDllSelection));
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
		public Boolean CanSideload
		{
			get
			{
				// Needs a chosen file, not busy, and a device in Online or Sideload state. A null
				// device counts as Unknown.
				if (!_canSideload || IsBusy)
					return false;
				var state = Device?.State ?? DeviceState.Unknown;
				return (state == DeviceState.Online || state == DeviceState.Sideload);
			}
			// Stores only whether a file has been chosen. The getter combines it with IsBusy and
			// the device state, so setting it to true may still read as false.
			private set
			{
				if (_canSideload != value)
				{
					_canSideload = value;
					OnPropertyChanged(nameof(CanSideload));
				}
			}
		}
		public String Checksum
		{
			get => _checksum;
			private set
			{
				if (_checksum != value)
				{
					_checksum = value;
					OnPropertyChanged(nameof(Checksum));
				}
			}
		}
		public IDeviceInfo Device
		{
			get { lock (syncDevice) { return _device; } }
			set
			{
				// While the model follows the global selection, assignments here are ignored
				// without notice.
				if (!ActOnDllSelection)
				{
					lock (syncDevice)
					{
						if (!ReferenceEquals(_device, value))
						{
							// Dropping the cached client makes the next Cache read create one for
							// the new device. CanSideload is notified because it depends on the
							// device state.
							_cache = null;
							_device = value;
							_bridge.Switch(_device);
							OnPropertyChanged(nameof(Device));
							OnPropertyChanged(nameof(CanSideload));
						}
					}
				}
			}
		}
		public String Filepath
		{
			get => _filepath;
			private set
			{
				if (_filepath != value)
				{
					_filepath = value;
					OnPropertyChanged(nameof(Filepath));
				}
			}
		}
		public HashMode Hashing
		{
			get => _hashing;
			set
			{
				if (_hashing != value)
				{
					_hashing = value;
					OnPropertyChanged(nameof(Hashing));
				}
			}
		}
		public Boolean IsBusy
		{
			get => _isBusy;
			private set
			{
				if (_isBusy != value)
				{
					_isBusy = value;
					OnPropertyChanged(nameof(IsBusy));
				}
			}
		}
		public ITransferMessage Progress
		{
			get => _progress;
			private set
			{
				if (!ReferenceEquals(_progress, value))
				{
					_progress = value;
					OnPropertyChanged(nameof(Progress));
				}
			}
		}
		public String Status
		{
			get => _status;
			private set
			{
				if (_status != value)
				{
					_status = value;
					OnPropertyChanged(nameof(Status));
				}
			}
		}
		public SynchronizationContext SynchronizationContext { get; }
		#endregion

		#region Interface IDispose
		public void Dispose()
		{
			if (!_disposed)
			{
				// While a transfer is Preparing, nothing is released and _disposed stays false, so
				// a later Dispose call still performs the cleanup.
				if (Progress?.State != TransferState.Preparing)
				{
					if (!_cts?.IsCancellationRequested ?? false)
						_cts?.Cancel();
					_bridge?.Dispose();
					_cache = null;
					_disposed = true;
				}
			}
			GC.SuppressFinalize(this);
		}
		#endregion

		#region Methods
		public void UpdateDevice(IDeviceInfo device)
		{
			// Runs only when both the current and the new device are set. The work runs on a pool
			// thread, and the outer lock is held only while the task is queued. The inner lock
			// serializes the bodies of overlapping updates.
			if (Device != null && device != null)
				lock (syncUpdate)
					Task.Factory.StartNew(() =>
					{
						lock (syncUpdate)
						{
							lock (syncDevice)
							{
								// The same serial swaps in the newer snapshot and drops the client
								// so it is rebuilt. A different serial leaves the device alone and
								// only refreshes the UI.
								if (_device?.Serial == device?.Serial)
								{
									_cache = null;
									_device = device;
									_bridge.Switch(_device);
								}
							}
							UpdateUI();
						}
					}, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
		}
		#endregion

		#region Buddies
		/// <summary>
		/// Monitor events carry lists of devices. The first entry with the current serial replaces
		/// the held snapshot, keeping the cached client, and the UI is refreshed.
		/// </summary>
		private void CMAddedCallback(Object sender, MonitorAddedEventArgs e)
		{
			foreach (var device in e.Devices)
			{
				if (device.Serial == _device?.Serial)
				{
					lock (syncDevice)
						_device = device;
					UpdateUI();
					break;
				}
			}
		}
		private void CMChangedCallback(Object sender, MonitorChangedEventArgs e)
		{
			foreach (var device in e.Devices)
			{
				if (device.Serial == _device?.Serial)
				{
					lock (syncDevice)
						_device = device;
					UpdateUI();
					break;
				}
			}
		}
		private void CMRemovedCallback(Object sender, MonitorRemovedEventArgs e)
		{
			foreach (var device in e.Devices)
			{
				if (device.Serial == _device?.Serial)
				{
					// The removed entry itself is stored rather than null, so its reported state
					// decides CanSideload.
					lock (syncDevice)
						_device = device;
					UpdateUI();
					break;
				}
			}
		}
		private void Removed(Object sender, DeviceRemovedEventArgs e)
		{
			// When the global selection removes this device, both the device and its client are
			// dropped. With no device, CanSideload reads as false because the state counts as
			// Unknown.
			if (Device?.Serial == e.ID)
			{
				lock (syncDevice)
				{
					_cache = null;
					_device = null;
				}
				UpdateUI();
			}
		}
		private void Selected(Object sender, DeviceSelectedEventArgs e)
		{
			// A newly selected serial is looked up and the bridge is switched to it. Reselecting
			// the current serial only refreshes its snapshot through UpdateDevice.
			if (Device?.Serial != e.ID)
			{
				lock (syncDevice)
				{
					_cache = null;
					_device = ADBridge.FindDevice(e.ID);
					_bridge.Switch(_device);
				}
				UpdateUI();
			}
			else
				UpdateDevice(ADBridge.FindDevice(e.ID));
		}
		private IADBClient Cache
		{
			get
			{
				// Built on first use under syncDevice and kept until a device change clears it.
				// Returns null while no device is set.
				lock (syncDevice)
				{
					if (_cache == null && _device != null)
						_cache = _bridge.Instance(_device);
					return _cache;
				}
			}
		}

		private void UpdateUI()
		{
			// Send blocks the caller until the UI thread has raised the notifications.
			// InvalidateRequerySuggested makes WPF recheck command predicates such as the one
			// reading CanSideload.
			SynchronizationContext.Send(x =>
			{
				OnPropertyChanged(nameof(Device));
				OnPropertyChanged(nameof(CanSideload));
				CommandManager.InvalidateRequerySuggested();
			}, null);
		}
		#endregion

		#region Command Resolver
		public ICommand ICalculateChecksum
		{
			get
			{
				// Each command is created on first read and reused. Hashing runs on a long-running
				// task, and IsBusy stays true meanwhile, which disables file picking and
				// sideloading.
				return _iCalculateChecksum ?? (_iCalculateChecksum = new UICommandSemiAsync(
						new Func<Object, Task>(async p =>
						{
							await Task.Factory.StartNew(() =>
							{
								IsBusy = true;
								Status = String.Format(CultureInfo.InvariantCulture, AndroidCtrlUI.Internal.Helper.GetString("sideload_status_checksum"), Hashing);
								Checksum = Hash.FromFile(Filepath, Hashing);
								Status = AndroidCtrlUI.Internal.Helper.GetString("sideload_status_done");
								IsBusy = false;
							}, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
						}),
						new Predicate<Object>(p => !IsBusy && !String.IsNullOrEmpty(Filepath))));
			}
		}
		public ICommand ICancel
		{
			get
			{
				return _iCancel ?? (_iCancel = new UICommand(
						new Action<Object>(p =>
						{
							// Cancelling needs a Yes in a warning dialog that defaults to No, and
							// the command is enabled only while the transfer is Moving.
							if (MessageBox.Show(
								AndroidCtrlUI.Internal.Helper.GetString("sideload_warning_cancel"),
								AndroidCtrlUI.Internal.Helper.GetString("warning"),
								MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
							{
								if (!_cts?.IsCancellationRequested ?? false)
									_cts.Cancel();
							}
						}),
						new Predicate<Object>(p => Progress?.State == TransferState.Moving)));
			}
		}
		public ICommand IOpenFile
		{
			get
			{
				return _iOpenFile ?? (_iOpenFile = new UICommand(
						new Action<Object>(p =>
						{
							var dialog = new OpenFileDialog
							{
								InitialDirectory = AndroidCtrlUI.Internal.Helper.BasePath,
								Filter = "ZIP |*.zip",
								CheckFileExists = true
							};
							if (dialog.ShowDialog() == true)
							{
								Filepath = dialog.FileName;
								CanSideload = true;
							}
						}), new Predicate<Object>(p => !IsBusy)));
			}
		}
		public ICommand ISideload
		{
			get
			{
				return _iSideload ?? (_iSideload = new UICommandSemiAsync(
						new Func<Object, Task>(async p =>
						{
							if (!CanSideload)
								return;
							IsBusy = true;
							Status = String.Format(CultureInfo.InvariantCulture, AndroidCtrlUI.Internal.Helper.GetString("sideload_status_sideload"), Filepath);
							// A fresh token source for each run is kept in _cts so ICancel and
							// Dispose can reach it. It is disposed when the block ends and then
							// cleared.
							using (_cts = new CancellationTokenSource())
							{
								// The second argument is true when the device already reports
								// Sideload state. Each progress message replaces Progress, and
								// ConfigureAwait(true) resumes on the captured context so the
								// setters below run there.
								if (await Cache.SideloadAsync(Filepath,
									Device.State == DeviceState.Sideload,
									new FileTransferEventHandler((s, e) => Progress = e.Message),
									_cts.Token).ConfigureAwait(true))
								{
									Status = AndroidCtrlUI.Internal.Helper.GetString("sideload_status_done");
									CanSideload = false;
									Filepath = String.Empty;
								}
								else
								{
									// A false result is reported as cancelled only if this run's
									// token was cancelled, and otherwise as failed.
									if (_cts.IsCancellationRequested)
										Status = AndroidCtrlUI.Internal.Helper.GetString("sideload_status_canceled");
									else
										Status = AndroidCtrlUI.Internal.Helper.GetString("sideload_status_failed");
								}
							}
							_cts = null;
							IsBusy = false;
						}),
						new Predicate<Object>(p => CanSideload)));
			}
		}
		#endregion
	}
}
