// Stand-in for the missing SharedUI UI helper library: delegate commands for view models.
using System;
using System.Globalization;
using System.Windows.Input;

namespace SharedUI.XTools
{
    /// <summary>
    /// A command that runs a delegate with its parameter converted to <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The parameter type of the delegates.</typeparam>
    public class UICommand<T> : ICommand
    {
        #region Fields

        private readonly Action<T> _execute;
        private readonly Predicate<T>? _canExecute;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UICommand{T}"/> class.
        /// </summary>
        /// <param name="execute">The action to run.</param>
        /// <param name="canExecute">The test for whether the action may run; null means always.</param>
        public UICommand(Action<T> execute, Predicate<T>? canExecute = null)
        {
            _execute = execute ?? throw Tools.ExFactory.ArgumentNull(nameof(execute), typeof(Action<T>));
            _canExecute = canExecute;
        }

        #endregion

        #region ICommand

        /// <summary>
        /// Occurs whenever WPF asks all commands to check their state again.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Returns whether the command may run with the parameter.
        /// </summary>
        public bool CanExecute(object? parameter) => _canExecute?.Invoke(Cast(parameter)) ?? true;

        /// <summary>
        /// Runs the command with the parameter.
        /// </summary>
        public void Execute(object? parameter) => _execute(Cast(parameter));

        #endregion

        #region Internal

        /// <summary>
        /// Converts a command parameter: null gives the default of T, a string names an enum value
        /// (case ignored), a number gives the enum value of that number, and other values go through
        /// <see cref="Convert.ChangeType(object, Type, IFormatProvider)"/>.
        /// </summary>
        internal static T Cast(object? parameter)
        {
            if (parameter is T value)
                return value;
            if (parameter is null)
                return default;

            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
                return (T)(parameter is string name ? Enum.Parse(type, name, true) : Enum.ToObject(type, parameter));

            return (T)Convert.ChangeType(parameter, type, CultureInfo.InvariantCulture);
        }

        #endregion
    }

    /// <summary>
    /// A command that runs a delegate with the untyped parameter.
    /// </summary>
    public class UICommand : UICommand<object>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UICommand"/> class.
        /// </summary>
        /// <param name="execute">The action to run.</param>
        /// <param name="canExecute">The test for whether the action may run; null means always.</param>
        public UICommand(Action<object> execute, Predicate<object>? canExecute = null)
            : base(execute, canExecute)
        { }
    }
}
