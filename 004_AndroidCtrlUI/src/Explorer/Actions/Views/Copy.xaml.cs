using System.Windows;
using System.Windows.Controls;

using AndroidCtrl.ADB.ClientIO;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Explorer.Actions.Models;
using AndroidCtrlUI.Internal;

namespace AndroidCtrlUI.Explorer.Actions.Views
{
    /// <summary>A user control that copies or moves files and directoris on the device.</summary>
    public partial class Copy : ContentControl
    {
        /// <summary>The constructor.</summary>
        public Copy()
        {
            // The content is defined in XAML. This control takes its data from the DataContext it
            // inherits.
            InitializeComponent();
        }
    }
}
