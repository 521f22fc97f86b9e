using System.Windows;
using System.Windows.Controls;

namespace AndroidCtrlUI.Control.Views
{
    /// <summary>
    /// Menu version of control
    /// </summary>
    public partial class ControlMenu : MenuItem
    {
        /// <summary>
        ///  Default constructor
        /// </summary>
        public ControlMenu()
        {
            // Builds the visual tree declared in the XAML file that matches this class.
            this.InitializeComponent();
        }
    }
}
