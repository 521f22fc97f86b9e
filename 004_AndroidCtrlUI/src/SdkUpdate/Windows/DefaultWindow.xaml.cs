/*
 * Window for the SDK updater; it rejects a null model and uses the model as its DataContext.
 */
using AndroidCtrl.Internal;

namespace AndroidCtrlUI.SdkUpdate.Windows;

public partial class DefaultWindow : System.Windows.Window 
{
    public DefaultWindow(SdkUpdaterModel model)
    {
        InitializeComponent();
        DataContext = model ?? throw ExFactory.ArgumentNull(nameof(model), typeof(SdkUpdaterModel));
    }
}
