using System.Windows;
using Window = System.Windows.Window;
using System.Windows.Controls;

using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Explorer.Actions.Models;

namespace AndroidCtrlUI.Explorer.Actions.Views
{
    /// <summary>A user control tha shows the properties of a file, directory or mount point.</summary>
    public partial class Properties : ContentControl
    {
        /// <summary>The constructor.</summary>
        public Properties()
        {
            // The content is defined in XAML. This control takes its data from the DataContext it
            // inherits.
            InitializeComponent();
        }
    }
}
