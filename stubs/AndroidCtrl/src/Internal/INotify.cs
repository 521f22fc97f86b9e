// Stand-in for the Android device control library (AndroidCtrl): the property-change base class of
// its view models. Works for real.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AndroidCtrl.Internal;

/// <summary>
/// Base class that raises <see cref="PropertyChanged"/>; it may be called from any thread.
/// </summary>
public class INotify : INotifyPropertyChanged
{
    /// <summary>
    /// Occurs when a property value changed.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raises <see cref="PropertyChanged"/>. When the argument is omitted, the caller's member name
    /// is supplied; a null or empty name raises no event.
    /// </summary>
    /// <param name="propertyName">The name of the changed property.</param>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        if (!String.IsNullOrEmpty(propertyName))
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
