/*
 * Base class that raises PropertyChanged for a named property so derived classes can notify
 * listeners.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace FtpCtrl.Internal;
public class INotify : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // A null or empty name raises nothing.
        if (!String.IsNullOrEmpty(propertyName))
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
