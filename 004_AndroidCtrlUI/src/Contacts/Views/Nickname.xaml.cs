using System.Windows.Controls;

namespace AndroidCtrlUI.Contacts.Views
{
    /// <summary>
    /// Represents a contact nickname display.
    /// </summary>
    public partial class Nickname : ContentControl
    {
        /// <summary>
        /// Creates the nickname view from its XAML.
        /// </summary>
        public Nickname()
        {
            this.InitializeComponent();
        }
    }
}
