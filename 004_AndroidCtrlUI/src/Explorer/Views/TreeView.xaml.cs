/*
 * Code-behind that only loads the XAML markup of this tree view.
 */
using System.Windows.Controls;
namespace AndroidCtrlUI.Explorer.Views
{
    public partial class TreeView : ContentControl
    {
        public TreeView()
        {
            InitializeComponent();
        }
    }
}
