using System.Windows.Controls;

namespace AndroidCtrlUI.Contacts.Views
{
    /// <summary>
    /// Represents a contact relations display.
    /// </summary>
    public partial class Relations : ContentControl
    {
        /// <summary>
        /// Creates the relations view from its XAML.
        /// </summary>
        public Relations()
        {
            this.InitializeComponent();
        }
    }
}
