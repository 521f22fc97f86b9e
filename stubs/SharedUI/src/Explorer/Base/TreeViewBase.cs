// Stand-in for the missing SharedUI UI helper library: base of an explorer tree.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using SharedUI.Base;
using SharedUI.Internal;
using SharedUI.XTools;

namespace SharedUI.Explorer.Base
{
    /// <summary>
    /// Base of an explorer tree: the root nodes, the selection, searching (and lazily loading)
    /// nodes by path, and the keys and mouse presses every tree handles the same way. Create it on
    /// the UI thread; worker threads may change <see cref="Elements"/> while they hold
    /// <see cref="ElementsSyncObject"/>.
    /// </summary>
    public abstract class TreeViewBase<TTreeView, TTreeViewItem> : INotify
        where TTreeView : TreeViewBase<TTreeView, TTreeViewItem>
        where TTreeViewItem : TreeViewItemBase<TTreeViewItem, TTreeView>
    {
        #region Fields

        private bool _isBusy;
        private TTreeViewItem _selectedItem;
        private ICommand _iOnDragEnter;
        private ICommand _iOnKeyDown;
        private ICommand _iOnMouseDown;
        private ICommand _iRefresh;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance and keeps the current (UI) synchronization context.
        /// </summary>
        protected TreeViewBase()
        {
            SynchronizationContext = SynchronizationContext.Current;
            Collections.EnableSynchronization(Elements, ElementsSyncObject, SynchronizationContext);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the root nodes.
        /// </summary>
        public ObservableCollection<TTreeViewItem> Elements { get; } = new ObservableCollection<TTreeViewItem>();

        /// <summary>
        /// Gets the lock object of <see cref="Elements"/>.
        /// </summary>
        public object ElementsSyncObject { get; } = new object();

        /// <summary>
        /// Gets or sets whether the tree is loading.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            protected set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged(nameof(IsBusy));
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected node; the node's <see cref="TreeViewItemBase{TTreeViewItem, TTreeView}.IsSelected"/>
        /// follows, and the one selected before is deselected.
        /// </summary>
        public TTreeViewItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (!ReferenceEquals(_selectedItem, value))
                {
                    TTreeViewItem old = _selectedItem;
                    _selectedItem = value;

                    if (old is not null)
                        old.IsSelected = false;
                    if (value is not null)
                        value.IsSelected = true;

                    OnPropertyChanged(nameof(SelectedItem));
                }
            }
        }

        /// <summary>
        /// Gets the synchronization context of the thread that created the tree.
        /// </summary>
        public SynchronizationContext SynchronizationContext { get; }

