using System.Windows.Controls;

namespace AndroidCtrlUI.Contacts.Views
{
    /// <summary>
    /// Represents a contact phone numbers display.
    /// </summary>
    public partial class Phones : ContentControl
    {
        /// <summary>
        /// Creates the phone numbers view from its XAML.
        /// </summary>
        public Phones()
        {
            this.InitializeComponent();
        }
    }
}
