using System.Net;
using System.Windows;
using FtpCtrl.Config;

namespace FtpCtrlUIExample
{
	public partial class App : Application
	{
		/// <summary>
		/// Does the host program's part before the main window is made: the texts of FtpCtrlUI (and
		/// SharedUI) for the current UI culture, and the encrypted server list (config.ftp.bin beside
		/// the program) that the server manager edits.
		/// </summary>
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			FtpCtrlUI.Tools.Language.AutoLoad();

			// A real host takes the key and vector from its user or its own secret store; the same
			// pair must be given on every start, or the stored servers cannot be read.
			ConfigManager.Create(new NetworkCredential(string.Empty, "FtpCtrlUIExample key").SecurePassword,
				new NetworkCredential(string.Empty, "FtpCtrlUIExample vector").SecurePassword);
		}
	}
}
