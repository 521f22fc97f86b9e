/*
 * Code-behind that only loads the XAML layout of the APK installer view.
 */
using System.Windows.Controls;

namespace AndroidCtrlUI.Apk;

public partial class InstallerView : ContentControl
{
    public InstallerView()
    {
        InitializeComponent();
    }
}
