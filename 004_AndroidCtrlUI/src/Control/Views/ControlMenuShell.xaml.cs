using System.Windows;
using System.Windows.Controls;

namespace AndroidCtrlUI.Control.Views
{
    /// <summary>
    /// Menu version of control for ADB only
    /// </summary>
    public partial class ControlMenuShell : MenuItem
    {
        /// <summary>
        ///  Default constructor
        /// </summary>
        public ControlMenuShell()
        {
            // Builds the visual tree declared in the XAML file that matches this class, for the
            // shell menu.
            this.InitializeComponent();
        }
    }
}
