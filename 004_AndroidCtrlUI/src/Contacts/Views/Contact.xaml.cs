using System.Windows.Controls;

namespace AndroidCtrlUI.Contacts.Views
{
    /// <summary>
    /// Represents a contact view.
    /// </summary>
    public partial class Contact : ContentControl
    {
        /// <summary>
        /// Creates the contact view from its XAML.
        /// </summary>
        public Contact()
        {
            this.InitializeComponent();
        }
    }
}
