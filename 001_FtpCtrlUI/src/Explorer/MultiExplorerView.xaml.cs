/*
 * Code-behind that only loads the XAML layout of the multi-session view.
 */
using System.Windows.Controls;

namespace FtpCtrlUI.Explorer
{
	public partial class MultiExplorerView : ContentControl
	{
		public MultiExplorerView()
		{
			InitializeComponent();
		}
	}
}
