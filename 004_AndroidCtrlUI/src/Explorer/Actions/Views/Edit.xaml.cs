using System.Windows;
using System.Windows.Controls;

using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Explorer.Actions.Models;

namespace AndroidCtrlUI.Explorer.Actions.Views
{
    /// <summary>A user control that edits a text file on the device.</summary>
    public partial class Edit : ContentControl
    {
        /// <summary>The constructor.</summary>
        public Edit()
        {
            // The content is defined in XAML. This control binds to the DataContext it inherits.
            InitializeComponent();
        }
    }
}
