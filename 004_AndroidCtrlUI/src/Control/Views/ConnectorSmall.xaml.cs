using System.Windows;
using System.Windows.Controls;

namespace AndroidCtrlUI.Control.Views
{
    /// <summary>
    /// Samll version of the connector
    /// </summary>
    public partial class ConnectorSmall : ContentControl
    {
        /// <summary>
        ///  Default constructor
        /// </summary>
        public ConnectorSmall()
        {
            // Builds the visual tree declared in the XAML file that matches this class.
            this.InitializeComponent();
        }
    }
}
