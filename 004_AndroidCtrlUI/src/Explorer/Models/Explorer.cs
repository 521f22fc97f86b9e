namespace AndroidCtrlUI.Explorer.Models
{
	using AndroidCtrl;
	using AndroidCtrl.ADB;
	using AndroidCtrl.ADB.Device.IO;
	using AndroidCtrl.Internal;
	using AndroidCtrl.Tools;
	using AndroidCtrlUI.Control.Models;
	using AndroidCtrlUI.Explorer.Actions.Models;
	using AndroidCtrlUI.Explorer.Actions.Windows;
	using AndroidCtrlUI.Internal;
	using System;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Input;
	using DragDropEffects = System.Windows.DragDropEffects;
	using Local = AndroidCtrlUI.Explorer.Actions.Models;
	using Shared = SharedUI.Explorer;

	/// <summary>Represents the core instance of an explorer view used to manage files and directories on android devices. This class can not be inherited.</summary>
	public sealed class Explorer : Shared.Base.ExplorerBase<TreeView, TreeViewItem, ListView, ListViewItem, InfoBar>, IDisposable
	{
		private bool _disposed, _useMediaScanner, _actOnDllSelection;
		private readonly ADBridge _bridge;
		private IADBClient _cache;
		private IDeviceInfo _device;
		private ControlMenu _controlMenu;
		private DeleteWindow _deleteWindowHandler;
		private EditWindow _editWindowHandler;
		private PropertiesWindow _propertiesWindowHandler;
		private TarWindow _tarWindowHandler;
		private ICommand _iClose;
		private readonly object syncReset = new object();
		private readonly object syncUpdate = new object();

		#region Constructor & Dispose

		/// <summary>Gets an inistance of an explorer view object.</summary>
		public Explorer() : this(false, false, null) { }

		/// <summary>Gets an inistance of an explorer view object.</summary>
		/// <param name="device">An <see cref="IDeviceInfo"/> object instance that synchronize the explorer with a specific device.</param>
		public Explorer(IDeviceInfo device) : this(false, false, device) { }

		/// <summary>Gets an inistance of an explorer view object.</summary>
		/// <param name="actOnDllSelection">A boolean value that if is set to true, the current explorer managed the device selection using public resources.</param>
		/// <param name="device">An <see cref="IDeviceInfo"/> object instance that synchronize the explorer with a specific device.</param>
		public Explorer(bool actOnDllSelection, IDeviceInfo device = null) : this(actOnDllSelection, false, device) { }

		/// <summary>Gets an inistance of an explorer view object.</summary>
		/// <param name="actOnDllSelection">A boolean value that if is set to true, the current explorer managed the device selection using public resources.</param>
		/// <param name="useMediaScanner">A boolean value that, if set to true, the current instance uses the media scanner query as a callback during work.</param>
		/// <param name="device">An <see cref="IDeviceInfo"/> object instance that synchronize the explorer with a specific device.</param>
		public Explorer(bool actOnDllSelection, bool useMediaScanner, IDeviceInfo device = null) : this(BridgeMode.InitWithDefault, actOnDllSelection, useMediaScanner, device) { }

		/// <summary>Gets an inistance of an explorer view object.</summary>
		/// <param name="bridge">Represents an enumerator containing all bridge mode for creating an instance of an <see cref="ADBridge"/> client.</param>
		/// <param name="actOnDllSelection">A boolean value that if is set to true, the current explorer managed the device selection using public resources.</param>
		/// <param name="useMediaScanner">A boolean value that, if set to true, the current instance uses the media scanner query as a callback during work.</param>
		/// <param name="device">An <see cref="IDeviceInfo"/> object instance that synchronize the explorer with a specific device.</param>
		public Explorer(BridgeMode bridge, bool actOnDllSelection, bool useMediaScanner, IDeviceInfo device = null)
		{
			// BridgeMode.None is rejected up front because the bridge below is created from this
			// mode and every later device switch and client lookup goes through it.
			if (bridge == BridgeMode.None)
				throw ExFactory.ArgumentADBridgeModeNone(nameof(bridge));

			// The copy handlers are registered before Reset so that drops arriving right after
			// construction already find the "android" and "local" entries.
			AssignCopyHandler();
			// The device, bridge and flags are set under syncDevice so that Cache, which takes the
			// same lock, never sees a device without its bridge.
			lock (syncDevice)
			{
				_device = device;
				_bridge = ADBridge.CreateFrom(_device, bridge);

				_actOnDllSelection = actOnDllSelection;
				_useMediaScanner = useMediaScanner;

				// Only when selection is followed does the explorer listen to bridge Selected and
				// Removed; otherwise the device changes only through the Device property.
				if (_actOnDllSelection)
				{
					_bridge.Selected += Selected;
					_bridge.Removed += Removed;
				}

				// Reset runs while syncDevice is held; Cache re-enters the same lock on this
				// thread, which Monitor allows.
				Reset();
			}
		}

		/// <summary>Dispose all resources initialized by the current explorer instance.</summary>
		public void Dispose()
		{
			if (_disposed)
				return;

			// The views are disposed and nulled so that no refresh callback from a still-open copy
			// or delete window touches a disposed view.
			_controlMenu?.Dispose();
			if (ListView != null)
			{
				ListView.Dispose();
				ListView = null;
			}
			if (TreeView != null)
			{
				TreeView.Dispose();
				TreeView = null;
			}
			_bridge?.Dispose();
			_cache = null;

			_disposed = true;
			// Calling Dispose twice does nothing because of the _disposed check above.
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Properties

		private readonly object syncActOnDllSelection = new object();
		/// <summary>Gets or sets a boolean value that if is set to true, the current explorer managed the device selection using public resources.</summary>
		public bool ActOnDllSelection
		{
			get { lock (syncActOnDllSelection) return _actOnDllSelection; }
			set
			{
				lock (syncActOnDllSelection)
				{
					// Subscriptions change only when the value actually flips, so the bridge
					// handlers are never attached twice or removed when absent.
					if (_actOnDllSelection != value)
					{
						_actOnDllSelection = value;
						OnPropertyChanged(nameof(ActOnDllSelection));

						if (_actOnDllSelection)
						{
							_bridge.Selected += Selected;
							_bridge.Removed += Removed;
						}
						else
						{
							_bridge.Selected -= Selected;
							_bridge.Removed -= Removed;
						}
					}
				}
			}
		}

		private readonly object syncDevice = new object();
		/// <summary>Gets or sets a property used to synchronize this instance of explorer to a specific device.</summary>
		public IDeviceInfo Device
		{
			get { lock (syncDevice) return _device; }
			set
			{
				// While selection is followed, writes to Device are silently ignored; the Selected
				// and Removed handlers own the device then.
				if (!ActOnDllSelection)
				{
					lock (syncDevice)
					{
						if (!ReferenceEquals(_device, value))
						{
							// The cached client belongs to the old device and is dropped so that
							// Cache builds a new one from the switched bridge.
							_cache = null;
							_device = value;
							_bridge.Switch(_device);

							if (ControlMenu != null)
								ControlMenu.Device = _device;

							OnPropertyChanged(nameof(Device));
							// Reset rebuilds the tree, list and address bar for the new device, or
							// clears them when the value is null.
							Reset();
						}
					}
				}
			}
		}

		/// <summary>Gets or sets a boolean value that, if set to true, the current instance uses the media scanner query as a callback during work.</summary>
		public bool UseMediaScanner
		{
			get { return _useMediaScanner; }
			set
			{
				if (_useMediaScanner != value)
				{
					_useMediaScanner = value;
					OnPropertyChanged(nameof(UseMediaScanner));
				}
			}
		}

		/// <summary>Gets or sets the control-menu.</summary>
		public ControlMenu ControlMenu
		{
			get { return _controlMenu; }
			set
			{
				if (!ReferenceEquals(_controlMenu, value))
				{
					_controlMenu = value;
					OnPropertyChanged(nameof(ControlMenu));
				}
			}
		}

		#endregion

		#region Explorer

		/// <summary>Navigates both the tree and list views to selected path.</summary>
		/// <param name="path">The path to process.</param>
		public override void NavigateTo(string path)
		{
			// "[Device]" is a pseudo path for the storage overview and is accepted without a
			// directory check; any other path must exist on the device.
			if (Cache != null && ((Cache.Device.IO.DirectoryInfo(path).Exists) || (path == "[Device]")))
			{
				if (path == "[Device]" && ListView.Mode != Shared.ListMode.Storage)
				{
					ListView.Mode = Shared.ListMode.Storage;
					ListView.Layout = Shared.ListLayout.Details;
				}
				else if (path != "[Device]" && ListView.Mode != Shared.ListMode.Directory)
					ListView.Mode = Shared.ListMode.Directory;

				if (!string.IsNullOrEmpty(path) && CurrentPath != path)
				{
					// Real paths are normalized by UPath.AdjustDirectory so that the comparison
					// above matches later calls for the same folder.
					CurrentPath = path == "[Device]" ? path : UPath.AdjustDirectory(path);
					AddressBar.Add(CurrentPath);

					if (SyncTreeView)
						TreeView.Refresh(CurrentPath);
					ListView.Refresh(CurrentPath);
				}
			}
		}

		/// <summary>Navigates both the tree and list views to the parent path, if any.</summary>
		public override void NavigateToParent()
		{
			// The root "/" has no parent, so navigation stops there.
			if ((Cache != null) && (CurrentPath != "/"))
				NavigateTo(UPath.GetDirectory(CurrentPath));
		}

		/// <summary>Handles the data object of a drag & drop event.</summary>
		/// <param name="dataObject">a <see cref="System.Windows.IDataObject"/> representing the data to process.</param>
		/// <param name="dest">Destination path.</param>
		/// <param name="effects">A <see cref="System.Windows.DragDropEffects"/> object that describe the drag drop event effect.</param>
		public override void HandleDataObject(System.Windows.IDataObject dataObject, string dest, DragDropEffects effects)
		{
			if (!string.IsNullOrEmpty(dest) && (dataObject != null) && dataObject.GetDataPresent(System.Windows.DataFormats.FileDrop))
			{
				string[] dropList = (string[])dataObject.GetData(System.Windows.DataFormats.FileDrop);
				if ((dropList?.Length > 0))
				{
					// When the destination does not end with a separator, the last segment is
					// taken as a file name and the containing directory is used; "/sdcard/a.txt"
					// becomes its directory, while "/sdcard/" is kept.
					string[] segments = dest.Split(UPath.DirectorySeparatorChar);
					if (!string.IsNullOrEmpty(segments[segments.Length - 1])) dest = UPath.GetDirectory(dest);

					// The Text format carries the sender id of the drag source; drops from other
					// applications have none and fall back to the "local" handler.
					string id = (string)dataObject.GetData(System.Windows.DataFormats.Text) ?? string.Empty;
					for (int i = 0; i < CopyHandler.Count; i++)
					{
						// A handler matches when it is "local" and the id is empty or "local", or
						// when the id equals its sender and its data type is present; only the
						// first match runs.
						if (((CopyHandler[i].Sender == "local") && (string.IsNullOrEmpty(id) || (id == CopyHandler[i].Sender))) ||
							((id == CopyHandler[i].Sender) && dataObject.GetDataPresent(CopyHandler[i].DataType)))
						{
							bool moveElements = false;
							// Copy wins when both effects are set; if neither is set, the elements
							// are copied.
							if ((effects & DragDropEffects.Copy) == DragDropEffects.Copy) moveElements = false;
							else if ((effects & DragDropEffects.Move) == DragDropEffects.Move) moveElements = true;

							CopyHandler[i].Action(this, dataObject.GetData(CopyHandler[i].DataType), id, "android", dest, dropList, moveElements);
							return;
						}
					}
				}
			}
		}

		/// <summary>Reset both tree and list view inherited from base ExplorerBase where are stored and managed all main UI elements.</summary>
		/// <param name="onlyTreeList">A boolean value, when it is set to true, only the tree view and the list view are reset.</param>
		public override void Reset(bool onlyTreeList = false)
		{
			lock (syncReset)
			{
				// The path is always reset to "/", even when there is no device and the views are
				// cleared.
				CurrentPath = "/";
				if (Cache != null)
				{
					if (!onlyTreeList)
					{
						AddressBar = new Shared.Shares.Models.AddressBar(
							this.NavigateTo,
							this.NavigateToParent,
							CurrentPath,
							new Shared.Shares.Models.AddressBarSpecialFolderItem("Root", "/", Helper.GetIcon(Shared.ElementType.Storage, "Android")),
							new Shared.Shares.Models.AddressBarSpecialFolderItem("Device", "[Device]", Helper.GetIcon(Shared.ElementType.OtherDevice)),
							new Shared.Shares.Models.AddressBarSpecialFolderItem("SD-Card", "/sdcard/", Helper.GetIcon(Shared.ElementType.SdCard)),
							new Shared.Shares.Models.AddressBarSpecialFolderItem("SD-Card-Ext", "/extSdCard/", Helper.GetIcon(Shared.ElementType.SdCard)),
							new Shared.Shares.Models.AddressBarSpecialFolderItem("etc", "/etc/", Helper.GetIcon(Shared.ElementType.Directory)),
							new Shared.Shares.Models.AddressBarSpecialFolderItem("tmp (ADB)", UPath.GetTempPath(), Helper.GetIcon(Shared.ElementType.Directory))
						);
					}

					// The old views are disposed before new ones are made, so only one tree and
					// one list stay bound to this explorer.
					TreeView?.Dispose();
					TreeView = new TreeView(this);
					TreeView.Refresh(CurrentPath);

					ListView?.Dispose();
					ListView = new ListView(this);
					// InfoBar is recreated because it holds the ListView it was built from.
					InfoBar = new InfoBar(ListView);
					ListView.Refresh(CurrentPath);
				}
				else
				{
					AddressBar = null;

					TreeView?.Dispose();
					TreeView = null;

					ListView?.Dispose();
					ListView = null;

					InfoBar = null;
				}
			}
		}

		/// <summary>Updates the current device.</summary>
		public void UpdateDevice(IDeviceInfo device)
		{
			if ((Device != null) && (device != null))
			{
				// The outer lock only orders task start-up; the task takes syncUpdate again so
				// that updates run one at a time on the thread pool.
				lock (syncUpdate)
				{
					Task.Factory.StartNew(() =>
					{
						lock (syncUpdate)
						{
							lock (syncDevice)
							{
								// The update applies only to the same serial, so a late update for
								// a device that was switched away is dropped.
								if (_device?.Serial == device?.Serial)
								{
									_cache = null;
									_device = device;
									_bridge.Switch(_device);
									OnPropertyChanged(nameof(Device));

									ControlMenu?.UpdateDevice(device);

									if (TreeView != null)
									{
										// The views are rebuilt only when the tree is empty or its
										// first node has a single child, which suggests the
										// earlier load was incomplete. Reset builds UI objects, so
										// it is posted to the captured UI context; a Send would
										// wait there for syncDevice, which this task holds.
										if (TreeView.Elements.Count == 0 || TreeView.Elements[0].Children.Count == 1)
											SynchronizationContext.Post(new SendOrPostCallback((x) => { Reset(); }), null);
									}
								}
							}
						}
					}, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
				}
			}
		}

		/// <summary>Represents a command property useful to manage elements close on title bar.</summary>
		public ICommand IClose
		{
			get { return _iClose; }
			set
			{
				if (!ReferenceEquals(_iClose, value))
				{
					_iClose = value;
					OnPropertyChanged(nameof(IClose));
				}
			}
		}

		#endregion

		#region Windows

		/// <summary>Represent a delegate useful to manage the delete window used on the explorer.</summary>
		public DeleteWindow WindowDelete
		{
			get
			{
				if (_deleteWindowHandler == null)
				{
					// The default delete window refreshes only when the explorer still shows
					// refreshPath; if the user has navigated away, nothing is refreshed.
					_deleteWindowHandler = (view, device, toDelete, scanMedia, refreshPath) =>
					{
						 new AndroidCtrlUI.Explorer.Actions.Windows.Delete(device, toDelete, scanMedia, (s, e) =>
						 {
							 Explorer explorer = view as Explorer;
							 if ((explorer != null) && (explorer.CurrentPath == refreshPath))
							 {
								 explorer.TreeView.Refresh(refreshPath);
								 if (explorer.CurrentPath == refreshPath)
									 explorer.ListView.Refresh();
							 }
						 }).Show();
					};
				}
				return _deleteWindowHandler;
			}
			set
			{
				if (!ReferenceEquals(_deleteWindowHandler, value))
					_deleteWindowHandler = value;
			}
		}

		/// <summary>Represent a delegate useful to manage the edit-file window used on the explorer.</summary>
		public EditWindow WindowEdit
		{
			get
			{
				if (_editWindowHandler == null)
				{
					_editWindowHandler = (view, fileInfo, openAs) => { new Actions.Windows.Edit(fileInfo, openAs, null).Show(); };
				}
				return _editWindowHandler;
			}
			set
			{
				if (!ReferenceEquals(_editWindowHandler, value))
					_editWindowHandler = value;
			}
		}

		/// <summary>Represent a delegate useful to manage the properties window used on the explorer.</summary>
		public PropertiesWindow WindowProperties
		{
			get
			{
				if (_propertiesWindowHandler == null)
				{
					_propertiesWindowHandler = (view, item, refreshPath) =>
					{
						new Actions.Windows.Properties(item, (s, e) =>
						{
							// The list refreshes only when the properties dialog reports a save.
							if ((s is Local.Properties properties) && (properties.IsSaved))
							{
								Explorer explorer = view as Explorer;
								if ((explorer != null) && (explorer.CurrentPath == refreshPath))
									explorer.ListView.Refresh();
							}
						}).Show();
					};
				}
				return _propertiesWindowHandler;
			}
			set
			{
				if (!ReferenceEquals(_propertiesWindowHandler, value))
					_propertiesWindowHandler = value;
			}
		}

		/// <summary>Represent a delegate useful to manage the tar window used on the explorer.</summary>
		public TarWindow WindowTar
		{
			get
			{
				if (_tarWindowHandler == null)
				{
					_tarWindowHandler = (view, device, tarList, mode, scanMedia, refreshPath) =>
					{
						new Actions.Windows.Tar(device, tarList, mode, scanMedia, (s, e) =>
						{
							Explorer explorer = view as Explorer;
							if ((explorer != null) && (explorer.CurrentPath == refreshPath))
								explorer.ListView.Refresh();
						}).Show();
					};
				}
				return _tarWindowHandler;
			}
			set
			{
				if (!ReferenceEquals(_tarWindowHandler, value))
					_tarWindowHandler = value;
			}
		}

		#endregion

		#region Events

		private void Removed(object sender, DeviceRemovedEventArgs e)
		{
			// Only the removal of the tracked device clears the explorer; other devices' removals
			// are ignored.
			if (Device?.Serial == e.ID)
			{
				lock (syncDevice)
				{
					_cache = null;
					_device = null;
					OnPropertyChanged(nameof(Device));
				}

				if (ControlMenu != null)
					ControlMenu.Device = null;

				// Reset builds UI objects, so it is sent synchronously to the captured UI context
				// instead of running on the bridge event thread.
				SynchronizationContext.Send(new SendOrPostCallback((x) => { Reset(); }), null);
			}
		}

		private void Selected(object sender, DeviceSelectedEventArgs e)
		{
			// Selecting a new serial switches and rebuilds the views; selecting the current serial
			// only refreshes its device info through UpdateDevice.
			if (Device?.Serial != e.ID)
			{
				lock (syncDevice)
				{
					_cache = null;
					_device = ADBridge.FindDevice(e.ID);
					_bridge.Switch(_device);
					OnPropertyChanged(nameof(Device));
				}

				SynchronizationContext.Send(new SendOrPostCallback((x) => { Reset(); }), null);

				if (ControlMenu != null)
					ControlMenu.Device = Device;
			}
			else UpdateDevice(ADBridge.FindDevice(e.ID));
		}

		#endregion

		#region Private

		private void AssignCopyHandler()
		{
			CopyHandler.Add(new Shared.Base.CopyHandler("android", typeof(DeviceInfo), (view, id, sender, receiver, dest, dropList, moveElements) =>
			{
				if (view is Explorer explorer)
				{
					if (id is DeviceInfo device)
					{
						string oldLoc = explorer.CurrentPath;
						// Items dragged from a different device explorer go through the
						// device-to-device Copy; dropping from the same device falls through to
						// the copy within that device.
						if ((device?.Serial != null) && (explorer.Device?.Serial != null) && (device.Serial != explorer.Device.Serial))
						{
							new Actions.Windows.Copy(device, sender, explorer.Device, receiver, dest, dropList, moveElements, explorer.UseMediaScanner, (s, e) =>
							{
								explorer.TreeView.Refresh(dest);
								if (explorer.CurrentPath == oldLoc)
								{
									explorer.TreeView.Refresh(oldLoc);
									explorer.ListView.Refresh();
								}
								else if (explorer.CurrentPath == dest)
									explorer.ListView.Refresh();
							}).Show();
							return;
						}

						// The drop is skipped when any item would land on itself, for example
						// dropping "/sdcard/a.txt" or "/sdcard/b/" into "/sdcard/".
						if (!dropList.Any(x => !string.IsNullOrEmpty(x) && (x == dest + x.Split('/')[x.Split('/').Length - 1] || x == dest + x.Split('/')[x.Split('/').Length - 2] + '/')))
						{
							new Actions.Windows.Copy(device, sender, receiver, dest, dropList, moveElements, explorer.UseMediaScanner, (s, e) =>
							{
								explorer.TreeView.Refresh(dest);
								if (explorer.CurrentPath == oldLoc)
								{
									explorer.TreeView.Refresh(oldLoc);
									explorer.ListView.Refresh();
								}
								else if (explorer.CurrentPath == dest)
									explorer.ListView.Refresh();
							}).Show();
						}
					}
				}
			}));

			// Files dragged from the computer carry string data and are pushed to the current
			// device.
			CopyHandler.Add(new Shared.Base.CopyHandler("local", typeof(string), (view, id, sender, receiver, dest, dropList, moveElements) =>
			{
				if (view is Explorer explorer)
				{
					new Actions.Windows.Copy(explorer.Device, sender, receiver, dest, dropList, moveElements, explorer.UseMediaScanner, (s, e) =>
					{
						explorer.TreeView.Refresh(dest);
						if (explorer.CurrentPath == dest)
							explorer.ListView.Refresh();

					}).Show();
				}
			}));
		}

		/// <summary>
		/// The client is made lazily from the bridge for the current device; it is null while no
		/// device is set, which the navigation and Reset checks rely on.
		/// </summary>
		internal IADBClient Cache
		{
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

		#endregion
	}
}
