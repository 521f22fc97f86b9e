using System.Windows.Controls;

namespace AndroidCtrlUI.Contacts.Views
{
    /// <summary>
    /// Represents a contact note display.
    /// </summary>
    public partial class Note : ContentControl
    {
        /// <summary>
        /// Creates the note view from its XAML.
        /// </summary>
        public Note()
        {
            this.InitializeComponent();
        }
    }
}
