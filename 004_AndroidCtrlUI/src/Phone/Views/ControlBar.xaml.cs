using System.Windows.Controls;
namespace AndroidCtrlUI.Phone.Views
{
    public partial class ControlBar : ContentControl
    {
        /// <summary>
        /// Code-behind only loads the XAML markup.
        /// </summary>
        public ControlBar()
        {
            InitializeComponent();
        }
    }
}
