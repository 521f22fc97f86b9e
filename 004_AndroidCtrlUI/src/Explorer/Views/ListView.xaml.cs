/*
 * Code-behind that only loads the XAML markup of this list view.
 */
using System.Windows.Controls;
namespace AndroidCtrlUI.Explorer.Views
{
    public partial class ListView : ContentControl
    {
        public ListView()
        {
            InitializeComponent();
        }
    }
}
