namespace AndroidCtrlUI.Explorer.Models
{
	using AndroidCtrl.Internal;
	using AndroidCtrlUI.RemoteDesktop;
	using AndroidCtrlUI.Shell;

	/// <summary>Represent the establish class of integration on the explorer.</summary>
	public class Integrations : INotify
	{
		/// <summary>
		/// These flags only report whether an integration is enabled; the window delegates are kept
		/// apart and are never created here.
		/// </summary>
		private bool _remoteDesktop, _shell;
		private RemoteDesktopWindow _remoteDesktopWindowHandler;
		private ShellWindow _shellWindowHandler;

		/// <summary>
		/// Only code in this assembly can create an instance, so the explorer owns the integration
		/// settings it exposes.
		/// </summary>
		internal Integrations() { /* Empty */ }

		/// <summary>Gets or sets if Remote Desktop integration is enabled or not.</summary>
		public bool RemoteDesktop
		{
			get { return _remoteDesktop; }
			set
			{
				if (_remoteDesktop != value)
				{
					_remoteDesktop = value;
					OnPropertyChanged(nameof(RemoteDesktop));
				}
			}
		}
		/// <summary>Represent a delegate useful to manage the remote desktop window used on the explorer.</summary>
		public RemoteDesktopWindow RemoteDesktopWindow
		{
			get { return _remoteDesktopWindowHandler; }
			set
			{
				// Setting a window delegate raises no change notification, unlike the enable
				// flags.
				if (!ReferenceEquals(_remoteDesktopWindowHandler, value))
					_remoteDesktopWindowHandler = value;
			}
		}
		/// <summary>Gets or sets if Shell integration is enabled or not.</summary>
		public bool Shell
		{
			get { return _shell; }
			set
			{
				if (_shell != value)
				{
					_shell = value;
					OnPropertyChanged(nameof(Shell));
				}
			}
		}
		/// <summary>Represent a delegate useful to manage the shell window used on the explorer.</summary>
		public ShellWindow ShellWindow
		{
			get { return _shellWindowHandler; }
			set
			{
				if (!ReferenceEquals(_shellWindowHandler, value))
					_shellWindowHandler = value;
			}
		}
	}
}
