// Stand-in for the missing SharedUI UI helper library: the change-notification base class.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SharedUI.Base
{
    /// <summary>
    /// Base class of every bindable model. OnPropertyChanged is public, so callers may raise it
    /// through a reference of this type.
    /// </summary>
    public abstract class INotify : INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/>; without an argument the caller's member name is
        /// used, and a null or empty name raises nothing.
        /// </summary>
        /// <param name="propertyName">The name of the changed property.</param>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (!String.IsNullOrEmpty(propertyName))
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
