using System.Windows;
using System.Windows.Controls;

namespace AndroidCtrlUI.Control.Views
{
    /// <summary>
    /// Device selector toolbar
    /// </summary>
    public partial class DeviceSelector : ContentControl
    {
        /// <summary>
        ///  Default constructor
        /// </summary>
        public DeviceSelector()
        {
            // Builds the visual tree declared in the XAML file that matches this class.
            this.InitializeComponent();
        }
    }
}
