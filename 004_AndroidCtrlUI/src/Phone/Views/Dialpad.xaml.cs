using System.Windows.Controls;
namespace AndroidCtrlUI.Phone.Views
{
    public partial class Dialpad : ContentControl
    {
        /// <summary>
        /// Code-behind only loads the XAML markup.
        /// </summary>
        public Dialpad()
        {
            InitializeComponent();
        }
    }
}
