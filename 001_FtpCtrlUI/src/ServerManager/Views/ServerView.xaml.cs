/*
 * Code-behind for the server edit view; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace FtpCtrlUI.ServerManager.Views
{
    /// <summary>
    /// Interaktionslogik für ServerView.xaml
    /// </summary>
    public partial class ServerView : ContentControl
    {
        public ServerView()
        {
            InitializeComponent();
        }
    }
}
