/*
 * Code-behind for the shell's XAML content; it only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;
using AndroidCtrlUI.Internal;
using SharedUI.XTools;

namespace AndroidCtrlUI.Shell;

public partial class ShellView : ContentControl 
{
    public ShellView()
    {
        InitializeComponent();
    }
}
