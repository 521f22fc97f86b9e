/*
 * Code-behind that only loads the XAML layout of the connection form.
 */
using FtpCtrlUI.Explorer.Models;
using System.Windows.Controls;

namespace FtpCtrlUI.Explorer.Views
{
	public partial class Connector : ContentControl
	{
		public Connector()
		{
			InitializeComponent();
		}
	}
}
