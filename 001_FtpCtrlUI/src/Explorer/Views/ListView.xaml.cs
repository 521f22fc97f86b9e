/*
 * Code-behind that only loads the XAML layout of the list view.
 */
using System.Windows.Controls;

namespace FtpCtrlUI.Explorer.Views
{
	public partial class ListView : ContentControl
	{
		public ListView()
		{
			InitializeComponent();
		}
	}
}
