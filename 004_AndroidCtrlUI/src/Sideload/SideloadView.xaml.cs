/*
 * Code-behind whose constructor only loads the view's XAML content.
 */
using System.Windows.Controls;

namespace AndroidCtrlUI.Sideload
{
	public partial class SideloadView : ContentControl
	{
		public SideloadView()
		{
			InitializeComponent();
		}
	}
}
