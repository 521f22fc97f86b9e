/*
 * Manages one process-wide tray icon, created lazily through Instance and hidden until Init gives
 * it the executable's icon and the product name. It shows device details as balloon tips and
 * restores the main window on double-click. Dispose releases the icon and clears the shared
 * instance, so the next Instance read creates a new one.
 */
using AndroidCtrl;
using System;
using System.Windows;
using Forms = System.Windows.Forms;

namespace AndroidCtrlUI.Tools
{
	public sealed class TrayNotify : IDisposable
	{
		private static readonly Object syncInstance = new Object();
		private static TrayNotify _instance;
		private Forms.NotifyIcon _notify;
		private Boolean _disposed;

		private TrayNotify()
		{
			_notify = new Forms.NotifyIcon() { Visible = false };
		}

		#region Properties
		public static TrayNotify Instance
		{
			// Locked so that concurrent first reads share one instance.
			get { lock (syncInstance) { return _instance ?? (_instance = new TrayNotify()); } }
		}
		public static Boolean IsActive => _instance != null;
		#endregion

		#region Interface IDispose
		public void Dispose()
		{
			if (!_disposed)
			{
				_notify?.Dispose();
				lock (syncInstance)
					_instance = null;
				_disposed = true;
			}
			GC.SuppressFinalize(this);
		}
		#endregion

		#region Methods
		public void Init()
		{
			if (_notify != null)
			{
				_notify.Icon = SharedUI.Tools.Icons.OfPath(Forms.Application.ExecutablePath, true, true, false);
				_notify.Text = Forms.Application.ProductName;
				_notify.Visible = true;
				_notify.DoubleClick += NotifyDoubleClick;
			}
		}
		public void SetBalloonTip(String data)
		{
			_notify?.ShowBalloonTip(5000, Forms.Application.ProductName, data, Forms.ToolTipIcon.Info);
		}
		public void SetDeviceInfo(IDeviceInfo device)
		{
			if (device != null)
			{
				// ADB and Recovery devices show five lines, Fastboot devices show serial and
				// state, and any other mode shows nothing.
				switch (device.Mode)
				{
					case DeviceMode.ADB:
					case DeviceMode.Recovery:
						SetBalloonTip(String.Join('\n', device.Serial, device.State, device.Product, device.Model, device.Device));
						break;
					case DeviceMode.Fastboot:
						SetBalloonTip(String.Join('\n', device.Serial, device.State));
						break;
				}
			}
		}
		#endregion

		#region Buddies
		private void NotifyDoubleClick(Object sender, EventArgs e)
		{
			var window = Application.Current.MainWindow;
			if (window != null)
			{
				// A minimized main window is restored before it is activated, and a missing main
				// window is ignored.
				if (window.WindowState == WindowState.Minimized)
					window.WindowState = WindowState.Normal;
				window.Activate();
			}
		}
		#endregion
	}
}
