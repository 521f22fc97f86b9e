/*
 * Code-behind that only loads the XAML layout of one explorer session.
 */
using System.Windows.Controls;

namespace FtpCtrlUI.Explorer.Views
{
	public partial class Explorer : ContentControl
	{
		public Explorer()
		{
			InitializeComponent();
		}
	}
}
