/*
 * Code-behind for the server tree view; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace FtpCtrlUI.ServerManager.Views
{
    /// <summary>
    /// Interaktionslogik für TreeView.xaml
    /// </summary>
    public partial class TreeView : ContentControl
    {
        public TreeView()
        {
            this.InitializeComponent();
        }
    }
}
