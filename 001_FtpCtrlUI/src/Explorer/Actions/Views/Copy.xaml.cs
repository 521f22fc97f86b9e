/*
 * Code-behind for the copy progress view; it only loads its XAML markup.
 */
#nullable enable
using System.Windows.Controls;
using FtpCtrlUI.Explorer.Actions.Models;

namespace FtpCtrlUI.Explorer.Actions.Views
{
    public partial class Copy : ContentControl
    {
        public Copy()
        {
            InitializeComponent();
        }
    }
}
