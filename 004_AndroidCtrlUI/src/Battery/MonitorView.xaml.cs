using System.Windows.Controls;

namespace AndroidCtrlUI.Battery;

public partial class MonitorView : ContentControl
{
    /// <summary>
    /// Code-behind only loads the XAML layout and adds no behavior.
    /// </summary>
    public MonitorView()
    {
        InitializeComponent();
    }
}
