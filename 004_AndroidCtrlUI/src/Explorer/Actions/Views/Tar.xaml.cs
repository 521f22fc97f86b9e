using System.Windows;
using System.Windows.Controls;

using AndroidCtrl.ADB.ClientIO;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Explorer.Actions.Models;
using AndroidCtrlUI.Internal;

namespace AndroidCtrlUI.Explorer.Actions.Views
{
    /// <summary>A user control that tar/untar directoris on the device into/ from tar files.</summary>
    public partial class Tar : ContentControl
    {
        /// <summary>The constructor.</summary>
        public Tar()
        {
            // The content is defined in XAML. This control takes its data from the DataContext it
            // inherits.
            InitializeComponent();
        }
    }
}
