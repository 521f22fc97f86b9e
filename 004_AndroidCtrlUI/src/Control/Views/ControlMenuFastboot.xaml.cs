using System.Windows;
using System.Windows.Controls;

namespace AndroidCtrlUI.Control.Views
{
    /// <summary>
    /// Menu version of control for Fastboot
    /// </summary>
    public partial class ControlMenuFastboot : MenuItem
    {
        /// <summary>
        ///  Default constructor
        /// </summary>
        public ControlMenuFastboot()
        {
            // Builds the visual tree declared in the XAML file that matches this class, for the
            // Fastboot menu.
            this.InitializeComponent();
        }
    }
}
