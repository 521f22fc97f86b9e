using System.Windows.Controls;

namespace AndroidCtrlUI.Contacts.Views
{
    /// <summary>
    /// Represents a contact instant messaging clients view.
    /// </summary>
    public partial class IMs : ContentControl
    {
        /// <summary>
        /// Creates the instant messaging view from its XAML.
        /// </summary>
        public IMs()
        {
            this.InitializeComponent();
        }
    }
}
