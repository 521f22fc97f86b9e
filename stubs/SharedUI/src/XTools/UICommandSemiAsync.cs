// Stand-in for the missing SharedUI UI helper library: commands that run an asynchronous delegate.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SharedUI.XTools
{
    /// <summary>
    /// A command whose delegate returns a task. Execute starts it without waiting; while it runs the
    /// command reports that it cannot execute, so a button cannot start it twice. Callers that must
    /// wait use <see cref="ExecuteAsync(object)"/>.
    /// </summary>
    /// <typeparam name="T">The parameter type of the delegates.</typeparam>
    public class UICommandSemiAsync<T> : ICommand
    {
        #region Fields

        private readonly Func<T, Task> _executeAsync;
        private readonly Predicate<T>? _canExecute;
        private bool _isExecuting;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UICommandSemiAsync{T}"/> class.
        /// </summary>
        /// <param name="executeAsync">The asynchronous action to run.</param>
        /// <param name="canExecute">The test for whether the action may run; null means always.</param>
        public UICommandSemiAsync(Func<T, Task> executeAsync, Predicate<T>? canExecute = null)
        {
            _executeAsync = executeAsync ?? throw Tools.ExFactory.ArgumentNull(nameof(executeAsync), typeof(Func<T, Task>));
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
        /// Returns false while the delegate runs, otherwise the result of the test.
        /// </summary>
        public bool CanExecute(object? parameter) => !_isExecuting && (_canExecute?.Invoke(UICommand<T>.Cast(parameter)) ?? true);

        /// <summary>
        /// Starts the delegate; an exception it throws surfaces on the calling context.
        /// </summary>
        public async void Execute(object? parameter) => await ExecuteAsync(parameter).ConfigureAwait(true);

        /// <summary>
        /// Runs the delegate and completes when it has finished.
        /// </summary>
        public async Task ExecuteAsync(object? parameter)
        {
            _isExecuting = true;
            CommandManager.InvalidateRequerySuggested();
            try
            {
                await _executeAsync(UICommand<T>.Cast(parameter)).ConfigureAwait(true);
            }
            finally
            {
                _isExecuting = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        #endregion
    }

    /// <summary>
    /// A command whose delegate returns a task and takes the untyped parameter.
    /// </summary>
    public class UICommandSemiAsync : UICommandSemiAsync<object>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UICommandSemiAsync"/> class.
        /// </summary>
        /// <param name="executeAsync">The asynchronous action to run.</param>
        /// <param name="canExecute">The test for whether the action may run; null means always.</param>
        public UICommandSemiAsync(Func<object, Task> executeAsync, Predicate<object>? canExecute = null)
            : base(executeAsync, canExecute)
        { }
    }
}
