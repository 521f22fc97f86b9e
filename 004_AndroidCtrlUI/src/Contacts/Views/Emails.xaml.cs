using System.Windows.Controls;

namespace AndroidCtrlUI.Contacts.Views
{
    /// <summary>
    /// Represents a contact email addresses view.
    /// </summary>
    public partial class Emails : ContentControl
    {
        /// <summary>
        /// Creates the e-mail addresses view from its XAML.
        /// </summary>
        public Emails()
        {
            this.InitializeComponent();
        }
    }
}
