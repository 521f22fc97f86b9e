using System.Windows.Controls;

namespace AndroidCtrlUI.Contacts.Views
{
    /// <summary>
    /// Represents a contact events view.
    /// </summary>
    public partial class Events : ContentControl
    {
        /// <summary>
        /// Creates the contact events view from its XAML.
        /// </summary>
        public Events()
        {
            this.InitializeComponent();
        }
    }
}
