/*
 * Code-behind for the remote desktop content control; the constructor only loads the control's
 * markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using AndroidCtrl;
using AndroidCtrlUI.Internal;
using SharedUI.XTools;

namespace AndroidCtrlUI.RemoteDesktop
{
    public partial class RemoteDesktopView : ContentControl
    {
        public RemoteDesktopView()
        {
            InitializeComponent();
        }
    }
}
