using System.Windows;
using System.Windows.Controls;

using AndroidCtrl.ADB.ClientIO;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Explorer.Actions.Models;
using AndroidCtrlUI.Internal;

namespace AndroidCtrlUI.Explorer.Actions.Views
{
    /// <summary>A user control that deletes directories and files on the device.</summary>
    public partial class Delete : ContentControl
    {
        /// <summary>The constructor.</summary>
        public Delete()
        {
            // The content is defined in XAML. This control takes its data from the DataContext it
            // inherits.
            InitializeComponent();
        }
    }
}
