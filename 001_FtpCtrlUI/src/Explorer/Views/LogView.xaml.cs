/*
 * Code-behind that only loads the XAML layout of the log view.
 */
using System.Windows.Controls;

namespace FtpCtrlUI.Explorer.Views
{
	public partial class LogView : ContentControl
	{
		public LogView()
		{
			InitializeComponent();
		}
	}
}
