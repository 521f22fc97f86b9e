/*
 * Code-behind for the delete progress view, which only loads its markup.
 */
#nullable enable
using System.Windows.Controls;

namespace FtpCtrlUI.Explorer.Actions.Views
{
    public partial class Delete : UserControl
    {
        public Delete()
        {
            InitializeComponent();
        }
    }
}
