/*
 * Code-behind for the server manager view; it only loads the view's XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace FtpCtrlUI.ServerManager
{
    /// <summary>
    /// Interaktionslogik für ServerManagerView.xaml
    /// </summary>
    public partial class ServerManagerView : ContentControl
    {
        public ServerManagerView()
        {
            this.InitializeComponent();
        }
    }
}
