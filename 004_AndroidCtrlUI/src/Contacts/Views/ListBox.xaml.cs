using System.Windows;
using System.Windows.Controls;

namespace AndroidCtrlUI.Contacts.Views
{
    /// <summary>
    /// Represents a list design of contacts.
    /// </summary>
    public partial class ListBox : ContentControl
    {
        /// <summary>
        /// Creates the contact list layout from its XAML markup.
        /// </summary>
        public ListBox()
        {
            this.InitializeComponent();
        }
    }
}
