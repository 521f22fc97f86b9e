using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FtpCtrl;
using SharedUI.Tools;
using SharedUI.XTools;

namespace FtpCtrlUI.Explorer.Models
{
	public sealed class Connector : FtpCtrl.Internal.INotify
	{
		#region Variables

		private bool _showDisconnect = true;

		private string _host;
		private string _port;
		private string _user;

		private Explorer _viewModel;
		private MultiExplorerModel _baseModel;

		private ICommand _iConnect;
		private ICommand _iDisconnect;
		private ICommand _iGotFocus;
		private ICommand _iIPLostFocus;
		private ICommand _iPortLostFocus;

		private readonly object syncUpdate = new object();

		#endregion

		#region Constructors

		/// <summary>
		/// Single-session mode: a non-empty clientID fills the fields asynchronously from that
		/// client's current settings.
		/// </summary>
		public Connector(Explorer viewModel, string clientID = null)
		{
			_port = "21";
			_host = "0.0.0.0";

			_viewModel = viewModel;
			if (!string.IsNullOrEmpty(clientID))
			{
				UpdateClient(clientID);
			}
		}

		/// <summary>
		/// Multi-session mode: each successful connect adds a new session to baseModel instead of
		/// reusing one.
		/// </summary>
		internal Connector(MultiExplorerModel baseModel)
		{
			_port = "21";
			_host = "0.0.0.0";
			_baseModel = baseModel;
		}

		#endregion
		#region Properties

		public string Host
		{
			get
			{
				return _host;
			}
			set
			{
				if (_host != value)
				{
					_host = value;
					OnPropertyChanged(nameof(Host));
				}
			}
		}
		public string Port
		{
			get
			{
				return _port;
			}
			set
			{
				if (_port != value)
				{
					_port = value;
					OnPropertyChanged(nameof(Port));
				}
			}
		}
		public bool ShowDisconnect
		{
			get
			{
				return _showDisconnect;
			}
			set
			{
				if (_showDisconnect != value)
				{
					_showDisconnect = value;
					OnPropertyChanged(nameof(ShowDisconnect));
				}
			}
		}
		public string Username
		{
			get
			{
				return _user;
			}
			set
			{
				if (_user != value)
				{
					_user = value;
					OnPropertyChanged(nameof(Username));
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Copies host, port and user name from the registered client on a thread-pool task, so the
		/// properties change and notify after this call has returned. The inner lock makes the
		/// copies from repeated calls run one at a time. Nothing is copied if the client has no
		/// host yet.
		/// </summary>
		public void UpdateClient(string clientID)
		{
			lock (syncUpdate)
			{
				Task.Factory.StartNew(() =>
				{
					lock (syncUpdate)
					{
						if (clientID is not null)
						{
							var target = FtpManager.Instance(clientID);
							if (!string.IsNullOrEmpty(target.Host))
							{
								this.Host = target.Host;
								this.Port = target.Port.ToString(System.Globalization.CultureInfo.InvariantCulture);
								this.Username = target.Credentials?.Username;
							}
						}
					}
				}, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
			}
		}

		#endregion
		#region Commands

		public ICommand IConnect
		{
			get
			{
				return _iConnect ?? (_iConnect = new UICommand<PasswordBox>(p =>
				{
					if (!string.IsNullOrEmpty(Host) && Host != "0.0.0.0")
					{
						// An unparsable port, such as "abc" or an empty field, falls back to 21.
						if (!int.TryParse(Port, out int port))
						{
							port = 21;
						}

						// Multi mode registers a fresh client for the host. RegisterClient returns
						// false for an ID already shown, and in that case no connection is
						// started.
						if (_baseModel is not null)
						{
							var client = FtpManager.Register(Host);
							if (client != null && !client.IsConnected)
							{
								client.Host = Host;
								client.Port = port;
								client.SetCredentials(Username, p.SecurePassword.Copy());

								if (_baseModel.RegisterClient(client.ID))
								{
									client.Connect();
								}
							}
						}
						else if (_viewModel is not null)
						{
							// A session without an ID gets one from FtpManager before Cache is
							// used.
							if (string.IsNullOrEmpty(_viewModel.ID))
							{
								_viewModel.ID = FtpManager.Register(Host).ID;
							}

							if (_viewModel.Cache?.IsConnected == false)
							{
								// Without a password box, the cached client reconnects with its
								// existing settings, and only if host and port are unchanged.
								// Otherwise nothing happens.
								if (p == null && _viewModel.Cache.Host == Host &&
									_viewModel.Cache.Port.ToString(System.Globalization.CultureInfo.InvariantCulture) == Port)
								{
									_viewModel.Cache.Connect();
								}
								else if (p != null)
								{
									_viewModel.Cache.Host = Host;
									_viewModel.Cache.Port = port;
									_viewModel.Cache.SetCredentials(Username, p.SecurePassword.Copy());
									_viewModel.Cache.Connect();
								}
							}
						}
					}
				}, p => Host != "0.0.0.0"));
			}
		}
		public ICommand IDisconnect
		{
			get
			{
				return _iDisconnect ?? (_iDisconnect = new UICommand(p =>
				{
					// In multi mode this command does nothing.
					if (_baseModel is null && _viewModel is not null)
					{
						_viewModel.Cache?.Disconnect();
					}
				}));
			}
		}

		public ICommand IGotFocus
		{
			get
			{
				return _iGotFocus ?? (_iGotFocus = new UICommand<RoutedEventArgs>(p =>
				{
					// Compares the box text rather than the bound value, so whichever field still
					// shows a placeholder is cleared.
					if (p.OriginalSource is TextBox t)
					{
						if (t.Text == "0.0.0.0")
						{
							Host = string.Empty;
						}
						else if (t.Text == "21")
						{
							Port = string.Empty;
						}
					}
				}));
			}
		}
		public ICommand IIPLostFocus
		{
			get
			{
				return _iIPLostFocus ?? (_iIPLostFocus = new UICommand<RoutedEventArgs>(p =>
				{
					if (p.OriginalSource is TextBox t && string.IsNullOrEmpty(t.Text))
					{
						Host = "0.0.0.0";
					}
				}));
			}
		}
		public ICommand IPortLostFocus
		{
			get
			{
				return _iPortLostFocus ?? (_iPortLostFocus = new UICommand<RoutedEventArgs>(p =>
				{
					if (p.OriginalSource is TextBox t && string.IsNullOrEmpty(t.Text))
					{
						Port = "21";
					}
				}));
			}
		}

		#endregion
	}
}
