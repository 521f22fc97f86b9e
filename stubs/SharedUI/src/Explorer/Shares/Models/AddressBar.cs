// Stand-in for the missing SharedUI UI helper library: address bar with navigation history.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using SharedUI.Base;
using SharedUI.Tools;
using SharedUI.XTools;

namespace SharedUI.Explorer.Shares.Models
{
    /// <summary>
    /// Model of an explorer's address bar: the shown path, a back/forward history of visited
    /// paths, an "up" command and shortcuts to special folders. Navigation itself is done by the
    /// explorer through the two delegates.
    /// </summary>
    public sealed class AddressBar : INotify
    {
        #region Fields

        private readonly Action<string> _navigateTo;
        private readonly Action _navigateToParent;
        private readonly List<string> _history = new List<string>();
        private int _index = -1;
        private bool _navigating;
        private string _path;

        private ICommand _iBack;
        private ICommand _iForward;
        private ICommand _iNavigate;
        private ICommand _iUp;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AddressBar"/> class.
        /// </summary>
        /// <param name="navigateTo">Opens a path in the explorer.</param>
        /// <param name="navigateToParent">Opens the parent of the current path in the explorer.</param>
        /// <param name="path">The path shown first; it starts the history.</param>
        /// <param name="specialFolders">Shortcuts offered for direct navigation.</param>
        public AddressBar(Action<string> navigateTo, Action navigateToParent, string path, params AddressBarSpecialFolderItem[] specialFolders)
        {
            _navigateTo = navigateTo ?? throw ExFactory.ArgumentNull(nameof(navigateTo), typeof(Action<string>));
            _navigateToParent = navigateToParent ?? throw ExFactory.ArgumentNull(nameof(navigateToParent), typeof(Action));
            SpecialFolders = new ReadOnlyCollection<AddressBarSpecialFolderItem>(specialFolders ?? Array.Empty<AddressBarSpecialFolderItem>());
            Add(path);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets whether there is an earlier path in the history.
        /// </summary>
        public bool CanGoBack => _index > 0;

        /// <summary>
        /// Gets whether there is a later path in the history.
        /// </summary>
        public bool CanGoForward => _index < _history.Count - 1;

        /// <summary>
        /// Gets or sets the shown path; setting it (e.g. typing) does not navigate, INavigate does.
        /// </summary>
        public string Path
        {
            get => _path;
            set
            {
                if (_path != value)
                {
                    _path = value;
                    OnPropertyChanged(nameof(Path));
                }
            }
        }

        /// <summary>
        /// Gets the shortcuts to special folders.
        /// </summary>
        public IReadOnlyList<AddressBarSpecialFolderItem> SpecialFolders { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Shows a path the explorer has opened and records it in the history: later entries are
        /// dropped, as in a browser. During a back or forward step only the shown path changes.
        /// </summary>
        /// <param name="path">The opened path.</param>
        public void Add(string path)
        {
            if (String.IsNullOrEmpty(path))
                return;

            Path = path;
            if (_navigating || (_index >= 0 && _history[_index] == path))
                return;

            _history.RemoveRange(_index + 1, _history.Count - _index - 1);
            _history.Add(path);
            _index = _history.Count - 1;
            NotifyHistory();
        }

        /// <summary>
        /// Steps back or forward in the history and opens that path; at either end nothing
        /// happens.
        /// </summary>
        /// <param name="direction">The direction to step.</param>
        public void Navigate(NavigationDirection direction)
        {
            int index = direction == NavigationDirection.Forward ? _index + 1 : _index - 1;
            if (index < 0 || index >= _history.Count)
                return;

            _index = index;
            NotifyHistory();

            _navigating = true;
            try
            {
                _navigateTo(_history[_index]);
            }
            finally
            {
                _navigating = false;
            }
            Path = _history[_index];
        }

        private void NotifyHistory()
        {
            OnPropertyChanged(nameof(CanGoBack));
            OnPropertyChanged(nameof(CanGoForward));
        }

        #endregion

        #region Commands

        /// <summary>
        /// Gets the command that steps back in the history.
        /// </summary>
        public ICommand IBack => _iBack ??= new UICommand(p => Navigate(NavigationDirection.Back), p => CanGoBack);

        /// <summary>
        /// Gets the command that steps forward in the history.
        /// </summary>
        public ICommand IForward => _iForward ??= new UICommand(p => Navigate(NavigationDirection.Forward), p => CanGoForward);

        /// <summary>
        /// Gets the command that opens the given path (e.g. of a special folder), or the typed
        /// <see cref="Path"/> without a parameter.
        /// </summary>
        public ICommand INavigate => _iNavigate ??= new UICommand<string>(p =>
        {
            string path = String.IsNullOrEmpty(p) ? Path : p;
            if (!String.IsNullOrEmpty(path))
                _navigateTo(path);
        });

        /// <summary>
        /// Gets the command that opens the parent folder.
        /// </summary>
        public ICommand IUp => _iUp ??= new UICommand(p => _navigateToParent());

        #endregion
    }
}