        /// <summary>
        /// Gets where the last mouse press in the tree was, for starting a drag.
        /// </summary>
        internal Point DragStartPoint { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Selects (and loads) the node of the path.
        /// </summary>
        public abstract void Refresh(string path, Action<CancellationToken> callback);

        /// <summary>
        /// Selects (and loads) the node of the path.
        /// </summary>
        public void Refresh(string path) => Refresh(path, null);

        /// <summary>
        /// Walks from <paramref name="start"/> down the path's folders and returns the node of the
        /// path, or null when it is not in the tree (or the walk is cancelled). With
        /// <paramref name="expand"/> the nodes on the way are loaded if needed and expanded;
        /// without it only loaded nodes are searched. Runs the loading on the calling thread.
        /// </summary>
        /// <param name="path">The path to find, e.g. "/a/b/".</param>
        /// <param name="start">The node to start from, usually the root.</param>
        /// <param name="expand">True to load and expand the nodes on the way.</param>
        /// <param name="comparison">How the paths are compared.</param>
        /// <param name="cancellationToken">Stops the walk.</param>
        public TTreeViewItem SearchItem(string path, TTreeViewItem start, bool expand, StringComparison comparison, CancellationToken cancellationToken)
        {
            if (String.IsNullOrEmpty(path) || start is null)
                return null;

            string target = AsFolder(path);
            TTreeViewItem item = start;

            while (!cancellationToken.IsCancellationRequested)
            {
                string current = AsFolder(item.Path);
                if (String.Equals(current, target, comparison))
                    return item;

                if (expand)
                {
                    if (!item.IsLoaded)
                        item.Refresh(cancellationToken);
                    item.ExpandInternal();
                }

                // The next node is the child whose (longer) folder path starts the target path.
                lock (item.ChildrenSyncObject)
                    item = item.Children.FirstOrDefault(c => c is not null && AsFolder(c.Path) is string child
                        && child.Length > current.Length && target.StartsWith(child, comparison));

                if (item is null)
                    return null;
            }

            return null;
        }

        /// <summary>
        /// Appends "/" unless the path ends with a separator, so folder paths compare alike.
        /// </summary>
        private static string AsFolder(string path)
            => String.IsNullOrEmpty(path) || path.EndsWith('/') || path.EndsWith('\\') ? path ?? String.Empty : path + "/";

        #endregion

        #region Commands

        /// <summary>
        /// Gets the command that copies the selected node to the clipboard.
        /// </summary>
        public abstract ICommand ICopy { get; }

        /// <summary>
        /// Gets the command that creates an element (parameter: <see cref="CreationMode"/>).
        /// </summary>
        public abstract ICommand ICreate { get; }

        /// <summary>
        /// Gets the command that cuts the selected node to the clipboard.
        /// </summary>
        public abstract ICommand ICut { get; }

        /// <summary>
        /// Gets the command that deletes the selected node.
        /// </summary>
        public abstract ICommand IDelete { get; }

        /// <summary>
        /// Gets the command for the Drop event.
        /// </summary>
        public abstract ICommand IOnDrop { get; }

        /// <summary>
        /// Gets the command that pastes the clipboard into the selected node.
        /// </summary>
        public abstract ICommand IPaste { get; }

        /// <summary>
        /// Gets the command that shows the properties of the selected node.
        /// </summary>
        public abstract ICommand IProperties { get; }

        /// <summary>
        /// Gets the command for the DragEnter event of the tree's empty area: no node is selected,
        /// so a drop there goes nowhere. A node's own DragEnter marks the event handled, so this
        /// runs only where no node is.
        /// </summary>
        public ICommand IOnDragEnter => _iOnDragEnter ??= new UICommand<DragEventArgs>(p => SelectedItem = null);

        /// <summary>
        /// Gets the command for the KeyDown event: while a node is renamed, Enter saves and Escape
        /// cancels; otherwise F2 starts renaming and Delete runs <see cref="IDelete"/>. A key it
        /// acts on is marked handled.
        /// </summary>
        public virtual ICommand IOnKeyDown => _iOnKeyDown ??= new UICommand<KeyEventArgs>(p =>
        {
            TTreeViewItem item = SelectedItem;
            if (p is null || p.Handled || item is null)
                return;

            if (item.IsRename)
            {
                if (p.Key == Key.Enter)
                {
                    // A refused name keeps the node in rename mode, so it can be corrected.
                    item.RenameSave();
                    p.Handled = true;
                }
                else if (p.Key == Key.Escape)
                {
                    item.IsRename = false;
                    p.Handled = true;
                }
            }
            else if (p.Key == Key.F2)
            {
                item.IsRename = true;
                p.Handled = true;
            }
            else if (p.Key == Key.Delete && IDelete?.CanExecute(null) == true)
            {
                IDelete.Execute(null);
                p.Handled = true;
            }
        });

        /// <summary>
        /// Gets the command for the MouseDown event: it keeps the press position for a drag and
        /// selects the node under a right click, so its context menu acts on it.
        /// </summary>
        public virtual ICommand IOnMouseDown => _iOnMouseDown ??= new UICommand<MouseButtonEventArgs>(p =>
        {
            if (p is null)
                return;

            DragStartPoint = p.GetPosition(null);
            if (p.ChangedButton == MouseButton.Right && (p.OriginalSource as FrameworkElement)?.DataContext is TTreeViewItem item)
                item.IsSelected = true;
        });

        /// <summary>
        /// Gets the command that reloads a node (the parameter, or the selected node) on a worker
        /// thread.
        /// </summary>
        public ICommand IRefresh => _iRefresh ??= new UICommand(p =>
        {
            if ((p as TTreeViewItem ?? SelectedItem) is TTreeViewItem item)
                Task.Factory.StartNew(() => item.Refresh(CancellationToken.None), CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
        });

        #endregion
    }
}
