/*
 * Code-behind that only loads the XAML of a single explorer view.
 */
using System.Windows.Controls;
namespace AndroidCtrlUI.Explorer.Views
{
    public partial class Explorer : ContentControl
    {
        public Explorer()
        {
            InitializeComponent();
        }
    }
}
