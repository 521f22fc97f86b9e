using System.Windows.Controls;

namespace AndroidCtrlUI.Contacts.Views
{
    /// <summary>
    /// Represents a contact postal addersses display.
    /// </summary>
    public partial class PostalAddresses : ContentControl
    {
        /// <summary>
        /// Creates the postal addresses view from its XAML markup.
        /// </summary>
        public PostalAddresses()
        {
            this.InitializeComponent();
        }
    }
}
