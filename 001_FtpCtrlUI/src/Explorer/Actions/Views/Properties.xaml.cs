/*
 * Code-behind for the properties view; the constructor only loads its XAML.
 */
using System.Windows.Controls;
using FtpCtrlUI.Explorer.Actions.Models;

namespace FtpCtrlUI.Explorer.Actions.Views
{
    public partial class Properties : ContentControl
    {
        public Properties()
        {
            InitializeComponent();
        }
    }
}
