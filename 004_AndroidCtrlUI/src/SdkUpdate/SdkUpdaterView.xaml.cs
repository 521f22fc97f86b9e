/*
 * Code-behind for the SDK updater's XAML content control; constructing it only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;
using AndroidCtrl.Internal;
using AndroidCtrl.ProcessModels;
using AndroidCtrl.SdkUpdate;
using AndroidCtrlUI.Internal;
using SharedUI.XTools;

namespace AndroidCtrlUI.SdkUpdate;

public partial class SdkUpdaterView : ContentControl
{
    public SdkUpdaterView()
    {
        InitializeComponent();
    }
}
