using System.Windows;
using System.Windows.Controls;

namespace AndroidCtrlUI.Control.Views
{
    /// <summary>
    /// Menu version of control for ADB
    /// </summary>
    public partial class ControlMenuADB : MenuItem
    {
        /// <summary>
        ///  Default constructor
        /// </summary>
        public ControlMenuADB()
        {
            // Builds the visual tree declared in the XAML file that matches this class.
            this.InitializeComponent();
        }
    }
}
