using System.Windows;
using System.Windows.Controls;

namespace AndroidCtrlUI.Control.Views
{
    /// <summary>
    /// Menu version of the connector
    /// </summary>
    public partial class ConnectorMenu : MenuItem
    {
        /// <summary>
        ///  Default constructor
        /// </summary>
        public ConnectorMenu()
        {
            // Builds the visual tree declared in the XAML file that matches this class.
            this.InitializeComponent();
        }
    }
}
