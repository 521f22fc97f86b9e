using System.Windows.Controls;

namespace AndroidCtrlUI.Contacts.Views
{
    /// <summary>
    /// Represents a contact organization display.
    /// </summary>
    public partial class Organization : ContentControl
    {
        /// <summary>
        /// Creates the organization view from its XAML.
        /// </summary>
        public Organization()
        {
            this.InitializeComponent();
        }
    }
}
