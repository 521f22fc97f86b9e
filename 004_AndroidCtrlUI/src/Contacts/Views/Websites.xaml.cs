using System.Windows.Controls;

namespace AndroidCtrlUI.Contacts.Views
{
    /// <summary>
    /// Represents a contact websites display.
    /// </summary>
    public partial class Websites : ContentControl
    {
        /// <summary>
        /// Creates the websites view from its XAML.
        /// </summary>
        public Websites()
        {
            this.InitializeComponent();
        }
    }
}
