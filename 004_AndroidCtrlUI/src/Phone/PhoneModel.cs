/*
 * Backs a phone dialer view. Commands build a number from keypad symbols and call, dial, hang up
 * or add a contact through an ADB client for the current device. The model owns an ADBridge
 * created for the starting device. When ActOnDllSelection is on, the model follows the bridge's
 * Selected and Removed events; when it is off, Device is set directly. Every device change clears
 * the cached client, and Cache rebuilds it lazily from the bridge under syncDevice.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.Internal;

using SharedUI.XTools;

namespace AndroidCtrlUI.Phone
{
	/// <summary>
	/// Provides the data context for the AndroidCtrlUI's Phone UI.
	/// </summary>
	public sealed class PhoneModel : INotify, IDisposable
	{
		#region Construction

		/// <summary>
		/// Defaults to the ADBLib bridge, with no device and without following bridge selection.
		/// </summary>
		public PhoneModel() : this(BridgeMode.ADBLib, false)
		{
		}

		/// <summary>
		/// Initializes 'PhoneModel' instance with the given parameters.
		/// </summary>
		public PhoneModel(bool actOnDllSelection, IDeviceInfo device = null) : this(BridgeMode.ADBLib, actOnDllSelection, device)
		{
		}

		/// <summary>
		/// Initializes 'PhoneModel' instance with the given parameters.
		/// </summary>
		/// <param name="device"/>
		/// <exception cref="ArgumentException"/>
		public PhoneModel(BridgeMode bridge, bool actOnDllSelection, IDeviceInfo device = null)
		{
			if (bridge == BridgeMode.None)
			{
				throw ExFactory.ArgumentADBridgeModeNone(nameof(bridge));
			}

			lock (syncDevice)
			{
				_device = device;
				_actOnDllSelection = actOnDllSelection;

				// The bridge is created once and kept for the model's life. Handlers are attached
				// here only when following selection, the same pair that the ActOnDllSelection
				// setter adds or removes.
				_bridge = ADBridge.CreateFrom(_device, bridge);

				if (_actOnDllSelection)
				{
					_bridge.Removed += Removed;
					_bridge.Selected += Selected;
				}
			}
		}

		/// <summary>
		/// The _disposed flag makes repeated calls dispose the bridge only once.
		/// </summary>
		public void Dispose()
		{
			if (!_disposed)
			{
				if (_bridge != null)
				{
					_bridge.Dispose();
				}

				_cache = null;

				_disposed = true;
			}

			GC.SuppressFinalize(this);
		}

		#endregion Construction

		#region Fields

		private bool _disposed = false;

		private bool _isHidden = false;

		private bool _actOnDllSelection;

		private string _number = string.Empty;
		private string _contact = string.Empty;

		/// <summary>
		/// Client for _device. Null means Cache must rebuild it. It is guarded together with
		/// _device by syncDevice.
		/// </summary>
		private IADBClient _cache;
		private IDeviceInfo _device;
		private readonly ADBridge _bridge;

		private readonly object syncActOnDllSelection = new object();
		private readonly object syncDevice = new object();
		private readonly object syncUpdate = new object();

		#endregion Fields

		#region Properties

		public bool ActOnDllSelection
		{
			get
			{
				lock (syncActOnDllSelection)
				{
					return _actOnDllSelection;
				}
			}
			// Handlers are added or removed only when the value really changes, so setting true
			// twice never subscribes twice.
			set
			{
				lock (syncActOnDllSelection)
				{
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
		}

		public string Contact
		{
			get
			{
				return _contact;
			}
			set
			{
				if (_contact != value)
				{
					_contact = value;
					OnPropertyChanged(nameof(Contact));
				}
			}
		}

		public IDeviceInfo Device
		{
			get
			{
				lock (syncDevice)
				{
					return _device;
				}
			}
			set
			{
				// While following bridge selection, assignments are ignored without raising
				// anything.
				if (!ActOnDllSelection)
				{
					lock (syncDevice)
					{
						if (_device != value)
						{
							_cache = null;

							_device = value;
							// The bridge is switched along with the field, so the next Cache read
							// builds a client for the new device.
							_bridge.Switch(_device);

							OnPropertyChanged(nameof(Device));
						}
					}
				}
			}
		}

		public string Number
		{
			get
			{
				return _number;
			}
			set
			{
				if (_number != value)
				{
					_number = value;
					OnPropertyChanged(nameof(Number));
				}
			}
		}

		public bool IsHidden
		{
			get
			{
				return _isHidden;
			}
			set
			{
				if (_isHidden != value)
				{
					_isHidden = value;
					OnPropertyChanged(nameof(IsHidden));
				}
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Replaces the device info with a refreshed copy on a background task. Nothing happens
		/// when either device is null. The task applies the copy only if the serial still matches
		/// the current device when it runs, so an update that arrives after the device changed is
		/// dropped.
		/// </summary>
		public void UpdateDevice(IDeviceInfo device)
		{
			if (Device != null && device != null)
			{
				lock (syncUpdate)
				{
					Task.Factory.StartNew(() =>
					{
						// Taking syncUpdate again inside the task makes queued updates apply one
						// at a time; the outer lock only covers scheduling.
						lock (syncUpdate)
						{
							lock (syncDevice)
							{
								if (_device?.Serial == device?.Serial)
								{
									_cache = null;

									_device = device;
									_bridge.Switch(_device);

									// This notification is raised on a thread-pool thread.
									OnPropertyChanged(nameof(Device));
								}
							}
						}
					}, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
				}
			}
		}

		#endregion Methods

		#region Commands

		public ICommand IAdd
		{
			get
			{
				// Runs only with a client, a number and a contact name. On success it clears only
				// the name, so the number stays ready for calling.
				return _iAdd ?? (_iAdd = new UICommand((p) =>
				{
					if (Cache != null && !string.IsNullOrEmpty(Number) && !string.IsNullOrEmpty(Contact))
					{
						if (Cache.Device.Phone.AddContact(Contact, Number, null))
						{
							Contact = string.Empty;
						}
					}
				}));
			}
		}

		private ICommand _iAdd;

		public ICommand ICall
		{
			get
			{
				return _iCall ?? (_iCall = new UICommand<string>((p) =>
				{
					if (Cache != null && !string.IsNullOrEmpty(Number))
					{
						// The parameter chooses the action, and an unknown value does nothing.
						// Hang-up also needs a non-empty number, because the check above covers
						// all three actions.
						if (p == "call")
						{
							Cache?.Device.Phone.Call(Number);
						}
						else if (p == "dial")
						{
							Cache?.Device.Phone.Dial(Number);
						}
						else if (p == "hangup")
						{
							Cache?.Device.Phone.EndCall();
						}
					}
				}));
			}
		}

		private ICommand _iCall;

		public ICommand IDelete
		{
			get
			{
				return _iDelete ?? (_iDelete = new UICommand((p) =>
				{
					// Drops the last character, so "123" becomes "12"; an empty number stays
					// empty.
					Number = Number.Length > 0 ? Number[0..^1] : string.Empty;
				}));
			}
		}

		private ICommand _iDelete;

		public ICommand IDial
		{
			get
			{
				return _iDial ?? (_iDial = new UICommand<string>((p) =>
				{
					// Only the twelve keypad symbols are appended; any other parameter, null
					// included, is ignored.
					if (DIAL_SYMBOLS.Contains(p))
					{
						Number += p;
					}
				}));
			}
		}

		private static readonly string[] DIAL_SYMBOLS = new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "*", "#" };

		private ICommand _iDial;

		public ICommand IHide
		{
			get
			{
				return _iHide ?? (_iHide = new UICommand((p) =>
				{
					IsHidden = !IsHidden;
				}));
			}
		}

		private ICommand _iHide;

		public ICommand IOnKeyDown
		{
			get
			{
				return _iOnKeyDown ?? (_iOnKeyDown = new UICommand<KeyEventArgs>((p) =>
				{
					ModifierKeys modifiers = p.KeyboardDevice.Modifiers;

					// Shift with Left, Right or OemPlus passes, and digit, numpad and Multiply
					// keys pass only without Shift. Every other key is marked Handled and never
					// reaches the input, so Shift+D3, Backspace and unshifted arrows are blocked
					// while D3 passes.
					if (((p.Key == Key.Left || p.Key == Key.Right || p.Key == Key.OemPlus) && modifiers.HasFlag(ModifierKeys.Shift)) ||
						(KEYS.Contains(p.Key) && !modifiers.HasFlag(ModifierKeys.Shift)))
					{
						return;
					}
					else
					{
						p.Handled = true;
					}
				}));
			}
		}
		private static readonly Key[] KEYS = new Key[] { Key.D0, Key.D1, Key.D2, Key.D3, Key.D4, Key.D5, Key.D6, Key.D7, Key.D8, Key.D9, Key.Multiply, Key.NumPad0, Key.NumPad1, Key.NumPad2, Key.NumPad3, Key.NumPad4, Key.NumPad5, Key.NumPad6, Key.NumPad7, Key.NumPad8, Key.NumPad9 };

		private ICommand _iOnKeyDown;

		#endregion Commands

		#region Events

		private void Removed(object sender, DeviceRemovedEventArgs e)
		{
			// Only removal of the current device clears it; the bridge is not switched here.
			if (Device?.Serial == e.ID)
			{
				lock (syncDevice)
				{
					_cache = null;

					_device = null;

					OnPropertyChanged(nameof(Device));
				}
			}
		}

		private void Selected(object sender, DeviceSelectedEventArgs e)
		{
			// Selecting another device looks it up by ID and switches the bridge. Selecting the
			// current one again refreshes its info through UpdateDevice in the background.
			if (Device?.Serial != e.ID)
			{
				lock (syncDevice)
				{
					_cache = null;
					_device = ADBridge.FindDevice(e.ID);
					_bridge.Switch(_device);

					OnPropertyChanged(nameof(Device));
				}
			}
			else
			{
				UpdateDevice(ADBridge.FindDevice(e.ID));
			}
		}

		#endregion Events

		#region Accessors

		/// <summary>
		/// Builds the client on first use after each device change and returns null while no device
		/// is set; every command checks for that null before use.
		/// </summary>
		private IADBClient Cache
		{
			get
			{
				lock (syncDevice)
				{
					if (_cache == null && _device != null)
					{
						_cache = _bridge.Instance(_device);
					}
					return _cache;
				}
			}
		}

		#endregion Accessors
	}
}
