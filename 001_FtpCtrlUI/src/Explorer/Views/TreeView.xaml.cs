/*
 * Code-behind that only loads the XAML layout of the tree view.
 */
using System.Windows.Controls;
using FtpCtrlUI.Explorer.Models;

namespace FtpCtrlUI.Explorer.Views
{
	public partial class TreeView : ContentControl
	{
		public TreeView()
		{
			InitializeComponent();
		}
	}
}
