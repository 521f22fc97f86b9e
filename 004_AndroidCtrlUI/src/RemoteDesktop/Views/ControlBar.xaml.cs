/*
 * Code-behind whose constructor only loads the control's markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using SharedUI.XTools;

namespace AndroidCtrlUI.RemoteDesktop.Views
{
    public partial class ControlBar : ContentControl
    {
        public ControlBar()
        {
            InitializeComponent();
        }
    }
}
