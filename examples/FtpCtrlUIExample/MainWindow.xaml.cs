using System.Windows;
using FtpCtrlUI.Explorer;
using FtpCtrlUI.ServerManager;

namespace FtpCtrlUIExample
{
	public partial class MainWindow : Window
	{
		private readonly MultiExplorerModel _model = new MultiExplorerModel();

		/// <summary>
		/// Hosts the multi-session explorer: its connector bar opens sessions, each in its own tab.
		/// Closing the window closes every session.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();
			ExplorerView.DataContext = _model;
			Closed += (s, e) => _model.Dispose();
		}

		/// <summary>
		/// Opens the server manager in its own window; a server connected from it opens as a new tab
		/// of the explorer, and the manager closes itself after saving.
		/// </summary>
		private void OpenServerManager(object sender, RoutedEventArgs e)
		{
			var window = new Window { Owner = this, Title = "Server manager", Width = 700, Height = 500 };
			var model = new ServerManagerModel(_model, (s, a) => window.Close());

			window.Content = new ServerManagerView { DataContext = model };
			window.Closed += (s, a) => model.Dispose();
			window.ShowDialog();
		}
	}
}
