using System.Windows;
using System.Windows.Controls;

namespace AndroidCtrlUI.Contacts
{
    /// <summary>
    /// Represents a content control main view.
    /// </summary>
    public partial class ContactsView : ContentControl
    {
        /// <summary>
        /// Creates the main contacts view from its XAML.
        /// </summary>
        public ContactsView()
        {
            this.InitializeComponent();
        }
    }
}
