/*
 * Content control code-behind; its constructor does nothing but load the markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using AndroidCtrl;
using SharedUI.XTools;

namespace AndroidCtrlUI.RemoteDesktop.Views
{
    public partial class Desktop : ContentControl
    {
        public Desktop()
        {
            InitializeComponent();
        }
    }
}
