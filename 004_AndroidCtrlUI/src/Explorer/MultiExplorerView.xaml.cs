/*
 * Code-behind that only loads the XAML of the multi-device explorer view.
 */
using System.Windows.Controls;
namespace AndroidCtrlUI.Explorer
{
    public partial class MultiExplorerView : ContentControl
    {
        public MultiExplorerView()
        {
            InitializeComponent();
        }
    }
}
