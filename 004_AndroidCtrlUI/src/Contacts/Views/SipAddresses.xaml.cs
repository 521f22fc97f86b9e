using System.Windows.Controls;

namespace AndroidCtrlUI.Contacts.Views
{
    /// <summary>
    /// Represents a contact SIP ddresses display.
    /// </summary>
    public partial class SipAddresses : ContentControl
    {
        /// <summary>
        /// Creates the SIP addresses view from its XAML.
        /// </summary>
        public SipAddresses()
        {
            this.InitializeComponent();
        }
    }
}
